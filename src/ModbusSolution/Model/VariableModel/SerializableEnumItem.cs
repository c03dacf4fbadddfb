/*
 * Holds a numbered, named entry with a decimal flag and round-trips it through XML by implementing
 * IXmlSerializable by hand. WriteXml writes one outer element holding Name, IsDecimal and Value
 * child elements in that fixed order, and ReadXml consumes exactly that sequence, so the two
 * methods must change together. Tag names come from virtual properties, so subclasses can rename
 * elements without rewriting either method.
 */
namespace ModbusSolution.Model.VariableModel
{
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    [Serializable]
    public class SerializableEnumItem : EnumItem, IXmlSerializable
    {
        private uint value;

        public SerializableEnumItem(uint value) 
        {
            this.Value = value;
        }

        public SerializableEnumItem() 
        {
        }

        private const string defaultEnumTag = "Enum";     

        private const string defaultNameTag = "Name"; 

        private const string defaultIsDecimalTag = "IsDecimal";

        private const string defaultValueTag = "Value"; 

        public uint Value { 
            get { return this.value; } 
            set{ this.value = value;}
        }

        /// <summary>
        /// Subclasses override these four properties to change element names; reading and writing
        /// both use them, so output stays readable by the same type.
        /// </summary>
        protected virtual string EnumTagName { 
            get { return defaultEnumTag; }
        }

        protected virtual string NameTagName { 
            get { return defaultNameTag; }
        }

        protected virtual string IsDecimalTagName { 
            get { return defaultIsDecimalTag; }
        }

        protected virtual string ValueTagName { 
            get { return defaultValueTag; }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer stringSerializer = new XmlSerializer(typeof(string));
            XmlSerializer boolSerializer = new XmlSerializer(typeof(bool));
            XmlSerializer uintSerializer = new XmlSerializer(typeof(uint));

            // The reader starts on the wrapper element opened by the calling serializer; if it is
            // empty, nothing follows and the fields keep their current values.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            reader.ReadStartElement(this.EnumTagName);

            reader.ReadStartElement(this.NameTagName);
            // The string serializer reads its own inner element, which WriteXml's matching
            // serializer wrote inside the Name element.
            this.Name = (string)stringSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement(this.IsDecimalTagName);
            this.IsDecimal = (bool)boolSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement(this.ValueTagName);
            this.Value = (uint)uintSerializer.Deserialize(reader);
            reader.ReadEndElement();

            // The first call closes the Enum element and the second closes the caller's wrapper,
            // leaving the reader past this item.
            reader.ReadEndElement();
            reader.ReadEndElement();

            reader.MoveToContent();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer stringSerializer = new XmlSerializer(typeof(string));
            XmlSerializer boolSerializer = new XmlSerializer(typeof(bool));
            XmlSerializer uintSerializer = new XmlSerializer(typeof(uint));

            writer.WriteStartElement(this.EnumTagName);
            writer.WriteStartElement(this.NameTagName);
            stringSerializer.Serialize(writer, this.Name);
            writer.WriteEndElement();

            writer.WriteStartElement(this.IsDecimalTagName);
            boolSerializer.Serialize(writer, this.IsDecimal);
            writer.WriteEndElement();

            writer.WriteStartElement(this.ValueTagName);
            uintSerializer.Serialize(writer, this.value);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Only the number is compared, so items numbered 3 named "On" and "Off" are equal;
        /// subclass instances pass the type check too.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is SerializableEnumItem))
                return false;

            return ((SerializableEnumItem)obj).value == this.value;
        }

        public override int GetHashCode()
        {
            // Hashes the same number Equals compares, so equal items always share a hash code.
            return this.value.GetHashCode();
        }
    }
}
