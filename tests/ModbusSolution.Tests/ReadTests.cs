/*
 * Each family's whole read and process read, and single reads, decode the named variables to the
 * values that the stand-in transmitters hold (stubs/TransmitterDevice/bus.txt).
 */
using ModbusSolution.Model.VariableModel;
using Xunit;

namespace ModbusSolution.Tests
{
    /// <summary>
    /// Each test takes its Transmitter from the shared LineFixture, whose one search over addresses
    /// 1 to 5, at 9600 baud and no parity, found them. The Line collection keeps these tests from
    /// running alongside the other tests that use the line.
    /// </summary>
    [Collection("Line")]
    public class ReadTests
    {
        /// <summary>
        /// Take hands out the same Transmitter object from the fixture's list on every call.
        /// Values, tables and event handlers set in one test therefore remain on it for later
        /// tests.
        /// </summary>
        private readonly LineFixture line;

        public ReadTests(LineFixture line)
        {
            this.line = line;
        }

        [Fact]
        public void ReadAllVariablesM300or305()
        {
            // The family passed here decides which specification and enumeration tables Take
            // attaches before any read.
            Transmitter transmitter = this.line.Take(1, DeviceModel.Model.M300);
            int updates = 0;
            transmitter.AllVariablesUpdated += (sender, e) => updates++;
            transmitter.ParseEnumerations();

            transmitter.ReadAllVariablesM300or305();

            // A whole M300 read raises AllVariablesUpdated once. The counts asserted for the other
            // families (7, 8, 4 and 1) differ from read to read.
            Assert.Equal(1, updates);
            Assert.Equal((ushort)10, Value(transmitter, "Демпфирование"));
            // ItemName checks an enumeration variable by the name of the EnumItem it decoded to,
            // so the raw register value is tested through the family's enumeration table.
            Assert.Equal("л", ItemName(transmitter, "Единицы измерения объёма"));
            Assert.Equal(100f, Value(transmitter, "Верхний предел расхода"));
        }

        [Fact]
        public void ReadAllVariablesM390ReadsItsSevenBlocks()
        {
            Transmitter transmitter = this.line.Take(2, DeviceModel.Model.M390);
            int updates = 0;
            transmitter.AllVariablesUpdated += (sender, e) => updates++;

            transmitter.ReadAllVariablesM390();

            // The count shows that all seven blocks of the M390 read raised their event, not only
            // the last one.
            Assert.Equal(7, updates);
            Assert.Equal((ushort)5, Value(transmitter, "Демпфирование"));
            Assert.Equal("л/с", ItemName(transmitter, "Единицы измерения расхода"));
            Assert.Equal(1f, Value(transmitter, "Коэффициент коррекции"));
            Assert.Equal(250f, Value(transmitter, "Верхний предел расхода"));
            Assert.Equal(100.5f, Value(transmitter, "Давление по умолчанию"));
        }

        [Fact]
        public void ReadAllVariablesM360_T1()
        {
            Transmitter transmitter = this.line.Take(3, DeviceModel.Model.M360);
            int updates = 0;
            transmitter.AllVariablesUpdated += (sender, e) => updates++;

            transmitter.ReadAllVariablesM360_T1();

            Assert.Equal(8, updates);
            Assert.Equal(360123u, Value(transmitter, "Серийный номер преобразователя"));
            Assert.Equal("кг/ч", ItemName(transmitter, "Единицы массового расхода"));
            Assert.Equal(0.25f, Value(transmitter, "Отсечка малого расхода"));
        }

        [Fact]
        public void ReadAllVariablesM360_T10()
        {
            // Address 4 gets the M295 tables but is read with the M360 T10 methods, so the
            // asserted names are looked up in the M295 tables.
            Transmitter transmitter = this.line.Take(4, DeviceModel.Model.M295);
            int updates = 0;
            transmitter.AllVariablesUpdated += (sender, e) => updates++;

            transmitter.ReadAllVariablesM360_T10();

            Assert.Equal(4, updates);
            Assert.Equal(20f, Value(transmitter, "Калиброванное значение токового выхода при 20 мА"));
            Assert.Equal("кг/с", ItemName(transmitter, "Единицы массового расхода"));
            Assert.Equal(0.125f, Value(transmitter, "Смещение нуля"));
        }

        [Fact]
        public void ReadAllVariablesM370ScalesSetPointsByNominalDiameterAndUnits()
        {
            Transmitter transmitter = this.line.Take(5, DeviceModel.Model.M370);
            int updates = 0;
            transmitter.AllVariablesUpdated += (sender, e) => updates++;
            // Both properties are set before the read because the set points it decodes are scaled
            // by them; for ДУ50 and м³/ч, ModelTests pins that factor at 100.
            transmitter.FlowUnits = "м³/ч";
            transmitter.NominalDiameter = "ДУ50";

            transmitter.ReadAllVariablesM370();

            Assert.Equal(1, updates);
            // The nominal diameter is also read back from the device as an enumeration item, and
            // it matches the one set above.
            Assert.Equal("ДУ50", ItemName(transmitter, "Номинальный диаметр"));
            Assert.Equal(12.5f, Value(transmitter, "Верхняя уставка расхода"));
            Assert.Equal("Есть", ItemName(transmitter, "Аварийный сигнал незаполненного трубопровода"));
        }

