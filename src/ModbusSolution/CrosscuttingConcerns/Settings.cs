/*
 * The line settings of a search: the port, its stop bits, the speeds and parities to try, the
 * address range, and the polling period, whose change is announced to TransmitterManager.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Gets.Hardware.Ports.Serial;
using ModbusSolution.CrosscuttingConcerns.Enums;

namespace ModbusSolution.CrosscuttingConcerns
{
    public class Settings
    {
        private uint pollingPeriod;

        public Settings()
        {
            this.Speeds = new List<BaudRate>();
            this.Parity = new List<ParityEnum>();
        }

        public event EventHandler PollingPeriodUpdated;

        public string PortName { get; set; }

        public StopBits StopBits { get; set; }

        public List<BaudRate> Speeds { get; set; }

        public List<ParityEnum> Parity { get; set; }

        public byte StartPoolAddress { get; set; }

        public byte EndPoolAddress { get; set; }

        /// <summary>
        /// Raises PollingPeriodUpdated only when the value changes.
        /// </summary>
        public uint PollingPeriod
        {
            get
            {
                return this.pollingPeriod;
            }

            set
            {
                if (this.pollingPeriod != value)
                {
                    this.pollingPeriod = value;
                    if (this.PollingPeriodUpdated != null)
                    {
                        this.PollingPeriodUpdated(this, EventArgs.Empty);
                    }
                }
            }
        }
    }
}
