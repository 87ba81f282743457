/*
 * Holds the result of one MQTT synthetic check on top of the custom synthetic-node raw data. It
 * adds an MqttData record of timings and byte counts, a transaction command failure text, and its
 * own version byte. Each serializer (binary, JSON, XML) handles the base layer first and then
 * appends these fields, so the read and write sides must keep the same order. The version byte
 * decides whether the failure text is present in binary form and in randomized data. The reporting
 * hooks (metrics, aggregation, dimension keys, macros, monitor HTML) handle the MQTT keys here and
 * pass every other key to the base class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Equality is typed to this class, and the base-typed Equals overload returns false for any
	/// other subclass.
	/// </summary>
	public class SyntheticNodeMqttRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeMqttRawData>
	{
		/// <summary>
		/// Version 2 adds the failure string to the binary layout, while version 1 records stop
		/// after MqttData.
		/// </summary>
		public const byte CurrentVersionValueMqtt = 2;
		public const string ClassName = "SyntheticNodeMqttRawData";

		/// <summary>
		/// Both keys are prefixed with ClassName, giving for example
		/// "SyntheticNodeMqttRawData.Version", so they stay distinct from other classes' entries in
		/// a shared parameters dictionary.
		/// </summary>
		public const string RandomizeVersionMqttKey = ClassName + ".Version";
		public const string RandomizeTransactionCommandFailureKey = ClassName + ".TransactionCommandFailure";

		/// <summary>
		/// By default the randomized version is the current one, so randomized data includes the
		/// failure string.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersionMqtt = new RandomizeParameter(RandomizeVersionMqttKey, CurrentVersionValueMqtt);
		/// <summary>
		/// Random failure texts use mixed case, with the bounds 16 and 64 passed to the parameter.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTransactionCommandFailure = new EnglishStringRandomizeParameter(RandomizeTransactionCommandFailureKey, RandomizeStringCase.MixedCase, 16, 64);

		/// <summary>
		/// New instances start at the current version, so they write the failure string unless a
		/// read or Randomize changes the version.
		/// </summary>
		private byte _versionMqtt = CurrentVersionValueMqtt;

		/// <summary>
		/// Used version number
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709" /*Identifiers should be cased correctly*/)]
		public byte VersionMqtt
		{
			get
			{
				return _versionMqtt;
			}
			// Reads and Randomize assign through this setter, so their values pass
			// ValidateVersionForReading against CurrentVersionValueMqtt. The copy constructor sets
			// the field directly and skips this check.
			private set
			{
				_versionMqtt = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueMqtt);
			}
		}

		private MqttData _mqttData;
		public MqttData Mqtt
		{
			get
			{
				return _mqttData;
			}
			// A null assignment is ignored, so _mqttData stays non-null after construction, and
			// the serializers and reporting members use it without checks.
			set
			{
				if (value != null)
				{
					_mqttData = value;
				}
			}
		}

		private string _transactionCommandFailure;
		public string TransactionCommandFailure
		{
			get
			{
				return _transactionCommandFailure;
			}
			set
			{
				// Non-null texts are interned, so records with the same failure message share one
				// string instance, and null stays null.
				_transactionCommandFailure = value == null ? value : string.Intern(value);
			}
		}

		/// <summary>
		/// The JSON layout version stays fixed at 1 whatever VersionMqtt holds.
		/// </summary>
		public override byte JsonVersion
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// A new list is built on each call, with the MQTT dimension first and then the base
		/// dimensions, so callers can change it freely.
		/// </summary>
		public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
		{
			get
			{
				List<AvailableLightCustomReportNonDateKey> dimensions = new List<AvailableLightCustomReportNonDateKey>();
				dimensions.Add(AvailableLightCustomReportNonDateKey.SyntheticMqttNodeTransactionCommandFailure);
				dimensions.AddRange(base.RegisteredDimensions);
				return dimensions;
			}
		}

		/// <summary>
		/// The seven MQTT metrics come first, then the base ones. Each one listed here also needs a
		/// case in GetMetricValue and AggregateMeasurement, or it falls through to the base class.
		/// </summary>
		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
		{
			get
			{
				List<AvailablePartitionTestReportMetricType> metrics = new List<AvailablePartitionTestReportMetricType>();
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticMqttConnectTime);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticMqttDnsTime);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticMqttPublishSize);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticMqttPublishTime);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticMqttResponseTime);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticMqttSubscribeSize);
				metrics.Add(AvailablePartitionTestReportMetricType.SyntheticMqttSubscribeTime);
				metrics.AddRange(base.RegisteredMetrics);
				return metrics;
			}
		}

		/// <summary>
		/// Starts with an empty MqttData so that reads, Randomize and the reporting members can
		/// fill or use it at once.
		/// </summary>
		public SyntheticNodeMqttRawData()
		{
			_mqttData = new MqttData();
		}

		/// <summary>
		/// MqttData is deep-copied, so the copy and the source do not share timing state. The
		/// failure text goes through the property and is interned again.
		/// </summary>
		public SyntheticNodeMqttRawData(SyntheticNodeMqttRawData copyFrom) : base(copyFrom)
		{
			_versionMqtt = copyFrom._versionMqtt;
			_mqttData = new MqttData(copyFrom._mqttData);

			TransactionCommandFailure = copyFrom._transactionCommandFailure;
		}

		/// <summary>
		/// The base parameters are always resolved at the base's current custom version. The
		/// requested version only affects the MQTT version key.
		/// </summary>
		public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> versionParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters(BaseSyntheticNodeCustomRawData.CurrentVersionValueCustom, parameters);
			return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueMqtt, RandomizeVersionMqttKey);
		}

		public override object Clone()
		{
			return new SyntheticNodeMqttRawData(this);
		}

		/// <summary>
		/// The binary layout is: base fields, MQTT version byte, MqttData, the failure string for
		/// versions above 1, then an end-of-record marker. ReadNoEndOfRecord reads in the same
		/// order.
		/// </summary>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);

			// The byte written is whatever ValidateVersionForWriting returns for the field, which
			// it receives by reference.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionMqtt, CurrentVersionValueMqtt));

			_mqttData.Write(writer);

			// For example, with _versionMqtt equal to 1, no string is written, and reading the
			// record back leaves TransactionCommandFailure unchanged.
			if (_versionMqtt > 1)
			{
				BinaryFileUtility.WriteVarString1(writer, _transactionCommandFailure);
			}

			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);

			// Marks the MQTT data as coming from binary; the JSON and XML readers set this flag to
			// true instead.
			_mqttData.IsReadFromNonBinaryRawData = false;

			// The version must be read before MqttData and the optional string, because its value
			// decides whether the string follows.
			VersionMqtt = reader.ReadByte();

			_mqttData.Read(reader);

			if (_versionMqtt > 1)
			{
				// Starts empty because ReadVarString1 fills the value by reference.
				string transactionCommandFailure = string.Empty;
				BinaryFileUtility.ReadVarString1(reader, ref transactionCommandFailure);
				TransactionCommandFailure = transactionCommandFailure;
			}

			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		private const string JsonSubKeyPublish = "Publish";
		private const string JsonSubKeySubscribe = "Subscribe";
		private const string JsonSubKeyTransactionCommandFailure = "TransactionCommandFailure";

		/// <summary>
		/// The Timings object receives the normalized connect, DNS, publish and subscribe times
		/// along with the failure text. ByteCounters receives the publish and subscribe sizes. The
		/// response time is not written.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			base.Write(dictionary);

			IDictionary<string, JsonObject> timings = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
			new JsonSerializationBuilder(timings)
				.AddEntry("Connect", _mqttData.ConnectTimeMSecNormalized)
				.AddEntry("Dns", _mqttData.DnsTimeMSecNormalized)
				.AddEntry(JsonSubKeyPublish, _mqttData.PublishTimeMSecNormalized)
				.AddEntry(JsonSubKeySubscribe, _mqttData.SubscribeTimeMSecNormalized)

				.AddEntry(JsonSubKeyTransactionCommandFailure, _transactionCommandFailure);

			IDictionary<string, JsonObject> byteCounters = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
			new JsonSerializationBuilder(byteCounters)
				.AddEntry(JsonSubKeyPublish, _mqttData.PublishSize)
				.AddEntry(JsonSubKeySubscribe, _mqttData.SubscribeSize)

				;
		}

		/// <summary>
		/// Times are read into the raw ...MSec properties, and the failure text is taken from the
		/// Timings object, where the JSON Write places it.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> dictionary)
		{
			base.Read(dictionary);

			// Marks the data as coming from a non-binary source before the fields are filled.
			_mqttData.IsReadFromNonBinaryRawData = true;

			IDictionary<string, JsonObject> timings = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
			JsonDeserializer jsonTime = new JsonDeserializer(timings);
			_mqttData.ConnectTimeMSec = jsonTime.GetIntNullable("Connect");
			_mqttData.DnsTimeMSec = jsonTime.GetIntNullable("Dns");
			_mqttData.PublishTimeMSec = jsonTime.GetIntNullable(JsonSubKeyPublish);
			_mqttData.SubscribeTimeMSec = jsonTime.GetIntNullable(JsonSubKeySubscribe);

			TransactionCommandFailure = jsonTime.GetString(JsonSubKeyTransactionCommandFailure);

			IDictionary<string, JsonObject> byteCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
			JsonDeserializer jsonCount = new JsonDeserializer(byteCounters);
			_mqttData.PublishSize = jsonCount.GetIntNullable(JsonSubKeyPublish);
			_mqttData.SubscribeSize = jsonCount.GetIntNullable(JsonSubKeySubscribe);
		}

		/// <summary>
		/// The Timings node is always created, but only timings that have a value are written. The
		/// failure text goes directly under the parent, not under Timings, and only when it is
		/// non-empty. ByteCounters is created only if at least one size is present.
		/// </summary>
		public override void Write(XmlNode parent, XmlDocument document)
		{
			base.Write(parent, document);

			XmlNode node = XmlUtility.GetXmlNodeForWriting(parent, document,  JsonKeyTimings);
			if (_mqttData.ConnectTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(node, document, "Connect", _mqttData.ConnectTimeMSec.Value);
			if (_mqttData.DnsTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(node, document, "Dns", _mqttData.DnsTimeMSec.Value);
			if (_mqttData.PublishTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(node, document, JsonSubKeyPublish, _mqttData.PublishTimeMSec.Value);
			if (_mqttData.SubscribeTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(node, document, JsonSubKeySubscribe, _mqttData.SubscribeTimeMSec.Value);

			if (!string.IsNullOrEmpty(_transactionCommandFailure)) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyTransactionCommandFailure, _transactionCommandFailure);

			int? publishSize = _mqttData.PublishSize;
			int? subscribeSize = _mqttData.SubscribeSize;
			if (publishSize.HasValue || subscribeSize.HasValue)
			{
				XmlNode byteCounters = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyByteCounters);
				if (publishSize.HasValue) XmlUtility.GetXmlNodeForWritingValue(byteCounters, document, JsonSubKeyPublish, publishSize.Value);
				if (subscribeSize.HasValue) XmlUtility.GetXmlNodeForWritingValue(byteCounters, document, JsonSubKeySubscribe, subscribeSize.Value);
			}
		}

		/// <summary>
		/// A missing node leaves the current value as it is, so reading into a reused object keeps
		/// old values unless Clear ran first.
		/// </summary>
		public override void Read(XmlNode parent)
		{
			base.Read(parent);

			_mqttData.IsReadFromNonBinaryRawData = true;

			XmlNode node;

			XmlNode timings = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
			if (timings != null)
			{
				node = XmlUtility.GetXmlNodeForReading(timings, "Connect");
				if (node != null) _mqttData.ConnectTimeMSec = XmlUtility.GetXmlNodeInt(node);

				node = XmlUtility.GetXmlNodeForReading(timings, "Dns");
				if (node != null) _mqttData.DnsTimeMSec = XmlUtility.GetXmlNodeInt(node);

				node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyPublish);
				if (node != null) _mqttData.PublishTimeMSec = XmlUtility.GetXmlNodeInt(node);

				node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeySubscribe);
				if (node != null) _mqttData.SubscribeTimeMSec = XmlUtility.GetXmlNodeInt(node);
			}

			node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyTransactionCommandFailure);
			if (node != null)	TransactionCommandFailure = XmlUtility.GetXmlNodeString(node);

			XmlNode byteCounters = XmlUtility.GetXmlNodeForReading(parent, JsonKeyByteCounters);
			if (byteCounters != null)
			{
				node = XmlUtility.GetXmlNodeForReading(byteCounters, JsonSubKeyPublish);
				if (node != null) _mqttData.PublishSize = XmlUtility.GetXmlNodeInt(node);

				node = XmlUtility.GetXmlNodeForReading(byteCounters, JsonSubKeySubscribe);
				if (node != null) _mqttData.SubscribeSize = XmlUtility.GetXmlNodeInt(node);
			}
		}

		/// <summary>
		/// Returns false for null or for any other raw-data subclass, then compares field by field.
		/// </summary>
		public override bool Equals(BaseSyntheticNodeRawData other)
		{
			SyntheticNodeMqttRawData otherAsSpecific = other as SyntheticNodeMqttRawData;
			return otherAsSpecific != null && Equals(otherAsSpecific);
		}

		/// <summary>
		/// The MQTT version is compared only when either side came from binary, because JSON and
		/// XML do not carry it. For example, two JSON-read records with versions 1 and 2 but equal
		/// data are still equal.
		/// </summary>
		public bool Equals(SyntheticNodeMqttRawData other)
		{
			bool readFromBinary = IsReadFromBinary || other.IsReadFromBinary;

			bool equals = base.Equals(other)
									&& (!readFromBinary || _versionMqtt.Equals(other._versionMqtt))
									&& _mqttData.Equals(other._mqttData)
									&& object.Equals(_transactionCommandFailure, other._transactionCommandFailure)
									;
			return equals;
		}

		/// <summary>
		/// The version is randomized first, so failure text is generated only when the chosen
		/// version is above 1. With version 1, the field keeps its previous value.
		/// </summary>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			VersionMqtt = RandomizeUtility.RandomByte(parameters, RandomizeVersionMqtt);
			_mqttData.Randomize(parameters);

			if (_versionMqtt > 1)
			{
				TransactionCommandFailure = RandomizeUtility.RandomString(parameters, RandomizeTransactionCommandFailure);
			}
		}

		/// <summary>
		/// Clears the MQTT data and the failure text but leaves VersionMqtt unchanged.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			_mqttData.Clear();
			_transactionCommandFailure = null;
		}

		/// <summary>
		/// Results that are not MQTT results are ignored completely, and the base update is skipped
		/// as well. With useTransactionValue set, TransactionCommandFailureAny is used. Otherwise
		/// the override is used when it is non-null, and TransactionCommandFailure when it is null.
		/// </summary>
		public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
		{
			SyntheticNodeMqttTestResultsData mqttTestResult = data as SyntheticNodeMqttTestResultsData;
			if (mqttTestResult == null) return;

			base.Update(data, useTransactionValue);

			_mqttData = new MqttData(mqttTestResult.Mqtt);
			TransactionCommandFailure = useTransactionValue ? mqttTestResult.TransactionCommandFailureAny : (mqttTestResult.TransactionCommandFailureOverride ?? mqttTestResult.TransactionCommandFailure);
		}

		/// <summary>
		/// Each MQTT metric maps to a normalized time or a raw size, and null stays null. For
		/// example, a normalized connect time of 120 returns 120.0. All other metric types are
		/// passed to the base class.
		/// </summary>
		public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			double? metricValue = null;
			int? intMetricValue;
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.SyntheticMqttConnectTime:
					intMetricValue = _mqttData.ConnectTimeMSecNormalized;
					metricValue = intMetricValue == null ? (double?)null : (double)intMetricValue;
					break;
				case AvailablePartitionTestReportMetricType.SyntheticMqttDnsTime:
					intMetricValue = _mqttData.DnsTimeMSecNormalized;
					metricValue = intMetricValue == null ? (double?)null : (double)intMetricValue;
					break;
				case AvailablePartitionTestReportMetricType.SyntheticMqttPublishSize:
					intMetricValue = _mqttData.PublishSize;
					metricValue = intMetricValue == null ? (double?)null : (double)intMetricValue;
					break;
				case AvailablePartitionTestReportMetricType.SyntheticMqttPublishTime:
					intMetricValue = _mqttData.PublishTimeMSecNormalized;
					metricValue = intMetricValue == null ? (double?)null : (double)intMetricValue;
					break;
				case AvailablePartitionTestReportMetricType.SyntheticMqttResponseTime:
					intMetricValue = _mqttData.ResponseTimeMSecNormalized;
					metricValue = intMetricValue == null ? (double?)null : (double)intMetricValue;
					break;
				case AvailablePartitionTestReportMetricType.SyntheticMqttSubscribeSize:
					intMetricValue = _mqttData.SubscribeSize;
					metricValue = intMetricValue == null ? (double?)null : (double)intMetricValue;
					break;
				case AvailablePartitionTestReportMetricType.SyntheticMqttSubscribeTime:
					intMetricValue = _mqttData.SubscribeTimeMSecNormalized;
					metricValue = intMetricValue == null ? (double?)null : (double)intMetricValue;
					break;
				default:
					metricValue = base.GetMetricValue(metricType, helperData);
					break;
			}

			return metricValue;
			}

		/// <summary>
		/// Passes the same values used by GetMetricValue to the base helper that aggregates a
		/// nullable int, so both paths report the same figures.
		/// </summary>
		public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			bool isOK;
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.SyntheticMqttConnectTime:
					isOK = AggregateMeasurement(measurement, _mqttData.ConnectTimeMSecNormalized);
					break;
				case AvailablePartitionTestReportMetricType.SyntheticMqttDnsTime:
					isOK = AggregateMeasurement(measurement, _mqttData.DnsTimeMSecNormalized);
					break;
				case AvailablePartitionTestReportMetricType.SyntheticMqttPublishSize:
					isOK = AggregateMeasurement(measurement, _mqttData.PublishSize);
					break;
				case AvailablePartitionTestReportMetricType.SyntheticMqttPublishTime:
					isOK = AggregateMeasurement(measurement, _mqttData.PublishTimeMSecNormalized);
					break;
				case AvailablePartitionTestReportMetricType.SyntheticMqttResponseTime:
					isOK = AggregateMeasurement(measurement, _mqttData.ResponseTimeMSecNormalized);
					break;
				case AvailablePartitionTestReportMetricType.SyntheticMqttSubscribeSize:
					isOK = AggregateMeasurement(measurement, _mqttData.SubscribeSize);
					break;
				case AvailablePartitionTestReportMetricType.SyntheticMqttSubscribeTime:
					isOK = AggregateMeasurement(measurement, _mqttData.SubscribeTimeMSecNormalized);
					break;
				default:
					isOK = base.AggregateMeasurement(measurement, metricType, helperData);
					break;
			}
			return isOK;
		}

		/// <summary>
		/// The MQTT failure dimension is keyed by the raw failure text, which can be null; other
		/// filter types are resolved by the base class.
		/// </summary>
		public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
		{
			object dimensionKey = null;

			AvailableLightCustomReportNonDateKey filterType = filter.FilterType;
			switch (filterType)
			{
				case AvailableLightCustomReportNonDateKey.SyntheticMqttNodeTransactionCommandFailure: dimensionKey = _transactionCommandFailure; break;
				default:
					dimensionKey = base.GetDimensionKey(filter, delGenerateObject);
					break;
			}

			return dimensionKey;
		}

		/// <summary>
		/// The keyword is lowercased first, so "TimingDns" matches "timingdns", and the lowercased
		/// keyword is also what the base class receives. The return value only reports whether
		/// result is non-null, whatever the base call returned.
		/// </summary>
		public override bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			result = null;

			keyword = keyword.ToLowerInvariant();
			switch (keyword)
			{
				case "bytesubscribe": result = HandleMacroValue(_mqttData.SubscribeSize); break;
				case "bytepublish": result = HandleMacroValue(_mqttData.PublishSize); break;

				case "timingdns": result = HandleMacroValue(_mqttData.DnsTimeMSecNormalized); break;
				case "timingconnect": result = HandleMacroValue(_mqttData.ConnectTimeMSecNormalized); break;
				case "timingpublish": result = HandleMacroValue(_mqttData.PublishTimeMSecNormalized); break;
				case "timingsubscribe": result = HandleMacroValue(_mqttData.SubscribeTimeMSecNormalized); break;
				case "timingresponse": result = HandleMacroValue(_mqttData.ResponseTimeMSecNormalized); break;
				default: base.HandleMacros(keyword, parameters, out result); break;
			}

			return result != null;
		}

		/// <summary>
		/// The header cells are the base cells, then the MqttData cells, then the failure column.
		/// GetMonitorContentAdditional must emit its cells in the same order to keep the columns
		/// aligned.
		/// </summary>
		protected override string GetMonitorHeaderAdditional (MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer.Append(base.GetMonitorHeaderAdditional (format))
				.Append(_mqttData.GetMonitorHeaderAdditional (format))
				.Th("Transaction-Command-Failure");
			return writer.ToString();
		}

		/// <summary>
		/// The cells follow the header order: base, MqttData, then the failure text.
		/// </summary>
		protected override string GetMonitorContentAdditional (MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer.Append(base.GetMonitorContentAdditional (format))
				.Append(_mqttData.GetMonitorContentAdditional (format))
				.Td(_transactionCommandFailure);
			return writer.ToString();
		}
	}
}
