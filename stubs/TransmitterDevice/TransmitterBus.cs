/*
 * Stand-in for the transmitters on the line: answers Modbus RTU requests on a serial port as the
 * slaves of a register image (see Slave). A silence on the line ends a request, as on a real RTU
 * line. A request with a bad CRC or for an address that no slave has gets no answer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace TransmitterDevice
{
    public sealed class TransmitterBus : IDisposable
    {
        private static readonly ushort[] CrcTable = Enumerable.Range(0, 256).Select(CrcOfByte).ToArray();

        private readonly Dictionary<byte, Slave> slaves;
        private readonly SerialPort port;
        private readonly Thread thread;
        private volatile bool stopping;

        public TransmitterBus(string portName, string imagePath)
        {
            this.slaves = Slave.Load(imagePath);
            this.port = new SerialPort(portName);
            this.port.Open();
            this.thread = new Thread(this.serve) { IsBackground = true };
            this.thread.Start();
        }

        public void Dispose()
        {
            this.stopping = true;
            this.thread.Join();
            this.port.Close();
        }

        /// <summary>
        /// Takes only the bytes that have arrived, so that no read waits or times out; 10 ms of
        /// silence ends a request.
        /// </summary>
        private void serve()
        {
            List<byte> request = new List<byte>();
            Stopwatch silence = Stopwatch.StartNew();
            while (!this.stopping)
            {
                int available = this.port.BytesToRead;
                if (available > 0)
                {
                    byte[] buffer = new byte[available];
                    request.AddRange(buffer.Take(this.port.Read(buffer, 0, available)));
                    silence.Restart();
                }
                else if (request.Count > 0 && silence.ElapsedMilliseconds >= 10)
                {
                    this.answer(request.ToArray());
                    request.Clear();
                }
                else
                {
                    Thread.Sleep(1);
                }
            }
        }

        private void answer(byte[] request)
        {
            Slave slave;
            int length = request.Length - 2;
            if (length < 2 || Crc(request, length) != (request[length] | (request[length + 1] << 8)) || !this.slaves.TryGetValue(request[0], out slave))
            {
                return;
            }

            List<byte> reply = new List<byte> { request[0] };
            reply.AddRange(slave.Handle(request[1], request.Skip(2).Take(length - 2).ToArray()));
            ushort crc = Crc(reply.ToArray(), reply.Count);
            reply.Add((byte)crc);
            reply.Add((byte)(crc >> 8));
            this.port.Write(reply.ToArray(), 0, reply.Count);
        }

        private static ushort Crc(byte[] frame, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc = (ushort)((crc >> 8) ^ CrcTable[(crc ^ frame[i]) & 0xFF]);
            }

            return crc;
        }

        private static ushort CrcOfByte(int value)
        {
            for (int bit = 0; bit < 8; bit++)
            {
                value = (value & 1) == 1 ? (value >> 1) ^ 0xA001 : value >> 1;
            }

            return (ushort)value;
        }
    }
}
