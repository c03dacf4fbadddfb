/*
 * Sends a Modbus command and fills its ResponseData with the reply.
 */
namespace ModbusSolution.HardwareAccess.Modbus
{
    public interface ICommandSenderModbus
    {
        void Send(IModbusCommand command);
    }
}
