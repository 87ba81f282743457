/*
 * Holds one route-origin record of ASN, prefix, maximum length and trust anchor, and converts it
 * between binary, string-keyed JSON, byte-keyed JSON, XML, monitor HTML and randomized test
 * values. The prefix and trust anchor strings are normally assigned through setters that pass a
 * limit of 255 to ConfigParameter.SetMember. The copy constructor, binary Read and Reset write the
 * backing fields directly and so bypass those setters. For monitor output, the pivoted header
 * opens a table and writes one header row. The pivoted content then writes one row per record, in
 * the same column order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    public class BgpRpkiRecord : BaseVersionedData, ICloneable, IEquatable<BgpRpkiRecord>, IJsonReaderWriter, IJsonReaderWriterByteDictionary,
        IMonitorHeaderContentFooterPivoted, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "BgpRpkiRecord";
        public const string RandomizeVersionKey = "BgpRpkiRecord.Version";
        public const string RandomizeAsnKey = "BgpRpkiRecord.Asn";
        public const string RandomizePrefixKey = "BgpRpkiRecord.Prefix";
        public const string RandomizeMaxLengthKey = "BgpRpkiRecord.MaxLength";
        public const string RandomizeTrustAnchorKey = "BgpRpkiRecord.TrustAnchor";
        public const string JsonKeyAsn = "A";
        public const string JsonKeyPrefix = "P";
        public const string JsonKeyMaxLength = "M";
        public const string JsonKeyTrustAnchor = "T";
        public const byte ByteKeyAsn = 1;
        public const byte ByteKeyPrefix = 2;
        public const byte ByteKeyMaxLength = 3;
        public const byte ByteKeyTrustAnchor = 4;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Random ASNs fall between 10000 and 100000.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAsn = new RandomizeParameter(RandomizeAsnKey, 10000, 100000);
        /// <summary>
        /// Random prefixes are picked from twenty fixed /24 strings rather than generated, so
        /// generated records repeat prefixes.
        /// </summary>
        private static readonly RandomizeParameter RandomizePrefix = new RandomizeParameter(RandomizePrefixKey,
            "10.10.10.0/24", "11.11.11.0/24", "12.12.12.0/24", "13.13.13.0/24", "14.14.14.0/24", "15.15.15.0/24", "16.16.16.0/24", "17.17.17.0/24", "18.18.18.0/24", "19.19.19.0/24",
            "20.20.20.0/24", "21.21.21.0/24", "22.22.22.0/24", "23.23.23.0/24", "24.24.24.0/24", "25.25.25.0/24", "26.26.26.0/24", "27.27.27.0/24", "28.28.28.0/24", "29.29.29.0/24");
        /// <summary>
        /// The maximum length is drawn from 0 to 128, which fits in the byte-typed MaxLength.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMaxLength = new RandomizeParameter(RandomizeMaxLengthKey, 0x0, 128);
        /// <summary>
        /// The trust anchor is a random mixed-case English string built with the bounds 8 and 16.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTrustAnchor = new EnglishStringRandomizeParameter(RandomizeTrustAnchorKey, RandomizeStringCase.Mixed, 8, 16);

        public int Asn { get; set; }
        public string Prefix
        {
            get => _prefix;
            // Assignments go through ConfigParameter.SetMember with a limit of 255 and the
            // randomize key, so what is stored can depend on that helper rather than being the raw
            // value.
            set => ConfigParameter.SetMember(ref _prefix, value, 255, RandomizePrefixKey);
        }
        public byte MaxLength { get; set; }
        public string TrustAnchor
        {
            get => _trustAnchor;
            set => ConfigParameter.SetMember(ref _trustAnchor, value, 255, RandomizeTrustAnchorKey);
        }

        private string _prefix;
        private string _trustAnchor;

        public override byte CurrentVersion => CurrentVersionValue;

        public BgpRpkiRecord()
        { }
        /// <summary>
        /// The string fields are copied into the backing fields directly, so the copy does not pass
        /// through the SetMember setters.
        /// </summary>
        public BgpRpkiRecord(BgpRpkiRecord copyFrom) : base(copyFrom)
        {
            Asn = copyFrom.Asn;
            _prefix = copyFrom._prefix;
            MaxLength = copyFrom.MaxLength;
            _trustAnchor = copyFrom._trustAnchor;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public object Clone()
        {
            return new BgpRpkiRecord(this);
        }

        public bool Equals(BgpRpkiRecord other)
        {
            // Strings are compared ordinally, and null equals only null; Version does not take
            // part.
            return Asn.Equals(other.Asn) && string.Equals(_prefix, other._prefix) && MaxLength.Equals(other.MaxLength) && string.Equals(_trustAnchor, other._trustAnchor);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer.TableKeyValueRecord("Asn", Asn)
                .TableKeyValueRecord("Prefix", _prefix)
                .TableKeyValueRecord("Max-Length", MaxLength)
                .TableKeyValueRecord("Trust-Anchor", _trustAnchor);

            return writer.ToString();
        }
        /// <summary>
        /// Writes one table row whose cells follow the column order of GetMonitorHeaderPivoted, so
        /// the two must be changed together.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Tr()
                .Td(Asn).Td(_prefix).Td(MaxLength).Td(_trustAnchor)
                .TrEnd();

            return writer.ToString();
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            // The non-pivoted view uses the shared key-value header, which fits the key-value rows
            // from GetMonitorContent.
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // Opens the table and writes the header row, and the rows from
            // GetMonitorContentPivoted follow it.
            writer.Table().Tr()
                .Th("ASN").Th("Prefix").Th("Max-Length").Th("Trust-Anchor")
                .TrEnd();

            return writer.ToString();
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Each field is drawn from the caller's parameters, falling back to the static
            // parameter definitions above.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            Asn = RandomizeUtility.RandomInt(parameters, RandomizeAsn);
            Prefix = RandomizeUtility.RandomString(parameters, RandomizePrefix);
            MaxLength = RandomizeUtility.RandomByte(parameters, RandomizeMaxLength);
            TrustAnchor = RandomizeUtility.RandomString(parameters, RandomizeTrustAnchor);
        }

        public override void Read(BinaryReader r)
        {
            base.Read(r);

            // Fields are read in exactly the order Write(BinaryWriter) emits them: Int32 ASN,
            // length-prefixed prefix, one byte of maximum length, then the trust anchor. Any
            // change to one side must be mirrored in the other.
            Asn = r.ReadInt32();
            BinaryFileUtility.ReadVarString1(r, ref _prefix);
            MaxLength = r.ReadByte();
            BinaryFileUtility.ReadVarString1(r, ref _trustAnchor);
        }

        public override void Read(IDictionary<string, JsonObject> r)
        {
            JsonDeserializer deserializer = new JsonDeserializer(r);

            // Missing keys give ASN 0 and null strings; the strings pass through the property
            // setters.
            Asn = deserializer.GetInt(JsonKeyAsn, 0);
            Prefix = deserializer.GetString(JsonKeyPrefix, null);
            MaxLength = deserializer.GetByte(JsonKeyMaxLength);
            TrustAnchor = deserializer.GetString(JsonKeyTrustAnchor, null);
        }
        public void Read(IDictionary<byte, JsonObject> r)
        {
            var deserializer = new JsonByteDeserializer(r);

            // The byte-keyed form uses the deserializer's own defaults for missing entries, as no
            // defaults are passed here.
            Asn = deserializer.GetInt(ByteKeyAsn);
            Prefix = deserializer.GetString(ByteKeyPrefix);
            MaxLength = deserializer.GetByte(ByteKeyMaxLength);
            TrustAnchor = deserializer.GetString(ByteKeyTrustAnchor);
        }
        public void Read(JsonObject r)
        {
            // Reset runs first, so a null or non-dictionary input leaves all four fields at zero
            // or null.
            Reset();

            if (r?.IsDictionary != true)
            {
                return;
            }
            Read(r.DictionaryObject);
        }

        public override void Read(XmlNode parent)
        {
            var xmlNode = XmlUtility.GetXmlNodeForReading(parent, "A");
            // Each missing XML child maps to 0 or null, which mirrors the Write below that skips
            // zero and empty values.
            Asn = xmlNode != null ? XmlUtility.GetXmlNodeInt(xmlNode) : 0;
            xmlNode = XmlUtility.GetXmlNodeForReading(parent, "P");
            Prefix = xmlNode != null ? XmlUtility.GetXmlNodeString(xmlNode) : null;
            xmlNode = XmlUtility.GetXmlNodeForReading(parent, "M");
            MaxLength = xmlNode != null ? XmlUtility.GetXmlNodeByte(xmlNode) : (byte)0;
            xmlNode = XmlUtility.GetXmlNodeForReading(parent, "T");
            TrustAnchor = xmlNode != null ? XmlUtility.GetXmlNodeString(xmlNode) : null;
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);

            w.Write(Asn);
            BinaryFileUtility.WriteVarString1(w, _prefix);
            w.Write(MaxLength);
            BinaryFileUtility.WriteVarString1(w, _trustAnchor);
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {
            var builder = new JsonSerializationBuilder(w);
            builder.AddEntry(JsonKeyAsn, Asn)
                .AddEntry(JsonKeyPrefix, _prefix)
                .AddEntry(JsonKeyMaxLength, MaxLength)
                .AddEntry(JsonKeyTrustAnchor, _trustAnchor);
        }
        public void Write(IDictionary<byte, JsonObject> w)
        {
            var builder = new JsonSerializationByteBuilder(w);
            builder.AddEntry(ByteKeyAsn, Asn)
                .AddEntry(ByteKeyPrefix, _prefix)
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
            // Only positive values are written, so a negative ASN is dropped and reads back as 0.
            if (0 < Asn)
            {
                XmlUtility.GetXmlNodeForWritingValue(parent, document, "A", Asn);
            }

            // An empty prefix writes no node and therefore reads back as null, not as the empty
            // string.
            if (!string.IsNullOrEmpty(_prefix))
            {
                XmlUtility.GetXmlNodeForWritingValue(parent, document, "P", _prefix);
            }

            if (0 < MaxLength)
            {
                XmlUtility.GetXmlNodeForWritingValue(parent, document, "M", MaxLength);
            }

            if (!string.IsNullOrEmpty(_trustAnchor))
            {
                XmlUtility.GetXmlNodeForWritingValue(parent, document, "T", _trustAnchor);
            }
        }

        /// <summary>
        /// Version is left unchanged, and the strings are nulled through their backing fields
        /// without calling SetMember.
        /// </summary>
        public void Reset()
        {
            Asn = 0;
            _prefix = null;
            MaxLength = 0;
            _trustAnchor = null;
        }
    }
}
