/*
 * VariableHelper's conversions and checks, without a line.
 */
using System;
using System.Globalization;
using System.Linq;
using ModbusSolution.CrosscuttingConcerns;
using ModbusSolution.CrosscuttingConcerns.Enums;
using ModbusSolution.Model.VariableModel;
using Xunit;

namespace ModbusSolution.Tests
{
    /// <summary>
    /// No fixture is used. Each test builds its Variables by hand and calls the static helpers
    /// directly.
    /// </summary>
    public class VariableHelperTests
    {
        /// <summary>
        /// Register bytes as they come off the line decode to the value, and the value encodes
        /// back to the same bytes, for every type and byte order.
        /// </summary>
        [Theory]
        [InlineData(ModbusType.Float, 2f, "1", "0,1,2,3", "41 48 00 00", 12.5f)]
        [InlineData(ModbusType.Float, 2f, "1", "2,3,0,1", "00 00 41 48", 12.5f)]
        [InlineData(ModbusType.Float, 2f, "1", "1,0,3,2", "48 41 00 00", 12.5f)]
        [InlineData(ModbusType.Float, 2f, "0.5", "3,2,1,0", "00 00 48 41", 6.25f)]
        [InlineData(ModbusType.UInt, 2f, "10", "0,1,2,3", "00 00 01 F4", 5000u)]
        [InlineData(ModbusType.SameAsUInt, 2f, "1", "2,3,0,1", "00 01 86 A0", 100000u)]
        [InlineData(ModbusType.UShort, 1f, "0.5", "0,1,2,3", "00 C8", (ushort)100)]
        [InlineData(ModbusType.UShortWithSign, 1f, "100", "0,1,2,3", "00 96", (short)-50)]
        [InlineData(ModbusType.UShortWithSign, 1f, "100", "0,1,2,3", "00 50", (short)80)]
        [InlineData(ModbusType.UShortToFloat, 1f, "0.01", "0,1,2,3", "04 D2", 12.34f)]
        [InlineData(ModbusType.UShortToFloatBasedOnNomDiameter, 1f, "1", "0,1,2,3", "04 E2", 1250f)]
        [InlineData(ModbusType.String, 2f, "1", "0,1,2,3", "20 20 42 41", "AB  ")]
        [InlineData(ModbusType.Byte, 0.5f, "1", "0,1,2,3", "2A", (byte)42)]
        [InlineData(ModbusType.ByteToFloat, 0.5f, "0.5", "0,1,2,3", "0B", 5.5f)]
        [InlineData(ModbusType.Enum, 0.5f, "1", "0,1,2,3", "03", (byte)3)]
        [InlineData(ModbusType.Enum, 1f, "1", "0,1,2,3", "03 00", (ushort)3)]
        [InlineData(ModbusType.Enum, 2f, "1", "2,3,0,1", "00 00 05 00", 5u)]
        [InlineData(ModbusType.FloatToByte, 2f, "1", "0,1,2,3", "40 E0 00 00", (byte)7)]
        [InlineData(ModbusType.FloatToUint, 2f, "1", "0,1,2,3", "40 E0 00 00", 7u)]
        public void BytesToValueAndValueToBytesMirrorEachOther(ModbusType type, float count, string factor, string format, string wire, object value)
        {
            // CountOfRegisters can be fractional, as 0.5 for a byte, and Factor is kept as a
            // string.
            Variable variable = new Variable { TypeInfo = type, CountOfRegisters = count, Factor = factor };

            // Decoding reorders the bytes by format, reads the type and multiplies by Factor. With
            // "3,2,1,0", the wire 00 00 48 41 becomes 41 48 00 00, the float 12.5, and factor 0.5
            // gives 6.25. Enum is little-endian: "03 00" decodes to 3. Its result width follows
            // the count: 0.5 gives a byte, 1 a ushort and 2 a uint.
            Assert.Equal(value, VariableHelper.BytesToValue(Bytes(wire), variable, format));
            // Encoding is the inverse, so the round trip must reproduce the wire exactly.
            // Assert.Equal on object also compares the boxed type, so short 80 and int 80 would
            // differ.
            Assert.Equal(Bytes(wire), VariableHelper.ValueToBytes(value, variable, format));
        }

