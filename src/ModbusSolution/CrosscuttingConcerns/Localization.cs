/*
 * The texts of the messages that the model layer throws or logs. The {n} placeholders of each
 * text fit every call that formats it.
 */
namespace ModbusSolution.CrosscuttingConcerns
{
    public static class Localization
    {
        public const string strCountOfNamesOfVariablesToChangeAndCounOfvaluesToWriteNotCoincide = "Число имён переменных для записи не совпадает с числом значений";

        /// <summary>{0}: the hardware error.</summary>
        public const string strErrorDuringReadingDeviceVariables = "Ошибка при чтении переменных устройства: {0}";

        /// <summary>{0}: the variable, {1}: the hardware error.</summary>
        public const string strErrorDuringReadingFactoryVariable = "Ошибка при чтении заводской переменной '{0}': {1}";

        /// <summary>{0}: the error of the identification read.</summary>
        public const string strErrorDuringSearchingDevices = "Ошибка при поиске устройств: {0}";

        /// <summary>{0}: the variables, {1}: the hardware error.</summary>
        public const string strErrorDuringWritingDataToDevice = "Ошибка при записи данных в устройство: {0}. {1}";

        /// <summary>{0}: the variable named first.</summary>
        public const string strErrorDuringWritingRelatedVariables = "Переменная '{0}' записывается только вместе со всеми связанными с ней переменными";

        /// <summary>{0}: the enumeration type, {1}: the variable.</summary>
        public const string strErrorParsingEnumType = "Неизвестный тип перечисления '{0}' у переменной '{1}'";

        /// <summary>{0}: the address text.</summary>
        public const string strErrorParsingRegisterAddress = "Неверный адрес регистра: '{0}'";

        /// <summary>{0}: the maximum, {1}: the variable, {2}: the minimum.</summary>
        public const string strErrorParsingVariableLimits = "Верхний предел {0} переменной '{1}' меньше нижнего предела {2}";

        /// <summary>{0}: the type text, {1}: the variable.</summary>
        public const string strErrorParsingVariableType = "Неизвестный тип '{0}' у переменной '{1}'";

        /// <summary>{0}: the port.</summary>
        public const string strFailedToConfigureComPort = "Не удалось настроить порт {0}";

        /// <summary>{0}: the port.</summary>
        public const string strFailedToOpenComPort = "Не удалось открыть порт {0}";

        public const string strFloatFormatIsNull = "Порядок байтов чисел не задан";

        public const string strNamesOfVariablesToChangeIsNullOrEmpty = "Список имён переменных для записи пуст";

        public const string strNoTransmittersFound = "Преобразователи не найдены";

        /// <summary>{0}: the type.</summary>
        public const string strUnknownType = "Неизвестный тип переменной: {0}";

        public const string strValuesIsNull = "Список значений не задан";

        public const string strValuesToWriteIsNullOrEmpty = "Список значений для записи пуст";

        public const string strVariableIsNull = "Переменная не задана";

        public const string strVariableNameIsNull = "Имя переменной не задано";

        public const string strVariablesIsNull = "Список переменных не задан";

        public const string strVariablesIsNullOrEmpty = "Список переменных пуст";

        public const string strWrongAddressRange = "Начальный адрес поиска больше конечного";

        /// <summary>{0}: the offset, {1}: the variable.</summary>
        public const string strWrongValueOffset = "Неверное смещение {0} переменной '{1}'";
    }
}
