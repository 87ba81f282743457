namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml;
    using MivoRia.Common.Core;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
    using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    [CPDataContract((ushort)67)]
    [DataContract]
    public class SyntheticNodeContentZoneData : BaseZoneData, IComparable<SyntheticNodeContentZoneData>, IEquatable<SyntheticNodeContentZoneData>
    {
        #region Private field(s)

        // Used for the randomize unit test to bump the version up to all supported versions
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public const byte CurrentVersionValueContentZone = 2;

        /// <summary>
        /// Defines the name of the randomize key value for the version value
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public const string RandomizeVersionContentZoneKey = @"SyntheticNodeContentZoneData.Version";

        /// <summary>
        /// Defines the name of the randomize key value for the content zone id value
        /// </summary>
        public const string RandomizeContentZoneIdKey = @"SyntheticNodeContentZoneData.ContentZoneId";

        /// <summary>
        /// Defines the name of the randomize key value for the count hosts value
        /// </summary>
        public const string RandomizeCountHostsKey = @"SyntheticNodeContentZoneData.CountHosts";

        internal const string JsonKeyContentZone = @"ContentZone";
        private const string JsonSubKeyCountHosts = @"Host";
        private const string JsonSubKeyId = @"Id";
        private const string JsonKeyVersionContentZoneAbbr = @"V";
        private const string JsonKeyCountHostsAbbr = @"CH";
        private const string JsonKeyContentZoneIdAbbr = @"ID";

        private const byte ByteKeyVersionContentZone = 0;
        private const byte ByteKeyCountHosts = 1;
        private const byte ByteKeyContentZoneId = 2;

        private static readonly RandomizeParameter RandomizeVersionContentZone = new RandomizeParameter(RandomizeVersionContentZoneKey, CurrentVersionValueContentZone);
        private static readonly RandomizeParameter RandomizeContentZoneId = new RandomizeParameter(RandomizeContentZoneIdKey, -2, -3, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10);
        private static readonly RandomizeParameter RandomizeCountHosts = new RandomizeParameter(RandomizeCountHostsKey, 1, 10);

        private byte _versionContentZone = CurrentVersionValueContentZone;

        private byte _countHosts = 0;
        private int _contentZoneId;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the count of hosts
        /// </summary>
        [CPMember(ByteKeyCountHosts, JsonKey = JsonKeyCountHostsAbbr)]
        [DataMember]
        public byte CountHosts
        {
            get { return _countHosts; }
            set { _countHosts = value; }
        }

        /// <summary>
        /// Gets or sets the ContentZoneId value
        /// </summary>
        [CPMember(ByteKeyContentZoneId, JsonKey = JsonKeyContentZoneIdAbbr)]
        [DataMember]
        public int ContentZoneId
        {
            get { return _contentZoneId; }
            set { _contentZoneId = value; }
        }

        /// <summary>
        /// Gets or sets the version
        /// </summary>
        [CPMember(ByteKeyVersionContentZone, JsonKey = JsonKeyVersionContentZoneAbbr, CurrentVersion = CurrentVersionValueContentZone)]
        [IgnoreDataMember]
        public byte VersionContentZone
        {
            get { return _versionContentZone; }
            set { _versionContentZone = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueContentZone); }
        }

        /// <summary>
        /// Gets or sets the version for unit test
        /// </summary>
        public byte VersionContentZoneForUnitTest
        {
            get { return _versionContentZone; }
            // This setter skips validation so tests can set versions that the VersionContentZone
            // setter would not accept.
            set { _versionContentZone = value; }
        }

        /// <summary>
        /// Gets the JSON version
        /// </summary>
        public override byte JsonVersion { get { return 1; } }

        /// <summary>
        /// Gets the content zone id
        /// </summary>
        public override object Key { get { return _contentZoneId; } }

        /// <summary>
        /// Gets the registered dimensions
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> dimensions = new List<AvailableLightCustomReportNonDateKey>();
                dimensions.Add(AvailableLightCustomReportNonDateKey.ContentZone);
                // The content zone dimension comes first, ahead of the dimensions inherited from
                // the base class.
                dimensions.AddRange(base.RegisteredDimensions);
                return dimensions;
            }
        }

        /// <summary>
        /// Gets the registerd metrics
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> metrics = new List<AvailablePartitionTestReportMetricType>();
                // The host-count metric comes first, ahead of the metrics inherited from the base
                // class.
                metrics.Add(AvailablePartitionTestReportMetricType.ContentZoneCountHosts);
                metrics.AddRange(base.RegisteredMetrics);
                return metrics;
            }
        }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Pre-allocates instance of SyntheticNodeContentZoneData class
        /// </summary>
        public SyntheticNodeContentZoneData()
        {
        }

        /// <summary>
        /// Pre-allocates instance of SyntheticNodeContentZoneData class
        /// </summary>
        public SyntheticNodeContentZoneData(int contentZoneId)
        {
            _contentZoneId = contentZoneId;
        }

        /// <summary>
        /// Pre-allocates instance of SyntheticNodeContentZoneData class
        /// </summary>
        public SyntheticNodeContentZoneData(SyntheticNodeContentZoneData copyFrom)
            : base(copyFrom)
        {
            // The version is copied along with the data, so a clone writes the same binary layout
            // as its source.
            _countHosts = copyFrom._countHosts;
            _contentZoneId = copyFrom._contentZoneId;
            _versionContentZone = copyFrom._versionContentZone;
        }

        #endregion

        #region Public Method(s)

        /// <summary>
        /// Gets the version parameters
        /// </summary>
        /// <param name="version">The version</param>
        /// <param name="parameters">Existing parameters</param>
        /// <returns>The version parameters</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base class is asked for its own version 5 parameters before this class adds its
            // version key to the results.
            IDictionary<string, RandomizeParameter> results = BaseZoneData.GetVersionParameters(5, parameters);
            return RandomizeUtility.GetVersionParameters(version, results, CurrentVersionValueContentZone, RandomizeVersionContentZoneKey);
        }

        /// <summary>
        /// Implements IComparable to do an ascending sort
        /// </summary>
        /// <param name="other">Object to compare</param>
        /// <returns>Result of comparing the two objects -- 1, 0, or -1</returns>
        public override int CompareTo(object other)
        {
            SyntheticNodeContentZoneData trueOther = other as SyntheticNodeContentZoneData;
            // Any object that is not a SyntheticNodeContentZoneData, including null, sorts before
            // this instance.
            return (null != trueOther) ? CompareTo(trueOther) : -1;
        }

        /// <summary>
        /// Implements IComparable to do an ascending sort
        /// </summary>
        /// <param name="other">Object to compare</param>
        /// <returns>Result of comparing the two objects -- 1, 0, or -1</returns>
        public int CompareTo(SyntheticNodeContentZoneData other)
        {
            // Instances are ordered by zone id alone; the count of hosts does not affect the
            // order.
            return _contentZoneId.CompareTo(other._contentZoneId);
        }

        /// <summary>
        /// Gets the string representation
        /// </summary>
        /// <returns>The string representation</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(CultureInfo.InvariantCulture, "{0} - {1}", _contentZoneId, base.ToString());

            // The hosts part is left out when the count is 0, matching the way the serializers
            // treat 0 as absent.
            if (0 < _countHosts)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", hosts={0}", _countHosts);
            }

            return builder.ToString();
        }

        /// <summary> 
        /// Clones the object.
        /// <returns> returns object that is the clone of this object (just this object, doesn't check encapsulated objects) </returns>
        /// </summary>
        public override object Clone()
        {
            return new SyntheticNodeContentZoneData(this);
        }

        /// <summary>
        /// Writes data out to disk
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // The version byte is written before the zone id and the count of hosts follows only
            // for versions above 1, so a version 1 record is the base fields, one version byte and
            // a four-byte id; ReadNoEndOfRecord must read in exactly this order.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionContentZone, CurrentVersionValueContentZone));
            writer.Write(_contentZoneId);

            if (1 < _versionContentZone)
            {
                writer.Write(_countHosts);
            }
        }

        /// <summary>
        /// Reads data in from disk
        /// </summary>
        /// <param name="reader">The binary reader</param>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // The version is assigned to the field directly, bypassing the validation in the
            // VersionContentZone setter, so the stored byte is exactly what the stream held.
            _versionContentZone = reader.ReadByte();
            _contentZoneId = reader.ReadInt32();

            _countHosts = 0;

            // Version 1 records carry no count of hosts, so the count stays 0 after the reset
            // above; without that reset a reused instance would keep the count from an earlier
            // record.
            if (1 < _versionContentZone)
            {
                _countHosts = reader.ReadByte();
            }
        }

        /// <summary>
        /// Writes to current instance as a dictionary for JSON conversion
        /// </summary>
        /// <param name="writer">The JSON object written</param>
        public override void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            writer = new JsonObject(dictionary);
            Write(dictionary);
        }

        /// <summary>
        /// Writes to current instance as a dictionary for JSON conversion
        /// </summary>
        /// <param name="dictionary">The dictionary</param>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            // The zone id, formatted with the invariant culture, becomes the key of this object's
            // sub-dictionary, which is the same key Read parses back with int.TryParse.
            IDictionary<string, JsonObject> contentZoneDictionaryForWriting = JsonObject.GetJsonDictionaryForWriting(dictionary, _contentZoneId.ToString(CultureInfo.InvariantCulture));

            base.Write(contentZoneDictionaryForWriting);

            IDictionary<string, JsonObject> dictionaryCounters = JsonObject.GetJsonDictionaryForWriting(contentZoneDictionaryForWriting, JsonSubKeyCounters);

            // A count of 0 is not written, so it means "unknown" and reads back as the 0 left by
            // Clear.
            if (0 < _countHosts)
            {
                dictionaryCounters[JsonSubKeyCountHosts] = new JsonObject((long)_countHosts);
            }
        }

        /// <summary>
        /// Reads from current instance as a dictionary for JSON conversion
        /// </summary>
        /// <param name="dictionary">The dictionary</param>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            Clear();

            if (null != dictionary && 0 < dictionary.Count)
            {
                foreach (KeyValuePair<string, JsonObject> kvp in dictionary)
                {
                    // Only the first entry of the dictionary is read: its key must parse as the
                    // zone id. If it does not parse, the loop stops and the instance stays
                    // cleared, except that TryParse leaves the id at 0.
                    if (!int.TryParse(kvp.Key, out _contentZoneId))
                    {
                        break;
                    }

                    // Returning here means any further entries in the dictionary are ignored.
                    ReadDictionary(kvp.Value.DictionaryObject);
                    return;
                }
            }
        }

        /// <summary>
        /// Reads from current instance as a dictionary for JSON conversion
        /// </summary>
        /// <param name="dictionary">The dictionary</param>
        public override void ReadDictionary(IDictionary<string, JsonObject> dictionary)
        {
            base.ReadDictionary(dictionary);

            IDictionary<string, JsonObject> dictionaryCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonSubKeyCounters);
            JsonObject o;

            if ((null != dictionaryCounters) && dictionaryCounters.TryGetValue(JsonSubKeyCountHosts, out o) && o.IsInteger)
            {
                // The JSON value is a long; it is validated into the byte range 0 to 255 before
                // being stored, so an oversized or negative count cannot wrap silently.
                _countHosts = MathUtility.ValidateByte(o.IntegerObject, byte.MaxValue, byte.MinValue);
            }
        }

        /// <summary>
        /// Writes to current instance as a node for XML conversion
        /// </summary>
        /// <param name="parent">Where to write</param>
        /// <param name="document">The document being written</param>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            XmlNode thisNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyContentZone, false);
            XmlUtility.GetXmlAttributeForWritingValue(thisNode, document, JsonSubKeyId.LowercaseFirstCharacter(), _contentZoneId);

            base.Write(thisNode, document);

            XmlNode counterNode = XmlUtility.GetXmlNodeForWriting(thisNode, document, JsonSubKeyCounters);

            if (0 < _countHosts)
            {
                XmlUtility.GetXmlNodeForWritingValue(counterNode, document, JsonSubKeyCountHosts, _countHosts);
            }
        }

        /// <summary>
        /// Reads from current instance as a dictionary for XML conversion
        /// </summary>
        /// <param name="parent">Where to write</param>
        public override void Read(XmlNode parent)
        {
            Clear();
            XmlNode contentZoneNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyContentZone);

            if (null != contentZoneNode)
            {
                ReadNode(contentZoneNode);
            }
        }

        /// <summary>
        /// Reads from current instance as a node for XML conversion
        /// </summary>
        /// <param name="parent">Where to read</param>
        [SuppressMessage("Microsoft.Usage", "CA1806")]
        public override void ReadNode(XmlNode parent)
        {
            base.ReadNode(parent);

            XmlNode attribute = XmlUtility.GetXmlAttributeForReading(parent, JsonSubKeyId.LowercaseFirstCharacter());

            if (null != attribute)
            {
                // An unparsable id attribute leaves the id at 0, because TryParse sets its out
                // argument to 0 on failure.
                int.TryParse(attribute.Value, out _contentZoneId);
            }

            XmlNode counterNode = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyCounters);

            if (null != counterNode)
            {
                XmlNode node = XmlUtility.GetXmlNodeForReading(counterNode, JsonSubKeyCountHosts);

                if (null != node)
                {
                    _countHosts = XmlUtility.GetXmlNodeByte(node);
                }
            }
        }

        /// <summary>
        /// Determines whether the specified object is equal to this instance
        /// </summary>
        /// <param name="other">The other instance to compare to</param>
        /// <returns>Whether they are equal or not.</returns>
        public bool Equals(SyntheticNodeContentZoneData other)
        {
            return base.Equals(other)
                && (!IsReadFromBinary || !other.IsReadFromBinary || _versionContentZone.Equals(other._versionContentZone))
                && _contentZoneId.Equals(other._contentZoneId)
            	&& _countHosts.Equals(other._countHosts)
                ;
        }

        /// <summary>
        /// Ranodmizes the data
        /// </summary>
        /// <param name="parameters">The randomize parameters</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // The setter is used on purpose so the randomized version goes through the same
            // validation as a read version.
            this.VersionContentZone = parameters.RandomByte(RandomizeVersionContentZone);
            _contentZoneId = parameters.RandomInt(RandomizeContentZoneId);

            // The count is only randomized for versions that serialize it, so a randomized version
            // 1 instance keeps 0 and still equals its binary round trip.
            if (1 < _versionContentZone)
            {
                _countHosts = parameters.RandomByte(RandomizeCountHosts);
            }
        }

        /// <summary>
        /// Clears the object.  Only called from reading.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _contentZoneId = 0;
            _countHosts = 0;
        }

        /// <summary>
        /// Gets the metric value
        /// </summary>
        /// <param name="metricType">The metric type</param>
        /// <param name="helperData">The aggregate helper data</param>
        /// <returns>Not null if the metric is valid for this instance.  Null is not valid</returns>
        public override Nullable<double> GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            Nullable<double> result = null;

            if (AvailablePartitionTestReportMetricType.ContentZoneCountHosts == metricType)
            {
                // A count of 0 gives no metric value, so zones without host data are left out of
                // the report rather than reported as zero.
                if (0 < _countHosts)
                {
                    result = _countHosts;
                }
            }
            else
            {
                result = base.GetMetricValue(metricType, helperData);
            }

            return result;
        }

        /// <summary>
        /// Aggregates the specified measurement to the measurement
        /// </summary>
        /// <param name="measurement">Aggregator</param>
        /// <param name="metricType">Metric type</param>
        /// <param name="helperData">The aggregation helper data</param>
        /// <returns>True if handled.  False if not handled.  There is no else, the unhandled results have no metric.</returns>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool result = false;

            if (AvailablePartitionTestReportMetricType.ContentZoneCountHosts == metricType)
            {
                // As with GetMetricValue, a count of 0 is reported as not handled instead of
                // aggregating a zero.
                if (0 < _countHosts)
                {
                    measurement.Aggregate((long)_countHosts);
                    result = true;
                }
            }
            else
            {
                result = base.AggregateMeasurement(measurement, metricType, helperData);
            }

            return result;
        }

        /// <summary>
        /// Gets the key value for this object based on the specified filter
        /// </summary>
        /// <param name="filter">The filter</param>
        /// <param name="delGenerateObject">The delegate to call.  Can be null for light custom reports.</param>
        /// <returns>The key object</returns>
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object result = null;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ContentZone:
                    // Text-based filters, or filters shown as full text, get their key from the
                    // delegate; in that branch the delegate must not be null.
                    if (!filter.IsFilterTextBasedOrDisplayAsFullText)
                    {
                        result = _contentZoneId;
                    }
                    else
                    {
                        result = delGenerateObject(this, filter);
                    }

                    break;

                default:
                    result = base.GetDimensionKey(filter, delGenerateObject);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Finalizes the results
        /// </summary>
        public override void FinalizeResults()
        {
            base.FinalizeResults();
            int metricsCount = _listMetrics.Count;

            if (0 < metricsCount)
            {
                // All collected metrics are fed into one host collection, which yields the number
                // of distinct hosts rather than the number of metrics.
                ExternalHostData realHosts = new ExternalHostData(true, true);

                for (int j = 0; j < metricsCount; ++j)
                {
                    realHosts.Add(_listMetrics[j]);
                }

                // The host count is capped at 255 before the cast; without Math.Min, a count of
                // 300 would wrap to 44 in the byte.
                _countHosts = (byte)Math.Min(byte.MaxValue, realHosts.CountHosts);
            }
        }

        /// <summary>
        /// Handles macros
        /// </summary>
        /// <param name="keyword">Keyword</param>
        /// <param name="parameters">Parameters</param>
        /// <param name="result">Results</param>
        /// <returns>True if handled, False if not.</returns>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            return HandleMacros(keyword, parameters, out result, new StringUtility.MacroDelegate(HandleMacros));
        }

        /// <summary>
        /// Handles macros
        /// </summary>
        /// <param name="keyword">Keyword</param>
        /// <param name="parameters">Parameters</param>
        /// <param name="result">Results</param>
        /// <param name="delMacro">Callback for this macro</param>
        /// <returns>True if handled, False if not.</returns>
        public override bool HandleMacros(string keyword, string[] parameters, out string result, StringUtility.MacroDelegate delMacro)
        {
            result = null;

            // Keywords are matched case-insensitively; any other keyword is passed to the base
            // class, and the result is only reported as handled when something set the result.
            switch (keyword.ToLowerInvariant())
            {
                case @"counterhost":
                    // These values are formatted with the current culture, unlike the invariant
                    // formatting used for JSON, XML and the monitor cells.
                    result = _countHosts.ToString();
                    break;

                case @"id":
                    result = _contentZoneId.ToString();
                    break;

                default:
                    base.HandleMacros(keyword, parameters, out result, delMacro);
                    break;
            }

            return null != result;
        }

        /// <summary>
        /// Validates the version of the object
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            BinaryFileUtility.ValidateVersion(this, @"VersionContentZone", VersionContentZone, CurrentVersionValueContentZone);
        }

        /// <summary>
        /// Gets the monitor header key
        /// </summary>
        /// <param name="format">The format</param>
        /// <returns>The monitor header key</returns>
        protected override string GetMonitorHeaderKey(MonitorFormat format)
        {
            return "Content-Zone-ID";
        }

        /// <summary>
        /// Gets the monitor header key
        /// </summary>
        /// <param name="format">The format</param>
        /// <returns>The monitor header key</returns>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Th("Hosts");
            return writer.ToString();
        }

        /// <summary>
        /// Gets the monitor content key
        /// </summary>
        /// <param name="format">The format</param>
        /// <returns>The monitor content key</returns>
        protected override string GetMonitorContentKey(MonitorFormat format)
        {
            return _contentZoneId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the monitor content key
        /// </summary>
        /// <param name="format">The format</param>
        /// <returns>The monitor content key</returns>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // An empty count shows as a non-breaking space so the right-aligned cell still
            // renders.
            writer.Td(0 < _countHosts ? _countHosts.ToString(CultureInfo.InvariantCulture) : "&nbsp;", "right");
            return writer.ToString();
        }

        #endregion
    }
}
