#region using statements

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Represents the MQTT raw data.
    /// </summary>
    public class SyntheticNodeMqttRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeMqttRawData>
    {
        private static readonly RandomizeParameter RandomizeVersionMqtt = new RandomizeParameter(RandomizeVersionMqttKey, CurrentVersionValueMqtt);

        private static readonly RandomizeParameter RandomizeTransactionCommandFailure =
            new EnglishStringRandomizeParameter(RandomizeTransactionCommandFailureKey, RandomizeStringCase.UpperAndLower, 16, 64);

        /// <summary>
        /// The current version.
        /// </summary>
        public const byte CurrentVersionValueMqtt = 2;

        /// <summary>
        /// The class name.
        /// </summary>
        public const string ClassName = "SyntheticNodeMqttRawData";

        /// <summary>
        /// The key name for version in randomize parameter.
        /// </summary>
        public const string RandomizeVersionMqttKey = "SyntheticNodeMqttRawData.Version";

        /// <summary>
        /// The key name for transaction command failure in randomize parameter.
        /// </summary>
        public const string RandomizeTransactionCommandFailureKey = ClassName + ".TransactionCommandFailure";

        private const string JsonSubKeyPublish = "Publish";
        private const string JsonSubKeySubscribe = "Subscribe";
        private const string JsonSubKeyTransactionCommandFailure = "TransactionCommandFailure";

        private byte _versionMqtt = CurrentVersionValueMqtt;
        private MqttData _mqttData;
        private string _transactionCommandFailure;

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        public byte VersionMqtt
        {
            get
            {
                return _versionMqtt;
            }
            private set
            {
                _versionMqtt = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueMqtt);
            }
        }

        /// <summary>
        /// Gets or sets the information about the MQQT transaction.
        /// </summary>
        public MqttData Mqtt
        {
            get
            {
                return _mqttData;
            }
            set
            {
                // Null is ignored so the MQTT data is never null; serialization, metrics and
                // macros dereference it without checks.
                if (value != null) _mqttData = value;
            }
        }

        /// <summary>
        /// Gets or sets the Transaction command failure.
        /// </summary>
        public string TransactionCommandFailure
        {
            get
            {
                return _transactionCommandFailure;
            }
            set
            {
                // Interning makes repeated failure strings across many results share one instance;
                // null is kept as null because String.Intern does not accept it.
                _transactionCommandFailure = value == null ? value : String.Intern(value);
            }
        }

        /// <summary>
        /// Gets the Json version.
        /// </summary>
        public override byte JsonVersion
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the key replorts dimension.
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                // This type's dimension comes first, followed by the base dimensions.
                var returnValue = new List<AvailableLightCustomReportNonDateKey>();
                returnValue.Add(AvailableLightCustomReportNonDateKey.TransactionCommandFailure);
                returnValue.AddRange(base.RegisteredDimensions);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the key replorts metrics.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                // Each metric listed here needs a matching case in GetMetricValue and
                // AggregateMeasurement, or it falls through to the base class.
                var returnValue = new List<AvailablePartitionTestReportMetricType>();
                returnValue.Add(AvailablePartitionTestReportMetricType.ConnectTime);
                returnValue.Add(AvailablePartitionTestReportMetricType.DnsResolutionTime);
                returnValue.Add(AvailablePartitionTestReportMetricType.PublishBytes);
                returnValue.Add(AvailablePartitionTestReportMetricType.PublishTime);
                returnValue.Add(AvailablePartitionTestReportMetricType.ResponseTime);
                returnValue.Add(AvailablePartitionTestReportMetricType.SubscribeBytes);
                returnValue.Add(AvailablePartitionTestReportMetricType.SubscribeTime);
                returnValue.AddRange(base.RegisteredMetrics);
                return returnValue;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SyntheticNodeMqttRawData()
        {
            _mqttData = new MqttData();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copyFrom">Object to copy from.</param>
        public SyntheticNodeMqttRawData(SyntheticNodeMqttRawData copyFrom) : base(copyFrom)
        {
            _versionMqtt = copyFrom._versionMqtt;
            // The MQTT data is copied rather than shared, so changing the clone does not change
            // the source.
            _mqttData = new MqttData(copyFrom._mqttData);
            // Going through the setter interns the copied string.
            this.TransactionCommandFailure = copyFrom._transactionCommandFailure;
        }

        /// <summary>
        /// Gets the version parameters describing all the available versions of this class.
        /// </summary>
        /// <returns> Returns the randomize parameters describing all the available versions of this class. </returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base class parameters are always taken at its version 4, whatever version is
            // requested here; only the MQTT version key follows the argument.
            var returnValue = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);
            return RandomizeUtility.GetVersionParameters(version, returnValue, CurrentVersionValueMqtt, RandomizeVersionMqttKey);
        }

        /// <summary>
        /// Clone an instance of this class.
        /// </summary>
        /// <returns> Returns the clone object. </returns>
        public override object Clone()
        {
            return new SyntheticNodeMqttRawData(this);
        }

        /// <summary>
        /// Saves an instance of this class to the passed IO stream.
        /// </summary>
        /// <param name="writer"> Specify the IO stream the object should be serialized to. </param>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The version is passed by reference so the validation can adjust the stored field;
            // the byte that is written and the check below both use the result.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionMqtt, CurrentVersionValueMqtt));
            _mqttData.Write(writer);
            // The version byte written above decides the layout; this condition must match the one
            // in ReadNoEndOfRecord so that the reader and writer agree on the field list.
            if (_versionMqtt >= 2)
            {
                BinaryFileUtility.WriteVarString1(writer, _transactionCommandFailure);
            }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Populate this instance of this class from the passed IO stream.
        /// </summary>
        /// <param name="reader"> Specify the IO stream the object should be deserializing from. </param>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Binary records carry raw values, so flag the MQTT data as not read from non-binary
            // raw data before reading it.
            _mqttData.IsReadFromNonBinaryRawData = false;
            // The version byte goes through the VersionMqtt setter, so read-side validation is
            // applied to it here.
            this.VersionMqtt = reader.ReadByte();
            _mqttData.Read(reader);
            // Version 1 records end after the MQTT data; the failure string exists only from
            // version 2, and reading it for an older record would consume the end-of-record
            // marker.
            if (_versionMqtt >= 2)
            {
                var value = String.Empty;
                BinaryFileUtility.ReadVarString1(reader, ref value);
                this.TransactionCommandFailure = value;
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Populate the input dictionary of key-value pairs from this class.
        /// </summary>
        /// <param name="dictionary">Specify the dictionary to be populated.</param>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);
            // Timings and byte counts go into shared sub-dictionaries that the base class may also
            // fill, so keys must not clash with its entries.
            var timingDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
            new JsonSerializationBuilder(timingDictionary)
                .AddEntry("Connect", _mqttData.ConnectTimeMSecNormalized)
                .AddEntry("Dns", _mqttData.DnsTimeMSecNormalized)
                .AddEntry(JsonSubKeyPublish, _mqttData.PublishTimeMSecNormalized)
                .AddEntry(JsonSubKeySubscribe, _mqttData.SubscribeTimeMSecNormalized)
                .AddEntry(JsonSubKeyTransactionCommandFailure, _transactionCommandFailure);
            var byteCounters = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
            new JsonSerializationBuilder(byteCounters)
                .AddEntry(JsonSubKeyPublish, _mqttData.PublishSize)
                .AddEntry(JsonSubKeySubscribe, _mqttData.SubscribeSize);
        }

        /// <summary>
        /// Populate this instance of this class from the input dictionary.
        /// </summary>
        /// <param name="dictionary">Specifies the dictionary to load from.</param>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);
            // JSON and XML hold only normalized timings and sizes, so the MQTT data is flagged as
            // read from non-binary raw data before its fields are filled.
            _mqttData.IsReadFromNonBinaryRawData = true;
            // Keys missing from the dictionary give null values, so absent timings and sizes
            // overwrite whatever the MQTT data held before.
            var timingDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            var deserializer = new JsonDeserializer(timingDictionary);
            _mqttData.ConnectTimeMSec = deserializer.GetIntNullable("Connect");
            _mqttData.DnsTimeMSec = deserializer.GetIntNullable("Dns");
            _mqttData.PublishTimeMSec = deserializer.GetIntNullable(JsonSubKeyPublish);
            _mqttData.SubscribeTimeMSec = deserializer.GetIntNullable(JsonSubKeySubscribe);
            this.TransactionCommandFailure = deserializer.GetString(JsonSubKeyTransactionCommandFailure);
            var byteCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
            deserializer = new JsonDeserializer(byteCounters);
            _mqttData.PublishSize = deserializer.GetIntNullable(JsonSubKeyPublish);
            _mqttData.SubscribeSize = deserializer.GetIntNullable(JsonSubKeySubscribe);
        }

        /// <summary>
        /// Populate the input xml node will parameters from this class instance.
        /// </summary>
        /// <param name="parent">Specify the xml node to be populated.</param>
        /// <param name="document">Specify the xml document to be used for writing.</param>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            var timingNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);
            // Raw timings are written here, while JSON writes the normalized ones; each reader
            // fills the raw properties.
            if (_mqttData.ConnectTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timingNode, document, "Connect", _mqttData.ConnectTimeMSec.Value);
            if (_mqttData.DnsTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timingNode, document, "Dns", _mqttData.DnsTimeMSec.Value);
            if (_mqttData.PublishTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyPublish, _mqttData.PublishTimeMSec.Value);
            if (_mqttData.SubscribeTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeySubscribe, _mqttData.SubscribeTimeMSec.Value);
            // In XML the failure string sits directly under the parent node, unlike JSON where it
            // sits under the timings node; an empty string is not written and reads back as
            // absent.
            if (!String.IsNullOrEmpty(_transactionCommandFailure)) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyTransactionCommandFailure, _transactionCommandFailure);
            var publishSize = _mqttData.PublishSize;
            var subscribeSize = _mqttData.SubscribeSize;
            // The byte counters node is created only when at least one size exists, so an empty
            // node is never written.
            if (publishSize.HasValue || subscribeSize.HasValue)
            {
                var byteCounters = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyByteCounters);
                if (publishSize.HasValue) XmlUtility.GetXmlNodeForWritingValue(byteCounters, document, JsonSubKeyPublish, publishSize.Value);
                if (subscribeSize.HasValue) XmlUtility.GetXmlNodeForWritingValue(byteCounters, document, JsonSubKeySubscribe, subscribeSize.Value);
            }
        }

        /// <summary>
        /// Populate this instance from the input xml node.
        /// </summary>
        /// <param name="parent">Specify the xml node the class should deserialize from.</param>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);
            // XML holds only the values written by the XML writer, so the MQTT data is flagged as
            // read from non-binary raw data, the same as after a JSON read.
            _mqttData.IsReadFromNonBinaryRawData = true;
            XmlNode node;
            var timingNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
            // Missing nodes leave the current values untouched, unlike the JSON reader, which sets
            // absent values to null.
            if (timingNode != null)
            {
                node = XmlUtility.GetXmlNodeForReading(timingNode, "Connect");
                if (node != null) _mqttData.ConnectTimeMSec = XmlUtility.GetXmlNodeInt(node);
                node = XmlUtility.GetXmlNodeForReading(timingNode, "Dns");
                if (node != null) _mqttData.DnsTimeMSec = XmlUtility.GetXmlNodeInt(node);
                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyPublish);
                if (node != null) _mqttData.PublishTimeMSec = XmlUtility.GetXmlNodeInt(node);
                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeySubscribe);
                if (node != null) _mqttData.SubscribeTimeMSec = XmlUtility.GetXmlNodeInt(node);
            }
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyTransactionCommandFailure);
            if (node != null) this.TransactionCommandFailure = XmlUtility.GetXmlNodeString(node);
            var byteCounters = XmlUtility.GetXmlNodeForReading(parent, JsonKeyByteCounters);
            if (byteCounters != null)
            {
                node = XmlUtility.GetXmlNodeForReading(byteCounters, JsonSubKeyPublish);
                if (node != null) _mqttData.PublishSize = XmlUtility.GetXmlNodeInt(node);
                node = XmlUtility.GetXmlNodeForReading(byteCounters, JsonSubKeySubscribe);
                if (node != null) _mqttData.SubscribeSize = XmlUtility.GetXmlNodeInt(node);
            }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="other">The object to compare with the current object. </param>
        /// <filterpriority>2</filterpriority>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            var syntheticNodeMqttRawData = other as SyntheticNodeMqttRawData;
            // Any other raw data type, or null, compares unequal instead of reaching the typed
            // overload.
            return syntheticNodeMqttRawData != null && this.Equals(syntheticNodeMqttRawData);
        }

        /// <summary>
        /// Check if this object is equal to the other object.
        /// </summary>
        /// <param name="other"> Specify the other object to be compared with. </param>
        /// <returns> Returns if the object is equal. </returns>
        public bool Equals(SyntheticNodeMqttRawData other)
        {
            // The MQTT version is compared only when either side came from a binary record,
            // because JSON and XML never carry it and a text round trip would otherwise compare
            // unequal.
            var shouldCompareBinaryValues = IsReadFromBinary || other.IsReadFromBinary;
            var retval =
                base.Equals(other)
                && (!shouldCompareBinaryValues || _versionMqtt.Equals(other._versionMqtt))
                && _mqttData.Equals(other._mqttData)
                && Object.Equals(_transactionCommandFailure, other._transactionCommandFailure);

            return retval;
        }

        /// <summary>
        /// Randomizes the value in this class with random numbers and strings using the parameters specified.
        /// </summary>
        /// <param name="parameters"> Specifies the randomize parameters to randomize with. </param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The version is chosen first because the fields randomized below depend on it; the
            // setter validates the random byte against the current version.
            this.VersionMqtt = RandomizeUtility.RandomByte(parameters, RandomizeVersionMqtt);
            this._mqttData.Randomize(parameters);
            // Only version 2 and later have a failure string, so older random versions keep
            // whatever value the field already holds.
            if (_versionMqtt >= 2)
            {
                this.TransactionCommandFailure = RandomizeUtility.RandomString(parameters, RandomizeTransactionCommandFailure);
            }
        }

        /// <summary>
        /// Clears the data in this instance to a sane / clean state.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _mqttData.Clear();
            // The field is set directly; null needs no interning.
            _transactionCommandFailure = null;
        }

        /// <summary>
        /// Update the values from the data to the raw data. Copies all the values except for the index and test type.
        /// </summary>
        /// <param name="data"> Primary result data to update from. </param>
        /// <param name="useTransactionValue">Value specifying whether to use transaction values during update.</param>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            var syntheticNodeMqttTestResultsData = data as SyntheticNodeMqttTestResultsData;
            // Results of any other type leave this instance unchanged, including the base fields.
            if (syntheticNodeMqttTestResultsData == null) return;
            base.Update(data, useTransactionValue);
            // The MQTT data is copied so this instance does not share it with the result data.
            _mqttData = new MqttData(syntheticNodeMqttTestResultsData.Mqtt);
            // With transaction values the combined failure is used; otherwise an override, when
            // present, wins over the plain failure.
            this.TransactionCommandFailure = useTransactionValue ? syntheticNodeMqttTestResultsData.TransactionCommandFailureAny : syntheticNodeMqttTestResultsData.TransactionCommandFailureOverride ?? syntheticNodeMqttTestResultsData.TransactionCommandFailure;
        }

        /// <summary>
        /// Get the metric value from this instance.
        /// </summary>
        /// <param name="metricType"> Specify the metric type value to get. </param>
        /// <param name="helperData">Specify any helper data that needs to be passed, could be null.</param>
        /// <returns> Returns the value. </returns>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? value = null;
            // Timings are returned normalized; byte counts are returned as stored sizes. A missing
            // value gives null.
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.ConnectTime:
                    value = _mqttData.ConnectTimeMSecNormalized;
                    break;
                case AvailablePartitionTestReportMetricType.DnsResolutionTime:
                    value = _mqttData.DnsTimeMSecNormalized;
                    break;
                case AvailablePartitionTestReportMetricType.PublishBytes:
                    value = _mqttData.PublishSize;
                    break;
                case AvailablePartitionTestReportMetricType.PublishTime:
                    value = _mqttData.PublishTimeMSecNormalized;
                    break;
                case AvailablePartitionTestReportMetricType.ResponseTime:
                    value = _mqttData.ResponseTimeMSecNormalized;
                    break;
                case AvailablePartitionTestReportMetricType.SubscribeBytes:
                    value = _mqttData.SubscribeSize;
                    break;
                case AvailablePartitionTestReportMetricType.SubscribeTime:
                    value = _mqttData.SubscribeTimeMSecNormalized;
                    break;
                default:
                    value = base.GetMetricValue(metricType, helperData);
                    break;
            }
            return value;
        }

        /// <summary>
        /// Aggregate from the specified measurement.
        /// </summary>
        /// <param name="measurement">Specify the measurement handle.</param>
        /// <param name="metricType">Specify the metric type.</param>
        /// <param name="helperData">Specify any helper data that needs to be passed, could be null.</param>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool return_value;
            // The cases must mirror GetMetricValue so that aggregated values agree with the values
            // reported one by one.
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.ConnectTime:
                    return_value = AggregateMeasurement(measurement, _mqttData.ConnectTimeMSecNormalized);
                    break;
                case AvailablePartitionTestReportMetricType.DnsResolutionTime:
                    return_value = AggregateMeasurement(measurement, _mqttData.DnsTimeMSecNormalized);
                    break;
                case AvailablePartitionTestReportMetricType.PublishBytes:
                    return_value = AggregateMeasurement(measurement, _mqttData.PublishSize);
                    break;
                case AvailablePartitionTestReportMetricType.PublishTime:
                    return_value = AggregateMeasurement(measurement, _mqttData.PublishTimeMSecNormalized);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseTime:
                    return_value = AggregateMeasurement(measurement, _mqttData.ResponseTimeMSecNormalized);
                    break;
                case AvailablePartitionTestReportMetricType.SubscribeBytes:
                    return_value = AggregateMeasurement(measurement, _mqttData.SubscribeSize);
                    break;
                case AvailablePartitionTestReportMetricType.SubscribeTime:
                    return_value = AggregateMeasurement(measurement, _mqttData.SubscribeTimeMSecNormalized);
                    break;
                default:
                    return_value = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }
            return return_value;
        }

        /// <summary>
        /// Get a dimension value of an object.
        /// This is a convenience method so as to not put all the dimension code into a single method.
        /// </summary>
        /// <param name="filter">Fields to be used as the dimensions.</param>
        /// <param name="delGenerateObject">Snapshot of objects, use this to convert result values if necessary.</param>
        /// <returns>Returns the dimension value in the form of an object.</returns>
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object value = null;
            // Only the failure string is handled here; every other filter type is left to the base
            // class.
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.TransactionCommandFailure:
                    value = _transactionCommandFailure;
                    break;
                default:
                    value = base.GetDimensionKey(filter, delGenerateObject);
                    break;
            }
            return value;
        }

        /// <summary>
        /// Handle the specified macro keyword.
        /// </summary>
        /// <param name="keyword">Specify the keyword to handle.</param>
        /// <param name="parameters">Specify any parameters associated with the keyword.</param>
        /// <param name="result">Specify the resultant string to populate with.</param>
        /// <returns>Returns if handle. If true, resultant string should be populated.</returns>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            // Keywords are matched in lower case, so macro names are case-insensitive; the base
            // class receives the lowered keyword.
            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "bytesubscribe":
                    result = HandleMacroValue(_mqttData.SubscribeSize);
                    break;
                case "bytepublish":
                    result = HandleMacroValue(_mqttData.PublishSize);
                    break;
                case "timingdns":
                    result = HandleMacroValue(_mqttData.DnsTimeMSecNormalized);
                    break;
                case "timingconnect":
                    result = HandleMacroValue(_mqttData.ConnectTimeMSecNormalized);
                    break;
                case "timingpublish":
                    result = HandleMacroValue(_mqttData.PublishTimeMSecNormalized);
                    break;
                case "timingsubscribe":
                    result = HandleMacroValue(_mqttData.SubscribeTimeMSecNormalized);
                    break;
                case "timingresponse":
                    result = HandleMacroValue(_mqttData.ResponseTimeMSecNormalized);
                    break;
                default:
                    // Success is judged by whether the result is non-null, so the base method's
                    // return value is not needed.
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }
            // A known keyword whose value is missing still counts as unhandled if HandleMacroValue
            // returns null.
            return result != null;
        }

        /// <summary>
        /// Gets the monitor header additional row for this class instance.
        /// </summary>
        /// <param name="format">Specify the format which this header is to be rendered in.</param>
        /// <returns>Returns the html/text for the monitor header row.</returns>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // The header cells are added in the same order as the content cells below, so the
            // columns stay aligned.
            writer
                .Append(base.GetMonitorHeaderAdditional(format))
                .Append(_mqttData.GetMonitorHeaderAdditional(format))
                .Th("Transaction-Command-Failure");
            return writer.ToString();
        }

        /// <summary>
        /// Gets the monitor content additional row for this class instance.
        /// </summary>
        /// <param name="format">Specify the format which this content is to be rendered in.</param>
        /// <returns>Returns the html/text for the monitor content row.</returns>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // Must keep the same order as GetMonitorHeaderAdditional so each value lands under its
            // header.
            writer
                .Append(base.GetMonitorContentAdditional(format))
                .Append(_mqttData.GetMonitorContentAdditional(format))
                .Td(_transactionCommandFailure);
            return writer.ToString();
        }
    }
}
