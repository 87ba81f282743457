using System;
using System.Globalization;
using System.Xml;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// XML read/write helpers of the data objects: child elements hold values as invariant text, attributes likewise.
    /// </summary>
    public static class XmlUtility
    {
        /// <summary>The child element called name, or null.</summary>
        public static XmlNode GetXmlNodeForReading(this XmlNode parent, string name)
        {
            return parent?[name];
        }

        public static XmlNode GetXmlNodeForWriting(this XmlNode parent, XmlDocument document, string name)
        {
            XmlElement element = document.CreateElement(name);
            parent.AppendChild(element);
            return element;
        }

        public static XmlNode GetXmlNodeForWritingValue(this XmlNode parent, XmlDocument document, string name, object value)
        {
            XmlNode node = GetXmlNodeForWriting(parent, document, name);
            node.InnerText = ToXmlText(value);
            return node;
        }

        public static XmlAttribute GetXmlAttributeForReading(this XmlNode node, string name)
        {
            return node?.Attributes?[name];
        }

        public static XmlAttribute GetXmlAttributeForWritingValue(this XmlNode node, XmlDocument document, string name, object value)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = ToXmlText(value);
            node.Attributes.Append(attribute);
            return attribute;
        }

        public static string ToXmlText(object value)
        {
            switch (value)
            {
                case null: return string.Empty;
                case bool b: return b ? "true" : "false";
                case DateTime dt: return dt.ToString("o", CultureInfo.InvariantCulture);
                case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        private static string Text(XmlNode node) => node is XmlAttribute attribute ? attribute.Value : node?.InnerText;

        public static string GetXmlNodeString(this XmlNode node) => Text(node);
        public static byte GetXmlNodeByte(this XmlNode node) => byte.Parse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static short GetXmlNodeShort(this XmlNode node) => short.Parse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static ushort GetXmlNodeUShort(this XmlNode node) => ushort.Parse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static int GetXmlNodeInt(this XmlNode node) => int.Parse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static uint GetXmlNodeUInt(this XmlNode node) => uint.Parse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static long GetXmlNodeLong(this XmlNode node) => long.Parse(Text(node), NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static float GetXmlNodeFloat(this XmlNode node) => float.Parse(Text(node), NumberStyles.Float, CultureInfo.InvariantCulture);
        public static double GetXmlNodeDouble(this XmlNode node) => double.Parse(Text(node), NumberStyles.Float, CultureInfo.InvariantCulture);
        public static bool GetXmlNodeBool(this XmlNode node) => bool.Parse(Text(node));
        public static DateTime GetXmlNodeDateTime(this XmlNode node) => DateTime.Parse(Text(node), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

        /// <summary>Writes obj to fileName with the XmlSerializer.</summary>
        public static void Serialize<T>(T obj, string fileName)
        {
            using var stream = System.IO.File.Create(fileName);
            new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(stream, obj);
        }

        /// <summary>Reads a T written by Serialize from fileName.</summary>
        public static T Deserialize<T>(string fileName)
        {
            using var stream = System.IO.File.OpenRead(fileName);
            return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(stream);
        }

        /// <summary>Parses XML text as is (no DTD processing); preserveWhitespace keeps the layout for writing back.</summary>
        public static XmlDocument ParseXmlRaw(string text, bool preserveWhitespace, bool throwOnError)
        {
            var document = new XmlDocument { PreserveWhitespace = preserveWhitespace, XmlResolver = null };
            try
            {
                document.LoadXml(text);
            }
            catch (XmlException) when (!throwOnError)
            {
                return null;
            }
            return document;
        }
    }
}
