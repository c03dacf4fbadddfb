/*
 * Stand-in for the maker's outside library, which can't be had: the speeds of a serial line that
 * a search may try.
 */
namespace Gets.Hardware.Ports.Serial
{
    public enum BaudRate
    {
        Baud300,
        Baud600,
        Baud1200,
        Baud2400,
        Baud4800,
        Baud9600,
        Baud14400,
        Baud19200,
        Baud38400,
        Baud57600,
        Baud115200
    }
}
