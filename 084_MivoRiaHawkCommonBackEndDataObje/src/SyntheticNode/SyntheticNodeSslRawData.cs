/*
 * Holds the raw result of one SSL synthetic test: a version byte, a certificate and timing object
 * (`_sslData`) and an interned transaction-command-failure text. The record is written and read in
 * three forms: binary records, JSON dictionaries and XML nodes. In each form the base class's part
 * comes first, then the SSL fields in a fixed order. Reporting code uses the same fields through
 * metric, dimension and macro lookups, and any key it does not recognize goes to the base class. A
 * 64-bit DJB2 hash of the certificate thumbprint is computed lazily and cached in
 * `ContentDataHashDJB2`, so copies carry it over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	public class SyntheticNodeSslRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeSslRawData>
	{
		/// <summary>
		/// Binary layout version written by this class; records at version 2 or higher carry the
		/// transaction-command-failure string after the SSL data.
		/// </summary>
		public const byte CurrentVersionValueSsl = 2;
		public const string ClassName = "SyntheticNodeSslRawData";
		public const string RandomizeVersionSslKey = "SyntheticNodeSslRawData.Version";
		public const string RandomizeTransactionCommandFailureKey = "SyntheticNodeSslRawData.TransactionCommandFailure";

		private static readonly RandomizeParameter RandomizeVersionSsl = new RandomizeParameter(RandomizeVersionSslKey, CurrentVersionValueSsl);
		/// <summary>
		/// Random failure texts are English strings of 16 to 64 characters in upper or lower case.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTransactionCommandFailure = new EnglishStringRandomizeParameter(RandomizeTransactionCommandFailureKey, RandomizeStringCase.UpperOrLower, 16, 64);

		private const string JsonSubKeyTransactionCommandFailure = "TransactionCommandFailure";

		private byte _versionSsl = CurrentVersionValueSsl;
		/// <summary>
		/// Typed as the flyweight base; the default constructor and `Update` put a full `SslData`
		/// here, while the copy constructor stores a plain `SslDataFlyweight`.
		/// </summary>
		private SslDataFlyweight _sslData;
		private string _transactionCommandFailure = null;

		public override double? ExpirationTimeInDays
		{
			// Derived from the SSL data relative to `ActualRuntimeUtc`, so the value depends on
			// when the test ran.
			get
			{ return _sslData.GetExpirationTimeInDays(ActualRuntimeUtc); }
		}
		public byte VersionSsl
		{
			get
			{ return _versionSsl; }
			private set
			{ _versionSsl = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSsl); }
		}
		public SslDataFlyweight Ssl
		{
			get
			{ return _sslData; }
			set
			{ if (value != null) _sslData = value; }
		}
		public string TransactionCommandFailure
		{
			get { return _transactionCommandFailure; }
			// Non-null values are interned, so repeated failure texts share one string instance
			// across many records.
			set { _transactionCommandFailure = null != value ? String.Intern(value) : value; }
		}
		public override byte JsonVersion
		{
			get
			{ return 1; }
		}
		public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
		{
			get
			{
				// A new list is built on every call; SSL dimensions come first, followed by the
				// base class's dimensions.
				List<AvailableLightCustomReportNonDateKey> result = new List<AvailableLightCustomReportNonDateKey>();
				result.Add(AvailableLightCustomReportNonDateKey.SslSubjectAlternativeName);
				result.Add(AvailableLightCustomReportNonDateKey.SslTransactionCommandFailure);
				result.AddRange(base.RegisteredDimensions);

				return result;
			}
		}
		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
		{
			get
			{
				// Only these four SSL metrics are listed here; `GetMetricValue` also answers
				// `SslExpirationDays`.
				List<AvailablePartitionTestReportMetricType> result = new List<AvailablePartitionTestReportMetricType>();
				result.Add(AvailablePartitionTestReportMetricType.SslConnectTimeMs);
				result.Add(AvailablePartitionTestReportMetricType.SslDnsTimeMs);
				result.Add(AvailablePartitionTestReportMetricType.SslResponseTimeMs);
				result.Add(AvailablePartitionTestReportMetricType.SslHandshakeTimeMs);
				result.AddRange(base.RegisteredMetrics);

				return result;
			}
		}

		public SyntheticNodeSslRawData()
		{
			_sslData = new SslData();
		}
		public SyntheticNodeSslRawData(SyntheticNodeSslRawData copyFrom) : base(copyFrom)
		{
			_versionSsl = copyFrom._versionSsl;

			// The copy holds an `SslDataFlyweight` rather than an `SslData`, so
			// `GetContentDataHashCode` on the copy could not compute the hash from a thumbprint.
			// The hash is therefore taken from the source, which computes it first if needed.
			_sslData = new SslDataFlyweight(copyFrom._sslData);
			ContentDataHashDJB2 = copyFrom.GetContentDataHashCode();
			TransactionCommandFailure = copyFrom._transactionCommandFailure;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// The base parameters are always built for base version 4, whatever version is
			// requested. Only the SSL version key follows `version`.
			IDictionary<string, RandomizeParameter> fixedParams = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);

			return RandomizeUtility.GetVersionParameters(version, fixedParams, CurrentVersionValueSsl, RandomizeVersionSslKey);
		}

		public override object Clone()
		{ return new SyntheticNodeSslRawData(this); }
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);

			// The write check takes the version by reference and may change `_versionSsl`, so the
			// `> 1` test below uses the value that was actually written.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSsl, CurrentVersionValueSsl));
			_sslData.Write(writer);
			// Field order must match `ReadNoEndOfRecord` exactly: base, version, SSL data, failure
			// string (version 2 and later only), then the end-of-record marker.
			if (_versionSsl > 1)
			{
				BinaryFileUtility.WriteVarString1(writer, _transactionCommandFailure);
			}

			BinaryFileUtility.WriteEndOfRecord(writer);
		}
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);

			// Marks the SSL data as coming from binary; the JSON and XML readers set this flag to
			// true instead.
			_sslData.IsReadFromNonBinaryRawData = false;

			VersionSsl = reader.ReadByte();
			_sslData.Read(reader);

			// Reset first, so a version-1 record, which has no failure string, does not keep a
			// value from a previous read into this instance.
			_transactionCommandFailure = null;
			if (_versionSsl > 1)
			{
				string transactionCommandFailure = String.Empty;
				BinaryFileUtility.ReadVarString1(reader, ref transactionCommandFailure);

				TransactionCommandFailure = transactionCommandFailure;
			}

			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			base.Write(dictionary);

			// The timings are nested under the shared `JsonKeyTimings` sub-dictionary. Normalized
			// values are written, and the failure text is placed in the same sub-dictionary.
			IDictionary<string, JsonObject> nested = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
			JsonSerializationBuilder jsonBuilder = new JsonSerializationBuilder(nested);
			jsonBuilder.AddEntry("Connect", _sslData.ConnectTimeMSecNormalized, null)
					.AddEntry("Dns", _sslData.DnsTimeMSecNormalized, null)
					.AddEntry("Handshake", _sslData.KeyExchangeTimeMSecNormalized, null)
					.AddEntry(JsonSubKeyTransactionCommandFailure, _transactionCommandFailure, null);
		}
		public override void Read(IDictionary<string, JsonObject> dictionary)
		{
			base.Read(dictionary);

			_sslData.IsReadFromNonBinaryRawData = true;

			IDictionary<string, JsonObject> nested = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
			JsonDeserializer jsonObj = new JsonDeserializer(nested);
			// Raw millisecond setters are used here, while `Write` emitted the normalized values.
			_sslData.ConnectTimeMSec = jsonObj.GetIntNullable("Connect");
			_sslData.DnsTimeMSec = jsonObj.GetIntNullable("Dns");
			_sslData.KeyExchangeTimeMSec = jsonObj.GetIntNullable("Handshake");

			TransactionCommandFailure = jsonObj.GetString(JsonSubKeyTransactionCommandFailure);
		}
		public override void Write(XmlNode parent, XmlDocument document)
		{
			base.Write(parent, document);

			// Each timing node is written only when its value is present, and the XML carries the
			// raw values. The failure text goes directly under `parent`, not under the timings
			// node, and is skipped when null or empty.
			XmlNode child = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);
			if (_sslData.ConnectTimeMSec.HasValue)
				XmlUtility.GetXmlNodeForWritingValue(child, document, "Connect", _sslData.ConnectTimeMSec.Value);
			if (_sslData.DnsTimeMSec.HasValue)
				XmlUtility.GetXmlNodeForWritingValue(child, document, "Dns", _sslData.DnsTimeMSec.Value);
			if (_sslData.KeyExchangeTimeMSec.HasValue)
				XmlUtility.GetXmlNodeForWritingValue(child, document, "Handshake", _sslData.KeyExchangeTimeMSec.Value);
			if (!String.IsNullOrEmpty(_transactionCommandFailure))
				XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyTransactionCommandFailure, _transactionCommandFailure);
		}
		public override void Read(XmlNode parent)
		{
			base.Read(parent);

			_sslData.IsReadFromNonBinaryRawData = true;

			XmlNode child;
			XmlNode node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);

			// A missing timings node or a missing child leaves the matching field unchanged.
			if (node != null)
			{
				child = XmlUtility.GetXmlNodeForReading(node, "Connect");
				if (child != null)
					_sslData.ConnectTimeMSec = XmlUtility.GetXmlNodeInt(child);
				child = XmlUtility.GetXmlNodeForReading(node, "Dns");
				if (child != null)
					_sslData.DnsTimeMSec = XmlUtility.GetXmlNodeInt(child);
				child = XmlUtility.GetXmlNodeForReading(node, "Handshake");
				if (child != null)
					_sslData.KeyExchangeTimeMSec = XmlUtility.GetXmlNodeInt(child);
			}

			// Read from `parent`, matching where `Write(XmlNode, XmlDocument)` places it.
			child = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyTransactionCommandFailure);
			if (child != null)
				TransactionCommandFailure = XmlUtility.GetXmlNodeString(child);
		}

		public override bool Equals(BaseSyntheticNodeRawData other)
		{
			// Returns false for null or for any raw-data type other than the SSL one.
			SyntheticNodeSslRawData o = other as SyntheticNodeSslRawData;

			return null != o && Equals(o);
		}
		public bool Equals(SyntheticNodeSslRawData other)
		{
			// The SSL version is compared only when either side came from a binary read. JSON and
			// XML do not store it, so records read from text can still match binary ones.
			bool checkVersion = this.IsReadFromBinary || other.IsReadFromBinary;

			// Only the connect, DNS and handshake timings of the SSL data are compared, plus the
			// failure text. `ObjectUtility.Equals` handles the null failure text.
			bool result = base.Equals((BaseSyntheticNodeCustomRawData)other)
					&& (!checkVersion || this._versionSsl.Equals(other._versionSsl))
					&& this._sslData.ConnectTimeMSec.Equals(other._sslData.ConnectTimeMSec)
					&& this._sslData.DnsTimeMSec.Equals(other._sslData.DnsTimeMSec)
					&& this._sslData.KeyExchangeTimeMSec.Equals(other._sslData.KeyExchangeTimeMSec)
					&& ObjectUtility.Equals(_transactionCommandFailure, other._transactionCommandFailure)
					;

			return result;
		}

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			// The version is randomized before the failure text, so the text is generated only for
			// versions that would serialize it in binary.
			VersionSsl = RandomizeUtility.RandomByte(parameters, RandomizeVersionSsl);

			_sslData.Randomize(parameters);

			if (_versionSsl > 1)
			{
				TransactionCommandFailure = RandomizeUtility.RandomString(parameters, RandomizeTransactionCommandFailure);
			}
		}
		public override void Clear()
		{
			base.Clear();

			_sslData.Clear();
			_transactionCommandFailure = null;
		}

		public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
		{
			// Results from a non-SSL test are ignored entirely; even the base fields are not
			// updated.
			SyntheticNodeSslTestResultsData sslData = data as SyntheticNodeSslTestResultsData;
			if (null == sslData) return;

			base.Update(data, useTransactionValue);

			// A fresh `SslData` is built from the result, which also makes a content hash
			// computable again for this instance.
			_sslData = new SslData(sslData.Ssl);
			// Without transaction values, the override is used when it is not null, otherwise the
			// plain failure; with transaction values, `TransactionCommandFailureAny` is used.
			TransactionCommandFailure = (!useTransactionValue) ? sslData.TransactionCommandFailureOverride ?? sslData.TransactionCommandFailure : sslData.TransactionCommandFailureAny;
		}

		public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			double? result = null;

			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.SslConnectTimeMs:
					// A missing normalized timing yields null, meaning no value for this metric.
					result = (_sslData.ConnectTimeMSecNormalized == null) ? null : ((double?)_sslData.ConnectTimeMSecNormalized);
					break;
				case AvailablePartitionTestReportMetricType.SslDnsTimeMs:
					result = (_sslData.DnsTimeMSecNormalized == null) ? null : ((double?)_sslData.DnsTimeMSecNormalized);
					break;
				case AvailablePartitionTestReportMetricType.SslExpirationDays:
					result = ExpirationTimeInDays;
					break;
				case AvailablePartitionTestReportMetricType.SslResponseTimeMs:
					result = (_sslData.ResponseTimeMSecNormalized == null) ? null : ((double?)_sslData.ResponseTimeMSecNormalized);
					break;
				case AvailablePartitionTestReportMetricType.SslHandshakeTimeMs:
					result = (_sslData.KeyExchangeTimeMSecNormalized == null) ? null : ((double?)_sslData.KeyExchangeTimeMSecNormalized);
					break;

				default:
					result = base.GetMetricValue(metricType, helperData);
					break;
			}

			return result;
		}

		public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			bool result;

			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.SslConnectTimeMs:
					// Each SSL metric passes its normalized value, or the expiration days, to the
					// shared overload; any other metric type goes to the base class.
					result = AggregateMeasurement(measurement, _sslData.ConnectTimeMSecNormalized);
					break;
				case AvailablePartitionTestReportMetricType.SslDnsTimeMs:
					result = AggregateMeasurement(measurement, _sslData.DnsTimeMSecNormalized);
					break;
				case AvailablePartitionTestReportMetricType.SslExpirationDays:
					result = AggregateMeasurement(measurement, ExpirationTimeInDays);
					break;
				case AvailablePartitionTestReportMetricType.SslResponseTimeMs:
					result = AggregateMeasurement(measurement, _sslData.ResponseTimeMSecNormalized);
					break;
				case AvailablePartitionTestReportMetricType.SslHandshakeTimeMs:
					result = AggregateMeasurement(measurement, _sslData.KeyExchangeTimeMSecNormalized);
					break;

				default:
					result = base.AggregateMeasurement(measurement, metricType, helperData);
					break;
			}
			return result;
		}
		public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
		{
			object dimensionKey = null;

			switch (filter.FilterType)
			{
				case AvailableLightCustomReportNonDateKey.SslSubjectAlternativeName:
					dimensionKey = _sslData.SubjectAlternativeName;
					break;
				case AvailableLightCustomReportNonDateKey.SslTransactionCommandFailure:
					dimensionKey = _transactionCommandFailure;
					break;
				// The content hash is computed on demand here, so grouping by content works even
				// before the hash has been cached.
				case AvailableLightCustomReportNonDateKey.ContentDataHashCode:
					dimensionKey = GetContentDataHashCode();
					break;

				default:
					dimensionKey = base.GetDimensionKey(filter, delGenerateObject);
					break;
			}
			return dimensionKey;
		}

		public override bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			result = null;

			// Matching ignores case, and the lower-cased keyword is also what the base handler
			// receives.
			keyword = keyword.ToLowerInvariant();

			switch (keyword)
			{
				case "timingdns":
					result = HandleMacroValue(_sslData.DnsTimeMSecNormalized);
					break;
				case "timingconnect":
					result = HandleMacroValue(_sslData.ConnectTimeMSecNormalized);
					break;
				case "timingexpiration":
					result = HandleMacroValue(ExpirationTimeInDays);
					break;
				case "timinghandshake":
					result = HandleMacroValue(_sslData.KeyExchangeTimeMSecNormalized);
					break;
				case "timingresponse":
					result = HandleMacroValue(_sslData.ResponseTimeMSecNormalized);
					break;

				default:
					// The base handler's return value is not used; success is judged only by
					// whether `result` ends up non-null.
					base.HandleMacros(keyword, parameters, out result);
					break;
			}
			return (null != result);
		}

		protected override string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			HtmlWriter sb = new HtmlWriter();
			// The header columns must stay in the same order as `GetMonitorContentAdditional`:
			// base columns, SSL columns, then the failure column.
			sb.Append(base.GetMonitorHeaderAdditional(format))
					.Append(_sslData.GetMonitorHeaderAdditional(format))
					.Th("Transaction-Command-Failure");

			return sb.ToString();
		}
		protected override string GetMonitorContentAdditional(MonitorFormat format)
		{
			HtmlWriter sb = new HtmlWriter();
			sb.Append(base.GetMonitorContentAdditional(format))
					.Append(_sslData.GetMonitorContentAdditional(format))
					.Td(_transactionCommandFailure);

			return sb.ToString();
		}

		public ulong GetContentDataHashCode()
		{
			// Zero means "not yet computed". The hash can only be derived when the SSL data is a
			// full `SslData` object with a non-empty thumbprint. Otherwise the value stays 0 and
			// the check is repeated on the next call.
			if (0 == ContentDataHashDJB2 && _sslData is SslData)
			{
				SslData sslDataObject = (SslData)_sslData;
				byte[] thumbprint = sslDataObject.CertificateThumbprintActual;

				if ((null != thumbprint) && (0 != thumbprint.Length))
				{
					// The thumbprint bytes are decoded as UTF-8 text and then hashed with 64-bit
					// DJB2. The result is cached, so later calls and copies reuse it.
					ContentDataHashDJB2 = HashUtility.DJB2_64(System.Text.Encoding.UTF8.GetString(thumbprint));
				}
			}

			return ContentDataHashDJB2;
		}
	}
}