        [Fact]
        public void ConversionsRefuseWhatTheyDoNotKnow()
        {
            // An Enum spanning 3 registers is refused with ModelException.
            Variable variable = new Variable { TypeInfo = ModbusType.Enum, CountOfRegisters = 3, Factor = "0.5" };

            Assert.Throws<ModelException>(() => VariableHelper.BytesToValue(new byte[6], variable, "0,1,2,3"));
            variable.TypeInfo = (ModbusType)99;
            // A type value outside ModbusType gives strUnknownType formatted with that value.
            Assert.Equal(string.Format(Localization.strUnknownType, (ModbusType)99), Assert.Throws<ModelException>(() => VariableHelper.BytesToValue(new byte[4], variable, "0,1,2,3")).Message);
            // "0,1,3,2" is not an accepted byte order. It throws ArgumentException even with the
            // unknown type set, so the format is rejected before the type is looked at.
            Assert.Throws<ArgumentException>(() => VariableHelper.BytesToValue(new byte[4], variable, "0,1,3,2"));
            Assert.Throws<ArgumentException>(() => VariableHelper.SwapBytes(new byte[4], "0,1,3,2"));
        }

        /// <summary>
        /// Registers 0x1234, 0xA75C, 0x8001: whole registers, one and a half, bytes, nibbles and
        /// bits cut out by address, count and offset.
        /// </summary>
        [Theory]
        [InlineData("0001", 2f, 0, "A7 5C 80 01")]
        [InlineData("0000", 1.5f, 0, "00 12 34 A7")]
        [InlineData("0001", 0.5f, 1, "5C")]
        [InlineData("0001", 0.5f, 2, "A7")]
        [InlineData("0001", 0.25f, 1, "0C")]
        [InlineData("0001", 0.25f, 2, "05")]
        [InlineData("0001", 0.25f, 3, "07")]
        [InlineData("0001", 0.25f, 4, "0A")]
        [InlineData("0002", 0.1f, 1, "01")]
        [InlineData("0002", 0.1f, 2, "00")]
        [InlineData("0002", 0.1f, 16, "01")]
        [InlineData("0002", 0.1f, 9, "00")]
        public void FindVariableValueCutsAVariableOutOfAReply(string address, float count, byte offset, string expected)
        {
            Variable variable = new Variable { RegisterAddress = address, CountOfRegisters = count, ValueOffSet = offset };

            // The reply starts at register 0 with two bytes per register, so "0001" starts at byte
            // 2. For half a register, offset 1 is the low byte 5C and offset 2 the high byte A7.
            // For nibbles of 0xA75C, offsets 1 to 4 give C, 5, 7, A. Bit offsets count from 1 at
            // bit 0 of 0x8001, so 1 and 16 give 1 and 9 gives 0. A count of 1.5 is padded in front
            // with a zero byte.
            Assert.Equal(Bytes(expected), VariableHelper.FindVariableValue(variable, Bytes("12 34 A7 5C 80 01 FF 00")));
        }

        [Fact]
        public void FindVariableValueRefusesAWrongOffsetOrAnAddressPastTheReply()
        {
            byte[] reply = Bytes("12 34 A7 5C");
            Variable wrongOffset = new Variable { Name = "Флаг", RegisterAddress = "0000", CountOfRegisters = 0.5f, ValueOffSet = 3 };

            // Half a register has only offsets 1 and 2, so offset 3 is refused with a message
            // naming the offset and the variable.
            Assert.Equal(string.Format(Localization.strWrongValueOffset, 3, "Флаг"), Assert.Throws<ModelException>(() => VariableHelper.FindVariableValue(wrongOffset, reply)).Message);
            // Register 2 would need bytes 4 and 5 of a 4-byte reply, which ends in
            // ArgumentException rather than ModelException.
            Assert.Throws<ArgumentException>(() => VariableHelper.FindVariableValue(new Variable { RegisterAddress = "0002", CountOfRegisters = 1 }, reply));
        }

