/*
 * Holds the raw timings and byte counts of one TCP port probe as nullable ints, layered on the
 * base custom raw data record. The values move through three formats: a versioned binary record, a
 * JSON dictionary and an XML tree. They are filled either from test results by Update or from
 * random parameters by Randomize. They are read back as report metrics, aggregated measurements,
 * text macros and HTML monitor cells. First-byte, load, server-response and wait-plus-receive
 * times are derived on demand from the stored phases and are never stored. Serialization,
 * Randomize and Clear run the base implementation first, so base fields always precede this
 * class's fields.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public class SyntheticNodePortTcpRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodePortTcpRawData>
    {
        #region Public Consts

        /// <summary>
        /// Highest binary layout version this class writes and accepts; the reader and writer use
        /// it to gate the SSL time field (above 1) and the send size field (above 2).
        /// </summary>
        public const byte CurrentVersionValuePortTcp = 3;

        /// <summary>
        /// Prefix for every randomize key below, so each key is unique to this class, for example
        /// "SyntheticNodePortTcpRawData.ErrorCode".
        /// </summary>
        public const string ClassName = "SyntheticNodePortTcpRawData";

        public const string RandomizeVersionPortTcpKey = ClassName + ".Version";

        #endregion

        #region Private Readonly Consts

        /// <summary>
        /// Sample set for the random layout version; it holds only the current version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionPortTcp =
            new RandomizeParameter(RandomizeVersionPortTcpKey, new long[] { CurrentVersionValuePortTcp }); // Contract is to specify sample set that ends with result so must use max value

        /// <summary>
        /// Sample set for the simulated error code, cast to AvailablePortTcpErrorCode in Randomize;
        /// zero appears five times among the nine entries.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode =
            new RandomizeParameter(RandomizeErrorCodeKey, new long[] { 0, 0, 0, 0, 0, 2, 4, 6, 8 });

        public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";

        /// <summary>
        /// Range parameter for simulated DNS time; the two numbers are passed to RandomizeParameter
        /// as its bounds.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDnsTimeMSec =
            new RandomizeParameter(RandomizeDnsTimeMSecKey, 0, 3000);

        public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";

        private static readonly RandomizeParameter RandomizeConnectTimeMSec =
            new RandomizeParameter(RandomizeConnectTimeMSecKey, 0, 2000);

        public const string RandomizeConnectTimeMSecKey = ClassName + ".ConnectTimeMSec";

        private static readonly RandomizeParameter RandomizeSendTimeMSec =
            new RandomizeParameter(RandomizeSendTimeMSecKey, 0, 10);

        public const string RandomizeSendTimeMSecKey = ClassName + ".SendTimeMSec";

        /// <summary>
        /// Sample set read as a boolean in Randomize to decide whether an SSL time is generated;
        /// one of its four entries is nonzero.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasSslTimeMSec =
            new RandomizeParameter(RandomizeHasSslTimeMSecKey, new long[] { 0, 0, 0, 1 });

        public const string RandomizeHasSslTimeMSecKey = ClassName + ".HasSslTimeMSec";

        private static readonly RandomizeParameter RandomizeWaitTimeMSec =
            new RandomizeParameter(RandomizeWaitTimeMSecKey, 0, 5000);

        public const string RandomizeWaitTimeMSecKey = ClassName + ".WaitTimeMSec";

        private static readonly RandomizeParameter RandomizeReceiveTimeMSec =
            new RandomizeParameter(RandomizeReceiveTimeMSecKey, 0, 5000);

        public const string RandomizeReceiveTimeMSecKey = ClassName + ".ReceiveTimeMSec";

        /// <summary>
        /// Range parameter for the simulated received byte count.
        /// </summary>
        private static readonly RandomizeParameter RandomizeReceiveSize =
            new RandomizeParameter(RandomizeReceiveSizeKey, 10, 1000000);

        public const string RandomizeReceiveSizeKey = ClassName + ".ReceiveSize";

        /// <summary>
        /// Range parameter for the simulated sent byte count, used only when the layout version is
        /// above 2.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSendSize =
            new RandomizeParameter(RandomizeSendSizeKey, 32, 1400);

        public const string RandomizeSendSizeKey = ClassName + ".SendSize";
        /// <summary>
        /// Sample set for SSL time when Randomize decides to generate one; three of the six entries
        /// are zero.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey,
            new long[] { 0, 0, 0, 1000, 2000, 3000 });

        public const string RandomizeSslTimeMSecKey = ClassName + ".SslTimeMSec";

        #endregion

        #region Json Consts

        /// <summary>
        /// Sub-key under the byte-counter node for the received size, shared by the JSON and XML
        /// readers and writers.
        /// </summary>
        internal const string JsonSubKeyReceiveSize = "Receive";

        /// <summary>
        /// Sub-key "Send", used both for the sent size under the byte-counter node and for the send
        /// time under the timings node; the parent node tells the two apart.
        /// </summary>
        internal const string JsonSubKeySendSize = "Send";

        #endregion

        #region Private Properties

        /// <summary>
        /// Starts at the current version, so a new or cleared record writes the newest layout
        /// unless binary Read or Randomize sets another value.
        /// </summary>
        private byte _versionPortTcp = CurrentVersionValuePortTcp;

        #endregion

        #region Public Properties

        public byte VersionPortTcp
        {
            get => _versionPortTcp;
            // Every assignment, including the one in binary Read, passes through
            // ValidateVersionForReading against the current version before the field changes.
            private set => _versionPortTcp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValuePortTcp);
        }

        #endregion

        #region Raw Public Properties

        /// <summary>
        /// Each phase field below is null when the value is absent. Serializers skip null values,
        /// the monitor shows a blank cell for them, and macros return an empty string.
        /// </summary>
        private int? _dnsTimeMSec;

        private int? _connectTimeMSec;

        private int? _sendTimeMSec;

        private int? _waitTimeMSec;

        private int? _receiveTimeMSec;

        private int? _receiveSize;

        private int? _sendSize;

        private int? _sslTimeMSec;

        public int? ConnectTimeMSec
        {
            get => _connectTimeMSec;

            set => _connectTimeMSec = value;
        }

        public int? ReceiveSize
        {
            get => _receiveSize;

            set => _receiveSize = value;
        }

        public int? SendSize
        {
            get => _sendSize;

            set => _sendSize = value;
        }

        #endregion

        #region Calculated Public Properties

        public int? DnsTimeMSec
        {
            get => _dnsTimeMSec;
            set => _dnsTimeMSec = value;
        }

        /// <summary>
        /// Time to first byte, combining DNS, connect, SSL, send and wait through the base
        /// GetSummedValue; receive time is left out.
        /// </summary>
        public int? FirstByteTimeMSec => GetSummedValue(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec, _sendTimeMSec, _waitTimeMSec);

        /// <summary>
        /// The same phases as FirstByteTimeMSec plus receive time; TestTime, the page-time metrics
        /// and the "timingtotal" macro read this value.
        /// </summary>
        public int? LoadTimeMSec => GetSummedValue(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec, _sendTimeMSec,
            _waitTimeMSec, _receiveTimeMSec);

        public int? ReceiveTimeMSec
        {
            get => _receiveTimeMSec;
            set => _receiveTimeMSec = value;
        }

        public int? SendTimeMSec
        {
            get => _sendTimeMSec;
            set => _sendTimeMSec = value;
        }

        /// <summary>
        /// Like LoadTimeMSec but without DNS time, so it covers only the phases from connect
        /// through receive.
        /// </summary>
        public int? ServerResponseTimeMSec => GetSummedValue(_connectTimeMSec, _sslTimeMSec, _sendTimeMSec, _waitTimeMSec, _receiveTimeMSec);

        public int? SslTimeMSec
        {
            get => _sslTimeMSec;
            set => _sslTimeMSec = value;
        }

        /// <summary>
        /// Never null: when LoadTimeMSec is null it falls back to the base TotalTimeMSec. The
        /// experience-score metrics pass this value to the apdex.
        /// </summary>
        public int TestTime => LoadTimeMSec ?? TotalTimeMSec;

        /// <summary>
        /// Null receive size and null wait-plus-receive time are turned into zero before the call,
        /// so CalculateThroughput always gets two plain ints.
        /// </summary>
        public double? Throughput => SyntheticUtility.CalculateThroughput(_receiveSize.GetValueOrDefault(), WaitReceiveTimeMSec.GetValueOrDefault());

        /// <summary>
        /// Wait plus receive time, the divisor side of Throughput.
        /// </summary>
        public int? WaitReceiveTimeMSec => GetSummedValue(_waitTimeMSec, _receiveTimeMSec);

        public int? WaitTimeMSec
        {
            get => _waitTimeMSec;
            set => _waitTimeMSec = value;
        }

        #endregion

        #region Abstract Properties

        /// <summary>
        /// JSON schema version reported by this class, kept apart from the binary VersionPortTcp.
        /// </summary>
        public override byte JsonVersion => 2;

        /// <summary>
        /// Builds a new list on every call, with this class's thirteen metrics first and the base
        /// metrics appended after them; callers may change the list without touching any shared
        /// state.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                var result = new List<AvailablePartitionTestReportMetricType>
                {
                    AvailablePartitionTestReportMetricType.RawSendSize,
                    AvailablePartitionTestReportMetricType.RawConnectTimeMSec,
                    AvailablePartitionTestReportMetricType.RawDnsTimeMSec,
                    AvailablePartitionTestReportMetricType.RawResponseSize,
                    AvailablePartitionTestReportMetricType.RawReceiveTimeMSec,
                    AvailablePartitionTestReportMetricType.RawSendTimeMSec,
                    AvailablePartitionTestReportMetricType.RawServerResponseTimeMSec,
                    AvailablePartitionTestReportMetricType.RawSslTimeMSec,
                    AvailablePartitionTestReportMetricType.RawThroughput,
                    AvailablePartitionTestReportMetricType.RawFirstByteTimeMSec,
                    AvailablePartitionTestReportMetricType.RawLoadTimeMSec,
                    AvailablePartitionTestReportMetricType.RawWaitReceiveTimeMSec,
                    AvailablePartitionTestReportMetricType.RawWaitTimeMSec
                };
                result.AddRange(base.RegisteredMetrics);
                return result;
            }
        }

        /// <summary>
        /// Nullable variant that passes LoadTimeMSec through unchanged.
        /// </summary>
        public override int? TotalLoadTimePageMSec => LoadTimeMSec;

        /// <summary>
        /// Non-null variant that falls back to TotalTimeMSec, like TestTime.
        /// </summary>
        public override int TotalPageLoadTimeMSec => LoadTimeMSec ?? TotalTimeMSec;

        #endregion

        #region Constructor

        public SyntheticNodePortTcpRawData()
        {

        }

        /// <summary>
        /// Copies the layout version and all eight phase and size fields after the base copy; a new
        /// field must also be added here, in Clear, Equals and every Read and Write, or clones and
        /// round trips will drop it.
        /// </summary>
        public SyntheticNodePortTcpRawData(SyntheticNodePortTcpRawData copyFrom) : base(copyFrom)
        {
            _versionPortTcp = copyFrom._versionPortTcp;

            _connectTimeMSec = copyFrom._connectTimeMSec;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _receiveSize = copyFrom._receiveSize;
            _receiveTimeMSec = copyFrom._receiveTimeMSec;
            _sendSize = copyFrom._sendSize;
            _sendTimeMSec = copyFrom._sendTimeMSec;
            _waitTimeMSec = copyFrom._waitTimeMSec;
            _sslTimeMSec = copyFrom._sslTimeMSec;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Takes the base parameters for base version 4, then lets RandomizeUtility adjust them for
        /// the requested TCP version under this class's version key, so randomized records match
        /// that version's layout.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            var result = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);
            return RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValuePortTcp, RandomizeVersionPortTcpKey);
        }

        /// <summary>
        /// Clone goes through the copy constructor, so it copies the same fields that constructor
        /// copies.
        /// </summary>
        public override object Clone() => new SyntheticNodePortTcpRawData(this);

        #endregion

        #region Abstract Methods

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // The optional fields follow the version byte that is actually written, so a reader
            // sees exactly the fields that version promises.
            base.WriteNoEndOfRecord(writer);
            // The field is passed by ref and the returned byte is what gets written. The version
            // checks below use that returned byte, not the field.
            var versionPortTcp = BaseVersionedData.ValidateVersionForWriting(ref _versionPortTcp, CurrentVersionValuePortTcp);
            writer.Write(versionPortTcp);
            // These six nullable fields are written in every version, and ReadNoEndOfRecord reads
            // them in the same order; reordering one side breaks every stored record.
            BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _sendTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _waitTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _receiveTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _receiveSize);
            if (versionPortTcp > 1)
            {
                BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);
                if (versionPortTcp > 2)
                {
                    BinaryFileUtility.WriteNullable(writer, _sendSize);
                }
            }
        }

        /// <summary>
        /// Must mirror WriteNoEndOfRecord field for field. The base part is consumed first, then
        /// the TCP version byte, then the six fields always present.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Assigns through the property so the stored version is validated before it gates the
            // optional fields below.
            VersionPortTcp = reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _sendTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _waitTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _receiveTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _receiveSize);
            // Cleared before the version checks so an older record does not keep values from an
            // earlier read. For example, a version 1 record leaves both fields null, while a
            // version 2 record reads SSL time and leaves send size null.
            _sendSize = null;
            _sslTimeMSec = null;
            if (_versionPortTcp > 1)
            {
                BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
                if (_versionPortTcp > 2)
                {
                    BinaryFileUtility.ReadNullable(reader, out _sendSize);
                }
            }
        }

        /// <summary>
        /// Adds timing values under the Timings dictionary and sizes under the ByteCounters
        /// dictionary; a null field writes no key at all.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);
            var dictionaryType = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
            if (_connectTimeMSec.HasValue)
            {
                dictionaryType["Connect"] = new JsonObject((long)_connectTimeMSec.Value);
            }
            if (_dnsTimeMSec.HasValue)
            {
                dictionaryType["Dns"] = new JsonObject((long)_dnsTimeMSec.Value);
            }
            if (_receiveTimeMSec.HasValue)
            {
                // Receive time is stored under "Load"; Read and the XML methods use the same key,
                // so renaming it would orphan existing data.
                dictionaryType["Load"] = new JsonObject((long)_receiveTimeMSec.Value);
            }
            if (_sendTimeMSec.HasValue)
            {
                dictionaryType[JsonSubKeySendSize] = new JsonObject((long)_sendTimeMSec.Value);
            }
            if (_waitTimeMSec.HasValue)
            {
                dictionaryType["Wait"] = new JsonObject((long)_waitTimeMSec.Value);
            }
            if (_sslTimeMSec.HasValue)
            {
                dictionaryType["Ssl"] = new JsonObject((long)_sslTimeMSec.Value);
            }
            // The ByteCounters dictionary is fetched only when at least one size exists. Example:
            // receive size null and send size 100 produces ByteCounters with only Send = 100; both
            // null produces no ByteCounters write.
            if (_receiveSize.HasValue)
            {
                var dictionarySize = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
                if (_sendSize.HasValue)
                {
                    dictionarySize[JsonSubKeySendSize] = new JsonObject((long)_sendSize.Value);
                }
                dictionarySize[JsonSubKeyReceiveSize] = new JsonObject((long)_receiveSize.Value);
            }
            else if (_sendSize.HasValue)
            {
                var dictionarySize = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
                dictionarySize[JsonSubKeySendSize] = new JsonObject((long)_sendSize.Value);
            }
        }

        /// <summary>
        /// Overwrites a field only when its key is present and holds an integer; missing or
        /// non-integer keys leave the current value as it was, so call Clear first for a fresh
        /// record.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);
            JsonObject element;
            var dictionaryType = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            if (dictionaryType != null)
            {
                if (dictionaryType.TryGetValue("Connect", out element) && element.IsInteger)
                {
                    // The stored long is passed with the int maximum and minimum to
                    // MathUtility.ValidateInt before it is assigned to the int field.
                    _connectTimeMSec = MathUtility.ValidateInt(element.IntegerObject, int.MaxValue, int.MinValue);
                }
                if (dictionaryType.TryGetValue("Dns", out element) && element.IsInteger)
                {
                    _dnsTimeMSec = MathUtility.ValidateInt(element.IntegerObject, int.MaxValue, int.MinValue);
                }
                if (dictionaryType.TryGetValue("Load", out element) && element.IsInteger)
                {
                    _receiveTimeMSec = MathUtility.ValidateInt(element.IntegerObject, int.MaxValue, int.MinValue);
                }
                if (dictionaryType.TryGetValue(JsonSubKeySendSize, out element) && element.IsInteger)
                {
                    _sendTimeMSec = MathUtility.ValidateInt(element.IntegerObject, int.MaxValue, int.MinValue);
                }
                if (dictionaryType.TryGetValue("Wait", out element) && element.IsInteger)
                {
                    _waitTimeMSec =
                        MathUtility.ValidateInt(element.IntegerObject, int.MaxValue, int.MinValue);
                }
                if (dictionaryType.TryGetValue("Ssl", out element) && element.IsInteger)
                {
                    _sslTimeMSec =
                        MathUtility.ValidateInt(element.IntegerObject, int.MaxValue, int.MinValue);
                }
            }
            // Byte counters are read from their own dictionary, so sizes load even when the
            // Timings dictionary is absent.
            var dictionarySize = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
            if (dictionarySize != null)
            {
                if (dictionarySize.TryGetValue(JsonSubKeySendSize, out element) && element.IsInteger)
                {
                    _sendSize = MathUtility.ValidateInt(element.IntegerObject, int.MaxValue, int.MinValue);
                }
                if (dictionarySize.TryGetValue(JsonSubKeyReceiveSize, out element) && element.IsInteger)
                {
                    _receiveSize = MathUtility.ValidateInt(element.IntegerObject, int.MaxValue, int.MinValue);
                }
            }
        }

        /// <summary>
        /// Same layout as the JSON Write: timing child nodes under the Timings node and sizes under
        /// the ByteCounters node, with null fields omitted.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            var nodeTypes = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);
            if (_connectTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(nodeTypes, document, "Connect", _connectTimeMSec.Value);
            }
            if (_dnsTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(nodeTypes, document, "Dns", _dnsTimeMSec.Value);
            }
            if (_receiveTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(nodeTypes, document, "Load", _receiveTimeMSec.Value);
            }
            if (_sendTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(nodeTypes, document, JsonSubKeySendSize, _sendTimeMSec.Value);
            }
            if (_waitTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(nodeTypes, document, "Wait", _waitTimeMSec.Value);
            }
            if (_sslTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(nodeTypes, document, "Ssl", _sslTimeMSec.Value);
            }
            // As in the JSON writer, the ByteCounters node is created only when either size has a
            // value, and send is written before receive.
            if (_receiveSize.HasValue)
            {
                var nodeSizes = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyByteCounters);
                if (_sendSize.HasValue)
                {
                    XmlUtility.GetXmlNodeForWritingValue(nodeSizes, document, JsonSubKeySendSize, _sendSize.Value);
                }
                XmlUtility.GetXmlNodeForWritingValue(nodeSizes, document, JsonSubKeyReceiveSize, _receiveSize.Value);
            }
            else if (_sendSize.HasValue)
            {
                var nodeSizes = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyByteCounters);
                XmlUtility.GetXmlNodeForWritingValue(nodeSizes, document, JsonSubKeySendSize, _sendSize.Value);
            }
        }

        /// <summary>
        /// Missing nodes leave the matching field unchanged. Timings are read first, then byte
        /// counters, then the Timings node is looked up again for the SSL value.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);
            var nodeTiming = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
            if (nodeTiming != null)
            {
                var nodeType = XmlUtility.GetXmlNodeForReading(nodeTiming, "Connect");
                if (nodeType != null)
                {
                    _connectTimeMSec = XmlUtility.GetXmlNodeInt(nodeType);
                }
                nodeType = XmlUtility.GetXmlNodeForReading(nodeTiming, "Dns");
                if (nodeType != null)
                {
                    _dnsTimeMSec = XmlUtility.GetXmlNodeInt(nodeType);
                }
                nodeType = XmlUtility.GetXmlNodeForReading(nodeTiming, "Load");
                if (nodeType != null)
                {
                    _receiveTimeMSec = XmlUtility.GetXmlNodeInt(nodeType);
                }
                nodeType = XmlUtility.GetXmlNodeForReading(nodeTiming, JsonSubKeySendSize);
                if (nodeType != null)
                {
                    _sendTimeMSec = XmlUtility.GetXmlNodeInt(nodeType);
                }
                nodeType = XmlUtility.GetXmlNodeForReading(nodeTiming, "Wait");
                if (nodeType != null)
                {
                    _waitTimeMSec = XmlUtility.GetXmlNodeInt(nodeType);
                }
            }
            nodeTiming = XmlUtility.GetXmlNodeForReading(parent, JsonKeyByteCounters);
            if (nodeTiming != null)
            {
                var nodeType = XmlUtility.GetXmlNodeForReading(nodeTiming, JsonSubKeySendSize);
                if (nodeType != null)
                {
                    _sendSize = XmlUtility.GetXmlNodeInt(nodeType);
                }
                nodeType = XmlUtility.GetXmlNodeForReading(nodeTiming, JsonSubKeyReceiveSize);
                if (nodeType != null)
                {
                    _receiveSize = XmlUtility.GetXmlNodeInt(nodeType);
                }
            }
            // Second lookup of the Timings node, used only to fetch the SSL time after the byte
            // counters have been read.
            nodeTiming = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
            if (nodeTiming != null)
            {
                var nodeType = XmlUtility.GetXmlNodeForReading(nodeTiming, "Ssl");
                if (nodeType != null)
                {
                    _sslTimeMSec = XmlUtility.GetXmlNodeInt(nodeType);
                }
            }
        }

        /// <summary>
        /// Objects of any other raw data type compare unequal; a TCP record is handed to the typed
        /// overload.
        /// </summary>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            var tcpOther = other as SyntheticNodePortTcpRawData;
            return tcpOther != null && Equals(tcpOther);
        }

        /// <summary>
        /// The TCP layout version takes part in the comparison only when both records came from
        /// binary, so a JSON or XML copy can equal its binary source. All eight phase and size
        /// fields must match exactly, with null equal only to null.
        /// </summary>
        public bool Equals(SyntheticNodePortTcpRawData other)
        {
            bool result = base.Equals(other)
                && (!IsReadFromBinary || !other.IsReadFromBinary || _versionPortTcp.Equals(other._versionPortTcp))
                && (_dnsTimeMSec == other._dnsTimeMSec && _connectTimeMSec == other._connectTimeMSec && _sendTimeMSec == other._sendTimeMSec && _waitTimeMSec == other._waitTimeMSec && _receiveTimeMSec == other._receiveTimeMSec && _receiveSize == other._receiveSize && _sendSize == other._sendSize)
                && _sslTimeMSec == other._sslTimeMSec;
            return result;
        }

        /// <summary>
        /// Fills the phases after the TLS step in order, stopping at the first phase the error code
        /// marks as failed. Send time is always set, and send size only for layout versions above
        /// 2. A zero wait is turned into null and skips receive. Example: with wait 0, receive time
        /// and receive size are not assigned by this method.
        /// </summary>
        public void RandomizeAfterSSL(IDictionary<string, RandomizeParameter> parameters, AvailablePortTcpErrorCode errorCode)
        {
            _sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
            if (!PortTcpData.IsErrorSend(errorCode))
            {
                if (_versionPortTcp > 2)
                {
                    _sendSize = RandomizeUtility.RandomInt(parameters, RandomizeSendSize);
                }
                _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
                // The comparison lifts to int?, so it is true for any nonzero wait; only an exact
                // zero takes the else branch.
                if (0 != _waitTimeMSec)
                {
                    _receiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeReceiveTimeMSec);
                    if (!PortTcpData.IsErrorReceive(errorCode))
                    {
                        _receiveSize = RandomizeUtility.RandomInt(parameters, RandomizeReceiveSize);
                    }
                }
                else
                {
                    _waitTimeMSec = null;
                }
            }
        }

        /// <summary>
        /// Builds a random record: it picks a version and an error code, then fills phases in
        /// connection order until the code names a failing phase. Example: a DNS error leaves only
        /// DNS time set among the fields this method assigns, and SSL time and send size stay null.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            _versionPortTcp = RandomizeUtility.RandomByte(parameters, RandomizeVersionPortTcp);
            var errorCode = (AvailablePortTcpErrorCode)RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            // Only send size and SSL time are reset here; the other phase fields are overwritten
            // only on the branches that reach them.
            _sendSize = null;
            _sslTimeMSec = null;
            if (!PortTcpData.IsErrorDns(errorCode))
            {
                _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
                if (!PortTcpData.IsErrorConnection(errorCode))
                {
                    // SSL time is generated only for layout versions above 2 and only when the
                    // boolean draw succeeds; an SSL error then stops before the send phase.
                    if (_versionPortTcp > 2)
                    {
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSslTimeMSec))
                        {
                            _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                            if (!PortTcpData.IsErrorSsl(errorCode))
                            {
                                RandomizeAfterSSL(parameters, errorCode);
                            }
                        }
                        else
                        {
                            RandomizeAfterSSL(parameters, errorCode);
                        }
                    }
                    else
                    {
                        RandomizeAfterSSL(parameters, errorCode);
                    }
                }
            }
            // The error code is copied to the base ErrorCode only when the base Version is above
            // 1; otherwise it only shapes which phases were filled.
            if (Version > 1)
            {
                ErrorCode = (int)errorCode;
            }
        }

        /// <summary>
        /// Resets every phase and size field to null after the base fields; the TCP layout version
        /// is not touched.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            _dnsTimeMSec = null;
            _connectTimeMSec = null;
            _receiveSize = null;
            _receiveTimeMSec = null;
            _sendSize = null;
            _sendTimeMSec = null;
            _waitTimeMSec = null;
            _sslTimeMSec = null;
        }

        /// <summary>
        /// Any result type other than SyntheticNodePortTcpTestResultsData returns before
        /// base.Update, so neither base nor TCP fields change. Fields this method does not assign
        /// keep their previous values.
        /// </summary>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            var dataCast = data as SyntheticNodePortTcpTestResultsData;
            if (dataCast == null)
            {
                return;
            }
            base.Update(data, useTransactionValue);
            _dnsTimeMSec = dataCast.ResponseTimeMSecDns;
            // Each has flag tests the raw port data for a nonzero value (SSL for non-null). A
            // phase is copied when that phase or any later one has data, so later activity implies
            // the earlier steps ran. Example: wait 15 with every other value zero sets connect,
            // send and wait, but not receive.
            if (!dataCast.HasDnsFailure)
            {
                var portTcp = dataCast.PortTcp;
                var hasConnectTime = portTcp.ConnectTimeMSec != 0;
                var hasSsl = portTcp.SslTimeMSec != null;
                var hasSendTime = portTcp.SendTimeMSec != 0;
                var hasWaitTime = portTcp.WaitTimeMSec != 0;
                var hasReceiveTime = portTcp.ReceiveTimeMSec != 0;
                var hasReceiveSize = portTcp.ReceiveSize != 0;
                var hasSendSize = portTcp.SendSize != 0;
                var hasAnyConnectInfo =
                    hasConnectTime
                    || hasSsl
                    || hasSendTime
                    || hasWaitTime
                    || hasReceiveTime
                    || hasReceiveSize
                    || hasSendSize;
                if (hasAnyConnectInfo)
                {
                    // The timing values come from the result's ResponseTimeMSec properties; only
                    // the two sizes are taken directly from the port data.
                    _connectTimeMSec = dataCast.ResponseTimeMSecConnect;
                    if (hasSsl)
                    {
                        _sslTimeMSec = dataCast.ResponseTimeMSecSsl;
                    }
                    if (hasSendTime || hasWaitTime || hasReceiveTime || hasReceiveSize || hasSendSize)
                    {
                        _sendTimeMSec = dataCast.ResponseTimeMSecSend;
                        if (hasSendSize)
                        {
                            _sendSize = portTcp.SendSize;
                        }
                        if (hasWaitTime || hasReceiveTime || hasReceiveSize)
                        {
                            _waitTimeMSec = dataCast.ResponseTimeMSecWait;
                            if (hasReceiveTime || hasReceiveSize)
                            {
                                _receiveTimeMSec = dataCast.ResponseTimeMSecReceive;
                            }
                            if (hasReceiveSize)
                            {
                                _receiveSize = portTcp.ReceiveSize;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each metric type to a stored or derived value, with null meaning no value. The four
        /// size aliases all resolve to receive size, and types not listed here go to the base.
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.RawConnectTimeMSec:
                    result = ObjectUtility.SafeDoubleCast(_connectTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawDnsTimeMSec:
                    result = ObjectUtility.SafeDoubleCast(_dnsTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawContentSize:
                case AvailablePartitionTestReportMetricType.RawResponseSize:
                case AvailablePartitionTestReportMetricType.RawDownloadSize:
                case AvailablePartitionTestReportMetricType.RawPageSize:
                    result = ObjectUtility.SafeDoubleCast(_receiveSize);
                    break;
                case AvailablePartitionTestReportMetricType.RawSendSize:
                    result = ObjectUtility.SafeDoubleCast(_sendSize);
                    break;
                case AvailablePartitionTestReportMetricType.RawReceiveTimeMSec:
                    result = ObjectUtility.SafeDoubleCast(_receiveTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawSendTimeMSec:
                    result = ObjectUtility.SafeDoubleCast(_sendTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawServerResponseTimeMSec:
                    result = ObjectUtility.SafeDoubleCast(ServerResponseTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawSslTimeMSec:
                    result = ObjectUtility.SafeDoubleCast(_sslTimeMSec);
                    break;
                // Result stays null when the helper has no apdex; otherwise the apdex score for
                // TestTime is scaled by 100.
                case AvailablePartitionTestReportMetricType.RawMonitorSyntheticExperienceScore:
                    {
                        var apdex = helperData.GetMonitorSyntheticExperienceScoreApdex();
                        if (apdex != null)
                        {
                            result = (100f * apdex.GenerateScore(TestTime));
                        }
                        break;
                    }
                case AvailablePartitionTestReportMetricType.RawThroughput:
                    result = Throughput;
                    break;
                case AvailablePartitionTestReportMetricType.RawFirstByteTimeMSec:
                    result = ObjectUtility.SafeDoubleCast(FirstByteTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawLoadTimeMSec:
                    result = ObjectUtility.SafeDoubleCast(LoadTimeMSec);
                    break;
                // Download and page time never give null, because LoadTimeMSec falls back to the
                // int TotalTimeMSec.
                case AvailablePartitionTestReportMetricType.RawDownloadTimeMSec:
                case AvailablePartitionTestReportMetricType.RawPageTimeMSec:
                    result = LoadTimeMSec ?? TotalTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RawWaitReceiveTimeMSec:
                    result = ObjectUtility.SafeDoubleCast(WaitReceiveTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawWaitTimeMSec:
                    result = ObjectUtility.SafeDoubleCast(_waitTimeMSec);
                    break;
                default:
                    result = base.GetMetricValue(metricType, helperData);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Same metric mapping as GetMetricValue, but the value is fed into the measurement; the
        /// result comes from the nullable-value helper, except for the cases noted below.
        /// </summary>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool result = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.RawConnectTimeMSec:
                    result = AggregateMeasurement(measurement, _connectTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawDnsTimeMSec:
                    result = AggregateMeasurement(measurement, _dnsTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawContentSize:
                case AvailablePartitionTestReportMetricType.RawResponseSize:
                case AvailablePartitionTestReportMetricType.RawDownloadSize:
                case AvailablePartitionTestReportMetricType.RawPageSize:
                    result = AggregateMeasurement(measurement, _receiveSize);
                    break;
                case AvailablePartitionTestReportMetricType.RawSendSize:
                    result = AggregateMeasurement(measurement, _sendSize);
                    break;
                case AvailablePartitionTestReportMetricType.RawReceiveTimeMSec:
                    result = AggregateMeasurement(measurement, _receiveTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawSendTimeMSec:
                    result = AggregateMeasurement(measurement, _sendTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawServerResponseTimeMSec:
                    result = AggregateMeasurement(measurement, ServerResponseTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawSslTimeMSec:
                    result = AggregateMeasurement(measurement, _sslTimeMSec);
                    break;
                // Returns false without touching the measurement when no apdex is available.
                case AvailablePartitionTestReportMetricType.RawMonitorSyntheticExperienceScore:
                    {
                        var apdex = helperData.GetMonitorSyntheticExperienceScoreApdex();
                        if (apdex != null)
                        {
                            result = AggregateMeasurement(measurement, (float?)(100f * apdex.GenerateScore(TestTime)));
                        }
                        break;
                    }
                case AvailablePartitionTestReportMetricType.RawThroughput:
                    result = AggregateMeasurement(measurement, Throughput);
                    break;
                case AvailablePartitionTestReportMetricType.RawFirstByteTimeMSec:
                    result = AggregateMeasurement(measurement, FirstByteTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawLoadTimeMSec:
                    result = AggregateMeasurement(measurement, LoadTimeMSec);
                    break;
                // Calls Aggregate directly with a long and always returns true, since the fallback
                // to TotalTimeMSec guarantees a value.
                case AvailablePartitionTestReportMetricType.RawDownloadTimeMSec:
                case AvailablePartitionTestReportMetricType.RawPageTimeMSec:
                    measurement.Aggregate((long)(LoadTimeMSec ?? TotalTimeMSec));
                    result = true;
                    break;
                case AvailablePartitionTestReportMetricType.RawWaitReceiveTimeMSec:
                    result = AggregateMeasurement(measurement, WaitReceiveTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RawWaitTimeMSec:
                    result = AggregateMeasurement(measurement, _waitTimeMSec);
                    break;
                default:
                    result = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }
            return result;
        }

        /// <summary>
        /// The keyword is lowercased first, so matching ignores case. A known keyword whose field
        /// is null still returns true with an empty string; only keywords the base also leaves as
        /// null return false.
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;

            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "bytereceive":
                    result = _receiveSize.HasValue ? _receiveSize.Value.ToString() : string.Empty;
                    break;
                case "bytesend":
                    result = _sendSize.HasValue ? _sendSize.Value.ToString() : string.Empty;
                    break;
                case "timingconnect":
                    result = _connectTimeMSec.HasValue ? _connectTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingdns":
                    result = _dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingload":
                    result = _receiveTimeMSec.HasValue ? _receiveTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingsend":
                    result = _sendTimeMSec.HasValue ? _sendTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingssl":
                    result = _sslTimeMSec.HasValue ? _sslTimeMSec.Value.ToString() : string.Empty;
                    break;
                // Falls back to the base TotalTimeMSec when LoadTimeMSec is null, so this macro
                // never returns an empty string.
                case "timingtotal":
                    result = LoadTimeMSec.HasValue ? LoadTimeMSec.Value.ToString() : TotalTimeMSec.ToString();
                    break;
                case "timingwait":
                    result = _waitTimeMSec.HasValue ? _waitTimeMSec.Value.ToString() : string.Empty;
                    break;
                default:
                    // The base's own return value is ignored; success is judged only by whether it
                    // set result.
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }

            // True whenever any branch produced a string, including an empty one.
            return result != null;
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Appends eight header cells after the base columns, in the same order
        /// GetMonitorContentAdditional writes its cells; changing one order without the other
        /// misaligns the table.
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter result = new HtmlWriter();
            result.Append(base.GetMonitorHeaderAdditional(format));
            result.
                Th("DNS<br/>Time").
                Th("Connect<br/>Time").
                Th("SSL<br/>Time").
                Th("Send<br/>Time").
                Th("Wait<br/>Time").
                Th("Receive<br/>Time").
                Th("Send<br/>Size").
                Th("Receive<br/>Size");
            return result.ToString();
        }

        /// <summary>
        /// Each value is formatted with "n0" under the invariant culture, so 1234567 becomes
        /// "1,234,567" whatever the server locale. A null value becomes a non-breaking space, which
        /// keeps the cell and the column layout in place.
        /// </summary>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter result = new HtmlWriter();
            result.Append(base.GetMonitorContentAdditional(format));
            result.
                Td(_dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                Td(_connectTimeMSec.HasValue ? _connectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                Td(_sslTimeMSec.HasValue ? _sslTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                Td(_sendTimeMSec.HasValue ? _sendTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                Td(_waitTimeMSec.HasValue ? _waitTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                Td(_receiveTimeMSec.HasValue ? _receiveTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                Td(_sendSize.HasValue ? _sendSize.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
                Td(_receiveSize.HasValue ? _receiveSize.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            return result.ToString();
        }

        #endregion
    }
}
