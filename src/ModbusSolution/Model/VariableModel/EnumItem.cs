/*
 * One named value of an enumeration: the number a register holds and the name shown for it.
 */
namespace ModbusSolution.Model.VariableModel
{
    public class EnumItem
    {
        public string Name { get; set; }

        public bool IsDecimal { get; set; }

        public uint EnumValue { get; set; }
    }
}
