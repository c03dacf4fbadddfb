/*
 * Converts between the raw register bytes of a meter and typed .NET values, with no state of its
 * own. FindVariableValue and FindFactoryVariableValue cut one variable's bytes out of a response
 * buffer. The first works by register address and the second from the start of the buffer, and
 * both call getPartiallyByteValue or factoryGetPartiallyByteValue for half-register,
 * quarter-register and single-bit variables. BytesToValue turns those bytes into a typed value,
 * and ValueToBytes produces bytes for writing by undoing the same steps in reverse order, both
 * through SwapBytes for four-byte word orders. The write*InRegister helpers patch a byte, nibble
 * or bit into an outgoing buffer, using the same offset numbering as the partial-byte readers. The
 * remaining methods parse type names, decode error and warning flag bytes, look up enumerations
 * and check entered values against a variable's range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Diagnostics.Contracts;

using ModbusSolution.CrosscuttingConcerns;
using ModbusSolution.CrosscuttingConcerns.Enums;

namespace ModbusSolution.Model.VariableModel
{
  public static class VariableHelper
  {
    /// <summary>
    /// Обрезает весь массив в зависимости от указанной в переменной длины
    /// </summary>
    /// <param name="variable"></param>
    /// <param name="variableValues"></param>
    /// <returns></returns>
    public static byte[] FindVariableValue(Variable variable, byte[] variableValues)
    {
      Contract.Requires<ArgumentNullException>(variableValues != null, "variableValues shouldn't be null");
      Contract.Requires<ArgumentNullException>(variable != null, "variable shouldn't be null");
      // Byte offsets into variableValues are RegisterAddressProperty * 2, at two bytes per
      // register; e.g. address 3 starts at byte 6, so a two-register variable there spans bytes 6
      // to 9.
      Contract.Requires<ArgumentException>((variable.RegisterAddressProperty - 1 + Math.Ceiling(variable.CountOfRegisters))*2 < variableValues.Length, "(RegisterAddress + CountOfRegisters) out of range variableValues []");
      // The fractional part of CountOfRegisters selects the sub-register width that
      // getPartiallyByteValue extracts: 0.5 is one byte, 0.25 a four-bit nibble and 0.1 a single
      // bit; 0 means whole registers only.
      Contract.Requires<ArgumentException>(variable.CountOfRegisters % 1 == 0.5f || variable.CountOfRegisters % 1 == 0.25f || variable.CountOfRegisters % 1 == 0.1f || variable.CountOfRegisters % 1 == 0, "variable.CountOfRegisters % 1 must be 0.5, 0.25, 0.1 or 0");
      
      byte[] result;
      // Whole registers are copied verbatim, e.g. count 2 at address 3 copies bytes 6 to 9 into a
      // four-byte result.
      if (variable.CountOfRegisters % 1 == 0)
      {
        int length = (int)(variable.CountOfRegisters * 2);
        result = new byte[length];
        for (byte i = 0; i < length; i++)
        {
          result[i] = variableValues[variable.RegisterAddressProperty * 2 + i];
        }
      }
      else if (variable.CountOfRegisters >= 1)
      {
        // Whole registers plus a fraction give a result one register longer than the whole part,
        // with a leading zero byte. E.g. count 1.5 at address 2 gives length 4: result[0] = 0,
        // result[1..3] = bytes 4 to 6, and then the last byte is replaced by the partial value.
        int length = (int)((Math.Floor(variable.CountOfRegisters)) * 2 + 2);
        result = new byte[length];
        result[0] = 0;
        for (byte i = 1; i < length; i++)
        {
          result[i] = variableValues[variable.RegisterAddressProperty * 2 + i - 1];
        }
        // This overwrites the byte the loop copied last, so a quarter-register variable keeps only
        // the low nibble of the register that follows the whole ones.
        result[length - 1] = getPartiallyByteValue(variable, variableValues);
      }
      else
      {
        // Below one register, the result is a single byte holding the selected byte, nibble or
        // bit, right-aligned.
        result = new byte[1];
        result[0] = getPartiallyByteValue(variable, variableValues);
      }

      return result;
    }
    /// <summary>
    /// Applies the same cutting rules as FindVariableValue, but bytes are taken from index 0 of
    /// responseData and RegisterAddressProperty is ignored. No length contract is checked here, so
    /// a short buffer fails with IndexOutOfRangeException.
    /// </summary>
    public static byte[] FindFactoryVariableValue(Variable variable, byte[] responseData)
    {
      Contract.Requires<ArgumentNullException>(responseData != null, "variableValues shouldn't be null");
      Contract.Requires<ArgumentNullException>(variable != null, "variable shouldn't be null");
      Contract.Requires<ArgumentException>(variable.CountOfRegisters % 1 == 0.5f || variable.CountOfRegisters % 1 == 0.25f || variable.CountOfRegisters % 1 == 0.1f || variable.CountOfRegisters % 1 == 0, "variable.CountOfRegisters % 1 must be 0.5, 0.25, 0.1 or 0");

      byte[] result;
      // Whole registers are copied from the start of responseData.
      if (variable.CountOfRegisters % 1 == 0)
      {
        int length = (int)(variable.CountOfRegisters * 2);
        result = new byte[length];
        for (byte i = 0; i < length; i++)
        {
          result[i] = responseData[i];
        }
      }
      else if (variable.CountOfRegisters >= 1)
      {
        int length = (int)((Math.Floor(variable.CountOfRegisters)) * 2 + 2);
        result = new byte[length];
        result[0] = 0;
        for (byte i = 1; i < length; i++)
        {
          // Count 1.5 copies data[0..2] after the zero byte, and the last slot is then overwritten
          // below.
          result[i] = responseData[i - 1];
        }
        result[length - 1] = factoryGetPartiallyByteValue(variable, responseData);
      }
      else
      {
        result = new byte[1];
        result[0] = factoryGetPartiallyByteValue(variable, responseData);
      }

      return result;
    }
    /// <summary>
    /// Преобразует массив байт в формат внутренней переменной в зависимости от параметра формата данных в описании переменной
    /// </summary>
    /// <param name="value"></param>
    /// <param name="variable"></param>
    /// <param name="floatFormat"></param>
    /// <returns></returns>
    public static object BytesToValue(byte[] value, Variable variable, string floatFormat)
    {
      Contract.Requires<ArgumentException>(floatFormat == "0,1,2,3" || floatFormat == "2,3,0,1" || floatFormat == "1,0,3,2" || floatFormat == "3,2,1,0", "Invalid float format");
      Contract.Requires<ArgumentNullException>(value != null, "value shouldn't be null");
      Contract.Requires<ArgumentNullException>(variable != null, "variable shouldn't be null");
      
      object result;
      try
      {
        // Register bytes arrive most significant first; reversing the whole buffer gives the order
        // BitConverter reads on a little-endian host. The reversal is in place, so the caller's
        // array is changed. Factory variables and Enum values skip it, and ValueToBytes applies
        // the same reversal as its last step.
        if (!variable.IsFactoryVariable)
        {
          if (variable.TypeInfo != ModbusType.Enum)
          {
            Array.Reverse(value);
          }
        }

        switch (variable.TypeInfo)
        {
          case ModbusType.Enum:
            // Enum bytes are never reversed, so one-register enums are read by BitConverter in
            // buffer order, and two-register enums go straight to SwapBytes.
            if (variable.CountOfRegisters <= 0.5)
            {
              // Convert.ToByte rounds the scaled float to the nearest integer and throws
              // OverflowException outside 0..255. That exception is not an ArgumentException, so
              // it leaves this method unwrapped.
              result = Convert.ToByte(value[0] * float.Parse(variable.Factor, new CultureInfo("en-US", false)));
            }
            else if (variable.CountOfRegisters == 1)
            {
              result = Convert.ToUInt16(BitConverter.ToUInt16(value, 0) * float.Parse(variable.Factor, new CultureInfo("en-US", false)));
            }
            else if (variable.CountOfRegisters == 2)
            {
              result = GetUintValueBasedOnFloatFormat(value, variable, floatFormat);
            }
            else
            {
              // This is thrown as ArgumentException so that the catch below rethrows it as a
              // ModelException with the same message.
              throw new ArgumentException(String.Format("Количество регистров: {0} переменной '{1}' типа Enum не поддерживается. Обратитесь к разработчикам", variable.CountOfRegisters.ToString(), variable.Name));
            }
            break;
          case ModbusType.UInt:
            // The four reversed bytes are reordered by floatFormat, read as a uint and multiplied
            // by Factor rounded to a whole number.
            result = GetUintValueBasedOnFloatFormat(value, variable, floatFormat);
            break;
          case ModbusType.SameAsUInt:
            // No word reordering is applied here: the reversed four bytes are read directly.
            // Factor is rounded to a whole uint before multiplying, e.g. "2.5" becomes 2 (round
            // half to even) and "0.5" or less becomes 0.
            result = BitConverter.ToUInt32(value, 0) * Convert.ToUInt32(float.Parse(variable.Factor, new CultureInfo("en-US", false)));
            break;
          case ModbusType.UShort:
            // Factor is always parsed with en-US culture, so it must use a dot as the decimal
            // separator, e.g. "0.01". The scaled result is rounded to a ushort.
            result = Convert.ToUInt16(BitConverter.ToUInt16(value, 0) * float.Parse(variable.Factor, new CultureInfo("en-US", false)));
            break;
          case ModbusType.UShortWithSign:
            // Factor here is an integer threshold, not a multiplier: a raw value above it encodes
            // a negative number as factor minus raw. E.g. with factor "100", raw 150 gives -50 and
            // raw 80 gives 80. Raw values above 32767 make Convert.ToInt16 throw OverflowException
            // before the comparison.
            result = Convert.ToInt16(BitConverter.ToUInt16(value, 0)) > short.Parse(variable.Factor, new CultureInfo("en-US", false)) ? Convert.ToInt16(Int16.Parse(variable.Factor, new CultureInfo("en-US", false)) - Convert.ToUInt16(BitConverter.ToUInt16(value, 0))) : Convert.ToInt16(BitConverter.ToUInt16(value, 0));
            break;
          case ModbusType.UShortToFloat:
            result = Convert.ToSingle(BitConverter.ToUInt16(value, 0) * float.Parse(variable.Factor, new CultureInfo("en-US", false)));
            // Raw 1234 with factor "0.01" gives 12.34; rounding to four decimals removes the float
            // error from the multiplication.
            result = Convert.ToSingle(Math.Round((Single)result, 4));
            break;
          case ModbusType.UShortToFloatBasedOnNomDiameter:
            // The scaling comes from NDiameter, using the variable's NominalDiameterM370 and
            // FlowUnitsM370 instead of Factor; the result is rounded to nine decimals.
            result = Convert.ToSingle(NDiameter.ConversionFactorUshortToFloat(variable.NominalDiameterM370, variable.FlowUnitsM370, Convert.ToSingle(BitConverter.ToUInt16(value, 0))));
            result = Convert.ToSingle(Math.Round((Single)result, 9));
            break;
          case ModbusType.String:
            // Encoding.Default is the system ANSI code page, so the text depends on machine
            // settings. For non-factory variables the bytes were reversed above, and ValueToBytes
            // reverses again after encoding.
            result = Encoding.Default.GetString(value);
            break;
          case ModbusType.Byte:
            result = Convert.ToByte(value[0] * float.Parse(variable.Factor, new CultureInfo("en-US", false)));
            break;
          case ModbusType.ByteToFloat:
            result = Convert.ToSingle(value[0] * float.Parse(variable.Factor, new CultureInfo("en-US", false)));
            break;
          case ModbusType.Float:
            result = GetFloatValueBasedOnFloatFormat(value, variable, floatFormat);
            break;
          case ModbusType.FloatToByte:
            // The explicit cast drops the fractional part instead of rounding, e.g. 7.9 becomes 7.
            result = (Byte)GetFloatValueBasedOnFloatFormat(value, variable, floatFormat);
            break;
          case ModbusType.FloatToUint:
            // Convert.ToUInt32 rounds half to even and throws OverflowException when the float
            // rounds below zero.
            result = Convert.ToUInt32(GetFloatValueBasedOnFloatFormat(value, variable, floatFormat));
            break;
          default:
            throw new ArgumentException(String.Format(Localization.strUnknownType, variable.TypeInfo));
        }
      }
      catch (ArgumentException e)
      {
        // Only ArgumentException and its subclasses become ModelException, carrying just the
        // message; this includes the ArgumentNullException from a null Factor. FormatException
        // from parsing and OverflowException from conversion propagate as they are.
        throw new ModelException(e.Message);
      }

      return result;
    }
    /// <summary>
    /// Matches a type name case-insensitively after lowering it with the current culture. Unknown
    /// names return false but still set type to ModbusType.String, so callers must check the return
    /// value. A null name throws NullReferenceException from ToLower.
    /// </summary>
    public static bool TryParseModbusType(string inputType, out ModbusType type)
    {
      bool result = true;
      inputType = inputType.ToLower();

      switch (inputType)
      {
        case "enum":
          type = ModbusType.Enum;
          break;
        case "ushort":
          type = ModbusType.UShort;
          break;
        case "uint":
          type = ModbusType.UInt;
          break;
        case "sameasuint":
          type = ModbusType.SameAsUInt;
          break;
        case "ushortwithsign":
          type = ModbusType.UShortWithSign;
          break;
        case "ushorttofloat":
          type = ModbusType.UShortToFloat;
          break;
        case "byte":
          type = ModbusType.Byte;
          break;
        case "bytetofloat":
          type = ModbusType.ByteToFloat;
          break;
        case "float":
          type = ModbusType.Float;
          break;
        case "floattobyte":
          type = ModbusType.FloatToByte;
          break;
        case "floattouint":
          type = ModbusType.FloatToUint;
          break;
        case "string":
          type = ModbusType.String;
          break;
        case "ushorttofloatbasedonnomdiameter":
          type = ModbusType.UShortToFloatBasedOnNomDiameter;
          break;
        default:
          type = ModbusType.String;
          result = false;
          break;
      }
      return result;
    }

    /// <summary>
    /// Преобразует объект из CurrValue в массив байт для отправки на прибор в зависимости от параметра формата данных в описании переменной
    /// </summary>
    /// <param name="value"></param>
    /// <param name="variable"></param>
    /// <param name="floatFormat"></param>
    /// <returns></returns>
    public static byte[] ValueToBytes(object value, Variable variable, string floatFormat)
    {
      // This is the inverse of BytesToValue: values are divided by Factor where BytesToValue
      // multiplies, the same floatFormat reordering is applied, and non-factory, non-Enum results
      // are reversed at the end. Writing and then reading therefore returns the original value up
      // to rounding.
      Contract.Requires<ArgumentNullException>(variable != null, "variable shouldn't be null");
      Contract.Requires<ArgumentNullException>(value != null, "value shouldn't be null");
      Contract.Requires<ArgumentException>(floatFormat == "0,1,2,3" || floatFormat == "2,3,0,1" || floatFormat == "1,0,3,2" || floatFormat == "3,2,1,0", "Invalid float format");

      byte[] result;
      try
      {
        switch (variable.TypeInfo)
        {
          case ModbusType.Enum:
            if (variable.CountOfRegisters <= 0.5)
            {
              // Enum values are written without applying Factor; Convert.ToByte rounds fractions
              // and throws OverflowException outside 0..255.
              Byte valueToConvert = Convert.ToByte(value);
              result = new Byte[] { valueToConvert };
            }
            else if (variable.CountOfRegisters == 1)
            {
              // BitConverter gives host order here, and Enum results are not reversed below, so
              // these bytes go out in that order.
              result = BitConverter.GetBytes(Convert.ToUInt16(value));
            }
            else if (variable.CountOfRegisters == 2)
            {
              result = SwapBytes(BitConverter.GetBytes(Convert.ToUInt32(value)), floatFormat);
            }
            else
            {
              throw new ArgumentException(String.Format("Количество регистров:  {0} переменной  типа Enum не поддерживается: {1}. Обратитесь к разработчикам", variable.CountOfRegisters.ToString(), variable.Name));
            }
            break;
          case ModbusType.UInt:
            // The value is converted to a uint and divided, with integer division, by Factor
            // rounded to a whole number; e.g. 1005 with factor "10" gives 100. A factor that
            // rounds to 0 makes the division throw DivideByZeroException.
            result = SwapBytes(BitConverter.GetBytes(Convert.ToUInt32(value) / Convert.ToUInt32(float.Parse(variable.Factor, new CultureInfo("en-US", false)))), floatFormat);
            break;
          case ModbusType.SameAsUInt:
            // Unlike UInt, no SwapBytes step is applied; only the final reversal below applies,
            // which mirrors how BytesToValue reads SameAsUInt.
            result = BitConverter.GetBytes(Convert.ToUInt32(value) / Convert.ToUInt32(float.Parse(variable.Factor, new CultureInfo("en-US", false))));
            break;
          case ModbusType.UShort:
            // The value is rounded to a ushort before dividing, and the quotient is rounded again;
            // e.g. 250 with factor "0.5" gives 500. Results outside 0..65535 throw
            // OverflowException.
            result = BitConverter.GetBytes(Convert.ToUInt16(Convert.ToUInt16(value) / float.Parse(variable.Factor, new CultureInfo("en-US", false))));
            break;
          case ModbusType.UShortWithSign:
            // A negative v is stored as |v - factor|, e.g. -50 with factor "100" becomes 150,
            // which BytesToValue reads back as 100 - 150 = -50. Non-negative values are stored as
            // they are.
            result = BitConverter.GetBytes(Convert.ToInt16(value) < 0 ? Convert.ToUInt16(Math.Abs(Convert.ToInt16(value) - short.Parse(variable.Factor, new CultureInfo("en-US", false)))) : Convert.ToUInt16(Convert.ToInt16(value)));
            break;
          case ModbusType.UShortToFloat:
            // E.g. 12.34 with factor "0.01" gives 1234 after rounding to the nearest integer.
            result = BitConverter.GetBytes(Convert.ToUInt16(Convert.ToSingle(value) / float.Parse(variable.Factor, new CultureInfo("en-US", false))));
            break;
          case ModbusType.UShortToFloatBasedOnNomDiameter:
            // Uses NDiameter's float-to-ushort conversion with the same diameter and flow-unit
            // fields as the read path; Factor is not used.
            result = BitConverter.GetBytes(Convert.ToUInt16(NDiameter.ConversionFactorFloatToUshort(variable.NominalDiameterM370, variable.FlowUnitsM370, Convert.ToSingle(value))));
            break;
          case ModbusType.String:
            string strValue = value.ToString();
            result = Encoding.Default.GetBytes(strValue);

            List<byte> msg = result.ToList();
            if (msg.Count < variable.CountOfRegisters * 2)
            {
              // Shorter strings are padded with spaces (byte 32) to CountOfRegisters * 2 bytes,
              // e.g. "AB" for 3 registers gains four spaces. Longer strings are sent at full
              // length without truncation.
              msg.AddRange(Enumerable.Repeat((byte)32, (((int)(variable.CountOfRegisters * 2)) - msg.Count)));
              result = msg.ToArray();
            }
            break;
          case ModbusType.Byte:
            // Divides by Factor and rounds to the nearest byte, e.g. 10 with factor "0.5" gives
            // 20.
            result = new byte[] { Convert.ToByte(Convert.ToByte(value) / float.Parse(variable.Factor, new CultureInfo("en-US", false))) };
            break;
          case ModbusType.ByteToFloat:
            // Divides by Factor and rounds to the nearest byte, e.g. 5.0 with factor "0.5" gives
            // 10.
            result = new byte[] { Convert.ToByte(Convert.ToSingle(value) / float.Parse(variable.Factor, new CultureInfo("en-US", false))) };
            break;
          case ModbusType.Float:
          case ModbusType.FloatToByte:
            // Float and FloatToByte share this path. After dividing by Factor, factory variables
            // keep BitConverter's host order and all others get the floatFormat reordering.
            Single floatValue = Convert.ToSingle(value) / float.Parse(variable.Factor, new CultureInfo("en-US", false));
            if (variable.IsFactoryVariable)
            {
              result = BitConverter.GetBytes(floatValue);
            }
            else
            {
              result = SwapBytes(BitConverter.GetBytes(floatValue), floatFormat);
            }
            break;
          case ModbusType.FloatToUint:
            // The value is rounded to a whole uint and sent as a float holding that whole number,
            // without Factor, e.g. 7.6 is sent as 8.0f.
            result = SwapBytes(BitConverter.GetBytes(Convert.ToSingle(Convert.ToUInt32(value))), floatFormat);
            break;
          default:
            throw new ArgumentException("Неизвестный тип переменной");
        }

        // This final reversal puts non-factory, non-Enum bytes back into wire order, mirroring the
        // reversal at the start of BytesToValue.
        if (!variable.IsFactoryVariable)
        {
          if (variable.TypeInfo != ModbusType.Enum)
          {
            Array.Reverse(result);
          }
        }
      }
      catch (ArgumentException e)
      {
        // Wraps errors the same way as BytesToValue: only ArgumentException and its subclasses
        // become ModelException.
        throw new ModelException(e.Message);
      }

      return result;
    }

    /// <summary>
    /// Получает часть байта, длина которого меньше 1 регистра
    /// </summary>
    /// <param name="variable"></param>
    /// <param name="variableValues"></param>
    /// <returns></returns>
    private static byte getPartiallyByteValue(Variable variable, byte[] variableValues)
    {
      // ValueOffSet counts from the register's second byte (odd offset) toward its first (even
      // offset). For half registers, offsets 1 and 2 pick bytes; for quarter registers, offsets 1
      // to 4 pick nibbles; for single bits, offsets 1 to 16 pick a bit.
      byte result = 0;

      if (variable.CountOfRegisters < 1)
      {
        // Convert.ToByte rounds to the nearest integer, e.g. 0.1f * 100 gives 10. Fractions other
        // than 50, 25 and 10 leave result at 0.
        byte lengthOfPartiallyByte = Convert.ToByte(variable.CountOfRegisters * 100);
        UInt16 addressOfRegisterWithPartiallyByte = Convert.ToUInt16(variable.RegisterAddressProperty * 2);

        // For a half register, offset 1 is the register's second byte and offset 2 its first.
        if (lengthOfPartiallyByte == 50)
        {
          switch (variable.ValueOffSet)
          {
            case 1:
              result = variableValues[addressOfRegisterWithPartiallyByte + 1];
              break;
            case 2:
              result = variableValues[addressOfRegisterWithPartiallyByte + 0];
              break;
            default:
              throw new ModelException(String.Format(Localization.strWrongValueOffset, variable.ValueOffSet, variable.Name));
          }
        }
        else if (lengthOfPartiallyByte == 25)
        {
          // For a quarter register, offsets 1 and 2 are the low and high nibbles of the second
          // byte, and 3 and 4 those of the first byte.
          switch (variable.ValueOffSet)
          {
            case 1:
              result = variableValues[addressOfRegisterWithPartiallyByte + 1];
              // Shifting left by 4 drops the high nibble when the compound assignment narrows back
              // to byte, and shifting right by 4 then leaves the low nibble; e.g. 0xA7 gives 0x07.
              result <<= 4;
              result >>= 4;
              break;
            case 2:
              result = variableValues[addressOfRegisterWithPartiallyByte + 1];
              // A plain right shift keeps the high nibble, e.g. 0xA7 gives 0x0A.
              result >>= 4;
              break;
            case 3:
              result = variableValues[addressOfRegisterWithPartiallyByte + 0];
              result <<= 4;
              result >>= 4;
              break;
            case 4:
              result = variableValues[addressOfRegisterWithPartiallyByte + 0];
              result >>= 4;
              break;
            default:
              throw new ModelException(String.Format(Localization.strWrongValueOffset, variable.ValueOffSet, variable.Name));
          }
        }
        else if (lengthOfPartiallyByte == 10)
        {
          byte tempOffset = variable.ValueOffSet;
          // Shifting left by 8 - offset moves the wanted bit to bit 7 and drops the bits above it,
          // and shifting right by 7 leaves 0 or 1. E.g. offset 3 on 0x04 gives 0x04 << 5 = 0x80,
          // then 1.
          if (tempOffset >= 1 && tempOffset <= 8)
          {
            result = variableValues[addressOfRegisterWithPartiallyByte + 1];
            result <<= (8 - tempOffset);
            result >>= 7;
          }
          else if (tempOffset >= 9 && tempOffset <= 16)
          {
            result = variableValues[addressOfRegisterWithPartiallyByte + 0];
            // Offsets 9 to 16 are renumbered to 1 to 8 for the first byte, e.g. 12 becomes 4 and
            // reads bit 3.
            tempOffset -= 8;
            result <<= (8 - tempOffset);
            result >>= 7;
          }
          else
          {
            throw new ModelException(String.Format(Localization.strWrongValueOffset, variable.ValueOffSet, variable.Name));
          }
        }
      }

      else
      {
        // The partial part sits in the register right after the whole ones, e.g. address 2 with
        // count 1.5 reads byte (2 + 1) * 2 = 6. ValueOffSet is not used: a half register takes
        // that register's first byte, a quarter register the low nibble of that byte, and other
        // fractions leave 0.
        byte lengthOfPartiallyByte = Convert.ToByte((variable.CountOfRegisters % 1) * 100);
        UInt16 addressOfRegisterWithPartiallyByte = Convert.ToUInt16((variable.RegisterAddressProperty + Math.Floor(variable.CountOfRegisters)) * 2);

        if (lengthOfPartiallyByte == 50)
        {
          result = variableValues[addressOfRegisterWithPartiallyByte + 0];
        }
        else if (lengthOfPartiallyByte == 25)
        {
          result = variableValues[addressOfRegisterWithPartiallyByte + 0];
          result <<= 4;
          result >>= 4;
        }
      }

      return result;
    }

    private static byte factoryGetPartiallyByteValue(Variable variable, byte[] responseData)
    {
      // Uses the same selection rules as getPartiallyByteValue, except that registers count from
      // the start of responseData: below one register, byte 0 is the first byte and byte 1 the
      // second.
      byte result = 0;

      if (variable.CountOfRegisters < 1)
      {
        byte lengthOfPartiallyByte = Convert.ToByte(variable.CountOfRegisters * 100);

        if (lengthOfPartiallyByte == 50)
        {
          switch (variable.ValueOffSet)
          {
            case 1:
              result = responseData[1];
              break;
            case 2:
              result = responseData[0];
              break;
            default:
              throw new ModelException(String.Format(Localization.strWrongValueOffset, variable.ValueOffSet, variable.Name));
          }
        }
        else if (lengthOfPartiallyByte == 25)
        {
          switch (variable.ValueOffSet)
          {
            case 1:
              result = responseData[1];
              result <<= 4;
              result >>= 4;
              break;
            case 2:
              result = responseData[1];
              result >>= 4;
              break;
            case 3:
              result = responseData[0];
              result <<= 4;
              result >>= 4;
              break;
            case 4:
              result = responseData[0];
              result >>= 4;
              break;
            default:
              throw new ModelException(String.Format(Localization.strWrongValueOffset, variable.ValueOffSet, variable.Name));
          }
        }
        else if (lengthOfPartiallyByte == 10)
        {
          byte tempOffset = variable.ValueOffSet;
          if (tempOffset >= 1 && tempOffset <= 8)
          {
            result = responseData[1];
            result <<= (8 - tempOffset);
            result >>= 7;
          }
          else if (tempOffset >= 9 && tempOffset <= 16)
          {
            result = responseData[0];
            tempOffset -= 8;
            result <<= (8 - tempOffset);
            result >>= 7;
          }
          else
          {
            throw new ModelException(String.Format(Localization.strWrongValueOffset, variable.ValueOffSet, variable.Name));
          }
        }
      }

      else
      {
        // The partial part sits in the register right after the whole ones, e.g. count 1.5 reads
        // responseData[2], and ValueOffSet is not used.
        byte lengthOfPartiallyByte = Convert.ToByte((variable.CountOfRegisters % 1) * 100);
        UInt16 addressOfRegisterWithPartiallyByte = Convert.ToUInt16(Math.Floor(variable.CountOfRegisters) * 2);

        if (lengthOfPartiallyByte == 50)
        {
          result = responseData[addressOfRegisterWithPartiallyByte + 0];
        }
        else if (lengthOfPartiallyByte == 25)
        {
          result = responseData[addressOfRegisterWithPartiallyByte + 0];
          result <<= 4;
          result >>= 4;
        }
      }

      return result;
    }

    /// <summary>
    /// Функция расчитывает задержку между посылками и временного ожидания приема следующего байта
    /// </summary>
    /// <param name="speed"></param>
    /// <param name="additionalDelay"></param>
    /// <returns></returns>
    public static int CalculateTotalDelay(ExchangeSpeed speed, uint additionalDelay)
    {
      //additionalDelay - дополнительная задержка в секунду.
      additionalDelay /= 1000;
      // additionalDelay is divided by 1000 with integer truncation (2500 becomes 2, 999 becomes
      // 0), then each speed adds its own figure and rounds up; that sum is returned. Speeds other
      // than the six listed throw ModelException.
      switch (speed)
      {
        case ExchangeSpeed.B_1200:
          additionalDelay = (uint)Math.Ceiling(280000.0 / 1200 + additionalDelay);
          break;
        case ExchangeSpeed.B_2400:
          additionalDelay = (uint)Math.Ceiling(280000.0 / 2400 + additionalDelay);
          break;
        case ExchangeSpeed.B_4800:
          additionalDelay = (uint)Math.Ceiling(280000.0 / 4800 + additionalDelay);
          break;
        case ExchangeSpeed.B_9600:
          additionalDelay = (uint)Math.Ceiling(280000.0 / 9600 + additionalDelay);
          break;
        case ExchangeSpeed.B_19200:
          additionalDelay = (uint)Math.Ceiling(280000.0 / 19200 + additionalDelay);
          break;
        case ExchangeSpeed.B_38400:
          additionalDelay = (uint)Math.Ceiling(28000.0 / 38400 + additionalDelay);
          break;
        default:
          throw new ModelException("Unknown type of speed");
      }
      return Convert.ToInt32(additionalDelay);
    }

    /// <summary>
    /// записывает значение бита в один регистр
    /// </summary>
    /// <param name="bytesToSend"></param>
    /// <param name="numberBit"></param>
    /// <param name="valueBit"></param>
    /// <param name="indexInsideBytesToSend"></param>
    /// <returns></returns>
    public static byte[] writeOneBitInRegister(byte[] bytesToSend, byte numberBit, byte valueBit, byte indexInsideBytesToSend)
    {
      // Bits 1 to 8 are bits 0 to 7 of bytesToSend[index + 1], and 9 to 16 are bits 0 to 7 of
      // bytesToSend[index], matching single-bit reads. Each case clears the bit and ORs in
      // valueBit shifted into place, so valueBit must be 0 or 1, or neighbouring bits can be set.
      // The array is changed in place and returned, and other numbers leave it unchanged.
      switch (numberBit)
      {
        case 16:
          // E.g. byte 0x0F with valueBit 1: clearing bit 7 keeps 0x0F, and ORing in 0x80 gives
          // 0x8F.
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] & (~(1 << 7)));
          valueBit <<= 7;
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] | valueBit);
          break;
        case 15:
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] & (~(1 << 6)));
          valueBit <<= 6;
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] | valueBit);
          break;
        case 14:
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] & (~(1 << 5)));
          valueBit <<= 5;
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] | valueBit);
          break;
        case 13:
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] & (~(1 << 4)));
          valueBit <<= 4;
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] | valueBit);
          break;
        case 12:
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] & (~(1 << 3)));
          valueBit <<= 3;
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] | valueBit);
          break;
        case 11:
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] & (~(1 << 2)));
          valueBit <<= 2;
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] | valueBit);
          break;
        case 10:
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] & (~(1 << 1)));
          valueBit <<= 1;
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] | valueBit);
          break;
        case 9:
          // Bit 0 needs no shift, so valueBit is ORed in directly.
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] & (~(1 << 0)));
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] | valueBit);
          break;
        case 8:
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] & (~(1 << 7)));
          valueBit <<= 7;
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] | valueBit);
          break;
        case 7:
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] & (~(1 << 6)));
          valueBit <<= 6;
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] | valueBit);
          break;
        case 6:
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] & (~(1 << 5)));
          valueBit <<= 5;
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] | valueBit);
          break;
        case 5:
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] & (~(1 << 4)));
          valueBit <<= 4;
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] | valueBit);
          break;
        case 4:
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] & (~(1 << 3)));
          valueBit <<= 3;
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] | valueBit);
          break;
        case 3:
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] & (~(1 << 2)));
          valueBit <<= 2;
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] | valueBit);
          break;
        case 2:
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] & (~(1 << 1)));
          valueBit <<= 1;
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] | valueBit);
          break;
        case 1:
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] & (~(1 << 0)));
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] | valueBit);
          break;
      }
      return bytesToSend;
    }

    /// <summary>
    /// записывает 4х бит в один регистр
    /// </summary>
    /// <param name="bytesToSend"></param>
    /// <param name="numberBit"></param>
    /// <param name="valueBits"></param>
    /// <param name="indexInsideBytesToSend"></param>
    /// <returns></returns>
    public static byte[] writeFourBitsInRegister(byte[] bytesToSend, byte numberBit, byte valueBits, byte indexInsideBytesToSend)
    {
      // Nibbles 1 and 2 are the low and high halves of bytesToSend[index + 1], and 3 and 4 those
      // of bytesToSend[index], matching quarter-register reads. valueBits should be 0 to 15: for
      // nibbles 1 and 3 a larger value spills into the high half, and for 2 and 4 the shift drops
      // its upper bits. Other numbers leave the array unchanged.
      switch (numberBit)
      {
        case 1:
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] & (~((1 << 3) | (1 << 2) | (1 << 1) | (1 << 0))));
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] | valueBits);
          break;
        case 2:
          // E.g. byte 0x3C with valueBits 0x5: masking clears the high nibble, leaving 0x0C, and
          // ORing in 0x50 gives 0x5C.
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] & (~((1 << 7) | (1 << 6) | (1 << 5) | (1 << 4))));
          valueBits <<= 4;
          bytesToSend[indexInsideBytesToSend + 1] = Convert.ToByte(bytesToSend[indexInsideBytesToSend + 1] | valueBits);
          break;
        case 3:
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] & (~((1 << 3) | (1 << 2) | (1 << 1) | (1 << 0))));
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] | valueBits);
          break;
        case 4:
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] & (~((1 << 7) | (1 << 6) | (1 << 5) | (1 << 4))));
          valueBits <<= 4;
          bytesToSend[indexInsideBytesToSend] = Convert.ToByte(bytesToSend[indexInsideBytesToSend] | valueBits);
          break;
      }
      return bytesToSend;
    }

    /// <summary>
    /// Записывает одно байтовое значение в один регистр
    /// </summary>
    /// <param name="bytesToSend"></param>
    /// <param name="numberBit"></param>
    /// <param name="valueByte"></param>
    /// <param name="indexInsideBytesToSend"></param>
    /// <returns></returns>
    public static byte[] writeOneByteInRegister(byte[] bytesToSend, byte numberBit, byte valueByte, byte indexInsideBytesToSend)
    {
      // Matches half-register reads: 1 writes the register's second byte (index + 1) and 2 its
      // first (index). Any other number leaves the array unchanged, and the array is changed in
      // place.
      switch (numberBit)
      {
        case 1:
          bytesToSend[indexInsideBytesToSend + 1] = valueByte;
          break;
        case 2:
          bytesToSend[indexInsideBytesToSend] = valueByte;
          break;
      }
      return bytesToSend;
    }

    /// <summary>
    /// Метод парсит два байта Ошибок и Предупреждений в понятный для пользователя вид
    /// </summary>
    /// <param name="errorsByte"></param>
    /// <param name="warningsByte"></param>
    /// <returns></returns>
    public static List<string> ParseErrorWarningByte(byte errorsByte, byte warningsByte)
    {
      // A capacity of 11 covers the most entries possible: five error bits plus six warning bits.
      List<string> tmpList = new List<string>(11);

      // пробегаем по 5 битам, в которых содержатся ошибки
      for (int i = 0; i < 5; i++)
      {
        // узнаем значение,
        // которое нужно побитово «и», чтобы узнать значение бита (с 3 по 7)
        int andValue = Convert.ToInt32(Math.Pow(2, (i + 3)));
        if (Convert.ToByte(errorsByte & (andValue)) != 0)
        {
          // Error bit i + 3 maps to Errors[i], e.g. errorsByte 0x48 has bits 3 and 6 set and
          // yields Errors[0] and Errors[3].
          tmpList.Add(ModbusNames.Errors[i]);
        }
      }

      for (int i = 0; i < 6; i++)
      {
        // узнаем значение,
        // которое нужно побитово «и», чтобы узнать значение бита (с 2 по 7)
        int andValue = Convert.ToInt32(Math.Pow(2, (i + 2)));
        if (Convert.ToByte(warningsByte & (andValue)) != 0)
        {
          // Warnings follow all errors in the list; warning bit i + 2 maps to Warnings[i], so 0x84
          // yields Warnings[0] and Warnings[5].
          tmpList.Add(ModbusNames.Warnings[i]);
        }
      }

      return tmpList;
    }
    
    /// <summary>
    /// Uses the same bit layout and ordering as ParseErrorWarningByte, but takes names from
    /// ModbusNamesM390.ListOfErrors and ListOfWarnings.
    /// </summary>
    public static List<string> ParseErrorWarningByteM390(byte errorsByte, byte warningsByte)
    {
      List<string> tmpList = new List<string>(11);

      // пробегаем по 5 битам, в которых содержатся ошибки
      for (int i = 0; i < 5; i++)
      {
        // узнаем значение,
        // которое нужно побитово «и», чтобы узнать значение бита (с 3 по 7)
        int andValue = Convert.ToInt32(Math.Pow(2, (i + 3)));
        if (Convert.ToByte(errorsByte & (andValue)) != 0)
        {
          tmpList.Add(ModbusNamesM390.ListOfErrors[i]);
        }
      }

      for (int i = 0; i < 6; i++)
      {
        // узнаем значение,
        // которое нужно побитово «и», чтобы узнать значение бита (с 2 по 7)
        int andValue = Convert.ToInt32(Math.Pow(2, (i + 2)));
        if (Convert.ToByte(warningsByte & (andValue)) != 0)
        {
          tmpList.Add(ModbusNamesM390.ListOfWarnings[i]);
        }
      }

      return tmpList;
    }
    public static bool TryParseEnumType(string enumName, List<Enumeration> enumerationsList, out Enumeration enumeration)
    {
      Contract.Requires<ArgumentNullException>(enumName != null, "variable shouldn't be null");
      Contract.Requires<ArgumentNullException>(enumerationsList != null, "value shouldn't be null");

      // Returns the first enumeration whose Name equals enumName by an ordinal, case-sensitive
      // comparison. With no match, enumeration is null and the result is false.
      enumeration = enumerationsList.Find(x => enumName == x.Name);

      return enumeration != null;
    }
    /// <summary>
    /// Метод проверяет вводимые значения диапазона
    /// </summary>
    /// <param name="variable"></param>
    /// <param name="checkedValue"></param>
    /// <returns>Результат поиска совпадения</returns>
    public static bool CheckAndParceValue(Variable variable, string checkedValue)
    {
      // Returns true when checkedValue, rounded to Factor's precision, lies in the inclusive range
      // min to max, and throws ArgumentException when checkedValue is not a number.
      IFormatProvider formatterUs = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
      Double min, max;
      Double factor = 1;
      if (variable.TypeInfo == ModbusType.UShortToFloatBasedOnNomDiameter)
      {
          // For nominal-diameter variables the limits are formatted and parsed back with the
          // current culture, and factor stays 1, so no rounding is applied below.
          min = double.Parse(variable.MinValueInfo.ToString(), CultureInfo.CurrentCulture.NumberFormat);
          max = double.Parse(variable.MaxValueInfo.ToString(), CultureInfo.CurrentCulture.NumberFormat);
      }
      else
      { 
        // Other variables that lack MinValue or MaxValue have no range, so any input passes, even
        // text that is not a number.
        if (variable.MinValue == null || variable.MaxValue == null) return true;
          // Limits and Factor are stored with invariant formatting, e.g. "0.5", whereas the user's
          // input below is parsed with the current culture, so "0,5" is accepted where that
          // culture uses a comma.
          min = Double.Parse(variable.MinValue, formatterUs);
          max = Double.Parse(variable.MaxValue, formatterUs);
          factor = Double.Parse(variable.Factor, formatterUs);
      }
      
      int digitsInDecPart;
      Double currValue;
      if (Double.TryParse(checkedValue, System.Globalization.NumberStyles.Float, CultureInfo.CurrentCulture, out currValue))
      {
        if (factor != 1)
        {
          digitsInDecPart = variable.TypeInfo == ModbusType.UShortToFloatBasedOnNomDiameter ? GetDecimalDigitsCount(max) : GetDecimalDigitsCount(factor);
          // Input with more decimals than Factor is rounded, half to even, to Factor's precision;
          // e.g. factor "0.01" allows 2 decimals, and 12.346 becomes 12.35.
          currValue = GetDecimalDigitsCount(currValue) > digitsInDecPart ? Math.Round(currValue, digitsInDecPart) : currValue;
        }
      }
      else  //если сюда пришло НЕ число!?
      {
        throw new ArgumentException("currValue");
      }
      // Together these checks amount to min <= value <= max, with values equal to either limit
      // passing.
      if (currValue.CompareTo(max) == 0) return true;
      if (currValue.CompareTo(min) == 0) return true;
      if (currValue.CompareTo(max) == 1) return false;
      if (currValue.CompareTo(min) == -1) return false;
      return true;
    }

    /// <summary>
    /// Подсчитывает количество символов, расположенных после десятичной запятой
    /// </summary>
    /// <param name="number"></param>
    /// <returns></returns>
    private static int GetDecimalDigitsCount(double number)
    {
        // Counts the characters after the integer part and the dot, e.g. 0.01 formats as "0.01",
        // the integer part "0" has length 1, and removing 2 characters leaves "01", so the result
        // is 2. Numbers without a dot give 0.
        var format = new NumberFormatInfo() { NumberDecimalSeparator = "." };
        string strNumber = number.ToString(format); // для того, чтобы Convert.ToString использовал "."
        return strNumber.Contains(".") ? strNumber.Remove(0, Math.Truncate(number).ToString().Length + 1).Length : 0;
    }

    public static float GetFloatValueBasedOnFloatFormat(byte[] value, Variable variable, string floatFormat)
    {
        // Factory variables are read in buffer order; others are first reordered by SwapBytes,
        // which reads only the first four bytes. The float is then multiplied by Factor parsed
        // with en-US culture.
        float floatValue = variable.IsFactoryVariable ? BitConverter.ToSingle(value, 0) : BitConverter.ToSingle(SwapBytes(value, floatFormat), 0);
        return floatValue * float.Parse(variable.Factor, new CultureInfo("en-US", false));
    }

    public static uint GetUintValueBasedOnFloatFormat(byte[] value, Variable variable, string floatFormat)
    {
        uint uintValue = variable.IsFactoryVariable ? BitConverter.ToUInt32(value, 0) : BitConverter.ToUInt32(SwapBytes(value, floatFormat), 0);
        // Factor is rounded to a whole uint before multiplying, e.g. "10" stays 10 and "2.5"
        // becomes 2.
        return uintValue * Convert.ToUInt32(float.Parse(variable.Factor, new CultureInfo("en-US", false)));
    }

    /// <summary>
    /// Builds a new four-byte array where result[k] = value[format[k]]. "2,3,0,1" swaps the two
    /// 16-bit words, "1,0,3,2" swaps the bytes within each word, "3,2,1,0" reverses all four, and
    /// "0,1,2,3" copies. Each permutation is its own inverse, so ValueToBytes undoes BytesToValue's
    /// reordering with this same method. Bytes beyond the fourth are ignored.
    /// </summary>
    public static Byte[] SwapBytes(Byte[] value, String floatFormat)
    {
        Byte[] result = new Byte[4];
        switch (floatFormat)
        {
            case "0,1,2,3":
                result[0] = value[0];
                result[1] = value[1];
                result[2] = value[2];
                result[3] = value[3];
                break;
            case "2,3,0,1":
                result[0] = value[2];
                result[1] = value[3];
                result[2] = value[0];
                result[3] = value[1];
                break;
            case "1,0,3,2":
                result[0] = value[1];
                result[1] = value[0];
                result[2] = value[3];
                result[3] = value[2];
                break;
            case "3,2,1,0":
                result[0] = value[3];
                result[1] = value[2];
                result[2] = value[1];
                result[3] = value[0];
                break;
            default:
                // Unknown formats throw ArgumentException, which BytesToValue and ValueToBytes
                // rethrow as ModelException.
                throw new ArgumentException("floatFormat");
        }
        return result;
    }
  }
}
