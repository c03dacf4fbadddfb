/*
 * The messages of the error bits (3 to 7) and warning bits (2 to 7) of a transmitter's status
 * register, in bit order, for VariableHelper.ParseErrorWarningByte.
 */
namespace ModbusSolution.CrosscuttingConcerns
{
    public static class ModbusNames
    {
        public static readonly string[] Errors =
        {
            "Ошибка памяти параметров",
            "Ошибка аналого-цифрового преобразователя",
            "Обрыв цепи первичного преобразователя",
            "Ошибка датчика температуры",
            "Ошибка тактового генератора"
        };

        public static readonly string[] Warnings =
        {
            "Расход выше верхнего предела",
            "Расход ниже нижнего предела",
            "Токовый выход в насыщении",
            "Частотный выход в насыщении",
            "Низкий уровень сигнала",
            "Включён режим имитации"
        };
    }
}
