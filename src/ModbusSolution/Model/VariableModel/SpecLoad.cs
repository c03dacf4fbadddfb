/*
 * Loads, on first use, the specification tables of every device family from the XML data files
 * beside the assembly (Spec/<family>.Variables.xml and Spec/<family>.Enumerations.xml) and holds
 * them, indexed by DeviceModel.GetNumOfEnum. The lists and variables are shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ModbusSolution.Model.VariableModel
{
    public static class SpecLoad
    {
        public static readonly List<List<Variable>> Variables = new List<List<Variable>>();

        public static readonly List<List<Enumeration>> Enumerations = new List<List<Enumeration>>();

        static SpecLoad()
        {
            string folder = Path.Combine(Path.GetDirectoryName(typeof(SpecLoad).Assembly.Location), "Spec");

            foreach (DeviceModel.Model model in Enum.GetValues(typeof(DeviceModel.Model)))
            {
                VariableCollection collection = (VariableCollection)Read(typeof(VariableCollection), Path.Combine(folder, model + ".Variables.xml"));
                Variables.Insert(DeviceModel.GetNumOfEnum(model), collection.Variables);
                Enumerations.Insert(DeviceModel.GetNumOfEnum(model), (List<Enumeration>)Read(typeof(List<Enumeration>), Path.Combine(folder, model + ".Enumerations.xml")));
            }
        }

        private static object Read(Type type, string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }
    }
}
