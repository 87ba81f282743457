/*
 * Defines the abstract base for one timed entry of a waterfall: a start time in milliseconds plus
 * a URL held in a UrlCompact whose full URL doubles as the entry's name, with the load time left
 * to subclasses. The same state travels through four formats: a binary record, a positional JSON
 * array, DataContract serialization and a randomized test instance. Each reader expects fields in
 * the order its writer emits them. A timing convention runs through the static helpers: a negative
 * millisecond value marks a time under one millisecond, which the helpers sum, clamp to zero or
 * print as "<1". Subclasses extend the records through the virtual NoEndOfRecord, JsonSize and
 * deserialization hooks.
 */
#region Using directives


using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using ProtoBuf;

#endregion Using directives


namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    [CPDataContract(58)]
    [DataContract]
    [KnownType(typeof(SyntheticNodeWaterfallMetric))]
    [KnownType(typeof(SyntheticNodeConnectionHttpWaterfallMetric))]
    [SuppressMessage("Microsoft.Design", "CA1036")]
    [Serializable]
    public abstract class BaseWaterfallMetric : BaseVersionedData, IComparable, IComparable<BaseWaterfallMetric>, IEquatable<BaseWaterfallMetric>, IJsonReaderInherited, IKey, ITestWaterfallMetric, IBinaryReaderWriter, IJsonReaderWriter, IMonitorHeaderContentFooter, IRandomize, ICloneable
    {
        public const byte CurrentVersionValue = 1;
        /// <summary>
        /// Randomize draws the start time through this parameter, built with the bounds 0 and 5000
        /// under RandomizeStartTimeMSecKey.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStartTimeMSec = new(RandomizeStartTimeMSecKey, 0, 5000);
        private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, CurrentVersionValue);
        public const string RandomizeStartTimeMSecKey = "BaseWaterfallMetric.StartTimeMSec";
        public const string RandomizeVersionKey = "BaseWaterfallMetric.Version";
        /// <summary>
        /// Every constructor assigns a UrlCompact, and IsHttps, Key, Clear and both readers
        /// dereference it without a null check.
        /// </summary>
        [NonSerialized] protected UrlCompact _urlCompact;
        internal const string NullString = "(null)";
        internal const string LessThanOneMSec = "<1";
        internal const string LessThanOneThousandanthOfASec = "<0.001";
        private int _startTimeMSec;
        [SuppressMessage("Microsoft.Naming", "CA1704")] protected const int JsonSizeV1 = 3; // (long) Version, StartTimeMSec, UrlCompact
        private const string JsonKeyStartTimeMsec = "ST";
        private const string JsonKeyUrlCompact = "UC";
        private const byte ByteKeyStartTimeMsec = 1;
        private const byte ByteKeyUrlCompact = 2;

        [DataMember(Name = "ConnectionIndex")]
        public abstract short ConnectionIndex { get; set; }

        public bool IsHttps => _urlCompact.IsSchemeHttps;

        public bool HasName => !string.IsNullOrEmpty(Name);

        public UrlCompact UrlCompactObject => _urlCompact;

        /// <summary>
        /// Exposes the UrlCompact itself to the CPDataContract serializer as member 2 under JSON
        /// key "UC"; the setter replaces the instance rather than parsing into it.
        /// </summary>
        [CPMember(2, JsonKey = JsonKeyUrlCompact)]
        public UrlCompact UrlForSerialization {
            get => _urlCompact;
            set => _urlCompact = value;
        }

        /// <summary>
        /// Filled from LoadTimeMSec just before DataContract serialization by
        /// ConvertCalculatedToPropertyValues, so the computed load time travels as "TotalLoad";
        /// nothing here copies it back into LoadTimeMSec.
        /// </summary>
        [DataMember(Name = "TotalLoad")]
        public int SerializedLoadTime { get; set; }

        /// <summary>
        /// The getter returns 0 and the setter discards its value, including during DataContract
        /// deserialization, unless a subclass overrides both.
        /// </summary>
        [DataMember]
        public virtual ushort WaterfallIndex {
            get => 0;
            set { }
        }

        public override byte CurrentVersion {
            get => CurrentVersionValue;
        }

        public virtual bool IsError { get => false; set { } }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize { get => JsonSizeV1; }

        public virtual object Key {
            get => _urlCompact.Key;
        }

        public abstract int LoadTimeMSec { get; set; }

        /// <summary>
        /// Maps the negative under-one-millisecond marker to 0, so in CompareTo a load of -1 sorts
        /// like 0.
        /// </summary>
        public virtual int LoadTimeMSecNormalized {
            get => GetNormalizedMSec(LoadTimeMSec);
        }

        [DataMember(Name = "FullUrl")]
        public virtual string Name {
            get => _urlCompact.FullUrl;

            set {
                // DataContract deserialization does not run constructors, so _urlCompact can be
                // null when this setter runs; otherwise the existing instance re-parses the new
                // URL in place.
                if (_urlCompact != null)
                    _urlCompact.Parse(value);
                else
                    _urlCompact = new UrlCompact(value);
            }
        }

        [CPMember(1, JsonKey = JsonKeyStartTimeMsec)]
        [DataMember(Name = "Start")]
        public virtual int StartTimeMSec {
            get => _startTimeMSec;
            // Negative values are stored as 0, so -1 becomes 0. The constructors, both readers and
            // Randomize assign _startTimeMSec directly, so the clamp applies only through this
            // setter.
            set => _startTimeMSec = (0 < value) ? value : 0;
        }

        protected BaseWaterfallMetric() : this(CurrentVersionValue, null, 0) { }
        protected BaseWaterfallMetric(byte version) : this(version, null, 0) { }
        protected BaseWaterfallMetric(string name) : this(CurrentVersionValue, name, 0) { }
        protected BaseWaterfallMetric(string name, int startTimeMSec) : this(CurrentVersionValue, name, startTimeMSec) { }
        protected BaseWaterfallMetric(byte version, string name) : this(version, name, 0) { }

        /// <summary>
        /// Every other constructor chains here; a null name yields an empty UrlCompact, so the
        /// field is never null after construction.
        /// </summary>
        protected BaseWaterfallMetric(byte version, string name, int startTimeMSec) : base(version) {
            if (name != null)
                _urlCompact = new UrlCompact(name);
            else
                _urlCompact = new UrlCompact();
            _startTimeMSec = startTimeMSec;
        }

        protected BaseWaterfallMetric(BaseWaterfallMetric copyFrom) : base(copyFrom) {
            // Builds a new UrlCompact from the source's, so a later Name assignment on the copy
            // parses into a different instance than the source's.
            _urlCompact = new UrlCompact(copyFrom._urlCompact);
            _startTimeMSec = copyFrom._startTimeMSec;
        }

        public abstract object Clone();


        public static System.Collections.Generic.IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public static int GetDenormalizedSumMSec(params int[] msecValues)
        {
            // Adds only positive values and returns -1 when the sum is 0 but at least one value
            // carried the under-one marker, so a span made only of sub-millisecond parts still
            // reads as "<1". For example (0, -1, -1) gives -1, (5, -1) gives 5 and an empty call
            // gives 0.
            var lSumMSec = 0;
            var lValue = 0;
            var lHasLessThanOneMSec = false;

            for (var counter = 0; counter < msecValues.Length; counter++) {
                lValue = msecValues[counter];
                if (0 < lValue)
                    lSumMSec += lValue;
                else if ((0 > lValue) && !lHasLessThanOneMSec)
                    lHasLessThanOneMSec = true;
            }
            if ((0 == lSumMSec) && lHasLessThanOneMSec)
                lSumMSec = -1;
            return (lSumMSec);
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public static int GetNormalizedMSec(int msec)
        {
            return (0 >= msec) ? 0 : (msec);
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public static double GetNormalizedMSec(double msec)
        {
            return (0 < msec) ? (msec) : 0.0;
        }

        public static int GetTimingMSec(string timing)
        {
            return (GetTimingMSec(double.Parse(timing, System.Globalization.CultureInfo.InvariantCulture)));
        }

        public static int GetTimingMSec(double timing)
        {
            return (GetTimingMSec(timing, true));
        }

        public static int GetTimingMSec(double timing, bool setLessThanOneToMinusOne)
        {
            var lValue = 0;

            // With the marker on, values of at least 0.001 seconds round to milliseconds (0.0123
            // gives 12), exactly 0 stays 0, and anything else, such as 0.0004 or negative input,
            // becomes -1. With it off, non-positive input gives 0.
            if (setLessThanOneToMinusOne)
                lValue = (0.001 <= timing) ? (int) Math.Round(1000.0 * timing, 0) : (0.0 == timing) ? 0 : -1;
            else if (0 < timing)
                lValue = (int) Math.Round(1000.0 * timing, 0);
            return (lValue);
        }

        public static string GetTimingString(int timingMSec, bool displayAsSeconds = false)
        {
            return (GetTimingString(timingMSec, displayAsSeconds, true));
        }

        public static string GetTimingString(int timingMSec, bool displayAsSeconds, bool displayZero)
        {
            // Only an exact 0 is suppressed to null, and only when displayZero is false. Negative
            // input prints "<1", or "<0.001" in seconds mode; 1234 prints as "1234", or "1.234" in
            // seconds mode.
            if (!displayZero && (0 == timingMSec))
                return (null);
            return (string.Format(CultureInfo.InvariantCulture, "{0}", (0 <= timingMSec) ? displayAsSeconds ? Math.Round(timingMSec / 1000.0, 3).ToString("f3", CultureInfo.InvariantCulture) : timingMSec.ToString(CultureInfo.InvariantCulture) : displayAsSeconds ? LessThanOneThousandanthOfASec : LessThanOneMSec));
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public static bool IsLessThanOneMSec(int msec)
        {
            return (0 > msec);
        }

        public int CompareTo(object obj)
        {
            BaseWaterfallMetric lTimeMetric = obj as BaseWaterfallMetric;

            // Anything that is not a BaseWaterfallMetric, null included, compares as -1, which
            // places this instance before it.
            if (lTimeMetric == null)
                return (-1);
            else
                return (CompareTo(lTimeMetric));
        }

        public virtual int CompareTo(BaseWaterfallMetric other)
        {
            // Orders by start time, then by normalized load time, so two entries starting together
            // sort with the quicker load first; the URL plays no part.
            var lCompared = _startTimeMSec.CompareTo(other._startTimeMSec);

            if (0 == lCompared)
                lCompared = LoadTimeMSecNormalized.CompareTo(other.LoadTimeMSecNormalized);
            return (lCompared);
        }

        public override string ToString()
        {
            // For a start of 1234 and a load of 56 msec this gives 1.234> name="...", load=0.056;
            // error entries omit the load part.
            var lBuilder = new StringBuilder(GetCommonInfo());
            if (!IsError)
                lBuilder.AppendFormat(CultureInfo.InvariantCulture, ", load={0:f3}", GetTimingString(LoadTimeMSec, true));

            return (lBuilder.ToString());
        }

        public override void Write(BinaryWriter writer)
        {
            // Subclasses override WriteNoEndOfRecord to append their fields, and this wrapper puts
            // the end-of-record marker after all of them; Read expects the same layout.
            WriteNoEndOfRecord(writer);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            ReadNoEndOfRecord(reader);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // base.Write is BaseVersionedData's writer, not this class's override, so the version
            // data comes first without recursion; the order here must match ReadNoEndOfRecord.
            base.Write(writer);
            writer.Write(_startTimeMSec);
            _urlCompact.Write(writer);
        }

        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.Read(reader);
            _startTimeMSec = reader.ReadInt32();
            _urlCompact.Read(reader);
        }

        public virtual void Write(out JsonObject writer)
        {
            var lList = new List<JsonObject>(JsonSize);

            // Positional array with no keys: Version, start time, URL, in the order
            // Read(JsonObject, ref int) consumes them.
            lList.Add(new JsonObject(Version));
            lList.Add(new JsonObject(_startTimeMSec));
            lList.Add(JsonObject.ConvertObjectToJsonObject(_urlCompact));
            writer = new JsonObject(lList);
        }

        public virtual void Read(JsonObject reader)
        {
            int lIndex = 0;

            Read(reader, ref lIndex);
        }

        public virtual void Read(JsonObject reader, ref int index)
        {
            // Validates against JsonSize for the runtime type, then advances index by 3, so a
            // subclass reading its own entries after calling this continues from the updated
            // position.
            reader.ValidateArray(JsonSize);

            IList<JsonObject> lList = reader.ArrayObject;

            this.Version = (byte) lList[index++].IntegerObject;
            _startTimeMSec = (int) lList[index++].IntegerObject;
            _urlCompact.Read(lList[index++]);
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            return GetMonitorHeaderProtected(format);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            return GetMonitorContentProtected(format);
        }

        public bool Equals(BaseWaterfallMetric other)
        {
            if (other == null)
                return false;

            // Load time is not compared, so two entries with the same version data, start time and
            // URL are equal even if their loads differ.
            var lReturnValue = base.Equals(other) && _startTimeMSec.Equals(other._startTimeMSec) && ObjectUtility.Equals(_urlCompact, other._urlCompact); // by value (UrlCompact has no Equals(object)), as 084 compares it

            return lReturnValue;
        }

        public virtual void Randomize(System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
        {
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _startTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeStartTimeMSec);
            _urlCompact.Randomize(parameters);
        }

        public virtual void Clear()
        {
            // Clears the UrlCompact in place rather than dropping it, keeping the field non-null.
            _startTimeMSec = 0;
            _urlCompact.Clear();
        }

        public override void ValidateVersion()
        {
            base.ValidateVersion();
            // The null-conditional covers an instance built by DataContract deserialization that
            // never received a Name.
            _urlCompact?.ValidateVersion();
        }

        protected virtual string GetMonitorHeaderProtected(MonitorFormat format)
        {
            var lWriter = new HtmlWriter();

            lWriter.Table().
                Tr().
                Th("Name", "left").
                Th(HtmlUtility.Nobr("Start-Time<br/>(msec)"));
            return (lWriter.ToString());
        }

        protected virtual string GetMonitorContentProtected(MonitorFormat format)
        {
            var lWriter = new HtmlWriter();
            var lName = Name;

            lWriter.Tr().
                Td(HtmlUtility.Nobr(!string.IsNullOrEmpty(lName) ? System.Net.WebUtility.HtmlEncode(lName) : "&nbsp;")).
                Td(_startTimeMSec.ToString("n0", CultureInfo.InvariantCulture), "right");
            return (lWriter.ToString());
        }

        [SuppressMessage("Microsoft.Design", "CA1024")]
        protected virtual string GetCommonInfo()
        {
            var lBuilder = new StringBuilder();

            // Shows the start time in seconds with three decimals, so 1234 becomes 1.234; a null
            // name prints as "(null)".
            lBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0:f3}> name=\"{1}\"", (_startTimeMSec / 1000.0), Name ?? NullString);
            return (lBuilder.ToString());
        }

        [SuppressMessage("Microsoft.Usage", "CA1801")]
        [OnSerializing]
        private void ConvertCalculatedToPropertyValues(StreamingContext context)
        {
            SerializedLoadTime = LoadTimeMSec;
        }

        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            // Forwards the serializer callback to a virtual hook, which is empty here, so
            // subclasses can react during deserialization by overriding it.
            OnDeserializingVirtual();
        }

        protected virtual void OnDeserializingVirtual()
        { }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            OnDeserializedVirtual();
        }

        protected virtual void OnDeserializedVirtual()
        { }
    }
}