        [Fact]
        public void FindFactoryVariableValueReadsFromTheStartOfTheReply()
        {
            byte[] reply = Bytes("12 34 A7 5C");

            // Factory variables ignore RegisterAddress: "0100" still reads from byte 0. Nibble
            // offset 2 of 0x1234 gives 3, and 1.5 registers are padded to 00 12 34 A7.
            Assert.Equal(Bytes("12 34"), VariableHelper.FindFactoryVariableValue(new Variable { RegisterAddress = "0100", CountOfRegisters = 1 }, reply));
            Assert.Equal(Bytes("12"), VariableHelper.FindFactoryVariableValue(new Variable { RegisterAddress = "0100", CountOfRegisters = 0.5f, ValueOffSet = 2 }, reply));
            Assert.Equal(Bytes("03"), VariableHelper.FindFactoryVariableValue(new Variable { RegisterAddress = "0100", CountOfRegisters = 0.25f, ValueOffSet = 2 }, reply));
            Assert.Equal(Bytes("00 12 34 A7"), VariableHelper.FindFactoryVariableValue(new Variable { RegisterAddress = "0100", CountOfRegisters = 1.5f }, reply));
        }

        /// <summary>
        /// A bit, nibble or byte written at an offset is read back at the same offset, and the
        /// rest of the register keeps its bits.
        /// </summary>
        [Theory]
        [InlineData(0.1f, 8, 1, "0F 8F")]
        [InlineData(0.1f, 16, 1, "8F 0F")]
        [InlineData(0.1f, 1, 0, "0F 0E")]
        [InlineData(0.25f, 1, 5, "0F 05")]
        [InlineData(0.25f, 2, 5, "0F 5F")]
        [InlineData(0.25f, 3, 5, "05 0F")]
        [InlineData(0.25f, 4, 5, "5F 0F")]
        [InlineData(0.5f, 1, 0xAB, "0F AB")]
        [InlineData(0.5f, 2, 0xAB, "AB 0F")]
        public void WritesIntoARegisterMirrorItsReads(float count, byte offset, byte value, string expected)
        {
            byte[] register = Bytes("0F 0F");
            // The writer is picked by count. The float comparison works because the InlineData
            // literals are the same 0.1f and 0.25f constants.
            Func<byte[], byte, byte, byte, byte[]> write = count == 0.1f ? VariableHelper.writeOneBitInRegister
                : count == 0.25f ? VariableHelper.writeFourBitsInRegister : (Func<byte[], byte, byte, byte, byte[]>)VariableHelper.writeOneByteInRegister;

            // The register array is changed in place and the returned array is ignored. Bit offset
            // 8 sets bit 7 of 0x0F0F, giving 0x0F8F. Bit offset 1 with value 0 clears bit 0,
            // giving 0x0F0E.
            write(register, offset, value, 0);

            Assert.Equal(Bytes(expected), register);
            Variable variable = new Variable { RegisterAddress = "0000", CountOfRegisters = count, ValueOffSet = offset };
            // Reading at the same offset returns just the written value, so the writers and
            // FindVariableValue count offsets the same way.
            Assert.Equal(new[] { value }, VariableHelper.FindVariableValue(variable, register));
        }

        [Fact]
        public void CheckAndParceValueKeepsAnEnteredValueInsideTheRange()
        {
            // Invariant culture makes "." the decimal separator for the strings below. The setting
            // applies to the running thread.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Variable variable = new Variable { TypeInfo = ModbusType.UShortToFloat, MinValue = "0", MaxValue = "100", Factor = "0.01" };

            // Both limits are inclusive and are given in entered units, not raw register units.
            Assert.True(VariableHelper.CheckAndParceValue(variable, "0"));
            Assert.True(VariableHelper.CheckAndParceValue(variable, "100"));
            // "100.004" is still accepted, while "100.01" and "-0.01", one factor step outside
            // each limit, are refused.
            Assert.True(VariableHelper.CheckAndParceValue(variable, "100.004"));
            Assert.False(VariableHelper.CheckAndParceValue(variable, "100.01"));
            Assert.False(VariableHelper.CheckAndParceValue(variable, "-0.01"));
            // Non-numeric text throws for this type, yet the same text returns true for a plain
            // UShort with no limits set.
            Assert.Throws<ArgumentException>(() => VariableHelper.CheckAndParceValue(variable, "много"));
            Assert.True(VariableHelper.CheckAndParceValue(new Variable { TypeInfo = ModbusType.UShort }, "много"));

            // For this type the limits come from MinValueInfo and MaxValueInfo, not from the
            // MinValue and MaxValue strings.
            Variable scaled = new Variable { TypeInfo = ModbusType.UShortToFloatBasedOnNomDiameter, MinValueInfo = 0.5f, MaxValueInfo = 12.5f };
            Assert.True(VariableHelper.CheckAndParceValue(scaled, "12.5"));
            Assert.False(VariableHelper.CheckAndParceValue(scaled, "12.6"));
        }

