/*
 * The exchange speeds for which VariableHelper.CalculateTotalDelay knows the pause between frames.
 */
namespace ModbusSolution.CrosscuttingConcerns.Enums
{
    public enum ExchangeSpeed
    {
        B_1200,
        B_2400,
        B_4800,
        B_9600,
        B_19200,
        B_38400
    }
}