        [Fact]
        public void ReadProcessVariablesM300or305()
        {
            Transmitter transmitter = this.line.Take(1, DeviceModel.Model.M300);
            int updates = 0;
            // Process reads raise ProcessVariablesUpdated rather than AllVariablesUpdated.
            transmitter.ProcessVariablesUpdated += (sender, e) => updates++;

            transmitter.ReadProcessVariablesM300or305();

            Assert.Equal(1, updates);
            Assert.Equal(12.5f, Value(transmitter, "Мгновенный расход"));
            Assert.Equal(5000u, Value(transmitter, "Время наработки"));
            Assert.Equal(21.5f, Value(transmitter, "Температура"));
        }

        [Fact]
        public void ReadProcessVariablesM390InThreePartsAndItsDynamicStatus()
        {
            Transmitter transmitter = this.line.Take(2, DeviceModel.Model.M390);

            // The M390 process values come in three separate reads followed by a dynamic-status
            // read. Only the decoded values are asserted here, not any event count.
            transmitter.ReadProcessVariablePart1M390();
            transmitter.ReadProcessVariablePart2M390();
            transmitter.ReadProcessVariablePart3M390();
            transmitter.ReadDynamicStatusM390();

            Assert.Equal(36.25f, Value(transmitter, "Частота вихреобразования"));
            Assert.Equal(1.5f, Value(transmitter, "Давление измеряемой среды"));
            Assert.Equal(0.75f, Value(transmitter, "Уровень входного сигнала вихрей"));
            // The status variables decode to byte, so the expected literals are cast to byte to
            // match the boxed type.
            Assert.Equal((byte)0x10, Value(transmitter, "Ошибки"));
            Assert.Equal((byte)0x80, Value(transmitter, "Предупреждения"));
        }

        [Fact]
        public void ReadProcessAndDiagnosticVariablesM360_T1()
        {
            Transmitter transmitter = this.line.Take(3, DeviceModel.Model.M360);

            transmitter.ReadProcessVariableM360_T1();
            transmitter.ReadDiagProcessVariableM360_T1();

            Assert.Equal(3.25f, Value(transmitter, "Массовый расход"));
            Assert.Equal(0.125f, Value(transmitter, "Нулевая точка в реальном времени"));
            Assert.Equal(0.5f, Value(transmitter, "Разница во времени"));
        }

        [Fact]
        public void ReadProcessAndDiagnosticVariablesM360_T10()
        {
            Transmitter transmitter = this.line.Take(4, DeviceModel.Model.M295);

            transmitter.ReadProcessVariableM360_T10();
            transmitter.ReadDiagProcessVariableM360_T10();

            Assert.Equal(1000.5f, Value(transmitter, "Плотность"));
            Assert.Equal(0.25f, Value(transmitter, "Динамический ноль"));
            Assert.Equal(120f, Value(transmitter, "Задающая частота"));
            Assert.Equal(0.75f, Value(transmitter, "Разница во времени"));
        }

        [Fact]
        public void ReadProcessAndAlarmVariablesM370()
        {
            Transmitter transmitter = this.line.Take(5, DeviceModel.Model.M370);

            transmitter.ReadProcessVariableM370();
            // The alarm read refreshes the empty-pipe alarm that the whole M370 read also decodes,
            // and both tests expect "Есть".
            transmitter.ReadAlarmVariablesM370();

            Assert.Equal(1.5f, Value(transmitter, "Мгновенный расход"));
            Assert.Equal(123u, Value(transmitter, "Целая часть накопленного объема в прямом направлении"));
            Assert.Equal("л", ItemName(transmitter, "Единицы измерения сумматора (регистр ввода)"));
            Assert.Equal("Нет", ItemName(transmitter, "Аварийный сигнал превышения верхней уставки"));
            Assert.Equal("Есть", ItemName(transmitter, "Аварийный сигнал незаполненного трубопровода"));
        }

        [Fact]
        public void ReadOneHoldingInputAndFactoryVariable()
        {
            Transmitter m300 = this.line.Take(1, DeviceModel.Model.M300);
            Transmitter m360 = this.line.Take(3, DeviceModel.Model.M360);
            // The factory variable is built by hand rather than taken from a table, so its
            // address, count and type are exactly the ones set here.
            Variable factory = new Variable { Name = "Заводской коэффициент", RegisterAddress = "0100", CountOfRegisters = 1, Type = "UShort", IsFactoryVariable = true };

            // These three calls cover the holding, input and factory read paths in turn, across
            // two devices.
            m300.ReadVariable(m300.GetVariable("Демпфирование"));
            m360.ReadInputRegisters(m360.GetVariable("Массовый расход"));
            m300.ReadFactoryVariable(factory);

            Assert.Equal((ushort)10, Value(m300, "Демпфирование"));
            Assert.Equal(3.25f, Value(m360, "Массовый расход"));
            // Factory bytes are not reversed: register 0x3412 reads as 0x1234.
            Assert.Equal((ushort)0x1234, factory.Value);
        }

        /// <summary>
        /// The value comes back boxed as object, so Assert.Equal compares the type as well as the
        /// number. (ushort)10 matches a ushort value, but a plain int 10 would not.
        /// </summary>
        internal static object Value(Transmitter transmitter, string name)
        {
            return transmitter.GetVariable(name).Value;
        }

        internal static string ItemName(Transmitter transmitter, string name)
        {
            // The cast expects an enumeration variable, so a value that is not an EnumItem fails
            // here rather than in the assert.
            return ((EnumItem)Value(transmitter, name)).Name;
        }
    }
}
