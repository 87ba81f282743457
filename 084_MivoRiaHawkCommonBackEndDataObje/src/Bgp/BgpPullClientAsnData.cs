/*
 * Holds one ASN's active flag and change time as a versioned record that is keyed and sorted by
 * ASN. A record is built empty, copied, or taken from a FeederClientAsn, then filled by Read or
 * Randomize and saved by Write. Binary form writes the base data first and then a byte-keyed BSON
 * body. JSON form uses matching single-letter or numeric keys in both directions. The monitor
 * methods render a header row plus one HTML row per ASN.
 */
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    /// <summary>
    /// Represents globally-known (per-ASN) per-server-configured BGP configuration settings.
    /// </summary>
    public class BgpPullClientAsnData : BaseVersionedData, ICloneable, IComparable<BgpPullClientAsnData>, IDataValidator,
        IEquatable<BgpPullClientAsnData>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IKey, IRandomize
    {
        /// <summary>
        /// Reset and GetVersionParameters both use this value, so raising it changes which version
        /// new and reset records carry.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        public const string ClassName = "BgpPullClientAsnData";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeAsnKey = ClassName + ".Asn";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";

        /// <summary>
        /// The same keys are used by both Read and Write, so renaming one breaks reading data that
        /// was already stored.
        /// </summary>
        public const string JsonKeyIsActive = "A";
        public const string JsonKeyChangeDate = "D";
        public const string JsonKeyAsn = "N";

        /// <summary>
        /// Byte-key counterparts of the JSON keys, used by the byte-dictionary Read and Write.
        /// </summary>
        public const byte ByteKeyIsActive = 1;
        public const byte ByteKeyChangeDate = 2;
        public const byte ByteKeyAsn = 3;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
        /// <summary>
        /// Randomized ASNs fall between 1 and 10000, so they always pass the positive-ASN check in
        /// IsDataValid.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAsn = new RandomizeParameter(RandomizeAsnKey, 1, 10000);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
        private static readonly RandomizeParameter RandomizeIsActive = new BooleanRandomizeParameter(RandomizeIsActiveKey, 90);

        public int Asn { get; set; }
        public DateTime ChangeDate { get; internal set; }
        /// <summary>
        /// Defaults to true for new records and after Reset, but a JSON read with the key missing
        /// yields false.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public override byte CurrentVersion => CurrentVersionValue;
        /// <summary>
        /// Boxes Asn, so two records with the same ASN share a key even when their dates or flags
        /// differ.
        /// </summary>
        public object Key => Asn;

        public BgpPullClientAsnData()
        {
        }

        /// <summary>
        /// Copies all three fields after the base constructor runs; Clone relies on this
        /// constructor.
        /// </summary>
        public BgpPullClientAsnData(BgpPullClientAsnData copyFrom) : base(copyFrom)
        {
            Asn = copyFrom.Asn;
            ChangeDate = copyFrom.ChangeDate;
            IsActive = copyFrom.IsActive;
        }

        /// <summary>
        /// IsActive keeps its default of true here, because the feeder record supplies only the ASN
        /// and the date.
        /// </summary>
        public BgpPullClientAsnData(FeederClientAsn clientAsn)
        {
            Asn = clientAsn.Asn;
            // Cutting the date to whole milliseconds keeps it comparable under Equals with values
            // read back from serialized form.
            ChangeDate = DateTimeUtility.TruncateToMillisecond(clientAsn.ChangeDate);
        }

        #region Static

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region ICloneable

        /// <inheritdoc />
        public object Clone() => new BgpPullClientAsnData(this);

        #endregion

        #region IComparable

        /// <inheritdoc />
        public int CompareTo(BgpPullClientAsnData other) => Asn.CompareTo(other.Asn);

        #endregion

        #region IEquatable

        /// <inheritdoc />
        public bool Equals(BgpPullClientAsnData other) => ChangeDate.Equals(other.ChangeDate) && IsActive.Equals(other.IsActive) && Asn.Equals(other.Asn);

        #endregion

        #region BaseData

        /// <summary>
        /// Writes the cells in the same order as the header row (ASN link, flag, date), so the two
        /// methods must change together.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            htmlWriter.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(FeederAsnGlobalJob.Instance, Asn)).Td(IsActive).Td(ChangeDate.GetString()).TrEnd();
            return htmlWriter.ToString();
        }

        /// <summary>
        /// Opens the table and writes the header row that GetMonitorContent rows sit under.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            htmlWriter.Table().Tr().Th("ASN").Th("Is-Active?").Th("Change-Date (UTC)").TrEnd();
            return htmlWriter.ToString();
        }

        #endregion

        #region IDataValidator

        /// <inheritdoc />
        public bool IsDataValid() => 0 < Asn && !ChangeDate.Equals(DateTime.MinValue);

        #endregion

        #region IRandomize

        /// <inheritdoc />
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            Asn = RandomizeUtility.RandomInt(parameters, RandomizeAsn);
            ChangeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            IsActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
        }

        #endregion

        #region BaseVersionedData

        /// <summary>
        /// Reads the base part first and then the BSON body, the same order that
        /// Write(BinaryWriter) uses.
        /// </summary>
        public override void Read(BinaryReader r)
        {
            base.Read(r);
            JsonObject.ReadByteBson(this, r, true);
        }

        public override void Read(IDictionary<string, JsonObject> r)
        {
            var jsonDeserializer = new JsonDeserializer(r);
            // A missing date becomes DateTime.MinValue, which IsDataValid then rejects.
            ChangeDate = jsonDeserializer.GetDateTime(JsonKeyChangeDate, DateTime.MinValue);
            // Only a stored 1 counts as active. A missing or other value gives false, for example
            // 0 gives false and 2 also gives false.
            IsActive = jsonDeserializer.GetByte(JsonKeyIsActive, 0) == 1;
            Asn = jsonDeserializer.GetInt(JsonKeyAsn);
        }

        public void Read(IDictionary<byte, JsonObject> r)
        {
            var jsonDeserializer = new JsonByteDeserializer(r);
            ChangeDate = jsonDeserializer.GetDateTime(ByteKeyChangeDate, DateTime.MinValue);
            IsActive = jsonDeserializer.GetByte(ByteKeyIsActive, 0) == 1;
            Asn = jsonDeserializer.GetInt(ByteKeyAsn);
        }

        /// <summary>
        /// Reset runs first, so a null or non-dictionary input leaves Asn 0 and a MinValue date,
        /// and IsDataValid reports that record invalid.
        /// </summary>
        public void Read(JsonObject r)
        {
            Reset();
            if (r?.IsDictionary != true) return;

            Read(r.DictionaryObject);
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);
            JsonObject.WriteByteBson(this, w, true, 4);
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {
            var jsonSerializationBuilder = new JsonSerializationBuilder(w);
            // The date is written as formatted text. The flag is written with AddEntryForce as 1
            // or 0, while the other two fields use AddEntry.
            jsonSerializationBuilder.AddEntry(JsonKeyChangeDate, ChangeDate.GetString(DateTimeUtility.Format.SynthAnalyticsTimestamp)).AddEntryForce(JsonKeyIsActive, IsActive ? (byte)1 : (byte)0).AddEntry(JsonKeyAsn, Asn);
        }

        /// <inheritdoc />
        public void Write(IDictionary<byte, JsonObject> w)
        {
            var jsonSerializationBuilder = new JsonSerializationByteBuilder(w);
            jsonSerializationBuilder.AddEntry(ByteKeyChangeDate, ChangeDate.GetString(DateTimeUtility.Format.SynthAnalyticsTimestamp)).AddEntryForce(ByteKeyIsActive, IsActive ? (byte)1 : (byte)0).AddEntry(ByteKeyAsn, Asn);
        }

        /// <summary>
        /// Hides the inherited member and always produces a string-keyed JSON object through
        /// Write(IDictionary&lt;string, JsonObject&gt;).
        /// </summary>
        public new void Write(out JsonObject w)
        {
            var writeDictionary = new Dictionary<string, JsonObject>();
            Write(writeDictionary);
            w = new JsonObject(writeDictionary);
        }

        #endregion

        #region IResettable

        /// <inheritdoc />
        public void Reset()
        {
            // Restores the same defaults a newly constructed record has, including IsActive true.
            Version = CurrentVersionValue;
            Asn = 0;
            ChangeDate = DateTime.MinValue;
            IsActive = true;
        }

        #endregion
    }
}
