/*
 * One Modbus request to one slave and, once sent, the data bytes of its reply.
 */
using System.Collections.Generic;

namespace ModbusSolution.HardwareAccess.Modbus
{
    public interface IModbusCommand
    {
        byte Function { get; }

        byte SlaveAddress { get; }

        ushort RegisterStartAddress { get; }

        byte CountOfRegisters { get; }

        /// <summary>
        /// The register bytes to write, high byte of each register first; empty for reads.
        /// </summary>
        byte[] Data { get; }

        /// <summary>
        /// The reply's data bytes in wire order, high byte of each register first.
        /// </summary>
        List<byte> ResponseData { get; }
    }
}
