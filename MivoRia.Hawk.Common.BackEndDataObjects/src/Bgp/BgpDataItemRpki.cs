/*
 * Holds the RPKI validation result for one BGP data item as three lists of records: covering
 * entries that match, entries that match except for prefix length, and entries that match except
 * for origin ASN. The outcome in Status is derived from which lists are non-empty. The same three
 * lists, in the same order, are read and written through binary, string-keyed JSON, byte-keyed
 * JSON and XML forms, and can be filled with random data for testing. A null list and an empty
 * list are treated alike: counts report 0, equality ignores the difference, and the XML writer
 * emits nothing for either.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    public class BgpDataItemRpki : BaseVersionedData, ICloneable, IEquatable<BgpDataItemRpki>, IJsonReaderWriterByteDictionary, IRandomize
    {
        #region -- Constants/Statics ---

        public const byte CurrentVersionValue = 1;
        public const string ClassName = nameof(BgpDataItemRpki);

        /// <summary>
        /// Candidate values the randomizer draws the version from; 1 is the only entry, matching
        /// CurrentVersionValue.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
            RandomizeVersionKey,
            new long[] { 1 }
        );
        public const string RandomizeVersionKey = "BgpDataItemRpki.Version";

        /// <summary>
        /// Candidate record counts for the matches list when randomizing, with repeats, so 1
        /// appears four times and 4 once.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountMatches = new RandomizeParameter(
            RandomizeCountMatchesKey,
            new long[] { 0, 0, 1, 1, 1, 1, 2, 2, 3, 4 }
        );
        public const string RandomizeCountMatchesKey = "BgpDataItemRpki.CountMatches";

        /// <summary>
        /// Candidate counts for the unmatched-length list: eight of the ten entries are 0, so
        /// random items usually have none.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountUnmatchedLength = new RandomizeParameter(
            RandomizeCountUnmatchedLengthKey,
            new long[] { 0, 0, 0, 0, 0, 0, 0, 0, 1, 2 }
        );
        public const string RandomizeCountUnmatchedLengthKey = "BgpDataItemRpki.CountUnmatchedLength";

        private static readonly RandomizeParameter RandomizeCountUnmatchedOriginAsn = new RandomizeParameter(
            RandomizeCountUnmatchedOriginAsnKey,
            new long[] { 0, 0, 0, 0, 0, 0, 0, 0, 1, 2 }
        );
        public const string RandomizeCountUnmatchedOriginAsnKey = "BgpDataItemRpki.CountUnmatchedOriginAsn";

        /// <summary>
        /// These one-letter keys name the JSON entries and are also used as the XML element names
        /// for each list group.
        /// </summary>
        public const string JsonKeyMatches = "M";
        public const string JsonKeyUnmatchedLength = "L";
        public const string JsonKeyUnmatchedOriginAsn = "A";

        /// <summary>
        /// Keys for the byte-keyed JSON form; they must stay distinct from each other within this
        /// object.
        /// </summary>
        public const byte ByteKeyMatches = 1;
        public const byte ByteKeyUnmatchedLength = 2;
        public const byte ByteKeyUnmatchedOriginAsn = 3;

        public const string RpkiRecordKey = "RpkiRecord";
        /// <summary>
        /// Upper bound applied only by the list property setters, through AssignListRpkiRecords.
        /// </summary>
        private const int MaxRpkiRecords = 10;

        #endregion

        #region -- Construction/Destruction --

        public BgpDataItemRpki() : base()
        {
        }

        /// <summary>
        /// Builds new list objects from the source's lists, so adding or removing entries on the
        /// copy leaves the source's lists unchanged; a null list in the source stays null here.
        /// </summary>
        public BgpDataItemRpki(BgpDataItemRpki copyFrom)
            : base(copyFrom)
        {
            if (null != copyFrom._listMatches)
                _listMatches = new List<BgpRpkiRecord>(copyFrom._listMatches);
            if (null != copyFrom._listUnmatchedLength)
                _listUnmatchedLength = new List<BgpRpkiRecord>(copyFrom._listUnmatchedLength);
            if (null != copyFrom._listUnmatchedOriginAsn)
                _listUnmatchedOriginAsn = new List<BgpRpkiRecord>(copyFrom._listUnmatchedOriginAsn);
        }

        #endregion

        #region -- Properties ---

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Null lists count as 0, so callers never need their own null checks for these counts.
        /// </summary>
        public int CountMatches => _listMatches?.Count ?? 0;
        public int CountUnmatchedLength => _listUnmatchedLength?.Count ?? 0;
        public int CountUnmatchedOriginAsn => _listUnmatchedOriginAsn?.Count ?? 0;

        public List<BgpRpkiRecord> ListMatches
        {
            get => _listMatches;
            // The setter may keep the caller's own list instance, or a trimmed copy when it holds
            // more than MaxRpkiRecords entries.
            set => _listMatches = AssignListRpkiRecords(value);
        }

        public List<BgpRpkiRecord> ListUnmatchedLength
        {
            get => _listUnmatchedLength;
            set => _listUnmatchedLength = AssignListRpkiRecords(value);
        }

        public List<BgpRpkiRecord> ListUnmatchedOriginAsn
        {
            get => _listUnmatchedOriginAsn;
            set => _listUnmatchedOriginAsn = AssignListRpkiRecords(value);
        }

        /// <summary>
        /// Matches take priority: with 1 match and 2 unmatched-length records the result is Valid.
        /// With no matches and any unmatched record it is Invalid, and with all three empty or null
        /// it is Unknown.
        /// </summary>
        public AvailableBgpRpkiStatus Status
        {
            get
            {
                var status = AvailableBgpRpkiStatus.Unknown;

                if (0 < CountMatches)
                    status = AvailableBgpRpkiStatus.Valid;
                else if (0 < CountUnmatchedLength || 0 < CountUnmatchedOriginAsn)
                    status = AvailableBgpRpkiStatus.Invalid;

                return status;
            }
        }

        #endregion

        #region -- Methods: private/protected --

        /// <summary>
        /// Returns the argument unchanged, null included, when it has at most 10 records; otherwise
        /// it returns a new list with only the first 10. For example, 12 records yield entries 0
        /// through 9, and the last two are dropped.
        /// </summary>
        private static List<BgpRpkiRecord> AssignListRpkiRecords(List<BgpRpkiRecord> list)
        {
            var assigned = list;
            var count = list?.Count ?? 0;

            if (count > MaxRpkiRecords)
            {
                assigned = new List<BgpRpkiRecord>(MaxRpkiRecords);

                for (var i = 0; i < MaxRpkiRecords; i++)
                    assigned.Add(list[i]);
            }

            return assigned;
        }

        #endregion

        #region --- Interfaces: IRandomize ---

        /// <summary>
        /// Passes the version and this type's version key to the shared utility, which selects the
        /// parameters for that version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region --- XML Reader/Writer ---

        /// <summary>
        /// Returns null rather than an empty list when the node list is null or has no children.
        /// Each child node becomes one record whatever its element name.
        /// </summary>
        private static List<BgpRpkiRecord> ReadListRpkiRecords(XmlNodeList list)
        {
            List<BgpRpkiRecord> records = null;

            var count = list?.Count ?? 0;

            if (0 < count)
            {
                records = new List<BgpRpkiRecord>(count);

                for (var i = 0; i < count; i++)
                {
                    var record = new BgpRpkiRecord();
                    record.Read(list[i]);

                    records.Add(record);
                }
            }

            return records;
        }

        /// <summary>
        /// A null or empty list writes no element at all, so reading it back gives null.
        /// </summary>
        private static void WriteListRpkiRecords(XmlNode parent, XmlDocument document, string nodeKey, List<BgpRpkiRecord> list)
        {
            var count = list?.Count ?? 0;

            if (0 == count)
                return;

            // One group element per list, named by nodeKey. Each record gets its own RpkiRecordKey
            // node, filled by the record's Write, then appended under the group.
            var nodeParent = parent.GetXmlNodeForWriting(document, nodeKey);

            for (var i = 0; i < count; i++)
            {
                var record = list[i];
                var nodeRecord = parent.GetXmlNodeForWriting(document, RpkiRecordKey);

                record.Write(nodeRecord, document);
                nodeParent.AppendChild(nodeRecord);
            }
        }

        #endregion

        #region -- Interfaces: ICloneable/IEquatable --

        public object Clone()
        {
            return new BgpDataItemRpki(this);
        }

        /// <summary>
        /// Compares counts before contents, so a null list equals an empty one because
        /// SequenceEqual is skipped when the count is 0. Records are compared in order, using their
        /// own equality.
        /// </summary>
        public bool Equals(BgpDataItemRpki other)
        {
            var isEqual =
                null != other &&
                CountMatches.Equals(other.CountMatches) &&
                (0 == CountMatches || _listMatches.SequenceEqual(other._listMatches)) &&
                CountUnmatchedLength.Equals(other.CountUnmatchedLength) &&
                (0 == CountUnmatchedLength || _listUnmatchedLength.SequenceEqual(other._listUnmatchedLength)) &&
                CountUnmatchedOriginAsn.Equals(other.CountUnmatchedOriginAsn) &&
                (0 == CountUnmatchedOriginAsn || _listUnmatchedOriginAsn.SequenceEqual(other._listUnmatchedOriginAsn));

            return isEqual;
        }

        #endregion

        #region -- Interfaces: IMonitorContent --

        /// <summary>
        /// Only non-empty lists produce a row, labelled with the count, such as "Matches (3)". An
        /// object with all lists empty yields just the writer's empty output.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            if (0 < CountMatches)
                writer.TableKeyValueRecord($"Matches ({CountMatches})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listMatches));

            if (0 < CountUnmatchedLength)
                writer.TableKeyValueRecord($"Unmatched-Length ({CountUnmatchedLength})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listUnmatchedLength));

            if (0 < CountUnmatchedOriginAsn)
                writer.TableKeyValueRecord($"Unmatched-Origin-ASN ({CountUnmatchedOriginAsn})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listUnmatchedOriginAsn));

            return writer.ToString();
        }

        #endregion

        #region --- Interfaces: IRandomize ---

        /// <summary>
        /// Each list's target size is drawn from its own candidate table and passed to the shared
        /// list randomizer. The order of these calls fixes the order in which random values are
        /// consumed.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            RandomizeUtility.RandomizeList(ref _listMatches, parameters, (int)RandomizeUtility.RandomByte(parameters, RandomizeCountMatches), true);
            RandomizeUtility.RandomizeList(ref _listUnmatchedLength, parameters, (int)RandomizeUtility.RandomByte(parameters, RandomizeCountUnmatchedLength), true);
            RandomizeUtility.RandomizeList(ref _listUnmatchedOriginAsn, parameters, (int)RandomizeUtility.RandomByte(parameters, RandomizeCountUnmatchedOriginAsn), true);
        }

        #endregion

        #region --- Interfaces: IBinaryReaderWriter ---

        /// <summary>
        /// The base versioned data is read first, then the three lists. This order must match
        /// Write(BinaryWriter) exactly, or later fields are read from the wrong bytes.
        /// </summary>
        public override void Read(BinaryReader r)
        {
            base.Read(r);

            r.ReadList1(ref _listMatches);
            r.ReadList1(ref _listUnmatchedLength);
            r.ReadList1(ref _listUnmatchedOriginAsn);
        }

        #endregion

        #region --- Interfaces: IJsonReader/Writer (String) ---

        /// <summary>
        /// Assigns the fields directly, so the 10-record cap from the property setters does not
        /// apply to lists read here.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> r)
        {
            var deserializer = new JsonDeserializer(r);

            deserializer.GetListWithObjects(JsonKeyMatches, out _listMatches);
            deserializer.GetListWithObjects(JsonKeyUnmatchedLength, out _listUnmatchedLength);
            deserializer.GetListWithObjects(JsonKeyUnmatchedOriginAsn, out _listUnmatchedOriginAsn);
        }

        #endregion

        #region --- Interfaces: IJsonReader/Writer (Byte) ---

        public void Read(IDictionary<byte, JsonObject> r)
        {
            var deserializer = new JsonByteDeserializer(r);

            deserializer.GetListWithObjects(ByteKeyMatches, out _listMatches);
            deserializer.GetListWithObjects(ByteKeyUnmatchedLength, out _listUnmatchedLength);
            deserializer.GetListWithObjects(ByteKeyUnmatchedOriginAsn, out _listUnmatchedOriginAsn);
        }

        #endregion

        #region --- Interfaces: IJsonReaderByteDictionary ---

        /// <summary>
        /// Clears all three lists first. If the input is null or not a dictionary, the object is
        /// left with no records.
        /// </summary>
        public void Read(JsonObject r)
        {
            Reset();

            if (!(r?.IsDictionary ?? false))
                return;

            // Hands the wrapped dictionary to the matching Read overload for that dictionary type.
            Read(r.DictionaryObject);
        }

        #endregion

        #region --- Interfaces: IXmlReader/Writer ---

        /// <summary>
        /// A missing group element gives null for that list, because ReadListRpkiRecords receives
        /// null. Lists are assigned directly, bypassing the setter cap.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            var xmlMatch = parent.GetXmlNodeForReading(JsonKeyMatches);
            _listMatches = ReadListRpkiRecords(xmlMatch?.ChildNodes);

            var xmlUnmatchedLength = parent.GetXmlNodeForReading(JsonKeyUnmatchedLength);
            _listUnmatchedLength = ReadListRpkiRecords(xmlUnmatchedLength?.ChildNodes);

            var xmlUnmatchedOriginAsn = parent.GetXmlNodeForReading(JsonKeyUnmatchedOriginAsn);
            _listUnmatchedOriginAsn = ReadListRpkiRecords(xmlUnmatchedOriginAsn?.ChildNodes);
        }

        #endregion

        #region --- Interfaces: IStringFormattable ---

        public override string ToString()
        {
            // For example, 2 matches and 1 origin-ASN mismatch print as "matches=2; unmatched
            // (length=0; origin_asn=1)".
            return $"matches={CountMatches}; unmatched (length={CountUnmatchedLength}; origin_asn={CountUnmatchedOriginAsn})";
        }

        #endregion

        #region --- Interfaces: IBinaryReader/Writer ---

        /// <summary>
        /// Mirrors Read(BinaryReader): base data, then matches, unmatched length, unmatched origin
        /// ASN.
        /// </summary>
        public override void Write(BinaryWriter w)
        {
            base.Write(w);

            w.WriteList1(_listMatches);
            w.WriteList1(_listUnmatchedLength);
            w.WriteList1(_listUnmatchedOriginAsn);
        }

        #endregion

        #region --- Interfaces: IJsonReader/Writer (String) ---

        /// <summary>
        /// Entry keys must match those used in Read(IDictionary&lt;string, JsonObject&gt;) for a
        /// round trip to work.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> w)
        {
            var builder = new JsonSerializationBuilder(w);

            builder
                .AddEntry(JsonKeyMatches, _listMatches)
                .AddEntry(JsonKeyUnmatchedLength, _listUnmatchedLength)
                .AddEntry(JsonKeyUnmatchedOriginAsn, _listUnmatchedOriginAsn)
            ;
        }

        #endregion

        #region --- Interfaces: IJsonReader/Writer (Byte) ---

        public void Write(IDictionary<byte, JsonObject> w)
        {
            var builder = new JsonSerializationByteBuilder(w);

            builder
                .AddEntry(ByteKeyMatches, _listMatches)
                .AddEntry(ByteKeyUnmatchedLength, _listUnmatchedLength)
                .AddEntry(ByteKeyUnmatchedOriginAsn, _listUnmatchedOriginAsn)
            ;
        }

        /// <summary>
        /// Produces the string-keyed JSON form wrapped in a single JsonObject, the counterpart of
        /// Read(JsonObject).
        /// </summary>
        public void Write(out JsonObject w)
        {
            var dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);

            w = new JsonObject(dictionary);
        }

        #endregion

        #region --- Interfaces: IXmlReader/Writer ---

        /// <summary>
        /// Writes the groups in the same order Read(XmlNode) looks them up. Empty lists are omitted
        /// rather than written as empty elements.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            WriteListRpkiRecords(parent, document, JsonKeyMatches, _listMatches);
            WriteListRpkiRecords(parent, document, JsonKeyUnmatchedLength, _listUnmatchedLength);
            WriteListRpkiRecords(parent, document, JsonKeyUnmatchedOriginAsn, _listUnmatchedOriginAsn);
        }

        #endregion

        #region -- Methods: public --

        /// <summary>
        /// After Reset every count is 0 and Status reports Unknown.
        /// </summary>
        public void Reset()
        {
            _listMatches = null;
            _listUnmatchedLength = null;
            _listUnmatchedOriginAsn = null;
        }

        #endregion

        #region -- Fields ---

        /// <summary>
        /// Null means no records; the setters, the readers and Reset may all leave these null.
        /// </summary>
        private List<BgpRpkiRecord> _listMatches;
        private List<BgpRpkiRecord> _listUnmatchedLength;
        private List<BgpRpkiRecord> _listUnmatchedOriginAsn;

        #endregion
    }
}
