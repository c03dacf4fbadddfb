/*
 * The Modbus RTU master's line layer over a SerialPort that the caller has opened and configured.
 * A frame is slave address, function, payload and CRC-16 (polynomial 0xA001, low byte first).
 * After a request it waits TotalDelay, then reads the reply to its expected length within the
 * port's ReadTimeout. No reply, a reply from another slave or to another function, a bad CRC and
 * an exception reply throw HardwareException; a failure of the port itself also sets Data[true].
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Gets.CrosscuttingConcerns;
using ModbusSolution.CrosscuttingConcerns;

namespace ModbusSolution.HardwareAccess.Modbus
{
    public class FrameTransmitterModbus : IFrameTransmitterModbus
    {
        private readonly SerialPort serialPort;
        private readonly ILogger logger;

        /// <summary>
        /// True for the search's frame transmitter: while it probes addresses, silence is an
        /// answer, so its failed exchanges are not logged.
        /// </summary>
        private readonly bool isSearching;

        public FrameTransmitterModbus(SerialPort serialPort, bool isSearching, ILogger logger)
        {
            this.serialPort = serialPort;
            this.isSearching = isSearching;
            this.logger = logger;
        }

        public uint TotalDelay { get; set; }

        public byte[] Exchange(byte slaveAddress, byte function, byte[] payload, int payloadLength)
        {
            byte[] request = AppendCrc(new byte[] { slaveAddress, function }.Concat(payload).ToArray());

            try
            {
                // A late reply to an earlier request must not be taken for this one.
                this.serialPort.DiscardInBuffer();
                this.serialPort.Write(request, 0, request.Length);
                Thread.Sleep((int)this.TotalDelay);

                Stopwatch watch = Stopwatch.StartNew();
                byte[] head = this.read(2, watch);
                if (head[0] != slaveAddress)
                {
                    throw new HardwareException(string.Format("Ответ пришёл от устройства {0}, а не от {1}", head[0], slaveAddress));
                }

                // An exception reply carries the function with its high bit set and one code byte.
                bool isException = head[1] == (function | 0x80);
                if (!isException && head[1] != function)
                {
                    throw new HardwareException(string.Format("Устройство {0} ответило на функцию {1} вместо {2}", slaveAddress, head[1], function));
                }

                byte[] reply = head.Concat(this.read((isException ? 1 : payloadLength) + 2, watch)).ToArray();
                byte[] body = reply.Take(reply.Length - 2).ToArray();
                if (!AppendCrc(body).SequenceEqual(reply))
                {
                    throw new HardwareException(string.Format("Неверная контрольная сумма ответа устройства {0}", slaveAddress));
                }

                if (isException)
                {
                    throw new HardwareException(string.Format("Устройство {0} отклонило функцию {1}: код исключения {2}", slaveAddress, function, body[2]));
                }

                return body.Skip(2).ToArray();
            }
            catch (TimeoutException)
            {
                throw this.fail(new HardwareException(string.Format("Нет ответа от устройства {0}", slaveAddress)));
            }
            catch (HardwareException ex)
            {
                throw this.fail(ex);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is IOException || ex is UnauthorizedAccessException)
            {
                HardwareException portException = new HardwareException(string.Format("Ошибка порта {0}: {1}", this.serialPort.PortName, ex.Message));
                portException.Data[true] = true;
                throw this.fail(portException);
            }
        }

        /// <summary>
        /// Gives the frame followed by its CRC-16, low byte first.
        /// </summary>
        private static byte[] AppendCrc(byte[] frame)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in frame)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }

            return frame.Concat(new byte[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        /// <summary>
        /// Reads count bytes; the whole reply must come within the port's ReadTimeout (when it has
        /// one), counted by watch.
        /// </summary>
        private byte[] read(int count, Stopwatch watch)
        {
            byte[] buffer = new byte[count];
            int received = 0;
            while (received < count)
            {
                if (this.serialPort.ReadTimeout >= 0 && watch.ElapsedMilliseconds > this.serialPort.ReadTimeout)
                {
                    throw new TimeoutException();
                }

                received += this.serialPort.Read(buffer, received, count - received);
            }

            return buffer;
        }

        private HardwareException fail(HardwareException ex)
        {
            if (!this.isSearching)
            {
                this.logger.Error(ex.Message);
            }

            return ex;
        }
    }
}
