/*
 * Holds a label as an Id and a Name and converts it to and from several forms. These are a
 * byte-keyed BSON stream after the version header, a string-keyed JSON dictionary, and light JSON
 * and XML forms that carry only the name, for use inside arrays. It also emits HTML table rows for
 * monitoring and can fill itself from RandomizeParameter defaults. Equality combines the base
 * comparison, the Id and the light name comparison.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [CPDataContract(27)]
    public class FeederLabelValue : BaseVersionedData, IKey, IEquatable<FeederLabelValue>, IRandomize, IMonitorHeaderContentFooterPivoted, IJsonReaderWriterByteDictionary, ICloneable
    {
        #region Public Constants

        public const byte CurrentVersionValue = 1;
        public const string ClassName = "FeederLabelValue";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeNameKey = ClassName + ".Name";
        public const int MaxNameLength = 128;

        #endregion Public Constants

        #region Private Constants

        /// <summary>
        /// Byte keys shared by the CPMember attributes and the byte-keyed Read and Write; they must
        /// stay matched for stored data to read back.
        /// </summary>
        private const byte ByteKeyId = 1;
        private const byte ByteKeyName = 2;
        /// <summary>One above the highest byte key.</summary>
        private const byte DictionaryMaxSize = ByteKeyName + 1;
        /// <summary>
        /// String keys for the JSON dictionary form only; the byte form does not use them.
        /// </summary>
        private const string JsonKeyId = "ID";
        private const string JsonKeyName = "N";
        /// <summary>
        /// Element name WriteLight uses for the XML child node; it is internal, so other types in
        /// the assembly can use it too.
        /// </summary>
        internal const string JsonSubKeyValue = "Value";

        #endregion Private Constants

        #region Private Variables

        /// <summary>
        /// Defaults for Randomize: the version fixed at CurrentVersionValue, Id between 0 and
        /// 100000, and Name an English string with bounds 4 and 15.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 0, 100000);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 4, 15);

        private int _id;
        private string _name;

        #endregion Private Variables

        #region Public Properties

        /// <summary>
        /// Unique Identifier
        /// </summary>
        [DataMember]
        [CPMember(ByteKeyId)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Name
        /// </summary>
        [DataMember]
        [CPMember(ByteKeyName, Max = MaxNameLength)]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // The setter passes MaxNameLength and the Truncate and AllowNull options to
                // SetMember. The constructors and the Read methods write _name directly and do not
                // go through it.
                ConfigParameter.SetMember(ref _name, value, MaxNameLength, "Name", ConfigParameter.SetMemberOptions.Truncate | ConfigParameter.SetMemberOptions.AllowNull);
            }
        }

        #endregion Public Properties

        #region IBinaryReaderWriter Properties

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }
        public override int DictionaryCapacity
        {
            get
            {
                return 5;
            }
        }

        #endregion IBinaryReaderWriter Properties

        #region IKey Properties

        public object Key
        {
            get { return _id; }
        }

        #endregion IKey Properties

        #region Constructors

        public FeederLabelValue() { }

        /// <summary>
        /// Copies the EF row's fields straight into the backing fields, so the name does not go
        /// through the Name setter.
        /// </summary>
        public FeederLabelValue(LabelValue labelValue)
        {
            _id = labelValue.Id;
            _name = labelValue.Name;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        public FeederLabelValue(FeederLabelValue copyFrom)
        {
            _id = copyFrom._id;
            _name = copyFrom._name;
        }

        #endregion Constructors

        #region Public Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion Public Methods

        #region IMonitorHeaderContentFooterPivoted Members

        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            // Opens the table and writes the Id and Name heading. Each content call returns one
            // row with its cells in that same order, so the two methods must change together.
            htmlWriter.Table().Tr().Th("Id").Th("Name").TrEnd();
            return htmlWriter.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            htmlWriter.Tr().Td(_id).Td(_name).TrEnd();
            return htmlWriter.ToString();
        }

        #endregion IMonitorHeaderContentFooterPivoted Members

        #region Binary Reader Writer

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Mirrors Write: the base header is read first, then the byte-keyed BSON body.
            JsonObject.ReadByteBson(this, reader, true);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // DictionaryMaxSize - 1 is 2, the number of byte keys the byte-keyed Write adds.
            JsonObject.WriteByteBson(this, writer, true, (byte)(DictionaryMaxSize - 1));
        }

        #endregion Binary Reader Writer

        #region Json Reader Writer

        public void Read(IDictionary<byte, JsonObject> reader)
        {
            // Fills the backing fields directly, so a name read here is not passed to SetMember.
            var deserializer = new JsonByteDeserializer(reader);
            _id = deserializer.GetInt(ByteKeyId);
            _name = deserializer.GetString(ByteKeyName);
        }

        public void Write(IDictionary<byte, JsonObject> writer)
        {
            var serializer = new JsonSerializationByteBuilder(writer);
            serializer.AddEntry(ByteKeyId, _id)
                .AddEntry(ByteKeyName, _name);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);
            _id = deserializer.GetInt(JsonKeyId);
            _name = deserializer.GetString(JsonKeyName);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var serializer = new JsonSerializationBuilder(writer);
            serializer.AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyName, _name);
        }

        #endregion Json Reader Writer

        #region IRandomize Members

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version, Id and Name are drawn in that order; only Name goes through its property
            // setter and so through SetMember.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            Id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
        }

        #endregion IRandomize Members

        #region ICloneable Members

        public object Clone()
        {
            // Builds the copy through the copy constructor; both fields are ints or strings, so
            // changing the clone's fields later leaves the original untouched.
            return new FeederLabelValue(this);
        }

        #endregion ICloneable Members

        #region IEquatable<FeederLabelValue> Members

        public bool Equals(FeederLabelValue other)
        {
            // Base equality is checked first, then Id, then the name through EqualsLight; the &&
            // chain stops at the first mismatch.
            var equals = base.Equals(other)
                         && this.Id == other.Id
                         && EqualsLight(other);
            return equals;
        }

        #endregion IEquatable<FeederLabelValue> Members

        #region Json Serializer without Keys

        /// <summary>
        /// Use for arrays of this object
        /// </summary>
        /// <param name="jsonObject"></param>
        public void ReadLight(JsonObject jsonObject)
        {
            // Light forms carry only the name, so Id keeps whatever value it had before.
            _name = jsonObject.StringObject;
        }

        /// <summary>
        /// Use for arrays of this object
        /// </summary>
        /// <param name="jsonObject"></param>
        public void WriteLight(JsonObject jsonObject)
        {
            jsonObject.SetValue(JsonObject.ObjectType.String, _name);
        }

        /// <summary>
        /// Deserializer for XML
        /// </summary>
        /// <param name="node"></param>
        public void ReadLight(XmlNode node)
        {
            _name = node.InnerText;
        }

        public void WriteLight(XmlNode parent, XmlDocument document)
        {
            // The name becomes the inner text of the node that XmlUtility returns under parent for
            // the Value key.
            var node = XmlUtility.GetXmlNodeForWriting(parent, document, JsonSubKeyValue);
            node.InnerText = _name;
        }

        /// <summary>
        /// Use when Array as parameter
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool EqualsLight(FeederLabelValue other)
        {
            // String == is ordinal and case-sensitive, and it treats two null names as equal.
            var equals = this._name == other._name;
            return equals;
        }

        #endregion Json Serializer without Keys
    }
}
