/*
 * The Modbus RTU master's error paths, through a Transmitter whose line ends in a scripted peer
 * that answers one request as a test tells it: each failure of the exchange surfaces as the
 * ModelException that Transmitter makes of it.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Gets.CrosscuttingConcerns;
using ModbusSolution.CrosscuttingConcerns;
using ModbusSolution.Model.VariableModel;
using TransmitterDevice;
using Xunit;

namespace ModbusSolution.Tests
{
    [Collection("Line")]
    public sealed class ModbusTests : IDisposable
    {
        private readonly VirtualLine line = new VirtualLine(Path.Combine(Path.GetTempPath(), "modbus-peer-" + Guid.NewGuid().ToString("N")));
        private readonly SerialPort port;
        private readonly SerialPort peer;
        private readonly Transmitter transmitter;
        private readonly byte[] request = new byte[8];

        public ModbusTests()
        {
            this.port = new SerialPort(this.line.LibraryPort) { ReadTimeout = 1000 };
            this.peer = new SerialPort(this.line.DevicePort) { ReadTimeout = 2000 };
            this.port.Open();
            this.peer.Open();
            this.transmitter = new Transmitter(this.port, 7, 9600, 0, 300, 1, "0,1,2,3", new LoggerMock(), new LoggerMock(), 0xFFFF);
            this.transmitter.SpecificationVariables = SpecLoad.Variables[DeviceModel.GetNumOfEnum(DeviceModel.Model.M300)];
            this.transmitter.Enumerations = SpecLoad.Enumerations[DeviceModel.GetNumOfEnum(DeviceModel.Model.M300)];
        }

        /// <summary>
        /// Replies, CRC included, to a read of one register of slave 7: none, an exception reply,
        /// a reply whose CRC is corrupted, a reply from slave 8, a reply to another function.
        /// </summary>
        [Theory]
        [InlineData("", "Нет ответа от устройства 7")]
        [InlineData("07 83 02 20 F0", "код исключения 2")]
        [InlineData("07 03 02 00 0A B0 44", "Неверная контрольная сумма")]
        [InlineData("08 03 02 00 0A E4 42", "от устройства 8")]
        [InlineData("07 04 02 00 0A B1 37", "на функцию 4")]
        public void FailedExchangeSurfacesAsModelException(string reply, string reason)
        {
            Thread peerThread = this.answer(reply);

            ModelException ex = Assert.Throws<ModelException>(() => this.transmitter.ReadVariable(this.transmitter.GetVariable("Демпфирование")));

            peerThread.Join();
            Assert.IsType<HardwareException>(ex.InnerException);
            Assert.Contains(reason, ex.Message);
            Assert.False(ex.Data.Contains(true));
        }

        [Fact]
        public void GoodReplyIsDecodedAndAFailedPortIsMarked()
        {
            Thread peerThread = this.answer("07 03 02 00 0A B0 43");
            this.transmitter.ReadVariable(this.transmitter.GetVariable("Демпфирование"));
            peerThread.Join();
            Assert.Equal(new byte[] { 7, 3, 0, 0x30, 0, 1, 0x84, 0x63 }, this.request);
            Assert.Equal((ushort)10, this.transmitter.GetVariable("Демпфирование").Value);

            this.port.Close();
            ModelException ex = Assert.Throws<ModelException>(() => this.transmitter.ReadVariable(this.transmitter.GetVariable("Демпфирование")));

            Assert.True((bool)ex.Data[true]);
        }

        public void Dispose()
        {
            this.port.Close();
            this.peer.Close();
            this.line.Dispose();
        }

        /// <summary>
        /// Reads the request (8 bytes: slave 7, function 3, register 0x0030, count 1, CRC) and
        /// sends the reply, on a thread of its own.
        /// </summary>
        private Thread answer(string reply)
        {
            Thread peerThread = new Thread(() =>
            {
                for (int received = 0; received < this.request.Length;)
                {
                    received += this.peer.Read(this.request, received, this.request.Length - received);
                }

                byte[] frame = reply.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToByte(x, 16)).ToArray();
                this.peer.Write(frame, 0, frame.Length);
            });
            peerThread.Start();
            return peerThread;
        }
    }
}
