/*
 * Without a line: nominal-diameter scaling, a variable's description, an enumeration item's XML
 * round trip, the specification tables, and contract checks.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Gets.CrosscuttingConcerns;
using ModbusSolution.CrosscuttingConcerns;
using ModbusSolution.Model.VariableModel;
using Xunit;

namespace ModbusSolution.Tests
{
    /// <summary>
    /// Each test here builds its inputs in memory or reads SpecLoad's tables, and none of them sets
    /// up a line, so the class stays out of the Line collection.
    /// </summary>
    public class ModelTests
    {
        [Fact]
        public void NDiameterScalesByDiameterAndUnitsInBothDirections()
        {
            // These asserts pin the ДУ50 and м³/ч factor at 100 in both directions: 1250 in the
            // register reads as 12.5, and 12.5 writes back as 1250.
            Assert.Equal(12.5, NDiameter.ConversionFactorUshortToFloat("ДУ50", "м³/ч", 1250));
            Assert.Equal(1250, NDiameter.ConversionFactorFloatToUshort("ДУ50", "м³/ч", 12.5));
            // A reversed pair: the register holds a tenth of the value.
            Assert.Equal(2500, NDiameter.ConversionFactorUshortToFloat("ДУ50", "кг/ч", 250));
            // Writing undoes the reversed pair: 2500 goes back to 250 in the register.
            Assert.Equal(250, NDiameter.ConversionFactorFloatToUshort("ДУ50", "кг/ч", 2500));
            // ДУ03 with м³/ч scales by a factor of 100000, so 42 reads as 0.00042. The check
            // compares to ten decimal places rather than exactly.
            Assert.Equal(0.00042, NDiameter.ConversionFactorUshortToFloat("ДУ03", "м³/ч", 42), 10);
            // With units the conversion does not know, the value passes through unchanged: 42 in,
            // 42 out.
            Assert.Equal(42, NDiameter.ConversionFactorUshortToFloat("ДУ50", "UK/ч", 42));
            // A null diameter also passes the value through unchanged instead of throwing.
            Assert.Equal(42, NDiameter.ConversionFactorFloatToUshort(null, "м³/ч", 42));
        }

        [Fact]
        public void VariableDescribesItsAddressTypeAndEnumeration()
        {
            // These three variables cover the tooltip's cases: a plain float, an enum that also
            // names its enumeration, and a factory variable that shows an EEPROM address in place
            // of the register address.
            Variable flow = new Variable { Name = "Расход", RegisterAddress = "001A", TypeInfo = ModbusType.Float };
            Variable units = new Variable { Name = "Единицы", RegisterAddress = "0031", TypeInfo = ModbusType.Enum, EnumTypeInfo = new Enumeration { Name = "Единицы расхода" } };
            Variable factory = new Variable { Name = "Байт", RegisterAddress = "F0A", TypeInfo = ModbusType.Byte, ValueOffSet = 1, IsFactoryVariable = true };

            Assert.Equal("Расход\nAddress: 001A. Type: Float", flow.ToolTipString);
            // RegisterAddress is read as hex, so "001A" gives 26.
            Assert.Equal(26, flow.RegisterAddressProperty);
            Assert.Equal("Единицы\nAddress: 0031. Type: Enum. Enum type: Единицы расхода.", units.ToolTipString);
            // The expected strings tie the factory variable's EEPROM address to ValueOffSet:
            // offset 1 gives 0x15, offset 2 gives 0x14, and offset 3 gives no address.
            Assert.Equal("Байт\nEeprom address: 0x15. Type: Byte", factory.ToolTipString);
            factory.ValueOffSet = 2;
            Assert.Equal("Байт\nEeprom address: 0x14. Type: Byte", factory.ToolTipString);
            factory.ValueOffSet = 3;
            Assert.Equal("Байт\nEeprom address: No eeprom address for this variable. Correct specification. Type: Byte", factory.ToolTipString);
            // Once the type is switched to Float, the same offset 3 gives 0x14 again, so the type
            // also takes part in choosing the address.
            factory.TypeInfo = ModbusType.Float;
            Assert.Equal("Байт\nEeprom address: 0x14. Type: Float", factory.ToolTipString);

            // An address that is not hex fails as a ModelException. Its message is the localized
            // format filled with the text exactly as given.
            Assert.Equal(string.Format(Localization.strErrorParsingRegisterAddress, "X0A"), Assert.Throws<ModelException>(() => new Variable { RegisterAddress = "X0A" }.RegisterAddressProperty).Message);
            // Read as hex, "10000" is 0x10000, one past the 16-bit range, and it throws too.
            Assert.Throws<ModelException>(() => new Variable { RegisterAddress = "10000" }.RegisterAddressProperty);
        }

        [Fact]
        public void SerializableEnumItemRoundTripsThroughXml()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SerializableEnumItem));
            StringWriter xml = new StringWriter();

            // The value goes in through the constructor. The asserts below check that it comes
            // back from XML along with Name and IsDecimal.
            serializer.Serialize(xml, new SerializableEnumItem(5) { Name = "л/с", IsDecimal = true });
            SerializableEnumItem read = (SerializableEnumItem)serializer.Deserialize(new StringReader(xml.ToString()));

            Assert.Equal("л/с", read.Name);
            Assert.True(read.IsDecimal);
            Assert.Equal(5u, read.Value);
            // Equality follows Value alone: an item with a different Name and IsDecimal still
            // compares equal, while value 6 with the same name does not.
            Assert.Equal(new SerializableEnumItem(5) { Name = "другое имя" }, read);
            Assert.NotEqual(new SerializableEnumItem(6) { Name = "л/с" }, read);
        }

        [Fact]
        public void SpecificationTablesLoadWithKnownTypesAndEnumerations()
        {
            // Every family in DeviceModel.Model is checked: its table is not empty, each
            // variable's Type parses as a ModbusType, and any EnumType names an enumeration from
            // the same family's table. The variable's name serves as the failure message.
            foreach (DeviceModel.Model model in Enum.GetValues(typeof(DeviceModel.Model)))
            {
                int index = DeviceModel.GetNumOfEnum(model);
                Assert.NotEmpty(SpecLoad.Variables[index]);
                foreach (Variable variable in SpecLoad.Variables[index])
                {
                    ModbusType type;
                    Enumeration enumeration;
                    Assert.True(VariableHelper.TryParseModbusType(variable.Type, out type), variable.Name);
                    Assert.True(variable.EnumType == null || VariableHelper.TryParseEnumType(variable.EnumType, SpecLoad.Enumerations[index], out enumeration), variable.Name);
                }
            }

            // One known M300 entry pins the loaded fields: it sits at register 0x14, spans two
            // registers and has factor "1".
            Variable flow = SpecLoad.Variables[DeviceModel.GetNumOfEnum(DeviceModel.Model.M300)].Single(x => x.Name == "Мгновенный расход");
            Assert.Equal(0x14, flow.RegisterAddressProperty);
            Assert.Equal(2f, flow.CountOfRegisters);
            Assert.Equal("1", flow.Factor);
        }

        [Fact]
        public void FailedPreconditionThrowsTheExceptionTypeItNames()
        {
            // The message is matched only in part, so extra text that the exception adds around it
            // does not fail the check.
            ArgumentNullException nullVariable = Assert.Throws<ArgumentNullException>(() => VariableHelper.FindVariableValue(null, new byte[2]));
            Assert.Contains("variable shouldn't be null", nullVariable.Message);
            // A type string that does not parse throws ArgumentException, and the next line shows
            // that a null Settings throws ArgumentNullException from the TransmitterManager
            // constructor.
            Assert.Throws<ArgumentException>(() => VariableHelper.ValueToBytes(1, new Variable(), "wrong"));
            Assert.Throws<ArgumentNullException>(() => new TransmitterManager(null, new LoggerMock(), new LoggerMock()));

            // With address 0 and one register, FindVariableValue returns the first two bytes of
            // the block in the order given, without swapping them.
            Assert.Equal(new byte[] { 0x12, 0x34 }, VariableHelper.FindVariableValue(new Variable { RegisterAddress = "0000", CountOfRegisters = 1 }, new byte[] { 0x12, 0x34 }));
        }
    }
}
