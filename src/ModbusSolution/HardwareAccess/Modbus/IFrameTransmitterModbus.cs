/*
 * Exchanges one Modbus RTU frame with a slave on the serial line.
 */
namespace ModbusSolution.HardwareAccess.Modbus
{
    public interface IFrameTransmitterModbus
    {
        /// <summary>
        /// The pause, in milliseconds, between sending a request and reading its reply.
        /// </summary>
        uint TotalDelay { get; set; }

        /// <summary>
        /// Sends slave address, function, payload and CRC, and returns the payloadLength bytes
        /// that follow the function code in the reply.
        /// </summary>
        byte[] Exchange(byte slaveAddress, byte function, byte[] payload, int payloadLength);
    }
}
