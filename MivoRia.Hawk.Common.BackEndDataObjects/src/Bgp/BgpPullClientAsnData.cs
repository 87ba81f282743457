/*
 * Represents one client ASN with an active flag and a change date. It converts to and from several
 * forms: a binary record made of the base version data followed by a byte-keyed BSON body,
 * string-keyed JSON, byte-keyed JSON, and HTML monitor rows. Each JSON form uses a fixed key per
 * field, so a form's reader and writer must agree on those keys. Randomize and IsDataValid support
 * generated data and validation, while CompareTo orders by ASN alone and Equals compares all three
 * fields.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    // System Imports...
    using System;
    using System.Collections.Generic;
    using System.IO;

    // Mivoria Components Imports...
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    // Hawk Imports...
    using Feeder;

    /// <summary>
    /// This is similar to 'FeederClientAsn', plus:
    /// * Adds 'Version' (ready-further future changes)
    /// * Removes application (ie. caching/synchronization) portions of the implementation
    /// * Adds 'Randomized' data and 'IsDataValid' validation
    /// * Add serialization/deserialization
    /// * Add monitor display
    /// * Add Json serialization/deserialization
    /// </summary>
    public class BgpPullClientAsnData : BaseVersionedData, ICloneable, IComparable<BgpPullClientAsnData>, IDataValidator, IEquatable<BgpPullClientAsnData>, IJsonReaderWriterByteDictionary, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        public const string ClassName = nameof(BgpPullClientAsnData);
        public const string RandomizeVersionKey = ClassName + ".Version";
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        public const string RandomizeAsnKey = ClassName + ".Asn";
        private static readonly RandomizeParameter RandomizeAsn = new RandomizeParameter(RandomizeAsnKey, 1, 10000);
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        private static readonly RandomizeParameter RandomizeIsActive = new BooleanRandomizeParameter(RandomizeIsActiveKey, 90);

        /// <summary>
        /// These are the one-letter field keys of the string-keyed JSON form. Data written under an
        /// old key is not found after a key changes.
        /// </summary>
        public const string JsonKeyIsActive = "A";
        public const string JsonKeyChangeDate = "D";
        public const string JsonKeyAsn = "N";

        /// <summary>
        /// These are the byte keys of the byte-keyed form. Read(IDictionary&lt;byte,
        /// JsonObject&gt;) uses the literals 1, 2 and 3 instead, so these values and those literals
        /// must stay equal.
        /// </summary>
        public const byte ByteKeyIsActive = 1;
        public const byte ByteKeyChangeDate = 2;
        public const byte ByteKeyAsn = 3;
        
        public int Asn { get; set; }
        /// <summary>
        /// Only code inside the assembly can set this directly. Other code changes it through a
        /// constructor, Randomize, Reset or one of the Read methods.
        /// </summary>
        public DateTime ChangeDate { get; internal set; }
        /// <summary>
        /// The default is true, and Reset restores the same value.
        /// </summary>
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Returns Asn boxed as an object, so keys of two objects with the same ASN are equal under
        /// Equals.
        /// </summary>
        public object Key { get { return Asn; } }

        /* ##############################################################
         * Constructor...
         */
        public BgpPullClientAsnData()
        {
        }

        public BgpPullClientAsnData(BgpPullClientAsnData copyFrom) : base(copyFrom)
        {
            Asn = copyFrom.Asn;
            ChangeDate = copyFrom.ChangeDate;
            IsActive = copyFrom.IsActive;
        }

        /// <summary>
        /// Constructor, initialize from an (application) instance of 'FeederClientAsn'.
        /// </summary>
        /// <param name="clientAsn">The instance of 'FeederClientAsn' object to initialize from.</param>
        public BgpPullClientAsnData(FeederClientAsn clientAsn)
        {
            Asn = clientAsn.Asn;
            // Truncating to whole milliseconds as UTC matches the millisecond date strings used in
            // JSON, so the value passes through a JSON round trip without change and Equals still
            // holds. IsActive is not taken from clientAsn and keeps its default of true.
            ChangeDate = DateTimeUtility.TruncateToMillisecond(clientAsn.ChangeDate, DateTimeKind.Utc);
        }

        /// <summary>
        /// Return the input-parameters for the given version 'version' (if any), plus the input-parameter objects
        /// for the classes encapsulated in this one).
        /// </summary>
        /// <param name="version">The version to get the input parameters of.</param>
        /// <param name="parameters">The input-parameters of the version is added to this list.</param>
        /// <returns>The input-parameter objects specific for the given version (if any), else NULL.</returns>
        public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public object Clone()
        {
            return new BgpPullClientAsnData(this);
        }

        public int CompareTo(BgpPullClientAsnData other)
        {
            // Orders by ASN alone, so two objects with the same ASN but different dates compare as
            // 0 while Equals returns false.
            return Asn.CompareTo(other.Asn);
        }

        public bool Equals(BgpPullClientAsnData other)
        {
            return (ChangeDate.Equals(other.ChangeDate) && IsActive.Equals(other.IsActive) && Asn.Equals(other.Asn));
        }

        /// <summary>
        /// Emits one table row whose cells follow the column order of GetMonitorHeader: the ASN as
        /// a monitor link, then the flag, then the date.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer
                .Tr()
                .Td(MonitorQuerySingleton.GetMonitorAnchor(FeederAsnGlobalJob.Instance, Asn))
                .Td(IsActive)
                .Td(DateTimeUtility.GetString(ChangeDate, DateTimeUtility.Format.DateTimeMillisecond))
                .TrEnd()
                ;

            return writer.ToString();
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            // Opens the table without closing it. The rows from GetMonitorContent go inside it.
            writer
                .Table()
                .Tr()
                .Th("ASN")
                .Th("Is-Active?")
                .Th("Change-Date (UTC)")
                .TrEnd()
                ;

            return writer.ToString();
        }

        public bool IsDataValid()
        {
            // Only a positive ASN together with a set date is valid. A new object fails on both
            // counts, and ASN 65000 with any date other than DateTime.MinValue passes.
            return ((0 < Asn) && !ChangeDate.Equals(DateTime.MinValue));
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is randomized too, from a parameter built with CurrentVersionValue.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            Asn = RandomizeUtility.RandomInt(parameters, RandomizeAsn);
            ChangeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            IsActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
        }

        public override void Read(BinaryReader r)
        {
            base.Read(r);
            // Reads the byte-keyed BSON body that Write places after the base data.
            JsonObject.ReadByteBson(this, r, true);
        }

        public override void Read(IDictionary<string, JsonObject> r)
        {
            var des = new JsonDeserializer(r);

            ChangeDate = des.GetDateTime(JsonKeyChangeDate);
            // Only a stored 1 means active, and any other byte value gives false.
            IsActive = (des.GetByte(JsonKeyIsActive) == 1);
            Asn = des.GetInt(JsonKeyAsn);
        }

        public void Read(IDictionary<byte, JsonObject> r)
        {
            var des = new JsonByteDeserializer(r);

            ChangeDate = des.GetDateTime(2);
            IsActive = (des.GetByte(1) == 1);
            Asn = des.GetInt(3);
        }

        public void Read(JsonObject r)
        {
            // Reset runs first, so a null or non-dictionary input leaves default values rather
            // than the object's previous ones.
            Reset();

            if (!(r?.IsDictionary == true))
                return;

            Read(r.DictionaryObject);
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);
            JsonObject.WriteByteBson(this, w, true, 4);
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {
            var ser = new JsonSerializationBuilder(w);

            // IsActive is written as 1 or 0 through AddEntryForce, and the date is written as a
            // string in the XmlSchemaMillisecond format.
            ser
                .AddEntry(JsonKeyChangeDate, DateTimeUtility.GetString(ChangeDate, DateTimeUtility.Format.XmlSchemaMillisecond))
                .AddEntryForce(JsonKeyIsActive, IsActive ? 1 : 0)
                .AddEntry(JsonKeyAsn, Asn)
                ;
        }

        public void Write(IDictionary<byte, JsonObject> w)
        {
            var ser = new JsonSerializationByteBuilder(w);

            // Uses the same fields and formats as the string-keyed writer, but under the byte
            // keys.
            ser
                .AddEntry(ByteKeyChangeDate, DateTimeUtility.GetString(ChangeDate, DateTimeUtility.Format.XmlSchemaMillisecond))
                .AddEntryForce(ByteKeyIsActive, IsActive ? 1 : 0)
                .AddEntry(ByteKeyAsn, Asn)
                ;
        }

        public void Write(out JsonObject w)
        {
            // Builds the string-keyed form and wraps it in one JsonObject, which matches what
            // Read(JsonObject) accepts.
            var r = new Dictionary<string, JsonObject>();
            Write(r);

            w = new JsonObject(r);
        }

        public void Reset()
        {
            // Sets ASN to 0 and ChangeDate to DateTime.MinValue, so IsDataValid returns false
            // until both are filled again. IsActive returns to its default of true.
            Version = CurrentVersionValue;
            Asn = 0;
            ChangeDate = DateTime.MinValue;
            IsActive = true;
        }
    }
}
