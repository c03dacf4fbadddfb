/*
 * Each state check gives the messages that the stand-in's status registers call for.
 */
using System.Linq;
using ModbusSolution.CrosscuttingConcerns;
using ModbusSolution.Model.VariableModel;
using Xunit;

namespace ModbusSolution.Tests
{
    /// <summary>
    /// Shares the "Line" collection's fixture, so these checks run one at a time against the same
    /// transmitters as the other line tests.
    /// </summary>
    [Collection("Line")]
    public class StateTests
    {
        private readonly LineFixture line;

        public StateTests(LineFixture line)
        {
            this.line = line;
        }

        [Fact]
        public void TestTransmitterStateLogsTheErrorsAndWarningsOfItsStatusRegister()
        {
            Transmitter transmitter = this.line.Take(1, DeviceModel.Model.M300);
            // The log is shared, so it is cleared to leave only the lines this check writes.
            this.line.StatusLog.Lines.Clear();

            transmitter.TestTransmitterState();

            // Errors 0x48 (bits 3 and 6), warnings 0x04 (bit 2).
            string[] expected = { ModbusNames.Errors[0], ModbusNames.Errors[3], ModbusNames.Warnings[0] };
            // Messages come in bit order, errors before warnings. Error bit 3 maps to Errors[0]
            // and bit 6 to Errors[3], so errors are indexed from bit 3, and warning bit 2 maps to
            // Warnings[0].
            Assert.Equal(expected, transmitter.TransmitterErrors);
            // The log first gets a heading line and then each message.
            Assert.Equal(new[] { "В датчике обнаружены ошибки" }.Concat(expected), this.line.StatusLog.Lines);
        }

        [Fact]
        public void StateOfM390TakesItsOwnMessages()
        {
            Transmitter transmitter = this.line.Take(2, DeviceModel.Model.M390);
            // Errors 0x10 (bit 4), warnings 0x80 (bit 7).
            string[] expected = { ModbusNamesM390.ListOfErrors[1], ModbusNamesM390.ListOfWarnings[5] };

            // The same offsets apply to the M390 lists: error bit 4 minus 3 gives index 1, and
            // warning bit 7 minus 2 gives index 5.
            transmitter.TestTransmitterStateInDynamicM390();
            Assert.Equal(expected, transmitter.TransmitterErrors);

            // The general check gives an M390 the same list as the M390-specific check.
            transmitter.TestTransmitterState();
            Assert.Equal(expected, transmitter.TransmitterErrors);
        }

        [Fact]
        public void TestTransmitterStateM370ReportsTheAlarmsThatAreSet()
        {
            Transmitter transmitter = this.line.Take(5, DeviceModel.Model.M370);

            // The alarm variables are read first, because the M370 state check works from their
            // values.
            transmitter.ReadAlarmVariablesM370();
            transmitter.TestTransmitterStateM370();

            Assert.Equal(new[] { ModbusNamesM370.Errors[2] }, transmitter.TransmitterErrors);
        }
    }
}
