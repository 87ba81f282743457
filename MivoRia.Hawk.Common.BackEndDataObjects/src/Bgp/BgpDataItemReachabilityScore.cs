/*
 * Holds a reachability score as two bytes, a numerator over a denominator, and moves it between
 * binary, string-keyed JSON, byte-keyed JSON, XML, monitor HTML and random test data. Each format
 * handles the same two fields under its own keys: "N" and "D" for JSON and as XML element names, 1
 * and 2 for byte-keyed JSON. The binary form is the only one that also carries the base class's
 * versioned data, written before the two bytes, so Read(BinaryReader) must mirror
 * Write(BinaryWriter) in that order. Every reader falls back to 0 for a value it cannot find.
 */
#region Using

using MivoRia.Common.Core.IO;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using System.Xml;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
#endregion
namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    public class BgpDataItemReachabilityScore : BaseVersionedData, ICloneable, IEquatable<BgpDataItemReachabilityScore>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
    {
        #region Constants
        /// <summary>
        /// Reported by CurrentVersion and used by Randomize as the version value in
        /// RandomizeVersion.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "BgpDataItemReachabilityScore";
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        public const string RandomizeVersionKey = "BgpDataItemReachabilityScore.Version";

        /// <summary>
        /// Random numerators are drawn with bounds 0 and 100. The denominator uses the same bounds
        /// but is then raised by Randomize to at least the numerator.
        /// </summary>
        private static readonly RandomizeParameter RandomizeNumerator = new RandomizeParameter(RandomizeNumeratorKey, 0L, 100L);
        public const string RandomizeNumeratorKey = "BgpDataItemReachabilityScore.Numerator";

        private static readonly RandomizeParameter RandomizeDenominator = new RandomizeParameter(RandomizeDenominatorKey, 0L, 100L);
        public const string RandomizeDenominatorKey = "BgpDataItemReachabilityScore.Denominator";

        /// <summary>
        /// These short keys serve the string-keyed JSON reader and writer and also name the XML
        /// elements.
        /// </summary>
        public const string JsonKeyNumerator = "N";
        public const string JsonKeyDenominator = "D";

        /// <summary>
        /// Keys for the byte-keyed dictionary form. Read and Write look values up by them, so both
        /// must keep using the same numbers.
        /// </summary>
        public const byte ByteKeyNumerator = 1;
        public const byte ByteKeyDenominator = 2;

        #endregion

        #region Properties
        /// <summary>
        /// Not limited by the setter. Only Randomize keeps it at least as large as Numerator.
        /// </summary>
        public byte Denominator { get; set; }

        public byte Numerator { get; set; }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }
        #endregion

        #region Constructors

        public BgpDataItemReachabilityScore()
        {
        }

        /// <summary>
        /// Stores the values as given, with no check that the numerator is at most the denominator,
        /// so 5/0 is accepted.
        /// </summary>
        public BgpDataItemReachabilityScore(byte numerator, byte denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        /// <summary>
        /// Copies the base versioned state through base(copyFrom) and then the two bytes; Clone
        /// relies on this constructor.
        /// </summary>
        public BgpDataItemReachabilityScore(BgpDataItemReachabilityScore copyFrom)
            : base(copyFrom)
        {
            Numerator = copyFrom.Numerator;
            Denominator = copyFrom.Denominator;
        }

        #endregion

        #region Methods

        #region Overrides

        /// <summary>
        /// Delegates to RandomizeUtility with this type's current version and version key, so
        /// callers get parameters matched to the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public object Clone()
        {
            return new BgpDataItemReachabilityScore(this);
        }

        /// <summary>
        /// Only Numerator and Denominator are compared; the base Version is not, so 3/4 at any
        /// version equals 3/4.
        /// </summary>
        public bool Equals(BgpDataItemReachabilityScore other)
        {
            bool retorno =
                Numerator.Equals(other.Numerator) &&
                Denominator.Equals(other.Denominator);
            return retorno;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.TableKeyValueRecord("Numerator", Numerator)
                .TableKeyValueRecord("Denominator", Denominator);
            return writer.ToString();
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        /// <summary>
        /// Example: a numerator draw of 70 and a denominator draw of 40 give Denominator =
        /// Math.Max(70, 40) = 70, a score of 70/70. A denominator draw of 90 would give 70/90.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            Numerator = RandomizeUtility.RandomByte(parameters, RandomizeNumerator);
            Denominator = Math.Max(Numerator, RandomizeUtility.RandomByte(parameters, RandomizeDenominator));
        }

        /// <summary>
        /// Base data first, then numerator, then denominator, the same order as
        /// Write(BinaryWriter). A change to one must be made in the other.
        /// </summary>
        public override void Read(BinaryReader r)
        {
            base.Read(r);
            Numerator = r.ReadByte();
            Denominator = r.ReadByte();
        }

        /// <summary>
        /// Reads only the two fields, not the base version data; a key that is absent gives 0.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> r)
        {
            JsonDeserializer unserializer = new JsonDeserializer(r);
            Numerator = unserializer.GetByte(JsonKeyNumerator, 0);
            Denominator = unserializer.GetByte(JsonKeyDenominator, 0);
        }

        public void Read(IDictionary<byte, JsonObject> r)
        {
            JsonByteDeserializer unserializer = new JsonByteDeserializer(r);
            Numerator = unserializer.GetByte(ByteKeyNumerator, 0);
            Denominator = unserializer.GetByte(ByteKeyDenominator, 0);
        }

        /// <summary>
        /// Reset runs first, so a null or non-dictionary value leaves the score at 0/0 rather than
        /// at its previous values.
        /// </summary>
        public void Read(JsonObject r)
        {
            Reset();
            if (r?.IsDictionary != true)
            {
                return;
            }

            Read(r.DictionaryObject);
        }

        /// <summary>
        /// A missing "N" or "D" element yields 0. This matches Write(XmlNode), which emits no
        /// element for a zero value.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            XmlNode node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyNumerator);
            Numerator = (node != null) ? XmlUtility.GetXmlNodeByte(node) : (byte)0;

            node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyDenominator);
            Denominator = (node != null) ? XmlUtility.GetXmlNodeByte(node) : (byte)0;
        }

        /// <summary>
        /// Example: numerator 3 and denominator 4 give "3/4".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}/{1}", Numerator, Denominator);
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);
            w.Write(Numerator);
            w.Write(Denominator);
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {

            // The 0 passed with each entry is the default for that key, the same value the readers
            // return when the key is absent.
            JsonSerializationBuilder serializer = new JsonSerializationBuilder(w);
            serializer
                .AddEntry(JsonKeyNumerator, Numerator, (byte)0)
                .AddEntry(JsonKeyDenominator, Denominator, (byte)0);
        }

        public void Write(IDictionary<byte, JsonObject> w)
        {
            JsonSerializationByteBuilder serializer = new JsonSerializationByteBuilder(w);
            serializer
                .AddEntry(ByteKeyNumerator, Numerator, (byte)0)
                .AddEntry(ByteKeyDenominator, Denominator, (byte)0);
        }

        /// <summary>
        /// Builds a fresh string-keyed dictionary, fills it through Write(IDictionary&lt;string,
        /// JsonObject&gt;) and wraps it, so this form and the dictionary form carry the same keys.
        /// </summary>
        public void Write(out JsonObject w)
        {
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);
            w = new JsonObject(dictionary);
        }

        public override void Write(XmlNode parent, XmlDocument document)
        {
            // Zero values are not written. Read(XmlNode) turns a missing element back into 0, so
            // 0/0 round-trips as a parent with no child elements.
            if (0 < Numerator)
            {
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyNumerator, Numerator);
            }

            if (0 < Denominator)
            {
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyDenominator, Denominator);
            }
        }
        #endregion

        #region Extra

        /// <summary>
        /// Called by Read(JsonObject) before parsing; it sets the score to 0/0 without touching
        /// Version.
        /// </summary>
        public void Reset()
        {
            Numerator = 0;
            Denominator = 0;
        }

        #endregion

        #endregion
    }
}
