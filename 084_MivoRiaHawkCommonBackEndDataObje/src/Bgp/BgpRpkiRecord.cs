/*
 * Holds an integer ASN, a prefix string, a byte maximum length and a trust-anchor string, and
 * converts them between a binary stream, string-keyed and byte-keyed JSON dictionaries, a
 * JsonObject wrapper and XML. The property setters for the two strings go through
 * ConfigParameter.SetMember, while the copy constructor, the binary read and Reset write the
 * backing fields directly. Monitor output is either a key/value table or, for the pivoted form, a
 * single row whose cells follow the column order of GetMonitorHeaderPivoted. XML uses the JSON
 * keys as element names and leaves out zero or empty values, which read back as 0 or null.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.BackEndDataObjects;
using MivoRia.Common.Server.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.MonitorQueryObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    [DataContract]
    public class BgpRpkiRecord
        : BaseVersionedData
        , ICloneable
        , IEquatable<BgpRpkiRecord>
        , IJsonReaderWriter
        , IJsonReaderWriterByteDictionary
        , IMonitorHeaderContentFooterPivoted
        , IRandomize
    {
        public const byte CurrentVersionValue = 1;

        public const string ClassName = "BgpRpkiRecord";

        public const string RandomizeVersionKey = $"{ClassName}.Version";
        public const string RandomizeAsnKey = $"{ClassName}.Asn";
        public const string RandomizePrefixKey = $"{ClassName}.Prefix";
        public const string RandomizeMaxLengthKey = $"{ClassName}.MaxLength";
        public const string RandomizeTrustAnchorKey = $"{ClassName}.TrustAnchor";

        public const string JsonKeyAsn = "A";
        public const string JsonKeyPrefix = "P";
        public const string JsonKeyMaxLength = "M";
        public const string JsonKeyTrustAnchor = "T";

        public const byte ByteKeyAsn = 0x01;
        public const byte ByteKeyPrefix = 0x02;
        public const byte ByteKeyMaxLength = 0x03;
        public const byte ByteKeyTrustAnchor = 0x04;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeAsn = new RandomizeParameter(RandomizeAsnKey, 10000, 100000);
        /// <summary>
        /// The randomized prefix is picked from this fixed list of twenty /24 prefixes.
        /// </summary>
        private static readonly RandomizeParameter RandomizePrefix = new RandomizeParameter(RandomizePrefixKey, "10.10.10.0/24", "11.11.11.0/24", "12.12.12.0/24", "13.13.13.0/24", "14.14.14.0/24", "15.15.15.0/24", "16.16.16.0/24", "17.17.17.0/24", "18.18.18.0/24", "19.19.19.0/24", "20.20.20.0/24", "21.21.21.0/24", "22.22.22.0/24", "23.23.23.0/24", "24.24.24.0/24", "25.25.25.0/24", "26.26.26.0/24", "27.27.27.0/24", "28.28.28.0/24", "29.29.29.0/24");
        /// <summary>
        /// The randomized MaxLength falls in a range bounded by 0 and 128.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMaxLength = new RandomizeParameter(RandomizeMaxLengthKey, 0, 128);
        /// <summary>
        /// The randomized trust anchor is an all-lowercase English string between 8 and 16
        /// characters long.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTrustAnchor = new EnglishStringRandomizeParameter(RandomizeTrustAnchorKey, RandomizeStringCase.AllLower, 8, 16);

        #region Public Properties

        [DataMember]
        public int Asn { get; set; }

        [DataMember]
        public string? Prefix
        {
            get => _prefix;
            // Assignments go through ConfigParameter.SetMember with a limit of 255 and the
            // randomize key instead of storing the value directly.
            set => ConfigParameter.SetMember(ref _prefix, value, 255, RandomizePrefixKey);
        }
        private string? _prefix = null;

        [DataMember]
        public byte MaxLength { get; set; }

        [DataMember]
        public string? TrustAnchor
        {
            get => _trustAnchor;
            set => ConfigParameter.SetMember(ref _trustAnchor, value, 255, RandomizeTrustAnchorKey);
        }
        private string? _trustAnchor = null;

        public override byte CurrentVersion { get => CurrentVersionValue; }

        #endregion

        #region Construction

        public BgpRpkiRecord()
        {
        }

        //IClonable is implemented
        public BgpRpkiRecord(BgpRpkiRecord copyFrom)
            : base(copyFrom)
        {
            Asn             = copyFrom.Asn;
            // The backing fields are copied directly, so the copy skips SetMember; sharing the
            // string references is harmless because strings are immutable.
            _prefix         = copyFrom._prefix;
            MaxLength       = copyFrom.MaxLength;
            _trustAnchor    = copyFrom._trustAnchor;
        }

        #endregion

        #region Static Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter>? parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region Core Methods

        public object Clone() => new BgpRpkiRecord(this);

        public bool Equals(BgpRpkiRecord other)
        {
            // string.Equals treats two null strings as equal, and Version is not part of the
            // comparison.
            return
            Asn.Equals(other.Asn)
            && string.Equals(_prefix, other._prefix)
            && MaxLength.Equals(other.MaxLength)
            && string.Equals(_trustAnchor, other._trustAnchor)
            ;
        }

        #endregion

        #region IMonitorObject

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer
                .TableKeyValueRecord("Asn", Asn)
                .TableKeyValueRecord("Prefix", _prefix)
                .TableKeyValueRecord("Max-Length", MaxLength)
                .TableKeyValueRecord("Trust-Anchor", _trustAnchor);

            return writer.ToString();
        }

        #endregion

        #region IMonitorObjectPivoted

        /// <summary>
        /// Emits one table row whose four cells are in the same order as the headings from
        /// GetMonitorHeaderPivoted, so the two must be changed together.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer
                .Tr()
                .Td(Asn)
                .Td(_prefix)
                .Td(MaxLength)
                .Td(_trustAnchor)
                .TrEnd();

            return writer.ToString();
        }

        /// <summary>
        /// The non-pivoted form uses the shared key/value header, matching the key/value rows from
        /// GetMonitorContent.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format) => MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);

        /// <summary>
        /// Opens the table and writes the heading row that the rows from GetMonitorContentPivoted
        /// fill in.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer
                .Table()
                .Tr()
                .Th("ASN")
                .Th("Prefix")
                .Th("Max-Length")
                .Th("Trust-Anchor")
                .TrEnd();

            return writer.ToString();
        }

        #endregion

        #region IRandomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = parameters.RandomByte(RandomizeVersion);
            Asn = parameters.RandomInt(RandomizeAsn);
            Prefix = parameters.RandomString(RandomizePrefix);
            MaxLength = parameters.RandomByte(RandomizeMaxLength);
            // Version is randomized here but is not cleared by Reset.
            TrustAnchor = parameters.RandomString(RandomizeTrustAnchor);
        }

        #endregion

        #region IData

        public override void Read(BinaryReader r)
        {
            base.Read(r);

            // The field order (Int32, variable-length string, byte, variable-length string) must
            // match Write(BinaryWriter) exactly, or every later field is read from the wrong
            // position.
            Asn = r.ReadInt32();
            // ReadVarString1 fills the backing field by reference, so values read from binary do
            // not pass through the SetMember setter.
            r.ReadVarString1(ref _prefix);
            MaxLength = r.ReadByte();
            r.ReadVarString1(ref _trustAnchor);
        }

        public override void Read(IDictionary<string, JsonObject> r)
        {
            var jsonDeserializer = new JsonDeserializer(r);

            // Unlike the binary read, the string-keyed and byte-keyed reads assign through the
            // properties, so the strings pass through SetMember.
            Asn = jsonDeserializer.GetInt(JsonKeyAsn);
            Prefix = jsonDeserializer.GetString(JsonKeyPrefix);
            MaxLength = jsonDeserializer.GetByte(JsonKeyMaxLength);
            TrustAnchor = jsonDeserializer.GetString(JsonKeyTrustAnchor);
        }

        public void Read(IDictionary<byte, JsonObject> r)
        {
            var jsonDeserializer = new JsonByteDeserializer(r);

            Asn = jsonDeserializer.GetInt(ByteKeyAsn);
            Prefix = jsonDeserializer.GetString(ByteKeyPrefix);
            MaxLength = jsonDeserializer.GetByte(ByteKeyMaxLength);
            TrustAnchor = jsonDeserializer.GetString(ByteKeyTrustAnchor);
        }

        public void Read(JsonObject r)
        {
            // Reset runs first, so null or non-dictionary input leaves every field at its zero or
            // null value.
            Reset();
            if (!(r?.IsDictionary ?? false))
                return;
            
            Read(r.DictionaryObject);
        }

        public override void Read(XmlNode parent)
        {
            // The locals reuse the property names, so the assignments use this. to reach the
            // members; a missing element yields 0 or null.
            var Asn = XmlUtility.GetXmlNodeForReading(parent, JsonKeyAsn);
            this.Asn = Asn is null ? 0 : XmlUtility.GetXmlNodeInt(Asn);

            var Prefix = XmlUtility.GetXmlNodeForReading(parent, JsonKeyPrefix);
            this.Prefix = Prefix is null ? null : XmlUtility.GetXmlNodeString(Prefix);

            var MaxLength = XmlUtility.GetXmlNodeForReading(parent, JsonKeyMaxLength);
            this.MaxLength = MaxLength is null ? (byte)0 : XmlUtility.GetXmlNodeByte(MaxLength);

            var TrustAnchor = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTrustAnchor);
            this.TrustAnchor = TrustAnchor is null ? null : XmlUtility.GetXmlNodeString(TrustAnchor);
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);

            w.Write(Asn);
            w.WriteVarString1(_prefix);
            w.Write(MaxLength);
            w.WriteVarString1(_trustAnchor);
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {
            var jsonSerializationBuilderBuilder = new JsonSerializationBuilder(w);

            // The JSON keys here are the same strings that the XML methods use as element names.
            jsonSerializationBuilderBuilder
                .AddEntry(JsonKeyAsn     , Asn)
                .AddEntry(JsonKeyPrefix  , _prefix)
                .AddEntry(JsonKeyMaxLength, MaxLength)
                .AddEntry(JsonKeyTrustAnchor, _trustAnchor);
        }

        public void Write(IDictionary<byte, JsonObject> w)
        {
            var jsonSerializationBuilderBuilder = new JsonSerializationByteBuilder(w);

            jsonSerializationBuilderBuilder
                .AddEntry(ByteKeyAsn     , Asn)
                .AddEntry(ByteKeyPrefix  , _prefix)
                .AddEntry(ByteKeyMaxLength, MaxLength)
                .AddEntry(ByteKeyTrustAnchor, _trustAnchor);
        }

        public void Write(out JsonObject w)
        {
            var dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);
            w = new JsonObject(dictionary);
        }

        public override void Write(XmlNode parent, XmlDocument document)
        {
            // Only positive values are written, so an Asn of -5 produces no element and is read
            // back as 0, and a MaxLength of 0 is likewise left out.
            if (0 < Asn)
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyAsn, Asn);
            // A null or empty prefix gets no element and is read back as null, so an empty string
            // does not survive an XML round trip.
            if(!string.IsNullOrEmpty(_prefix))
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyPrefix, _prefix!);
            if (0 < MaxLength)
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyMaxLength, MaxLength);
            if (!string.IsNullOrEmpty(_trustAnchor))
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyTrustAnchor, _trustAnchor!);
        }

        public void Reset()
        {
            // Version is left untouched, and the strings are cleared through their backing fields
            // without calling SetMember.
            Asn = 0;

            _prefix = null;
            MaxLength = 0;
            _trustAnchor = null;
        }

        #endregion
    }
}
