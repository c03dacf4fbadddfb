/*
 * Holds one register variable's address, value type, limits, scaling factor and units, and derives
 * display and address values from them. RegisterAddressProperty parses the whole hex address
 * string into a number and throws if it can't. ToolTipString builds hover text that shows the raw
 * register address for ordinary variables and a computed EEPROM address for factory variables.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;
using System.Diagnostics.Contracts;
using ModbusSolution.CrosscuttingConcerns;

namespace ModbusSolution.Model.VariableModel
{
	/// <summary>
	/// Describes the modbus variables and all their behavior.
	/// </summary>
	public class Variable
	{

		public string RegisterAddress;
		public float CountOfRegisters;
		public byte ValueOffSet;
		public string Type;
		public string EnumType;
		public string MaxValue;
		public string MinValue;
		public string WriteOnlyWith;

		public Variable()
		{
			// A new variable starts unscaled (factor "1") and not marked as a factory variable.
			this.Factor = "1";
			this.IsFactoryVariable = false;

		}

		public bool IsFactoryVariable { get; set; }

		private string EepromAddress
		{
			get
			{
				string toReturn = "No eeprom address for this variable. Correct specification";
				if (this.IsFactoryVariable)
				{
					int register;
					// Drops the first character and parses the rest as hex. If parsing fails,
					// register stays 0 and yields "0x00". For example, a remainder of "0A" gives 10.
					int.TryParse(this.RegisterAddress.Remove(0, 1), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out register);

					// Register words hold two bytes, so the address is doubled. With register 10,
					// offset 2 gives 0x14 and offset 1 gives 0x15. A Byte with any other offset
					// keeps the fallback message.
					if (this.TypeInfo == ModbusType.Byte)
					{
						if (this.ValueOffSet == 2)
						{
							toReturn = $"0x{register * 2:X2}";
						}
						else if (this.ValueOffSet == 1)
						{
							toReturn = $"0x{register * 2 + 1:X2}";
						}
					}
					else
					{
						// Non-byte types always start at the even byte, so register 10 gives 0x14. X2
						// pads to at least two digits.
						toReturn = $"0x{register * 2:X2}";
					}
				}
				return toReturn;
			}
		}

		public ModbusType TypeInfo { get; set; }

		public Enumeration EnumTypeInfo { get; set; }

		public bool IsReadOnly { get; set; }

		public bool IsValueRecorded { get; set; }

		public string Factor { get; set; }

		public string Name { get; set; }

		public object Value { get; set; }

		public object MaxValueInfo { get; set; }

		public object MinValueInfo { get; set; }

		public string Units { get; set; }

		public string FlowUnitsM370 { get; set; }

		public string NominalDiameterM370 { get; set; }

		public string ToolTipString
		{
			get
			{
				string toreturn;
				// Only Enum and FloatToByte variables add their enumeration type to the text.
				if (this.TypeInfo == ModbusType.Enum || this.TypeInfo == ModbusType.FloatToByte)
				{
					toreturn = this.IsFactoryVariable ? $"{this.Name}\nEeprom address: {this.EepromAddress}. Type: {this.TypeInfo}. Enum type: {this.EnumTypeInfo}." 
						: $"{this.Name}\nAddress: {this.RegisterAddress}. Type: {this.TypeInfo}. Enum type: {this.EnumTypeInfo}.";
				}
				else
				{
					toreturn = this.IsFactoryVariable ? $"{this.Name}\nEeprom address: {this.EepromAddress}. Type: {this.TypeInfo}"
						: $"{this.Name}\nAddress: {this.RegisterAddress}. Type: {this.TypeInfo}";
				}
				return toreturn;
			}
		}

		public ushort RegisterAddressProperty
		{
			get
			{
				ushort result;
				// Unlike EepromAddress, the whole string is parsed as hex, so "1A" gives 26. Text
				// that is not hex, or a value above 0xFFFF, raises ModelException.
				if (!ushort.TryParse(this.RegisterAddress, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result))
				{
					throw new ModelException(string.Format(Localization.strErrorParsingRegisterAddress, this.RegisterAddress));
				}
				return result;
			}
		}

	}
}
