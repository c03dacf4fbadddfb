/*
 * Searching the stand-in bus, its errors and cancellation, and selecting a found transmitter.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Gets.CrosscuttingConcerns;
using Gets.Hardware.Ports.Serial;
using ModbusSolution.CrosscuttingConcerns;
using ModbusSolution.CrosscuttingConcerns.Enums;
using ModbusSolution.Model.VariableModel;
using Xunit;

namespace ModbusSolution.Tests
{
    /// <summary>
    /// The class joins the "Line" collection, so it shares one LineFixture instance with the other
    /// classes of that collection, and xUnit runs the tests of a collection one at a time rather
    /// than in parallel.
    /// </summary>
    [Collection("Line")]
    public class SearchTests
    {
        private readonly LineFixture line;

        /// <summary>
        /// xUnit builds a new SearchTests for each test and passes in the collection's single
        /// fixture, so the manager and settings used here are the ones every other "Line" test also
        /// changes.
        /// </summary>
        public SearchTests(LineFixture line)
        {
            this.line = line;
        }

        [Fact]
        public void SearchFindsEveryTransmitterOfTheBusWithItsLabel()
        {
            // The handlers only overwrite these locals, so progress holds the last percentage
            // reported and not every step.
            int progress = 0;
            bool finished = false;
            this.line.Manager.ProgressChanged += (sender, e) => progress = e.ProgressPercentage;
            this.line.Manager.SearchingFinished += (sender, e) => finished = true;

            // Addresses 1 through 5 are polled with no parity at 9600 baud, and the fixture helper
            // returns what the search found.
            List<Transmitter> found = this.line.Search(1, 5, ParityEnum.NONE, BaudRate.Baud9600);

            // Each label joins speed, address, parity, model and, when the device reports one, a
            // serial after "№". The transmitter at address 5 has no serial part.
            Assert.Equal(
                new[]
                {
                    "9600 - 1 - None - М300 - №300123",
                    "9600 - 2 - None - М390 - №390456",
                    "9600 - 3 - None - М360 - №360123",
                    "9600 - 4 - None - М360 - №360456",
                    "9600 - 5 - None - М370"
                },
                found.Select(x => x.ToString()));
            // Submodel is read per transmitter. Only addresses 3 and 4 give values other than
            // 0xFFFF.
            Assert.Equal(new ushort[] { 0xFFFF, 0xFFFF, 2202, 20, 0xFFFF }, found.Select(x => x.Submodel));
            // Assert.Equal compares sequences element by element, so the manager's list holds the
            // same transmitters in the same order as the result.
            Assert.Equal(found, this.line.Manager.ConnectedTransmitters);
            Assert.Equal(100, progress);
            Assert.True(finished);
            // After the search the address setting reads back as "5", the end of the range
            // searched, as a string.
            Assert.Equal("5", this.line.Manager.GetSettingAdress());
        }

        [Fact]
        public void SearchReportsNoTransmitterAReversedRangeAndAPortThatCannotOpen()
        {
            // No transmitter answers at address 20, so the search throws ModelException instead of
            // returning an empty list.
            ModelException none = Assert.Throws<ModelException>(() => this.line.Search(20, 20, ParityEnum.NONE, BaudRate.Baud9600));
            Assert.Equal(Localization.strNoTransmittersFound, none.Message);
            // The failed search also leaves ConnectedTransmitters empty, so nothing found by an
            // earlier search on the shared manager remains.
            Assert.Empty(this.line.Manager.ConnectedTransmitters);
            Assert.Equal(Localization.strNoTransmittersFound, Assert.Throws<ModelException>(() => this.line.Search(255, 255, ParityEnum.NONE, BaudRate.Baud9600)).Message);

            // A start address above the end address is refused with its own message.
            ModelException reversed = Assert.Throws<ModelException>(() => this.line.Search(5, 1, ParityEnum.NONE, BaudRate.Baud9600));
            Assert.Equal(Localization.strWrongAddressRange, reversed.Message);

            // This uses a separate manager on fresh Settings whose port path does not exist, so
            // opening fails without touching the shared line.
            Settings settings = new Settings { PortName = "/nonexistent/ttyS9", StartPoolAddress = 1, EndPoolAddress = 1, StopBits = StopBits.One };
            TransmitterManager manager = new TransmitterManager(settings, new LoggerMock(), new LoggerMock());
            ModelException closed = Assert.Throws<ModelException>(() => manager.StartSearchTransmitters(CancellationToken.None));
            Assert.Equal(string.Format(Localization.strFailedToOpenComPort, settings.PortName), closed.Message);
            // Besides the formatted message, the exception carries a flag in Data under the
            // boolean key true, and that flag must be true.
            Assert.True((bool)closed.Data[true]);
        }

        [Fact]
        public void CancelledSearchEndsQuietlyWithNothingFound()
        {
            bool finished = false;
            this.line.Manager.SearchingFinished += (sender, e) => finished = true;
            // With addresses 1 to 5 set, an uncancelled search would find all five transmitters.
            this.line.Settings.StartPoolAddress = 1;
            this.line.Settings.EndPoolAddress = 5;

            // The token is cancelled before the call. The search returns without throwing, keeps
            // nothing and still raises SearchingFinished, unlike the empty-address case, which
            // throws.
            this.line.Manager.StartSearchTransmitters(new CancellationToken(true));

            Assert.Empty(this.line.Manager.ConnectedTransmitters);
            Assert.True(finished);
        }

        [Fact]
        public void SearchWithParityOddLeavesThePortOddAndLabelsWhatItFindsOdd()
        {
            // Single() also asserts that exactly one transmitter answers at address 1.
            Transmitter found = this.line.Search(1, 1, ParityEnum.ODD, BaudRate.Baud9600).Single();

            // The port keeps the parity the search used, and the label carries it too.
            Assert.Equal("Odd", this.line.Manager.GetSettingParity());
            Assert.Equal("9600 - 1 - Odd - М300 - №300123", found.ToString());
        }

        [Fact]
        public void SelectionSetsThePortToTheTransmittersSpeedAndParity()
        {
            // Two speeds are searched. The transmitter answers at 9600, but the port is left at
            // 19200, the last rate passed.
            List<Transmitter> found = this.line.Search(1, 1, ParityEnum.EVEN, BaudRate.Baud9600, BaudRate.Baud19200);
            Assert.Equal("19200", this.line.Manager.GetSettingSpeed());
            List<string> events = new List<string>();
            // The handler reads the speed at the moment the event fires, so the recorded "selected
            // 9600" shows the port had already switched before TransmitterSelected was raised.
            this.line.Manager.TransmitterSelected += (sender, e) => events.Add("selected " + this.line.Manager.GetSettingSpeed());
            this.line.Manager.TransmitterUnSelected += (sender, e) => events.Add("unselected");

            this.line.Manager.SelectedTransmitter = found[0];
            // After the event is raised, the port speed, parity and stop bits all match the
            // transmitter, which was found at 9600 with even parity.
            this.line.Manager.RaiseTransmitterSelectedEvent();

            Assert.Equal("9600", this.line.Manager.GetSettingSpeed());
            Assert.Equal("Even", this.line.Manager.GetSettingParity());
            Assert.Equal("1", this.line.Manager.GetSettingStopBits());

            // Unselecting clears SelectedTransmitter and raises TransmitterUnSelected.
            this.line.Manager.RaiseTransmitterUnSelectedEvent();

            Assert.Null(this.line.Manager.SelectedTransmitter);
            // The list shows each event fired exactly once, in this order.
            Assert.Equal(new[] { "selected 9600", "unselected" }, events);
        }

        [Fact]
        public void PollingPeriodFollowsTheSettings()
        {
            // The manager is built before this assignment yet reports the new period, as an
            // unsigned value, so it reads the period from the shared Settings.
            this.line.Settings.PollingPeriod = 750;

            Assert.Equal(750u, this.line.Manager.PollingPeriod);
        }
    }
}
