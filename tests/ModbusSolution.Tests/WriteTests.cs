/*
 * Writes to the stand-in transmitters, read back; and the refusal of a group named incompletely.
 */
using System.Collections.Generic;
using ModbusSolution.CrosscuttingConcerns;
using ModbusSolution.Model.VariableModel;
using Xunit;

namespace ModbusSolution.Tests
{
    /// <summary>
    /// Shares the "Line" collection's fixture, so its writes change transmitters that other line
    /// tests also read.
    /// </summary>
    [Collection("Line")]
    public class WriteTests
    {
        private readonly LineFixture line;

        public WriteTests(LineFixture line)
        {
            this.line = line;
        }

        [Fact]
        public void WriteSpecificationVariableKeepsTheOtherHalfOfItsRegister()
        {
            Transmitter transmitter = this.line.Take(1, DeviceModel.Model.M300);

            // Only the flow unit is written, as byte 1. The last argument is false for ordinary
            // variables and true for the factory write below.
            transmitter._WriteSomeVariables(new List<string> { "Единицы измерения расхода" }, new List<object> { (byte)1 }, false);
            transmitter.ReadVariable(transmitter.GetVariable("Единицы измерения расхода"));
            // The volume unit is read too, because it must still show "л" after the other half of
            // its register was written.
            transmitter.ReadVariable(transmitter.GetVariable("Единицы измерения объёма"));

            // Byte 1 maps to the item "л/с".
            Assert.Equal("л/с", ReadTests.ItemName(transmitter, "Единицы измерения расхода"));
            Assert.Equal("л", ReadTests.ItemName(transmitter, "Единицы измерения объёма"));
        }

        [Fact]
        public void WriteFactoryVariable()
        {
            Transmitter transmitter = this.line.Take(1, DeviceModel.Model.M300);
            // The factory variable is built by hand, one UShort register at "0101", and set as the
            // transmitter's only factory variable.
            Variable factory = new Variable { Name = "Заводская поправка", RegisterAddress = "0101", CountOfRegisters = 1, Type = "UShort", IsFactoryVariable = true };
            transmitter.FactoryVariables = new List<Variable> { factory };

            transmitter._WriteSomeVariables(new List<string> { "Заводская поправка" }, new List<object> { (ushort)777 }, true);
            // Clearing Value means the check can only pass if ReadFactoryVariable fetches 777 from
            // the device.
            factory.Value = null;
            transmitter.ReadFactoryVariable(factory);

            Assert.Equal((ushort)777, factory.Value);
        }

        [Fact]
        public void WriteGroupTiedByWriteOnlyWithAndRefuseItNamedIncompletely()
        {
            Transmitter transmitter = this.line.Take(5, DeviceModel.Model.M370);
            List<string> group = new List<string> { "Верхняя уставка расхода", "Нижняя уставка расхода" };
            transmitter.ReadVariable(transmitter.GetVariable("Верхняя уставка расхода"));
            transmitter.ReadVariable(transmitter.GetVariable("Нижняя уставка расхода"));
            // The current setpoints are saved so the shared line can be restored afterwards.
            List<object> before = new List<object> { ReadTests.Value(transmitter, group[0]), ReadTests.Value(transmitter, group[1]) };

            transmitter._WriteSomeVariables(group, new List<object> { 9f, 3f }, false);
            transmitter.ReadVariable(transmitter.GetVariable(group[0]));
            transmitter.ReadVariable(transmitter.GetVariable(group[1]));
            object upper = ReadTests.Value(transmitter, group[0]);
            object lower = ReadTests.Value(transmitter, group[1]);
            // The old values are written back before any assert, so a failing check does not leave
            // the setpoints changed for later tests.
            transmitter._WriteSomeVariables(group, before, false);

            Assert.Equal(9f, upper);
            Assert.Equal(3f, lower);
            // Writing only one member of the tied pair is refused, and the message names that
            // variable.
            ModelException refused = Assert.Throws<ModelException>(() => transmitter._WriteSomeVariables(new List<string> { group[0] }, new List<object> { 9f }, false));
            Assert.Equal(string.Format(Localization.strErrorDuringWritingRelatedVariables, group[0]), refused.Message);
        }

        [Fact]
        public void WriteVariableM370WithFunction6()
        {
            Transmitter transmitter = this.line.Take(5, DeviceModel.Model.M370);

            // Modbus function 6 writes one register, and the written ushort is read back
            // unchanged.
            transmitter.WriteVariableM370(new List<string> { "Демпфирование" }, new List<object> { (ushort)7 });
            transmitter.ReadVariable(transmitter.GetVariable("Демпфирование"));

            Assert.Equal((ushort)7, ReadTests.Value(transmitter, "Демпфирование"));
        }

        [Fact]
        public void WriteVariableM360WithFunction16()
        {
            Transmitter transmitter = this.line.Take(3, DeviceModel.Model.M360);

            // Modbus function 16 writes several registers, which a float spanning two needs.
            transmitter.WriteVariableM360(new List<string> { "Демпфирование расхода" }, new List<object> { 4.5f });
            transmitter.ReadVariable(transmitter.GetVariable("Демпфирование расхода"));

            Assert.Equal(4.5f, ReadTests.Value(transmitter, "Демпфирование расхода"));
        }

        [Fact]
        public void WriteSomeVariablesWritesAListOfContiguousVariables()
        {
            Transmitter transmitter = this.line.Take(2, DeviceModel.Model.M390);
            List<Variable> variables = new List<Variable> { transmitter.GetVariable("Нижний порог отсечки"), transmitter.GetVariable("Время усреднения") };
            // Both variables are read first, so each holds the device's current value before the
            // write.
            variables.ForEach(transmitter.ReadVariable);

            // Values match the variables by position: a float for the first and a ushort for the
            // second.
            transmitter.WriteSomeVariables(variables, new List<object> { 0.75f, (ushort)45 });
            variables.ForEach(transmitter.ReadVariable);

            // Reading after the write overwrites Value, so these checks see what the device holds,
            // not what was passed in.
            Assert.Equal(0.75f, variables[0].Value);
            Assert.Equal((ushort)45, variables[1].Value);
        }
    }
}
