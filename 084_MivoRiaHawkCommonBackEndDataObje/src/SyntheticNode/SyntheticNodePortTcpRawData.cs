/*
 * Holds the raw results of one TCP port check: DNS, connect, optional SSL, send, wait and receive
 * timings, plus the sent and received byte counts. It carries them through a versioned binary
 * format, JSON, XML, report metrics, text macros and HTML monitor rows. Each phase value is
 * nullable, and null marks a phase that was not reached or not recorded. Derived totals such as
 * first-byte, load and server-response time are recomputed from those fields on every read. Data
 * arrives through Update from test results, through the three readers, or through Randomize, and
 * each path calls the base class first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

/// <summary>
/// Record type for a port TCP check, layered on the shared custom raw data base. Every per-phase
/// field below must be handled alike in the copy constructor, Clear, Equals and each serializer, or
/// copies and round trips will drop it.
/// </summary>
public class SyntheticNodePortTcpRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodePortTcpRawData>
{
    #region Constants
    /// <summary>
    /// Highest port TCP record version this class writes. Version 2 adds the SSL time to the binary
    /// record, and version 3 adds the send size as well.
    /// </summary>
    public const byte CurrentVersionValuePortTcp = 3;
    /// <summary>
    /// Prefix for every randomize key below, so each key reads as this class name, a dot and the
    /// parameter name.
    /// </summary>
    public const string ClassName = "SyntheticNodePortTcpRawData";
    /// <summary>
    /// Sub-key for the received byte count inside the byte counters section of JSON and XML output.
    /// </summary>
    internal const string JsonSubKeyReceiveSize = "Receive";
    /// <summary>
    /// Sub-key for the sent byte count in the byte counters section. The timings section reuses the
    /// same string for the send time, which cannot clash because the two sections are separate
    /// nodes.
    /// </summary>
    internal const string JsonSubKeySendSize = "Send";

    /// <summary>
    /// Keys that identify each randomize parameter. They are passed with the parameter definitions
    /// to RandomizeUtility together with the caller's optional parameters dictionary.
    /// </summary>
    public const string RandomizeVersionPortTcpKey = ClassName + ".Version";
    public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";
    public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";
    public const string RandomizeConnectTimeMSecKey = ClassName + ".ConnectTimeMSec";
    public const string RandomizeSendTimeMSecKey = ClassName + ".SendTimeMSec";
    public const string RandomizeHasSslTimeMSecKey = ClassName + ".HasSslTimeMSec";
    public const string RandomizeWaitTimeMSecKey = ClassName + ".WaitTimeMSec";
    public const string RandomizeReceiveTimeMSecKey = ClassName + ".ReceiveTimeMSec";
    public const string RandomizeReceiveSizeKey = ClassName + ".ReceiveSize";
    public const string RandomizeSendSizeKey = ClassName + ".SendSize";
    public const string RandomizeSslTimeMSecKey = ClassName + ".SslTimeMSec";

    /// <summary>
    /// Randomize source for the port TCP version, built from the current version constant.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersionPortTcp = new(RandomizeVersionPortTcpKey, CurrentVersionValuePortTcp);

    /// <summary>
    /// Candidate error codes for Randomize. Zero appears five times next to four nonzero codes; the
    /// draw result is cast to the error code enum.
    /// </summary>
    private static readonly RandomizeParameter RandomizeErrorCode = new(RandomizeErrorCodeKey,
        0, 0, 0, 0, 0,
        2,
        4,
        6,
        8);

    /// <summary>
    /// Range for the random DNS time, drawn in Randomize on every run before any error check.
    /// </summary>
    private static readonly RandomizeParameter RandomizeDnsTimeMSec = new(RandomizeDnsTimeMSecKey, 0, 3000);

    /// <summary>
    /// Range for the random connect time, drawn only when the chosen error code is not a DNS error.
    /// </summary>
    private static readonly RandomizeParameter RandomizeConnectTimeMSec = new(RandomizeConnectTimeMSecKey, 0, 2000);

    /// <summary>
    /// Range for the random send time, drawn first in RandomizeAfterSSL even when the error code
    /// marks a send failure.
    /// </summary>
    private static readonly RandomizeParameter RandomizeSendTimeMSec = new(RandomizeSendTimeMSecKey, 0, 10);

    // 25% of connections use SSL
    private static readonly RandomizeParameter RandomizeHasSslTimeMSec = new(RandomizeHasSslTimeMSecKey, 0, 0, 0, 1);

    /// <summary>
    /// Range for the random wait time. A drawn zero is turned into null, and the receive values are
    /// then skipped.
    /// </summary>
    private static readonly RandomizeParameter RandomizeWaitTimeMSec = new(RandomizeWaitTimeMSecKey, 0, 5000);

    /// <summary>
    /// Range for the random receive time, drawn only after a nonzero wait.
    /// </summary>
    private static readonly RandomizeParameter RandomizeReceiveTimeMSec = new(RandomizeReceiveTimeMSecKey, 0, 5000);

    // Typical average http receive size.
    private static readonly RandomizeParameter RandomizeReceiveSize = new(RandomizeReceiveSizeKey, 10, 1000 * 1000);

    /// <summary>
    /// Range for the random send size, used only when the port TCP version is above 2, since older
    /// records have no send size.
    /// </summary>
    private static readonly RandomizeParameter RandomizeSendSize = new(RandomizeSendSizeKey, 32, 1400); // 32 = Minimum send request. 1400=max recomended for Ethernet/visa(jumbo frame without fragmentation

    // Typical SSL average values.
    private static readonly RandomizeParameter RandomizeSslTimeMSec = new(RandomizeSslTimeMSecKey, 0, 0, 0, 1000, 2000, 3000);
    #endregion

    #region Fields
    // Primary.
    private byte _versionPortTcp = CurrentVersionValuePortTcp;

    // Secondary.
    private int? _dnsTimeMSec;
    /// <summary>
    /// Milliseconds for each phase. Null means the phase was not reached or not recorded; it is
    /// distinct from zero in serialization, display and metrics.
    /// </summary>
    private int? _connectTimeMSec;
    private int? _sendTimeMSec;
    private int? _waitTimeMSec;
    private int? _receiveTimeMSec;
    /// <summary>
    /// Bytes received; null when nothing was received or the receive phase failed.
    /// </summary>
    private int? _receiveSize;
    /// <summary>
    /// Bytes sent. It exists in binary records only from port TCP version 3.
    /// </summary>
    private int? _sendSize;
    /// <summary>
    /// SSL handshake time. It exists in binary records only from version 2, and is null for
    /// connections that did not use SSL.
    /// </summary>
    private int? _sslTimeMSec;
    #endregion

    #region Properties
    /// <summary>
    /// Port TCP record version. Only binary reading sets it through the private setter, which
    /// validates the read byte against the current version.
    /// </summary>
    public byte VersionPortTcp
    {
        get => _versionPortTcp;

        private set => _versionPortTcp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValuePortTcp);
    }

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

    public int? DnsTimeMSec
    {
        get => _dnsTimeMSec;

        set => _dnsTimeMSec = value;
    }

    /// <summary>
    /// Time to first byte: DNS, connect, SSL, send and wait passed to GetSummedValue, without the
    /// receive phase.
    /// </summary>
    public int? FirstByteTimeMSec => GetSummedValue(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec, _sendTimeMSec, _waitTimeMSec);

    /// <summary>
    /// Full load time: the same phases as first byte plus receive time, combined through
    /// GetSummedValue.
    /// </summary>
    public int? LoadTimeMSec => GetSummedValue(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec, _sendTimeMSec, _waitTimeMSec, _receiveTimeMSec);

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
    /// Server-facing time: everything in the load time except DNS, so name resolution does not
    /// count against the server.
    /// </summary>
    public int? ServerResponseTimeMSec => GetSummedValue(_connectTimeMSec, _sslTimeMSec, _sendTimeMSec, _waitTimeMSec, _receiveTimeMSec);

    public int? SslTimeMSec
    {
        get => _sslTimeMSec;

        set => _sslTimeMSec = value;
    }

    /// <summary>
    /// Time used for the experience score: the load time, or the base TotalTimeMSec when
    /// GetSummedValue gives null.
    /// </summary>
    public int TestTime => LoadTimeMSec ?? TotalTimeMSec;

    /// <summary>
    /// Throughput from received bytes over wait plus receive time, with null inputs passed as 0, so
    /// CalculateThroughput always gets two numbers.
    /// </summary>
    public double? Throughput => SyntheticUtility.CalculateThroughput(_receiveSize ?? 0, WaitReceiveTimeMSec ?? 0);

    /// <summary>
    /// Wait plus receive time, used both as a metric and as the time base for Throughput.
    /// </summary>
    public int? WaitReceiveTimeMSec => GetSummedValue(_waitTimeMSec, _receiveTimeMSec);

    public int? WaitTimeMSec
    {
        get => _waitTimeMSec;

        set => _waitTimeMSec = value;
    }
    #endregion

    #region SyntheticNode.BaseSyntheticNodeCustomRawData
    /// <summary>
    /// Version of this class's JSON layout, reported to the base serialization.
    /// </summary>
    public override byte JsonVersion => 2;

    /// <summary>
    /// Port TCP metrics are listed first and the base class metrics are appended. A new list is
    /// built on each access, so callers may change it freely.
    /// </summary>
    public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
    {
        get
        {
            var result = new[]
            {
                AvailablePartitionTestReportMetricType.RequestSize,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecConnect,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecDns,
                AvailablePartitionTestReportMetricType.ResponseSize,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecReceive,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecSend,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecServerResponse,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecSsl,
                AvailablePartitionTestReportMetricType.RequestThroughput,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecFirstByte,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecTotal,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecWaitReceive,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecWait
            }.ToList();

            result.AddRange(base.RegisteredMetrics);
            return result;
        }
    }

    /// <summary>
    /// Both page-load overrides expose LoadTimeMSec. The int version falls back to TotalTimeMSec so
    /// it always has a value.
    /// </summary>
    public override int? TotalLoadTimePageMSec => LoadTimeMSec;
    public override int TotalPageLoadTimeMSec => LoadTimeMSec ?? TotalTimeMSec;
    #endregion

    #region Construction and Destruction
    /// <summary>
    /// Leaves every phase field null and the version at the current value.
    /// </summary>
    public SyntheticNodePortTcpRawData()
    { }

    /// <summary>
    /// Copy constructor used by Clone. It copies the version and all eight nullable phase fields
    /// after the base copy.
    /// </summary>
    public SyntheticNodePortTcpRawData(SyntheticNodePortTcpRawData copyFrom)
        : base(copyFrom)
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

    /// <summary>
    /// Builds the randomize parameters for a requested version. The base layer is fetched first,
    /// with 4 as its version, and the port TCP version key is then resolved on top of that result.
    /// </summary>
    public static IDictionary<string, RandomizeParameter>? GetVersionParameters(byte version, IDictionary<string, RandomizeParameter>? parameters)
    {
        var portTcpParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);
        return RandomizeUtility.GetVersionParameters(version, portTcpParameters, CurrentVersionValuePortTcp, RandomizeVersionPortTcpKey);
    }

    #region MivoRia.Common.Interfaces.Core.ICloneable
    /// <summary>
    /// Cloning goes through the copy constructor, so the clone's fields match the source's fields.
    /// </summary>
    public override object Clone() => new SyntheticNodePortTcpRawData(this);
    #endregion

    #region MivoRia.Common.Interfaces.Core.IBinaryIO
    public override void WriteNoEndOfRecord(BinaryWriter writer)
    {
        // The optional trailing fields follow the version written in the header byte, so a
        // reader sees exactly the fields that version promises.
        base.WriteNoEndOfRecord(writer);
        // The version field is passed by reference for validation; the returned value is written
        // and drives the gated fields below.
        var versionPortTcp = BaseVersionedData.ValidateVersionForWriting(ref _versionPortTcp, CurrentVersionValuePortTcp);
        writer.Write(versionPortTcp);
        // Six nullable values common to all versions, in the fixed order that ReadNoEndOfRecord
        // expects.
        BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
        BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
        BinaryFileUtility.WriteNullable(writer, _sendTimeMSec);
        BinaryFileUtility.WriteNullable(writer, _waitTimeMSec);
        BinaryFileUtility.WriteNullable(writer, _receiveTimeMSec);
        BinaryFileUtility.WriteNullable(writer, _receiveSize);
        // Example: at version 1 the record ends after the receive size; version 2 adds the SSL
        // time; version 3 adds the SSL time and then the send size.
        if (versionPortTcp > 1)
        {
            BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);
            if (versionPortTcp > 2)
                BinaryFileUtility.WriteNullable(writer, _sendSize);
        }
    }

    /// <summary>
    /// Reads a record laid out by WriteNoEndOfRecord. The base part comes first, then the version
    /// byte, then the fields in the same order, so any change to either method must be made to
    /// both.
    /// </summary>
    public override void ReadNoEndOfRecord(BinaryReader reader)
    {
        base.ReadNoEndOfRecord(reader);
        // Goes through the property setter so the byte is checked against the current version
        // before it gates the reads below.
        VersionPortTcp = reader.ReadByte();
        BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
        BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
        BinaryFileUtility.ReadNullable(reader, out _sendTimeMSec);
        BinaryFileUtility.ReadNullable(reader, out _waitTimeMSec);
        BinaryFileUtility.ReadNullable(reader, out _receiveTimeMSec);
        BinaryFileUtility.ReadNullable(reader, out _receiveSize);
        // Cleared before the version checks so that an older record, which lacks these fields,
        // leaves them null instead of keeping earlier values.
        _sendSize = null;
        _sslTimeMSec = null;
        if (_versionPortTcp > 1)
        {
            BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
            if (_versionPortTcp > 2)
                BinaryFileUtility.ReadNullable(reader, out _sendSize);
        }
    }
    #endregion

    #region MivoRia.Common.Interfaces.Core.IJsonIO
    /// <summary>
    /// Writes the phase timings under the timings section and the byte counts under the byte
    /// counters section. Null values are left out rather than written as empty entries.
    /// </summary>
    public override void Write(IDictionary<string, JsonObject>? dictionary)
    {
        base.Write(dictionary);
        var dictionary2 = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
        if (_connectTimeMSec.HasValue)
            dictionary2["Connect"] = new JsonObject(_connectTimeMSec.Value);

        if (_dnsTimeMSec.HasValue)
            dictionary2["Dns"] = new JsonObject(_dnsTimeMSec.Value);

        // Receive time is stored under the "Load" key; Read maps that key back to the same field.
        if (_receiveTimeMSec.HasValue)
            dictionary2["Load"] = new JsonObject(_receiveTimeMSec.Value);

        if (_sendTimeMSec.HasValue)
            dictionary2[JsonSubKeySendSize] = new JsonObject(_sendTimeMSec.Value);

        if (_waitTimeMSec.HasValue)
            dictionary2["Wait"] = new JsonObject(_waitTimeMSec.Value);

        if (_sslTimeMSec.HasValue)
            dictionary2["Ssl"] = new JsonObject(_sslTimeMSec.Value);

        // The byte counters section is requested only when at least one size is set. When both are
        // set, the send size is written before the receive size.
        if (_receiveSize.HasValue)
        {
            var dictionary3 = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
            if (_sendSize.HasValue)
                dictionary3[JsonSubKeySendSize] = new JsonObject(_sendSize.Value);

            dictionary3[JsonSubKeyReceiveSize] = new JsonObject(_receiveSize.Value);
        }
        else if (_sendSize.HasValue)
        {
            var dictionary3 = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
            dictionary3[JsonSubKeySendSize] = new JsonObject(_sendSize.Value);
        }
    }

    /// <summary>
    /// Reads the same keys Write produces. A missing key, or a value that is not an integer, leaves
    /// the current field unchanged instead of clearing it.
    /// </summary>
    public override void Read(IDictionary<string, JsonObject>? dictionary)
    {
        base.Read(dictionary);
        // A null result means the input has no timings section, and every timing field keeps its
        // previous value.
        var dictionary2 = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
        if (dictionary2 != null)
        {
            if (dictionary2.TryGetValue("Connect", out var jsonObject) && jsonObject.IsInteger)
                _connectTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);

            if (dictionary2.TryGetValue("Dns", out jsonObject) && jsonObject.IsInteger)
                _dnsTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);

            if (dictionary2.TryGetValue("Load", out jsonObject) && jsonObject.IsInteger)
                _receiveTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);

            // The send time comes from the "Send" key of the timings section, not from the byte
            // counters section, which uses the same key name for the send size.
            if (dictionary2.TryGetValue(JsonSubKeySendSize, out jsonObject) && jsonObject.IsInteger)
                _sendTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);

            if (dictionary2.TryGetValue("Wait", out jsonObject) && jsonObject.IsInteger)
                _waitTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);

            if (dictionary2.TryGetValue("Ssl", out jsonObject) && jsonObject.IsInteger)
                _sslTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
        }

        // Byte counts are read independently of the timings, so a document with only a byte
        // counters section still fills the sizes.
        var dictionary3 = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
        if (dictionary3 != null)
        {
            if (dictionary3.TryGetValue(JsonSubKeySendSize, out var jsonObject) && jsonObject.IsInteger)
                _sendSize = MathUtility.ValidateInt(jsonObject.IntegerObject);

            if (dictionary3.TryGetValue(JsonSubKeyReceiveSize, out jsonObject) && jsonObject.IsInteger)
                _receiveSize = MathUtility.ValidateInt(jsonObject.IntegerObject);
        }
    }
    #endregion

    #region MivoRia.Common.Core.IO.IXmlIO
    /// <summary>
    /// XML counterpart of the JSON writer, with the same section names, keys and skip-on-null rule,
    /// so both formats carry the same fields.
    /// </summary>
    public override void Write(System.Xml.XmlNode parent, System.Xml.XmlDocument document)
    {
        base.Write(parent, document);
        var xmlNode1 = parent.GetXmlNodeForWriting(document, JsonKeyTimings);
        if (_connectTimeMSec.HasValue)
            xmlNode1.GetXmlNodeForWritingValue(document, "Connect", _connectTimeMSec.Value);

        if (_dnsTimeMSec.HasValue)
            xmlNode1.GetXmlNodeForWritingValue(document, "Dns", _dnsTimeMSec.Value);

        if (_receiveTimeMSec.HasValue)
            xmlNode1.GetXmlNodeForWritingValue(document, "Load", _receiveTimeMSec.Value);

        if (_sendTimeMSec.HasValue)
            xmlNode1.GetXmlNodeForWritingValue(document, JsonSubKeySendSize, _sendTimeMSec.Value);

        if (_waitTimeMSec.HasValue)
            xmlNode1.GetXmlNodeForWritingValue(document, "Wait", _waitTimeMSec.Value);

        if (_sslTimeMSec.HasValue)
            xmlNode1.GetXmlNodeForWritingValue(document, "Ssl", _sslTimeMSec.Value);

        // As in the JSON writer, the byte counters node is requested only when a size is present,
        // with the send size written first.
        if (_receiveSize.HasValue)
        {
            var xmlNode2 = parent.GetXmlNodeForWriting(document, JsonKeyByteCounters);
            if (_sendSize.HasValue)
                xmlNode2.GetXmlNodeForWritingValue(document, JsonSubKeySendSize, _sendSize.Value);

            xmlNode2.GetXmlNodeForWritingValue(document, JsonSubKeyReceiveSize, _receiveSize.Value);
        }
        else if (_sendSize.HasValue)
        {
            var xmlNode2 = parent.GetXmlNodeForWriting(document, JsonKeyByteCounters);
            xmlNode2.GetXmlNodeForWritingValue(document, JsonSubKeySendSize, _sendSize.Value);
        }
    }

    /// <summary>
    /// Reads the XML written above. A missing element leaves the field unchanged, and each present
    /// element replaces it with its integer value.
    /// </summary>
    public override void Read(System.Xml.XmlNode parent)
    {
        base.Read(parent);
        var xmlNode1 = parent.GetXmlNodeForReading(JsonKeyTimings);
        if (xmlNode1 != null)
        {
            var xmlNode2 = xmlNode1.GetXmlNodeForReading("Connect");
            if (xmlNode2 != null)
                _connectTimeMSec = xmlNode2.GetXmlNodeInt();

            xmlNode2 = xmlNode1.GetXmlNodeForReading("Dns");
            if (xmlNode2 != null)
                _dnsTimeMSec = xmlNode2.GetXmlNodeInt();

            xmlNode2 = xmlNode1.GetXmlNodeForReading("Load");
            if (xmlNode2 != null)
                _receiveTimeMSec = xmlNode2.GetXmlNodeInt();

            xmlNode2 = xmlNode1.GetXmlNodeForReading(JsonSubKeySendSize);
            if (xmlNode2 != null)
                _sendTimeMSec = xmlNode2.GetXmlNodeInt();

            xmlNode2 = xmlNode1.GetXmlNodeForReading("Wait");
            if (xmlNode2 != null)
                _waitTimeMSec = xmlNode2.GetXmlNodeInt();
        }

        // Sizes come from the byte counters node, found directly under the parent rather than
        // under the timings node.
        var xmlNode3 = parent.GetXmlNodeForReading(JsonKeyByteCounters);
        if (xmlNode3 != null)
        {
            var xmlNode4 = xmlNode3.GetXmlNodeForReading(JsonSubKeySendSize);
            if (xmlNode4 != null)
                _sendSize = xmlNode4.GetXmlNodeInt();

            xmlNode4 = xmlNode3.GetXmlNodeForReading(JsonSubKeyReceiveSize);
            if (xmlNode4 != null)
                _receiveSize = xmlNode4.GetXmlNodeInt();
        }

        // The SSL time is looked up on the timings node after the byte counters have been read.
        var xmlNode5 = xmlNode1.GetXmlNodeForReading("Ssl");
        if (xmlNode5 != null)
            _sslTimeMSec = xmlNode5.GetXmlNodeInt();
    }
    #endregion

    #region IEquatable<BaseSyntheticNodeRawData>
    /// <summary>
    /// Equality against the base type holds only when the other object is also a port TCP record,
    /// and then uses the typed comparison.
    /// </summary>
    public override bool Equals(BaseSyntheticNodeRawData? other) => other is SyntheticNodePortTcpRawData otherTyped && Equals(otherTyped);
    #endregion

    #region IEquatable<SyntheticNodePortTcpRawData>
    /// <summary>
    /// Compares the base data, then every phase field and both sizes. The version byte is compared
    /// only when both objects were read from binary, so a fresh object can equal a binary read of
    /// the same values whatever the stored version.
    /// </summary>
    public bool Equals(SyntheticNodePortTcpRawData? other)
    {
        var result = base.Equals(other) &&
            (!IsReadFromBinary || !other!.IsReadFromBinary || _versionPortTcp.Equals(other._versionPortTcp)) &&
            (ObjectUtility.Equals(_dnsTimeMSec, other._dnsTimeMSec) &&
            ObjectUtility.Equals(_connectTimeMSec, other._connectTimeMSec) &&
            ObjectUtility.Equals(_sendTimeMSec, other._sendTimeMSec) &&
            ObjectUtility.Equals(_waitTimeMSec, other._waitTimeMSec) &&
            ObjectUtility.Equals(_receiveTimeMSec, other._receiveTimeMSec) &&
            ObjectUtility.Equals(_receiveSize, other._receiveSize) &&
            ObjectUtility.Equals(_sendSize, other._sendSize)) &&
            ObjectUtility.Equals(_sslTimeMSec, other._sslTimeMSec);
        return result;
    }
    #endregion

    #region Randomize
    /// <summary>
    /// Randomizes the phases after SSL, following the order of a real exchange. Send time is always
    /// drawn; a send error stops there, and the wait and receive values are drawn only when the
    /// exchange would have reached them.
    /// </summary>
    public void RandomizeAfterSSL(IDictionary<string, RandomizeParameter>? parameters, AvailablePortTcpErrorCode errorCode)
    {
        _sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
        if (!PortTcpData.IsErrorSend(errorCode))
        {
            // The send size exists only in version 3 records, so lower versions leave it as
            // Randomize reset it, null.
            if (_versionPortTcp > 2)
                _sendSize = RandomizeUtility.RandomInt(parameters, RandomizeSendSize);

            _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
            // Example: a drawn wait of 0 becomes null, and neither receive time nor receive size
            // is drawn. A wait of 120 goes on to draw the receive time, and the receive size too
            // unless the error code marks a receive failure.
            if (0 != _waitTimeMSec)
            {
                _receiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeReceiveTimeMSec);
                if (!PortTcpData.IsErrorReceive(errorCode))
                    _receiveSize = RandomizeUtility.RandomInt(parameters, RandomizeReceiveSize);
            }
            else
            {
                _waitTimeMSec = null;
            }
        }
    }

    /// <summary>
    /// Fills the record with random values that stay consistent with a randomly chosen error code.
    /// Each error level stops the phase chain, so for example a DNS error leaves only the DNS time
    /// set by this method.
    /// </summary>
    public override void Randomize(IDictionary<string, RandomizeParameter>? parameters)
    {
        base.Randomize(parameters);
        _versionPortTcp = RandomizeUtility.RandomByte(parameters, RandomizeVersionPortTcp);
        // The drawn value is narrowed to a byte before the cast to the port TCP error code enum.
        var errorCode = (AvailablePortTcpErrorCode)(byte)RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);
        _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
        // Only these two fields are cleared up front; the other phase fields are assigned only on
        // the branches that reach them.
        _sendSize = null;
        _sslTimeMSec = null;
        if (!PortTcpData.IsErrorDns(errorCode))
        {
            _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
            if (!PortTcpData.IsErrorConnection(errorCode))
            {
                // SSL is randomized only for version 3 and above. When SSL is chosen and its error
                // code fires, the SSL time is kept and the later phases are not drawn.
                if (_versionPortTcp > 2)
                {
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSslTimeMSec))
                    {
                        _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                        if (!PortTcpData.IsErrorSsl(errorCode))
                            RandomizeAfterSSL(parameters, errorCode);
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

        // The error code is stored on the base record only when the base Version is above 1.
        if (Version > 1)
            ErrorCode = (int)errorCode;
    }
    #endregion

    #region Cleanup
    /// <summary>
    /// Resets every phase field to null after the base reset. The version byte keeps its value.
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
    #endregion

    #region Update
    /// <summary>
    /// Copies measured values from typed test results. Any other result type returns before even
    /// the base update runs.
    /// </summary>
    public override void Update(PrimaryBaseSyntheticNodeTestResultsData? data, bool useTransactionValue)
    {
        if (data is not SyntheticNodePortTcpTestResultsData dataTyped)
            return;
        base.Update(data, useTransactionValue);
        // DNS time is always taken. The other phases are looked at only when DNS did not fail, and
        // the port TCP part is assumed present in that case.
        _dnsTimeMSec = dataTyped.ResponseTimeMSecDns;
        if (!dataTyped.HasDnsFailure)
        {
            var portTcp = dataTyped.PortTcp!;
            // Each flag records whether a phase shows activity: nonzero for times and sizes, and
            // for SSL a value being present at all.
            var connect = portTcp.ConnectTimeMSec != 0;
            var ssl = portTcp.SslTimeMSec.HasValue;
            var send = portTcp.SendTimeMSec != 0;
            var wait = portTcp.WaitTimeMSec != 0;
            var receive = portTcp.ReceiveTimeMSec != 0;
            var receiveSize = portTcp.ReceiveSize != 0;
            var sendSize = portTcp.SendSize != 0;
            // Nested checks copy a phase whenever it or any later phase shows activity, so earlier
            // phases are filled in for a consistent chain. Example: only ReceiveSize nonzero
            // copies connect, send, wait, receive time and receive size, while SSL is copied only
            // if its flag is set.
            if (connect || ssl || send || wait || receive || receiveSize || sendSize)
            {
                _connectTimeMSec = dataTyped.ResponseTimeMSecConnect;
                if (ssl)
                    _sslTimeMSec = dataTyped.ResponseTimeMSecSsl;

                if (send || wait || receive || receiveSize || sendSize)
                {
                    _sendTimeMSec = dataTyped.ResponseTimeMSecSend;
                    if (sendSize)
                        _sendSize = portTcp.SendSize;

                    if (wait || receive || receiveSize)
                    {
                        _waitTimeMSec = dataTyped.ResponseTimeMSecWait;
                        if (receive || receiveSize)
                            _receiveTimeMSec = dataTyped.ResponseTimeMSecReceive;

                        if (receiveSize)
                            _receiveSize = portTcp.ReceiveSize;
                    }
                }
            }
        }
    }
    #endregion

    #region Report
    /// <summary>
    /// Maps each metric type to a field or derived value; any type not listed here is answered by
    /// the base class. A null result means the value was not measured.
    /// </summary>
    public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
        switch (metricType)
        {
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecConnect:
                return _connectTimeMSec;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecDns:
                return _dnsTimeMSec;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecFirstByte:
                return FirstByteTimeMSec;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecReceive:
                return _receiveTimeMSec;

            // These four metric types all report the received byte count.
            case AvailablePartitionTestReportMetricType.ResponseSize:
            case AvailablePartitionTestReportMetricType.SessionDataUsageTotalSize:
            case AvailablePartitionTestReportMetricType.SynTotalDataSize:
            case AvailablePartitionTestReportMetricType.BrowserRumDomContentLoadedTimeMSec:
                return _receiveSize;

            case AvailablePartitionTestReportMetricType.RequestSize:
                return _sendSize;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecSend:
                return _sendTimeMSec;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecSsl:
                return _sslTimeMSec;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecServerResponse:
                return ServerResponseTimeMSec;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecTotal:
                return LoadTimeMSec;

            // Reported as the load time, falling back to the base total time, so this metric
            // always has a value.
            case AvailablePartitionTestReportMetricType.ResponseTimeMSec:
            case AvailablePartitionTestReportMetricType.SyntheticSltIframeTotalTimeMSec:
                return LoadTimeMSec ?? TotalTimeMSec;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecWaitReceive:
                return WaitReceiveTimeMSec;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecWait:
                return _waitTimeMSec;

            // The score is the Apdex result for TestTime times 100. It is null when the helper has
            // no Apdex settings for the monitor.
            case AvailablePartitionTestReportMetricType.SyntheticExperienceScore:
            {
                var score = helperData.GetMonitorSyntheticExperienceScoreApdex();
                if (score != null)
                {
                    return 100 * score.GenerateScore(TestTime);
                }
                return null;
            }

            case AvailablePartitionTestReportMetricType.RequestThroughput:
                return Throughput;

        }
        return base.GetMetricValue(metricType, helperData);
    }

    /// <summary>
    /// Feeds the same values GetMetricValue returns into a measurement aggregate. The result tells
    /// whether a value was aggregated, and unlisted metric types go to the base class.
    /// </summary>
    public override bool AggregateMeasurement(IMeasurement? measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData? helperData)
    {
        bool result;
        switch (metricType)
        {
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecConnect:
                result = AggregateMeasurement(measurement, _connectTimeMSec);
                break;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecDns:
                result = AggregateMeasurement(measurement, _dnsTimeMSec);
                break;

            case AvailablePartitionTestReportMetricType.ResponseSize:
            case AvailablePartitionTestReportMetricType.SessionDataUsageTotalSize:
            case AvailablePartitionTestReportMetricType.SynTotalDataSize:
            case AvailablePartitionTestReportMetricType.BrowserRumDomContentLoadedTimeMSec:
                result = AggregateMeasurement(measurement, _receiveSize);
                break;

            case AvailablePartitionTestReportMetricType.RequestSize:
                result = AggregateMeasurement(measurement, _sendSize);
                break;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecFirstByte:
                result = AggregateMeasurement(measurement, FirstByteTimeMSec);
                break;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecReceive:
                result = AggregateMeasurement(measurement, _receiveTimeMSec);
                break;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecSend:
                result = AggregateMeasurement(measurement, _sendTimeMSec);
                break;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecServerResponse:
                result = AggregateMeasurement(measurement, ServerResponseTimeMSec);
                break;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecSsl:
                result = AggregateMeasurement(measurement, _sslTimeMSec);
                break;

            // The helper is assumed non-null for this metric. Without Apdex settings nothing is
            // aggregated and false is returned.
            case AvailablePartitionTestReportMetricType.SyntheticExperienceScore:
            {
                var score = helperData!.GetMonitorSyntheticExperienceScoreApdex();
                if (score != null)
                {
                    result = AggregateMeasurement(measurement, 100 * score.GenerateScore(TestTime));
                }
                else
                {
                    result = false;
                }
                break;
            }

            case AvailablePartitionTestReportMetricType.RequestThroughput:
                result = AggregateMeasurement(measurement, Throughput);
                break;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecTotal:
                result = AggregateMeasurement(measurement, LoadTimeMSec);
                break;

            // LoadTimeMSec ?? TotalTimeMSec is never null, so the value is passed straight to the
            // measurement and the case always reports success.
            case AvailablePartitionTestReportMetricType.ResponseTimeMSec:
            case AvailablePartitionTestReportMetricType.SyntheticSltIframeTotalTimeMSec:
                measurement!.Aggregate(LoadTimeMSec ?? TotalTimeMSec);
                result = true;
                break;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecWaitReceive:
                result = AggregateMeasurement(measurement, WaitReceiveTimeMSec);
                break;

            case AvailablePartitionTestReportMetricType.ResponseTimeMSecWait:
                result = AggregateMeasurement(measurement, _waitTimeMSec);
                break;

            default:
                result = base.AggregateMeasurement(measurement, metricType, helperData);
                break;
        }
        return result;
    }
    #endregion

    #region Display
    /// <summary>
    /// Expands the port TCP text macros. The keyword is lowercased first, so "TimingDns" and
    /// "timingdns" match the same case, and the lowercased keyword is what the base class receives.
    /// </summary>
    public override bool HandleMacros(string keyword, string[]? parameters, out string? result)
    {
        result = null;
        keyword = keyword.ToLowerInvariant();
        switch (keyword)
        {
            // An unset value expands to an empty string rather than failing, so a known macro
            // always yields a non-null result.
            case "bytereceive": result = _receiveSize?.ToString() ?? string.Empty; break;
            case "bytesend": result = _sendSize?.ToString() ?? string.Empty; break;
            case "timingconnect": result = _connectTimeMSec?.ToString() ?? string.Empty; break;
            case "timingdns": result = _dnsTimeMSec?.ToString() ?? string.Empty; break;
            case "timingload": result = _receiveTimeMSec?.ToString() ?? string.Empty; break;
            case "timingsend": result = _sendTimeMSec?.ToString() ?? string.Empty; break;
            case "timingssl": result = _sslTimeMSec?.ToString() ?? string.Empty; break;
            // The total falls back to the base total time, so this macro never expands to an empty
            // string.
            case "timingtotal": result = LoadTimeMSec?.ToString() ?? TotalTimeMSec.ToString(); break;
            case "timingwait": result = _waitTimeMSec?.ToString() ?? string.Empty; break;
            default:
                base.HandleMacros(keyword, parameters, out result);
                break;
        }
        // True when this class or the base class produced text for the keyword.
        return result != null;
    }

    /// <summary>
    /// Adds the port TCP column headers after the base headers. Their order must match the cells in
    /// GetMonitorContentAdditional exactly, or values land under the wrong headers.
    /// </summary>
    protected override string GetMonitorHeaderAdditional(MonitorFormat format)
    {
        var html = new HtmlWriter();
        html.Append(base.GetMonitorHeaderAdditional(format));
        html.Th("DNS<br/>Time").
            Th("Connect<br/>Time").
            Th("SSL<br/>Time").
            Th("Send<br/>Time").
            Th("Wait<br/>Time").
            Th("Receive<br/>Time").
            Th("Send<br/>Size").
            Th("Receive<br/>Size");
        return html.ToString();
    }

    /// <summary>
    /// Writes one cell per header in the same order. Values use the "n0" format with the invariant
    /// culture, so 1234567 shows as 1,234,567 whatever the server culture.
    /// </summary>
    protected override string GetMonitorContentAdditional(MonitorFormat format)
    {
        var html = new HtmlWriter();
        html.Append(base.GetMonitorContentAdditional(format));
        // A null value becomes a non-breaking space, so the cell is still emitted and the later
        // columns stay aligned.
        html.Td(_dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
            Td(_connectTimeMSec.HasValue ? _connectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
            Td(_sslTimeMSec.HasValue ? _sslTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
            Td(_sendTimeMSec.HasValue ? _sendTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
            Td(_waitTimeMSec.HasValue ? _waitTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
            Td(_receiveTimeMSec.HasValue ? _receiveTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
            Td(_sendSize.HasValue ? _sendSize.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").
            Td(_receiveSize.HasValue ? _receiveSize.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
        return html.ToString();
    }
    #endregion
}
