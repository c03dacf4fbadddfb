/*
 * The messages of a 370 transmitter's four alarms, in the order of
 * Transmitter.TestTransmitterStateM370.
 */
namespace ModbusSolution.CrosscuttingConcerns
{
    public static class ModbusNamesM370
    {
        public static readonly string[] Errors =
        {
            "Расход выше верхней уставки",
            "Расход ниже нижней уставки",
            "Трубопровод не заполнен",
            "Обрыв катушек возбуждения"
        };
    }
}
