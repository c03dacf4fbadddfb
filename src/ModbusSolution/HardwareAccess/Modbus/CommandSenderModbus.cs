/*
 * Turns a Modbus command into the payload of its request (functions 3, 4, 6 and 16), exchanges it
 * through the frame transmitter while holding the resource lock, and puts the reply's data bytes
 * into the command's ResponseData.
 */
using System.Linq;
using Gets.CrosscuttingConcerns;
using ModbusSolution.CrosscuttingConcerns;

namespace ModbusSolution.HardwareAccess.Modbus
{
    public class CommandSenderModbus : ICommandSenderModbus
    {
        private readonly IFrameTransmitterModbus frameTransmitterModbus;
        private readonly Resource resource;

        public CommandSenderModbus(IFrameTransmitterModbus frameTransmitterModbus, Resource resource)
        {
            this.frameTransmitterModbus = frameTransmitterModbus;
            this.resource = resource;
        }

        /// <summary>
        /// Reads (3, 4) leave the register bytes in ResponseData, exactly CountOfRegisters × 2;
        /// writes leave the echoed address and value or count. Function 6 writes the first two data
        /// bytes, function 16 takes its register and byte counts from the data.
        /// </summary>
        public void Send(IModbusCommand command)
        {
            byte high = (byte)(command.RegisterStartAddress >> 8);
            byte low = (byte)command.RegisterStartAddress;
            byte[] payload;
            int replyLength = 4;

            switch (command.Function)
            {
                case 3:
                case 4:
                    payload = new byte[] { high, low, 0, command.CountOfRegisters };
                    replyLength = 1 + (command.CountOfRegisters * 2);
                    break;
                case 6:
                    payload = new byte[] { high, low, command.Data[0], command.Data[1] };
                    break;
                case 16:
                    int count = command.Data.Length / 2;
                    payload = new byte[] { high, low, (byte)(count >> 8), (byte)count, (byte)command.Data.Length }.Concat(command.Data).ToArray();
                    break;
                default:
                    throw new HardwareException(string.Format("Функция Modbus {0} не поддерживается", command.Function));
            }

            byte[] reply;
            this.resource.Enter();
            try
            {
                reply = this.frameTransmitterModbus.Exchange(command.SlaveAddress, command.Function, payload, replyLength);
            }
            finally
            {
                this.resource.Exit();
            }

            command.ResponseData.Clear();
            // A read reply starts with its byte count, which is not register data.
            command.ResponseData.AddRange(command.Function == 3 || command.Function == 4 ? reply.Skip(1) : reply);
        }
    }
}
