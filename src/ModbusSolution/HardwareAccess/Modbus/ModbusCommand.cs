/*
 * A Modbus request: function, first register, register count and slave address, with the bytes to
 * write for functions 6 and 16. The sender fills ResponseData with the reply.
 */
using System.Collections.Generic;

namespace ModbusSolution.HardwareAccess.Modbus
{
    /// <summary>
    /// Holds one Modbus request and, once sent, its reply bytes; every property is set only by the
    /// constructors. The sender reads Function, addresses, count and Data to build the frame, then
    /// fills ResponseData. Mode only labels why the command is sent and is not part of
    /// IModbusCommand.
    /// </summary>
    public class ModbusCommand : IModbusCommand
    {
        /// <summary>
        /// Passes an empty Data array for reads, so Data is never null through this constructor.
        /// </summary>
        public ModbusCommand(byte function, CommandSendingMode mode, ushort registerStartAddress, byte countOfRegisters, byte slaveAddress)
            : this(function, mode, registerStartAddress, countOfRegisters, slaveAddress, new byte[0])
        {
        }

        /// <summary>
        /// Stores the caller's data array by reference, so later changes to that array show through
        /// Data.
        /// </summary>
        public ModbusCommand(byte function, CommandSendingMode mode, ushort registerStartAddress, byte countOfRegisters, byte slaveAddress, byte[] data)
        {
            this.Function = function;
            this.Mode = mode;
            this.RegisterStartAddress = registerStartAddress;
            this.CountOfRegisters = countOfRegisters;
            this.SlaveAddress = slaveAddress;
            this.Data = data;
            // Each command gets its own empty list, which the sender clears and refills.
            this.ResponseData = new List<byte>();
        }

        public byte Function { get; private set; }

        public CommandSendingMode Mode { get; private set; }

        public ushort RegisterStartAddress { get; private set; }

        public byte CountOfRegisters { get; private set; }

        public byte SlaveAddress { get; private set; }

        public byte[] Data { get; private set; }

        public List<byte> ResponseData { get; private set; }
    }
}
