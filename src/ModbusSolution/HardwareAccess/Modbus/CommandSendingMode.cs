/*
 * Labels a Modbus command by what it is sent for: a single read or write, a model probe, or one
 * block of the transmitter's block table (Transmitter.FillDictionary). A mode changes no byte of
 * the frame.
 */
namespace ModbusSolution.HardwareAccess.Modbus
{
    public enum CommandSendingMode
    {
        None = 0,
        Easy = 1,
        Reverse = 2,
        Write = 3,
        ReadInputRegisters = 4,
        Mode0013 = 5,
        Mode0000 = 6,
        Mode0001 = 7,
        Mode0002 = 8,
        Mode0003 = 9,
        Mode0004 = 10,
        Mode0005 = 11,
        Mode0006 = 12,
        Mode0007 = 13,
        Mode0008 = 14,
        Mode0009 = 15,
        Mode000A = 16,
        Mode000B = 17,
        Mode000C = 18,
        Mode000D = 19,
        Mode000E = 20,
        Mode000F = 21,
        Mode0010 = 22,
        Mode0011 = 23,
        Mode0012 = 24,
        Mode0014 = 25,
        Mode0015 = 26,
        Mode0016 = 27,
        Mode0017 = 28,
        Mode0018 = 29,
        Mode0019 = 30,
        Mode001A = 31,
        Mode001B = 32,
        ModePress = 33,
        Mode001C = 34,
        Mode001D = 35
    }
}
