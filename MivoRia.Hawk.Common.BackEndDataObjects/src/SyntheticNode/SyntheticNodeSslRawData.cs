/*
 * Holds one SSL test result for a synthetic node: connect, DNS and handshake timings inside an
 * SslDataFlyweight plus a transaction command failure string, layered on the base synthetic-node
 * record. Each serializer (binary, JSON, XML) calls the base first and then handles the SSL
 * fields, and each read path sets IsReadFromNonBinaryRawData on the flyweight to record where the
 * values came from. Reporting calls (metrics, aggregation, dimension keys, macros, monitor
 * columns) map SSL-specific keys to flyweight values and pass every other key to the base class. A
 * certificate content hash is computed lazily from the certificate thumbprint and cached in
 * ContentDataHashDJB2.
 */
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
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Equality compares decoded field values rather than raw buffers, so the same result read from
    /// binary, JSON or XML can compare equal.
    /// </summary>
    public class SyntheticNodeSslRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeSslRawData>
    {
        /// <summary>
        /// The current file format version value.
        /// </summary>
        public const byte CurrentVersionValueSsl = 2;

        /// <summary>
        /// The class name of this SSL metric
        /// </summary>
        public const string ClassName = "SyntheticNodeSslRawData";

        /// <summary>
        /// Randomize version key.
        /// </summary>
        public const string RandomizeVersionSslKey = ClassName + ".Version";

        /// <summary>
        /// Randomize transactioncommandfailure key.
        /// </summary>
        public const string RandomizeTransactionCommandFailureKey = ClassName + ".TransactionCommandFailure";

        /// <summary>
        /// Subkey for transaction command failure
        /// </summary>
        private const string JsonSubKeyTransactionCommandFailure = "TransactionCommandFailure";

        /// <summary>
        /// actual ssl data
        /// </summary>
        private SslDataFlyweight _sslData;

        /// <summary>
        /// Returns the certificate expiration time in days
        /// </summary>
        public override double? ExpirationTimeInDays
        { get { return _sslData.GetExpirationTimeInDays(ActualRuntimeUtc); } }

        /// <summary>
        /// The file format version.  The value is read from the input
        /// file buffer.  If the value is greater than the
        /// <see cref="CurrentVersionValueSsl">current version</see>, an exception is thrown.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public byte VersionSsl
        {
            // Later version checks read _versionSsl, so they see the value the validation helper
            // stored, not necessarily the raw byte that was assigned.
            get { return _versionSsl; }
            private set { _versionSsl = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSsl); }
        }

        /// <summary>
        /// The SSL data; a null value is ignored.
        /// </summary>
        public SslDataFlyweight Ssl
        {
            get { return _sslData; }
            // Every constructor and Update assign a non-null instance and this setter refuses
            // null, which is why the other methods dereference _sslData without checking.
            set { if (value != null) _sslData = value; }
        }

        /// <summary>
        /// full transaction command failure
        /// </summary>
        public string TransactionCommandFailure
        {
            get { return _transactionCommandFailure; }
            // Interning lets records with identical failure text share one string instance; null
            // is stored unchanged.
            set { _transactionCommandFailure = (value != null) ? String.Intern(value) : value; }
        }

        /// <summary>
        /// Null means no failure text; Clear and ReadNoEndOfRecord reset it to null before anything
        /// else can set it.
        /// </summary>
        private string _transactionCommandFailure;

        /// <summary>
        /// The format version of the JSON data.
        /// </summary>
        public override byte JsonVersion
        { get { return 1; } }

        /// <summary>
        /// The dimensions supported by this record.
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                // A fresh list is built on every get, with the SSL dimensions ahead of the base
                // ones, so callers may change it without affecting other callers.
                var toReturn = new List<AvailableLightCustomReportNonDateKey>();
                toReturn.Add(AvailableLightCustomReportNonDateKey.SslHost);
                toReturn.Add(AvailableLightCustomReportNonDateKey.FullTransaction);
                toReturn.AddRange(base.RegisteredDimensions);
                return toReturn;
            }
        }

        /// <summary>
        /// The metrics supported by this record.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                // Built fresh on each get, like RegisteredDimensions; the SSL metrics come first
                // and the base metrics are appended after them.
                var toReturn = new List<AvailablePartitionTestReportMetricType>();
                toReturn.Add(AvailablePartitionTestReportMetricType.ConnectTime);
                toReturn.Add(AvailablePartitionTestReportMetricType.DnsLookupTime);
                toReturn.Add(AvailablePartitionTestReportMetricType.TotalTime);
                toReturn.Add(AvailablePartitionTestReportMetricType.SslHandshakeTime);
                toReturn.AddRange(base.RegisteredMetrics);
                return toReturn;
            }
        }

        /// <summary>
        /// The format version of the xml.
        /// </summary>
        private byte _versionSsl = CurrentVersionValueSsl;

        /// <summary>
        /// Constructor
        /// </summary>
        public SyntheticNodeSslRawData()
        {
            // GetContentDataHashCode can compute a hash only when _sslData is an SslData, which is
            // what this constructor and Update install.
            _sslData = new SslData();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copyFrom"></param>
        public SyntheticNodeSslRawData(SyntheticNodeSslRawData copyFrom)
            : base(copyFrom)
        {
            // Copied straight into the field, so it bypasses the VersionSsl setter's validation.
            _versionSsl = copyFrom._versionSsl;
            _sslData = new SslDataFlyweight(copyFrom._sslData);
            // GetContentDataHashCode computes and caches the source's hash first if needed, so the
            // copy gets a filled-in value rather than a possibly unset zero.
            ContentDataHashDJB2 = copyFrom.GetContentDataHashCode();
            // Goes through the setter, so the string is interned in the copy as well.
            TransactionCommandFailure = copyFrom._transactionCommandFailure;
        }

        /// <summary>
        /// Helper to get randomize parameters including those appropriate for the version.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // first do parent resolve
            var resolved = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);

            // now our version
            return RandomizeUtility.GetVersionParameters(version, resolved, CurrentVersionValueSsl, RandomizeVersionSslKey);
        }

        #region overrides from BaseSyntheticNodeRawData
        /// <summary>
        /// Helper to clone this record.
        /// </summary>
        /// <returns>a deep copy of the SyntheticNodeSslRawData</returns>
        public override object Clone()
        {
            // The copy constructor builds a new flyweight instead of sharing the source's, so
            // changes to the clone's SSL data do not reach the original.
            return new SyntheticNodeSslRawData(this);
        }

        /// <summary>
        /// Write, but not the EOR
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // Field order must match ReadNoEndOfRecord exactly: base fields, version byte, SSL
            // data, and then the failure string only when the version is above 1.
            base.WriteNoEndOfRecord(writer);

            // The field is passed by ref, so the helper may adjust _versionSsl before it is
            // written; the version check below reads that adjusted field.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSsl, CurrentVersionValueSsl));
            _sslData.Write(writer);

            // for version 2, the transaction command failure
            if (_versionSsl > 1) BinaryFileUtility.WriteVarString1(writer, _transactionCommandFailure);

            // Paired with ReadEndOfRecord at the end of ReadNoEndOfRecord.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Exactly like the base class, but with specific version.
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            // The base reads first because WriteNoEndOfRecord wrote the base fields first.
            base.ReadNoEndOfRecord(reader);

            // we are reading from binary now
            _sslData.IsReadFromNonBinaryRawData = false;

            // The byte goes through the VersionSsl setter, so a version of 0 or above
            // CurrentVersionValueSsl is read as CurrentVersionValueSsl; the following reads
            // depend on that value.
            VersionSsl = reader.ReadByte();
            // Must follow the version byte, because WriteNoEndOfRecord writes the SSL data
            // immediately after it.
            _sslData.Read(reader);

            // Reset first so that reading a version-1 record into a reused object does not leave
            // behind a failure string from an earlier record.
            _transactionCommandFailure = null;
            if (_versionSsl > 1)
            {
                // ReadVarString1 fills this through its ref parameter.
                var failure = string.Empty;
                BinaryFileUtility.ReadVarString1(reader, ref failure);

                // Assigned through the setter so the text that was read is interned.
                TransactionCommandFailure = failure;
            }

            // Consumes the marker written by BinaryFileUtility.WriteEndOfRecord.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Writes the object state in JSON.
        /// </summary>
        /// <param name="dictionary"></param>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            // The base entries are written first; the SSL timings then go into the sub-dictionary
            // under JsonKeyTimings, as normalized values.
            base.Write(dictionary);

            var builder = new JsonSerializationBuilder(JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings))
                .AddEntry("Connect", _sslData.ConnectTimeMSecNormalized)
                .AddEntry("Dns", _sslData.DnsTimeMSecNormalized)
                .AddEntry("Handshake", _sslData.KeyExchangeTimeMSecNormalized)
                .AddEntry(JsonSubKeyTransactionCommandFailure, _transactionCommandFailure);
        }

        /// <summary>
        /// Reads the object state from JSON.
        /// </summary>
        /// <param name="dictionary"></param>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            // The base reads first, in the same order that Write used.
            base.Read(dictionary);

            // we are reading from JSON now
            _sslData.IsReadFromNonBinaryRawData = true;

            // The failure string is read from the timings sub-dictionary because JSON Write placed
            // it there, unlike XML, which puts it directly under the parent node.
            var deserializer = new JsonDeserializer(JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings));
            // Written as normalized values but read back into the raw millisecond properties; JSON
            // carries no version byte.
            _sslData.ConnectTimeMSec = deserializer.GetIntNullable("Connect");
            _sslData.DnsTimeMSec = deserializer.GetIntNullable("Dns");
            _sslData.KeyExchangeTimeMSec = deserializer.GetIntNullable("Handshake");

            // Goes through the setter, so a non-null string is interned.
            TransactionCommandFailure = deserializer.GetString(JsonSubKeyTransactionCommandFailure);
        }

        /// <summary>
        /// Writes the object state to XML.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="document"></param>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            // Unlike JSON, XML stores the raw millisecond values, not the normalized ones.
            base.Write(parent, document);

            // A timing without a value gets no node, so Read leaves that property unchanged.
            var jsonNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);
            if (_sslData.ConnectTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(jsonNode, document, "Connect", _sslData.ConnectTimeMSec.Value);
            if (_sslData.DnsTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(jsonNode, document, "Dns", _sslData.DnsTimeMSec.Value);
            // After the timings, the failure string is written directly under parent and only when
            // it is non-empty, so an empty string and null both read back as null on a fresh
            // object.
            if (_sslData.KeyExchangeTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(jsonNode, document, "Handshake", _sslData.KeyExchangeTimeMSec.Value);

            // transaction command failure is an additional json subkey
            if (!string.IsNullOrEmpty(_transactionCommandFailure)) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyTransactionCommandFailure, _transactionCommandFailure);
        }

        /// <summary>
        /// Reads the object state from XML.
        /// </summary>
        /// <param name="parent"></param>
        public override void Read(XmlNode parent)
        {
            // Nothing is cleared here: any value whose node is missing keeps whatever the object
            // already held.
            base.Read(parent);

            // we are reading from XML now
            _sslData.IsReadFromNonBinaryRawData = true;

            // One variable is reused for each lookup, including the failure node read from parent
            // below.
            XmlNode child;
            // If the timings node is absent, all three timings keep their previous values.
            XmlNode jsonNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
            if (null != jsonNode)
            {
                child = XmlUtility.GetXmlNodeForReading(jsonNode, "Connect");
                if (null != child) _sslData.ConnectTimeMSec = XmlUtility.GetXmlNodeInt(child);

                child = XmlUtility.GetXmlNodeForReading(jsonNode, "Dns");
                if (null != child) _sslData.DnsTimeMSec = XmlUtility.GetXmlNodeInt(child);

                child = XmlUtility.GetXmlNodeForReading(jsonNode, "Handshake");
                if (null != child) _sslData.KeyExchangeTimeMSec = XmlUtility.GetXmlNodeInt(child);
            }

            // transaction command failure
            child = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyTransactionCommandFailure);
            // Read from parent level, matching where Write put it.
            if (null != child) TransactionCommandFailure = XmlUtility.GetXmlNodeString(child);
        }

        /// <summary>
        /// Check for protocol field valid equality, instead of data buffer equality.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            // A null or a different record type gives false instead of an exception.
            var sslOther = other as SyntheticNodeSslRawData;
            return (sslOther != null) && Equals(sslOther);
        }

        /// <summary>
        /// Check for protocol field valid equality, instead of data buffer equality.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(SyntheticNodeSslRawData other)
        {
            // Only binary records carry the SSL version byte, so the version is compared only when
            // at least one side came from binary; JSON and XML records match on their values
            // alone.
            bool read = (IsReadFromBinary || other.IsReadFromBinary);

            return
                base.Equals(other) &&
                (!read || _versionSsl.Equals(other._versionSsl)) &&
                _sslData.ConnectTimeMSec.Equals(other._sslData.ConnectTimeMSec) &&
                _sslData.DnsTimeMSec.Equals(other._sslData.DnsTimeMSec) &&
                _sslData.KeyExchangeTimeMSec.Equals(other._sslData.KeyExchangeTimeMSec) &&
                ObjectUtility.Equals(_transactionCommandFailure, other._transactionCommandFailure);
        }

        /// <summary>
        /// Updates root level data
        /// </summary>
        /// <param name="parameters"></param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The base is randomized first, then the version, since the version decides whether a
            // failure string is generated.
            base.Randomize(parameters);

            // Assigned through the setter, so the random byte is validated like a byte read from
            // file.
            VersionSsl = RandomizeUtility.RandomByte(parameters, RandomizeVersionSsl);

            // Randomizes the flyweight's own fields from the same parameter set.
            _sslData.Randomize(parameters);

            // transaction command failure
            if (_versionSsl > 1) TransactionCommandFailure = RandomizeUtility.RandomString(parameters, RandomizeTransactionCommandFailure);
        }

        /// <summary>
        /// Clears all the data stored in this object to defaults.
        /// </summary>
        public override void Clear()
        {
            // Resets the base fields, the SSL values and the failure text; _versionSsl is left as
            // it is.
            base.Clear();
            _sslData.Clear();
            _transactionCommandFailure = null;
        }

        /// <summary>
        /// Update other metrics -- assumes it's the right type
        /// </summary>
        /// <param name="data"></param>
        /// <param name="useTransactionValue"></param>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            // A results object of any other type is ignored entirely, including the base update
            // below.
            var toCopy = data as SyntheticNodeSslTestResultsData;
            if (toCopy == null) return;

            base.Update(data, useTransactionValue);

            // A new SslData is built from the results instead of keeping a reference to
            // toCopy.Ssl.
            _sslData = new SslData(toCopy.Ssl);
            // With useTransactionValue false the override wins when it is non-null, so override
            // "x" and plain "y" give "x", while a null override gives "y"; with it true,
            // TransactionCommandFailureAny is used instead.
            TransactionCommandFailure = (!useTransactionValue) ?
                (toCopy.TransactionCommandFailureOverride ?? toCopy.TransactionCommandFailure) : toCopy.TransactionCommandFailureAny;
        }

        /// <summary>
        /// Timings come from the flyweight's normalized values; expiration days are computed
        /// against ActualRuntimeUtc; every other metric type goes to the base class. A missing
        /// value stays null.
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? toReturn = null;

            switch (metricType)
            {
            case AvailablePartitionTestReportMetricType.ConnectTime:
                toReturn = _sslData.ConnectTimeMSecNormalized;
                break;
            case AvailablePartitionTestReportMetricType.DnsLookupTime:
                toReturn = _sslData.DnsTimeMSecNormalized;
                break;
            case AvailablePartitionTestReportMetricType.SslExpirationTime:
                toReturn = ExpirationTimeInDays;
                break;
            case AvailablePartitionTestReportMetricType.TotalTime:
                toReturn = _sslData.ResponseTimeMSecNormalized;
                break;
            case AvailablePartitionTestReportMetricType.SslHandshakeTime:
                toReturn = _sslData.KeyExchangeTimeMSecNormalized;
                break;
            default:
                // check parent & other child attrs
                toReturn = base.GetMetricValue(metricType, helperData);
                break;
            }

            return toReturn;
        }

        /// <summary>
        /// Uses the same metric-to-value mapping as GetMetricValue, so the two switches must be
        /// changed together.
        /// </summary>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool toReturn = false;

            switch (metricType)
            {
            case AvailablePartitionTestReportMetricType.ConnectTime:
                toReturn = AggregateMeasurement(measurement, _sslData.ConnectTimeMSecNormalized);
                break;
            case AvailablePartitionTestReportMetricType.DnsLookupTime:
                toReturn = AggregateMeasurement(measurement, _sslData.DnsTimeMSecNormalized);
                break;
            case AvailablePartitionTestReportMetricType.SslExpirationTime:
                toReturn = AggregateMeasurement(measurement, ExpirationTimeInDays);
                break;
            case AvailablePartitionTestReportMetricType.TotalTime:
                toReturn = AggregateMeasurement(measurement, _sslData.ResponseTimeMSecNormalized);
                break;
            case AvailablePartitionTestReportMetricType.SslHandshakeTime:
                toReturn = AggregateMeasurement(measurement, _sslData.KeyExchangeTimeMSecNormalized);
                break;
            default:
                // check parent 
                toReturn = base.AggregateMeasurement(measurement, metricType, helperData);
                break;
            }

            return toReturn;
        }

        /// <summary>
        /// The SSL host key is the certificate's subject alternative name; the full-transaction key
        /// is the failure text, which may be null; the content-hash key is the boxed ulong from
        /// GetContentDataHashCode.
        /// </summary>
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object key = null;

            switch (filter.FilterType)
            {
            case AvailableLightCustomReportNonDateKey.SslHost:
                {
                    key = _sslData.SubjectAlternativeName;
                }
                break;
            case AvailableLightCustomReportNonDateKey.FullTransaction:
                {
                    key = _transactionCommandFailure;
                }
                break;
            case AvailableLightCustomReportNonDateKey.CertificateContentDataHash:
                {
                    key = GetContentDataHashCode();
                }
                break;
            default:
                key = base.GetDimensionKey(filter, delGenerateObject);
                break;
            }

            return key;
        }

        /// <summary>
        /// The keyword is lowercased before matching, so "TimingDNS" matches "timingdns", and the
        /// lowercased form is what reaches the base class.
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            switch (keyword = keyword.ToLowerInvariant())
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
                base.HandleMacros(keyword, parameters, out result);
                break;
            }

            // The base's return value is ignored; success is decided by whether any branch set a
            // non-null result.
            return result != null;
        }

        /// <summary>
        /// Header cells must stay in the same order as GetMonitorContentAdditional: base columns,
        /// SSL columns, then the failure column.
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Append(base.GetMonitorHeaderAdditional(format))
                .Append(_sslData.GetMonitorHeaderAdditional(format))
                .Th("Transaction-Command-Failure");

            return writer.ToString();
        }

        /// <summary>
        /// Cell order mirrors GetMonitorHeaderAdditional so each value lines up under its header.
        /// </summary>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Append(base.GetMonitorContentAdditional(format))
                .Append(_sslData.GetMonitorContentAdditional(format))
                .Td(_transactionCommandFailure);

            return writer.ToString();
        }

        /// <summary>
        /// Zero means not yet computed; the hash is cached on first success and returned directly
        /// after that.
        /// </summary>
        public ulong GetContentDataHashCode()
        {
            if (ContentDataHashDJB2 == 0)
            {
                // Only an SslData exposes the thumbprint; any other flyweight leaves the hash at
                // zero, and the lookup is repeated on the next call.
                var data = _sslData as SslData;
                if (data != null)
                {
                    // A null or empty thumbprint also leaves zero; otherwise the thumbprint bytes
                    // are decoded as UTF-8 and that text is hashed with DJB2_64.
                    if ((null != data.CertificateThumbprintActual) && (0 != data.CertificateThumbprintActual.Length))
                    {
                        ContentDataHashDJB2 = MivoRia.Common.Core.Utility.HashUtility.DJB2_64(System.Text.UTF8Encoding.UTF8.GetString(data.CertificateThumbprintActual));
                    }
                }
            }
            return ContentDataHashDJB2;
        }

        /// <summary>
        /// available for version 1+
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionSsl = new RandomizeParameter(RandomizeVersionSslKey, CurrentVersionValueSsl);

        /// <summary>
        /// Used by Randomize only when the SSL version is above 1, matching the binary format,
        /// which carries the string only from version 2.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTransactionCommandFailure = new EnglishStringRandomizeParameter(RandomizeTransactionCommandFailureKey,
                RandomizeStringCase.Normal, 16, 64);
        #endregion
    }
}
