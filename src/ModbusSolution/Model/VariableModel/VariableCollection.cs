/*
 * Holds a named list of Variable objects. XML serialization writes the list as a Variables element
 * with one Variable element per item.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics.Contracts;
using ModbusSolution.CrosscuttingConcerns;

namespace ModbusSolution.Model.VariableModel
{
	/// <summary>
	/// Gets a IList of Variables.
	/// </summary>
	public class VariableCollection
	{
		// fields
		private readonly List<Variable> variables;

		public VariableCollection()
		{
			this.variables = new List<Variable>();
		}

		// properties
		public string Name { get; set; }

		[XmlArray("Variables")]
		[XmlArrayItem("Variable")]
		public List<Variable> Variables
		{
			get
			{
				// The list is created once in the constructor and exposed only through a getter.
				// Callers change this same list rather than replace it.
				return this.variables;
			}
		}
	}
}
