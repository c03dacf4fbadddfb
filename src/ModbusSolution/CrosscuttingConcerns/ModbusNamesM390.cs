/*
 * The messages of the error bits (3 to 7) and warning bits (2 to 7) of a 390 transmitter's status
 * register, in bit order, for VariableHelper.ParseErrorWarningByteM390.
 */
namespace ModbusSolution.CrosscuttingConcerns
{
    public static class ModbusNamesM390
    {
        public static readonly string[] ListOfErrors =
        {
            "Ошибка памяти параметров",
            "Ошибка измерительного канала вихрей",
            "Ошибка канала давления",
            "Ошибка канала температуры",
            "Ошибка вычислителя"
        };

        public static readonly string[] ListOfWarnings =
        {
            "Расход выше верхнего предела",
            "Расход ниже порога отсечки",
            "Давление вне диапазона",
            "Температура вне диапазона",
            "Токовый выход в насыщении",
            "Низкий уровень сигнала вихрей"
        };
    }
}
