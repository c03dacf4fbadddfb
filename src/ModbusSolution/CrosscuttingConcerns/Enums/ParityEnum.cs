/*
 * The parities a search may try on the serial line.
 */
namespace ModbusSolution.CrosscuttingConcerns.Enums
{
    public enum ParityEnum
    {
        NONE,
        EVEN,
        ODD
    }
}