        [Fact]
        public void ErrorAndWarningBytesBecomeTheirMessagesInBitOrder()
        {
            // Error byte 0x48 has bits 3 and 6, giving Errors[0] and Errors[3]. Warning byte 0x84
            // has bits 2 and 7, giving Warnings[0] and Warnings[5]. Errors come first.
            Assert.Equal(
                new[] { ModbusNames.Errors[0], ModbusNames.Errors[3], ModbusNames.Warnings[0], ModbusNames.Warnings[5] },
                VariableHelper.ParseErrorWarningByte(0x48, 0x84));
            // Error bits 0 to 2 and warning bits 0 to 1 carry no message.
            Assert.Empty(VariableHelper.ParseErrorWarningByte(0x07, 0x03));
            // 0xF8 sets error bits 3 to 7 and 0xFC sets warning bits 2 to 7, which yields every
            // M390 error and then every warning, in list order.
            Assert.Equal(ModbusNamesM390.ListOfErrors.Concat(ModbusNamesM390.ListOfWarnings), VariableHelper.ParseErrorWarningByteM390(0xF8, 0xFC));
        }

        [Fact]
        public void TypeAndEnumerationNamesAreParsed()
        {
            ModbusType type;
            Enumeration enumeration;
            Enumeration units = new Enumeration { Name = "Единицы расхода" };

            // The type is matched by its exact enum name, and "Double" is not one.
            Assert.True(VariableHelper.TryParseModbusType("UShortToFloatBasedOnNomDiameter", out type));
            Assert.Equal(ModbusType.UShortToFloatBasedOnNomDiameter, type);
            Assert.False(VariableHelper.TryParseModbusType("Double", out type));
            // Enumerations are matched by Name, case included. A match returns the very instance
            // from the list.
            Assert.True(VariableHelper.TryParseEnumType("Единицы расхода", new[] { units }.ToList(), out enumeration));
            Assert.Same(units, enumeration);
            Assert.False(VariableHelper.TryParseEnumType("единицы расхода", new[] { units }.ToList(), out enumeration));
            // A failed lookup sets the out parameter to null.
            Assert.Null(enumeration);
        }

        [Fact]
        public void CalculateTotalDelayIsLongerAtASlowerSpeed()
        {
            // Slower speeds give a longer delay: 234 at 1200 against 30 at 9600. A second argument
            // of 2500 adds 2 at 9600.
            Assert.Equal(234, VariableHelper.CalculateTotalDelay(ExchangeSpeed.B_1200, 0));
            Assert.Equal(30, VariableHelper.CalculateTotalDelay(ExchangeSpeed.B_9600, 0));
            Assert.Equal(32, VariableHelper.CalculateTotalDelay(ExchangeSpeed.B_9600, 2500));
            // An ExchangeSpeed cast from 6 is refused with ModelException.
            Assert.Throws<ModelException>(() => VariableHelper.CalculateTotalDelay((ExchangeSpeed)6, 0));
        }

        internal static byte[] Bytes(string hex)
        {
            // Turns "12 34" into bytes 0x12, 0x34, reading each space-separated token as base 16.
            // The method is internal so other classes in the test assembly can use it.
            return hex.Split(' ').Select(x => Convert.ToByte(x, 16)).ToArray();
        }
    }
}
