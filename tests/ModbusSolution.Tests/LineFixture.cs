/*
 * The stand-in line and bus for the tests that talk to transmitters: socat and the transmitters of
 * stubs/TransmitterDevice/bus.txt on a temporary path, and a TransmitterManager that has searched
 * it. They share the specification tables, so they run in one collection, one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Gets.CrosscuttingConcerns;
using Gets.Hardware.Ports.Serial;
using ModbusSolution.CrosscuttingConcerns;
using ModbusSolution.CrosscuttingConcerns.Enums;
using ModbusSolution.Model.VariableModel;
using TransmitterDevice;
using Xunit;

namespace ModbusSolution.Tests
{
    [CollectionDefinition("Line")]
    public class LineCollection : ICollectionFixture<LineFixture>
    {
    }

    public sealed class LineFixture : IDisposable
    {
        private readonly TransmitterBus bus;
        private readonly List<Transmitter> found;

        public LineFixture()
        {
            this.Line = new VirtualLine(Path.Combine(Path.GetTempPath(), "modbus-tests-" + Guid.NewGuid().ToString("N")));
            this.bus = new TransmitterBus(this.Line.DevicePort, Path.Combine(AppContext.BaseDirectory, "bus.txt"));
            this.Settings = new Settings { PortName = this.Line.LibraryPort, StopBits = StopBits.One };
            this.Manager = new TransmitterManager(this.Settings, this.StatusLog, new LoggerMock());
            this.found = this.Search(1, 5, ParityEnum.NONE, BaudRate.Baud9600);
        }

        public VirtualLine Line { get; private set; }

        public Settings Settings { get; private set; }

        public TransmitterManager Manager { get; private set; }

        public RecordingLogger StatusLog { get; } = new RecordingLogger();

        /// <summary>
        /// Searches the given range, parity and speeds, and gives what TransmitterFound raised.
        /// </summary>
        public List<Transmitter> Search(byte first, byte last, ParityEnum parity, params BaudRate[] speeds)
        {
            List<Transmitter> raised = new List<Transmitter>();
            EventHandler onFound = (sender, e) => raised.Add((Transmitter)e);
            this.Settings.StartPoolAddress = first;
            this.Settings.EndPoolAddress = last;
            this.Settings.Parity = new List<ParityEnum> { parity };
            this.Settings.Speeds = speeds.ToList();
            this.Manager.TransmitterFound += onFound;
            try
            {
                this.Manager.StartSearchTransmitters(CancellationToken.None);
            }
            finally
            {
                this.Manager.TransmitterFound -= onFound;
            }

            return raised;
        }

        /// <summary>
        /// The transmitter that the first search found at address, with its family's tables.
        /// </summary>
        public Transmitter Take(byte address, DeviceModel.Model family)
        {
            Transmitter transmitter = this.found.Single(x => x.Address == address);
            transmitter.SpecificationVariables = SpecLoad.Variables[DeviceModel.GetNumOfEnum(family)];
            transmitter.Enumerations = SpecLoad.Enumerations[DeviceModel.GetNumOfEnum(family)];
            return transmitter;
        }

        public void Dispose()
        {
            this.bus.Dispose();
            this.Line.Dispose();
        }
    }

    public class RecordingLogger : ILogger
    {
        public List<string> Lines { get; } = new List<string>();

        public void Error(string message)
        {
            this.Lines.Add(message);
        }
    }
}
