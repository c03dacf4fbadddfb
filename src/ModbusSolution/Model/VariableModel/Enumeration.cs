/*
 * A named list of enumeration items that an Enum or FloatToByte variable takes its values from;
 * read from the specification data files.
 */
using System.Collections.Generic;

namespace ModbusSolution.Model.VariableModel
{
    public class Enumeration
    {
        public Enumeration()
        {
            this.EnumItems = new List<EnumItem>();
        }

        public string Name { get; set; }

        public List<EnumItem> EnumItems { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
