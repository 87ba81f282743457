/*
 * Holds one SMTP check's stage timings (DNS, connect, greeting, helo, SSL, authentication, send)
 * and the mail size as nullable ints, plus a version byte for the SMTP-specific part of the
 * record. Values arrive from Update (a finished test result), from Randomize (generated data) or
 * from the binary, JSON and XML readers. They leave through the matching writers, metric lookups,
 * measurement aggregation, text macros and HTML table cells. Update and Randomize walk the stages
 * in protocol order and stop at the first failure, so later stages keep their earlier values. The
 * binary layout depends on the version byte, and every override calls the base class first so base
 * data precedes the SMTP fields.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

/// <summary>
/// Class to represent the SmtpRawData.
/// If there is a change here, should change <see cref="SyntheticNodeSmtpTestResultsData"/>'s versioning.
/// Also look into <see cref="SyntheticMapping"/> to see if adding to AdHoc test calculation needs to change there.
/// Note that numerical data is not checked for less than zero when read from JSON/XML as we do not expect to read ReportHistory data from JSON/XML.
/// </summary>
public class SyntheticNodeSmtpRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeSmtpRawData>
{
    #region Public Propertise
    /// <summary>
    /// Class name.
    /// </summary>
    public new const string ClassName = nameof(SyntheticNodeSmtpRawData);
    /// <summary>
    /// Current version to use.
    /// </summary>
    public const byte CurrentVersionValueSmtp = 2; // mail authentication and welcome message added

    /// <summary>
    /// Key for randomize.
    /// </summary>
    public const string RandomizeVersionSmtpKey = ClassName + ".Version";

    /// <summary>
    /// Each stage value is null until something sets it. A null is written as absent in JSON and
    /// XML, shown as a blank HTML cell, returned as an empty macro string and compared as 0 in
    /// Equals.
    /// </summary>
    private int? _dnsTimeMSec;
    private int? _connectTimeMSec;
    private int? _mailAuthenticationTimeMSec;
    private int? _mailGreetingTimeMSec;
    private int? _mailHeloTimeMSec;
    private int? _mailSendTimeMSec;
    private int? _mailSslTimeMSec;
    /// <summary>
    /// Mail size, the one non-timing value, is read together with MailSendTimeMSec to derive
    /// Throughput, and four different metric types map to it.
    /// </summary>
    private int? _mailSize;
    /// <summary>
    /// Starts at the current version (2), so new instances write the longer binary layout. The
    /// binary reader and Randomize overwrite it through the validating setter, while the copy
    /// constructor copies it directly.
    /// </summary>
    private byte _versionSmtp = CurrentVersionValueSmtp;

    /// <inheritdoc />
    public byte VersionSmtp
    {
        // Returns the raw field, which WriteNoEndOfRecord may also change through its ref call
        // while writing.
        get => _versionSmtp;
        // Every assignment is checked by BaseVersionedData.ValidateVersionForReading against
        // CurrentVersionValueSmtp before it is stored. Binary reads and Randomize therefore cannot
        // store an unchecked version byte.
        private set => _versionSmtp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSmtp);
    }

    /// <summary>
    /// Connection time in milliseconds.
    /// </summary>
    public int? ConnectTimeMSec { get => _connectTimeMSec; set => _connectTimeMSec = value; }
    /// <summary>
    /// DNS time in milliseconds.
    /// </summary>
    public int? DnsTimeMSec { get => _dnsTimeMSec; set => _dnsTimeMSec = value; }
    /// <summary>
    /// Mail size.
    /// </summary>
    public int? MailSize { get => _mailSize; set => _mailSize = value; }
    /// <summary>
    /// Authenticate time in milliseconds
    /// </summary>
    public int? MailAuthenticationTimeMSec { get => _mailAuthenticationTimeMSec; set => _mailAuthenticationTimeMSec = value; }
    /// <summary>
    /// "Greeting" time in milliseconds.
    /// </summary>
    public int? MailGreetingTimeMSec { get => _mailGreetingTimeMSec; set => _mailGreetingTimeMSec = value; }
    /// <summary>
    /// "Helo" time in milliseconds.
    /// </summary>
    public int? MailHeloTimeMSec { get => _mailHeloTimeMSec; set => _mailHeloTimeMSec = value; }
    /// <summary>
    /// Send time in milliseconds.
    /// </summary>
    public int? MailSendTimeMSec { get => _mailSendTimeMSec; set => _mailSendTimeMSec = value; }
    /// <summary>
    /// Ssl time in milliseconds.
    /// </summary>
    public int? MailSslTimeMSec { get => _mailSslTimeMSec; set => _mailSslTimeMSec = value; }

    /// <summary>
    /// Calculate Throughput for <see cref="MailSize"/> and <see cref="MailSendTimeMSec"/>.
    /// </summary>
    public double? Throughput => SyntheticUtility.CalculateThroughput(_mailSize ?? 0, _mailSendTimeMSec ?? 0);
    /// <inheritdoc />
    public override byte JsonVersion => 1;

    /// <inheritdoc />
    public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
    {
        // A new list is built on every get, so a caller can change the returned list without
        // affecting this class or later calls.
        get
        {
            // These nine SMTP metrics match the cases handled by GetMetricValue and
            // AggregateMeasurement below. A metric added here needs a matching case in both
            // switches, or it falls through to the base class.
            List<AvailablePartitionTestReportMetricType> metrics =
            [
                AvailablePartitionTestReportMetricType.ResponseTimeMSecAuthentication,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecConnect,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecDns,
                AvailablePartitionTestReportMetricType.ByteMail,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecProtocolResponse,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecSend,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecSsl,
                AvailablePartitionTestReportMetricType.Throughput,
                AvailablePartitionTestReportMetricType.ResponseTimeMSecWait
            ];
            // The base metrics are appended after the SMTP ones, so SMTP entries come first in the
            // combined list.
            metrics.AddRange(base.RegisteredMetrics);
            return metrics;
        }
    }

    #endregion

    #region Randomize Parameters

    /// <summary>
    /// Randomize <see cref="VersionSmtp"/>.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersionSmtp = new(RandomizeVersionSmtpKey, CurrentVersionValueSmtp);
    /// <summary>
    /// Key for randomize.
    /// </summary>
    public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";

    /// <summary>
    /// Randomize <see cref="ErrorCode"/>.
    /// </summary>
    private static readonly RandomizeParameter RandomizeErrorCode = new(RandomizeErrorCodeKey,
        (byte)AvailableSmtpErrorCode.None, (byte)AvailableSmtpErrorCode.None,
        (byte)AvailableSmtpErrorCode.None, (byte)AvailableSmtpErrorCode.None,
        (byte)AvailableSmtpErrorCode.None, (byte)AvailableSmtpErrorCode.RequestTimeout,
        (byte)AvailableSmtpErrorCode.NameUnknown, (byte)AvailableSmtpErrorCode.ConnectionRefused,
        (byte)AvailableSmtpErrorCode.TlsHandshake);

    /// <summary>
    /// Key for randomize.
    /// </summary>
    public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";

    /// <summary>
    /// Randomize <see cref="DnsTimeMSec"/>.
    /// </summary>
    private static readonly RandomizeParameter RandomizeDnsTimeMSec = new(RandomizeDnsTimeMSecKey, 0, 3000);
    /// <summary>
    /// Key for randomize.
    /// </summary>
    public const string RandomizeConnectTimeMSecKey = ClassName + ".ConnectTimeMSec";

    /// <summary>
    /// Randomize <see cref="ConnectTimeMSec"/>.
    /// </summary>
    private static readonly RandomizeParameter RandomizeConnectTimeMSec = new(RandomizeConnectTimeMSecKey, 0, 2000);
    /// <summary>
    /// Key for randomize.
    /// </summary>
    public const string RandomizeMailAuthenticationTimeMSecKey = ClassName + ".MailAuthenticationTimeMSec";

    /// <summary>
    /// Randomize <see cref="MailAuthenticationTimeMSec"/>.
    /// </summary>
    private static readonly RandomizeParameter RandomizeMailAuthenticationTimeMSec = new(RandomizeMailAuthenticationTimeMSecKey, 0, 100);
    /// <summary>
    /// Key for randomize.
    /// </summary>
    public const string RandomizeMailGreetingTimeMSecKey = ClassName + ".MailGreetingTimeMSec";

    /// <summary>
    /// Randomize <see cref="MailGreetingTimeMSec"/>.
    /// </summary>
    private static readonly RandomizeParameter RandomizeMailGreetingTimeMSec = new(RandomizeMailGreetingTimeMSecKey, 0, 100);
    /// <summary>
    /// Key for randomize.
    /// </summary>
    public const string RandomizeMailHeloTimeMSecKey = ClassName + ".MailHeloTimeMSec";

    /// <summary>
    /// Randomize <see cref="MailHeloTimeMSec"/>.
    /// </summary>
    private static readonly RandomizeParameter RandomizeMailHeloTimeMSec = new(RandomizeMailHeloTimeMSecKey, 0, 100);
    /// <summary>
    /// Key for randomize.
    /// </summary>
    public const string RandomizeMailSendTimeMSecKey = ClassName + ".MailSendTimeMSec";

    /// <summary>
    /// Randomize <see cref="MailSendTimeMSec"/>.
    /// </summary>
    private static readonly RandomizeParameter RandomizeMailSendTimeMSec = new(RandomizeMailSendTimeMSecKey, 0, 100);
    /// <summary>
    /// Key for randomize.
    /// </summary>
    public const string RandomizeMailSslTimeMSecKey = ClassName + ".MailSslTimeMSec";

    /// <summary>
    /// Randomize <see cref="MailSslTimeMSec"/>.
    /// </summary>
    private static readonly RandomizeParameter RandomizeMailSslTimeMSec = new(RandomizeMailSslTimeMSecKey, 0, 100);
    /// <summary>
    /// Key for randomize.
    /// </summary>
    public const string RandomizeMailSizeKey = ClassName + ".MailSize";

    /// <summary>
    /// Randomize <see cref="MailSize"/>.
    /// </summary>
    private static readonly RandomizeParameter RandomizeMailSize = new(RandomizeMailSizeKey, 10, 1000000);
    
    #endregion

    /// <summary>
    /// Default constructor.
    /// </summary>
    public SyntheticNodeSmtpRawData()
    {
        // Do nothing here.
    }

    /// <summary>
    /// Copy from constructor.
    /// </summary>
    /// <param name="copyFrom">Source to copy from.</param>
    public SyntheticNodeSmtpRawData(SyntheticNodeSmtpRawData copyFrom) : base(copyFrom)
    {
        // The version is copied straight into the field, which skips the validating setter because
        // the source value was already checked.
        _versionSmtp = copyFrom._versionSmtp;

        // All eight stage fields are copied, including nulls, so a clone keeps exactly which
        // stages were reached.
        _connectTimeMSec = copyFrom._connectTimeMSec;
        _dnsTimeMSec = copyFrom._dnsTimeMSec;
        _mailAuthenticationTimeMSec = copyFrom._mailAuthenticationTimeMSec;
        _mailGreetingTimeMSec = copyFrom._mailGreetingTimeMSec;
        _mailHeloTimeMSec = copyFrom._mailHeloTimeMSec;
        _mailSendTimeMSec = copyFrom._mailSendTimeMSec;
        _mailSslTimeMSec = copyFrom._mailSslTimeMSec;
        _mailSize = copyFrom._mailSize;
    }

    /// <summary>
    /// A new <see cref="RandomizeParameter"/> parameters specific for the version supplied that we test for randomization.
    /// The method only add changed in parameters and does not change the original dictionary.
    /// </summary>
    /// <param name="version">Version of data.</param>
    /// <param name="parameters">Parameters currently set.</param>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
        // The base layer's parameters are derived with the fixed version argument 4, not with the
        // supplied version. Only the SMTP layer below uses the caller's version.
        IDictionary<string, RandomizeParameter> parsedParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);
        // Applies the SMTP version on top of the base result, using CurrentVersionValueSmtp and
        // the SMTP version key. Per the summary, the caller's dictionary is left unchanged.
        return RandomizeUtility.GetVersionParameters(version, parsedParameters, CurrentVersionValueSmtp, RandomizeVersionSmtpKey);
    }

    /// <inheritdoc />
    public override object Clone()
    {
        // Cloning goes through the copy constructor, so it copies both the base fields and all
        // SMTP fields.
        return new SyntheticNodeSmtpRawData(this);
    }

    /// <inheritdoc />
    public override void WriteNoEndOfRecord(BinaryWriter writer)
    {
        //Note that version was updated when write was called if set to default.
        base.WriteNoEndOfRecord(writer);
        // The version is passed by ref, so ValidateVersionForWriting can update _versionSmtp
        // before the byte is written. The check on 274 then reads the updated value, which keeps
        // the header and the layout in agreement.
        writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSmtp, CurrentVersionValueSmtp)); //first byte is the version of the SmtpRawData.
        // The write order is DNS, connect, authentication, send, size, and ReadNoEndOfRecord must
        // read in exactly this order. Greeting is written later even though it happens earlier in
        // the protocol, because it belongs to the version-2 tail.
        BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
        BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
        BinaryFileUtility.WriteNullable(writer, _mailAuthenticationTimeMSec);
        BinaryFileUtility.WriteNullable(writer, _mailSendTimeMSec);
        BinaryFileUtility.WriteNullable(writer, _mailSize);
        // Version 1 records end after the mail size. Version 2 appends greeting, helo and SSL, so
        // a record written as version 1 never carries those three values.
        if (_versionSmtp > 1)
        {
            // These three tail fields must stay in the same order as the reads on 303–305.
            BinaryFileUtility.WriteNullable(writer, _mailGreetingTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _mailHeloTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _mailSslTimeMSec);
        }
    }


    /// <inheritdoc />
    public override void ReadNoEndOfRecord(BinaryReader reader)
    {
        // The base fields come first in the stream, mirroring WriteNoEndOfRecord, so the next byte
        // is the SMTP version.
        base.ReadNoEndOfRecord(reader);
        // The version byte is read before the fields because it decides whether the three later
        // fields are present in the stream; it is stored through the VersionSmtp setter so it is
        // validated.
        VersionSmtp = reader.ReadByte();
        // The five fields common to every version are read in write order. Swapping any two would
        // silently shift the values between properties.
        BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
        BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
        BinaryFileUtility.ReadNullable(reader, out _mailAuthenticationTimeMSec);
        BinaryFileUtility.ReadNullable(reader, out _mailSendTimeMSec);
        BinaryFileUtility.ReadNullable(reader, out _mailSize);

        // These are cleared before the version check so that a version-1 record read into a reused
        // instance cannot keep greeting, helo or SSL values from an earlier read.
        _mailGreetingTimeMSec = null;
        _mailHeloTimeMSec = null;
        _mailSslTimeMSec = null;

        // Only version 2 and later records carry the three extra fields. For a version-1 record
        // they stay null from the lines above.
        if (_versionSmtp > 1)
        {
            // Same order as the writes on 276–278: greeting, helo, SSL.
            BinaryFileUtility.ReadNullable(reader, out _mailGreetingTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _mailHeloTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _mailSslTimeMSec);
        }
    }

    /// <summary>
    /// Sub key for authentication time under "Timings" key.
    /// </summary>
    internal const string JsonSubKeyAuthenticationTimeMSec = "Auth";
    /// <summary>
    /// Sub key for SMTP Hello time in JSON.
    /// </summary>
    private const string JsonSubKeyMailGreetingTimeMSec = "Wait";
    /// <summary>
    /// Sub key for data send time in JSON.
    /// </summary>
    private const string JsonSubKeyMailSendTimeMSec = "Send";
    /// <summary>
    /// Sub key for mail size in JSON.
    /// </summary>
    private const string JsonSubKeyMailSize = "Mail";

    /// <inheritdoc />
    public override void Write(IDictionary<string, JsonObject> dictionary)
    {
        //Do not write version IN JSON.
        base.Write(dictionary);

        // Gets the shared timings sub-dictionary under JsonKeyTimings, the same section the base
        // write may already have filled.
        IDictionary<string, JsonObject> dictionaryTimings = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
        // Each timing is written only when non-null, so a missing key on reading means the stage
        // was not recorded. Connect and DNS use literal keys, and the other timings use the
        // constants above.
        if (_connectTimeMSec is not null)
            dictionaryTimings["Connect"] = new JsonObject(_connectTimeMSec.Value);
        if (_dnsTimeMSec is not null)
            dictionaryTimings["Dns"] = new JsonObject(_dnsTimeMSec.Value);
        if (_mailAuthenticationTimeMSec is not null)
            dictionaryTimings[JsonSubKeyAuthenticationTimeMSec] = new JsonObject(_mailAuthenticationTimeMSec.Value);
        if (_mailGreetingTimeMSec is not null)
            dictionaryTimings[JsonSubKeyMailGreetingTimeMSec] = new JsonObject(_mailGreetingTimeMSec.Value);
        if (_mailSendTimeMSec is not null)
            dictionaryTimings[JsonSubKeyMailSendTimeMSec] = new JsonObject(_mailSendTimeMSec.Value);
        if (_mailSize is not null)
        {
            // The byte-counters section is requested only when a mail size exists, so a record
            // without a size adds nothing here.
            IDictionary<string, JsonObject> dictionaryByteCounters = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
            dictionaryByteCounters[JsonSubKeyMailSize] = new JsonObject(_mailSize.Value);
        }
    }

    /// <inheritdoc />
    public override void Read(IDictionary<string, JsonObject> dictionary)
    {
        // The base fields are read first. Nothing is reset before reading, so any field whose key
        // is missing keeps its current value.
        base.Read(dictionary);

        // Null when the timings section is absent, in which case all timing fields stay unchanged.
        IDictionary<string, JsonObject> dictionaryTimings = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
        if (dictionaryTimings is not null)
        {
            // A key that is missing or holds a non-integer leaves the field unchanged. An integer
            // goes through MathUtility.ValidateInt over the full int range, so a negative value
            // such as -5 is accepted, as the class summary notes.
            if (dictionaryTimings.TryGetValue("Connect", out JsonObject value) && value.IsInteger)
                _connectTimeMSec = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue, int.MinValue);
            if (dictionaryTimings.TryGetValue("Dns", out value) && value.IsInteger)
                _dnsTimeMSec = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue, int.MinValue);
            if (dictionaryTimings.TryGetValue(JsonSubKeyAuthenticationTimeMSec, out value) && value.IsInteger)
                _mailAuthenticationTimeMSec = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue, int.MinValue);
            if (dictionaryTimings.TryGetValue(JsonSubKeyMailGreetingTimeMSec, out value) && value.IsInteger)
                _mailGreetingTimeMSec = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue, int.MinValue);
            if (dictionaryTimings.TryGetValue(JsonSubKeyMailSendTimeMSec, out value) && value.IsInteger)
                _mailSendTimeMSec = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue, int.MinValue);
        }

        // Mail size lives in a separate byte-counters section, independent of whether the timings
        // section exists.
        IDictionary<string, JsonObject> dictionaryByteCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
        if (dictionaryByteCounters is not null)
        {
            // Same rule as the timings: only an integer entry replaces the current mail size.
            if (dictionaryByteCounters.TryGetValue(JsonSubKeyMailSize, out JsonObject value) && value.IsInteger)
                _mailSize = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue, int.MinValue);
        }
    }

    /// <inheritdoc />
    public override void Write(XmlNode parent, XmlDocument document)
    {
        //Do not write version in XML.
        base.Write(parent, document);

        // The XML form mirrors the JSON form and reuses the JSON key constants as element names.
        // Only non-null fields get an element.
        XmlNode nodeTimings = parent.GetXmlNodeForWriting(document, JsonKeyTimings);
        if (_connectTimeMSec is not null)
            nodeTimings.GetXmlNodeForWritingValue(document, "Connect", _connectTimeMSec.Value);
        if (_dnsTimeMSec is not null)
            nodeTimings.GetXmlNodeForWritingValue(document, "Dns", _dnsTimeMSec.Value);
        if (_mailAuthenticationTimeMSec is not null)
            nodeTimings.GetXmlNodeForWritingValue(document, JsonSubKeyAuthenticationTimeMSec, _mailAuthenticationTimeMSec.Value);
        if (_mailGreetingTimeMSec is not null)
            nodeTimings.GetXmlNodeForWritingValue(document, JsonSubKeyMailGreetingTimeMSec, _mailGreetingTimeMSec.Value);
        if (_mailSendTimeMSec is not null)
            nodeTimings.GetXmlNodeForWritingValue(document, JsonSubKeyMailSendTimeMSec, _mailSendTimeMSec.Value);
        // The byte-counters node is requested only when a mail size is present.
        if (_mailSize is not null)
        {
            XmlNode nodeByteCounters = parent.GetXmlNodeForWriting(document, JsonKeyByteCounters);
            nodeByteCounters.GetXmlNodeForWritingValue(document, JsonSubKeyMailSize, _mailSize.Value);
        }
    }

    /// <inheritdoc />
    public override void Read(XmlNode parent)
    {
        // The base XML is read first. Like the JSON reader, this method never resets fields, so an
        // absent element leaves the field as it was.
        base.Read(parent);

        XmlNode node;
        // A null node means there is no timings element, and every timing field then stays
        // untouched.
        XmlNode nodeTimings = parent.GetXmlNodeForReading(JsonKeyTimings);
        if (nodeTimings is not null)
        {
            // Each element is read with GetXmlNodeInt only when it exists.
            node = nodeTimings.GetXmlNodeForReading("Connect");
            if (node is not null)
                _connectTimeMSec = node.GetXmlNodeInt();
            node = nodeTimings.GetXmlNodeForReading("Dns");
            if (node is not null)
                _dnsTimeMSec = node.GetXmlNodeInt();
            node = nodeTimings.GetXmlNodeForReading(JsonSubKeyAuthenticationTimeMSec);
            if (node is not null)
                _mailAuthenticationTimeMSec = node.GetXmlNodeInt();
            node = nodeTimings.GetXmlNodeForReading(JsonSubKeyMailGreetingTimeMSec);
            if (node is not null)
                _mailGreetingTimeMSec = node.GetXmlNodeInt();
            node = nodeTimings.GetXmlNodeForReading(JsonSubKeyMailSendTimeMSec);
            if (node is not null)
                _mailSendTimeMSec = node.GetXmlNodeInt();
        }

        // Mail size is read from the byte-counters element, separately from the timings.
        XmlNode nodeByteCounters = parent.GetXmlNodeForReading(JsonKeyByteCounters);
        if (nodeByteCounters is not null)
        {
            node = nodeByteCounters.GetXmlNodeForReading(JsonSubKeyMailSize);
            if (node is not null)
                _mailSize = node.GetXmlNodeInt();
        }
    }

    /// <inheritdoc />
    public override bool Equals(BaseSyntheticNodeRawData other)
    {
        // Any other raw-data type compares unequal. A matching type goes on to the typed
        // comparison below.
        return other is SyntheticNodeSmtpRawData data && Equals(data);
    }

    /// <inheritdoc />
    public bool Equals(SyntheticNodeSmtpRawData other)
    {
        // Note that we read version when reading from binary so if asked to compare we need to look if any of the data is read from binary and since we read new or current version it can not be in memory.
        bool needVersionEqual = IsReadFromBinary || other.IsReadFromBinary;
        // Nulls compare as zero, so a null DNS time equals a DNS time of 0. The version, helo and
        // SSL are compared only when either side was read from binary. For example, two in-memory
        // records that differ only in helo time compare equal, while the same pair read from
        // binary does not.
        return base.Equals(other) &&
               (!needVersionEqual || _versionSmtp.Equals(other._versionSmtp)) &&
               _dnsTimeMSec.GetValueOrDefault().Equals(other._dnsTimeMSec.GetValueOrDefault()) &&
               _connectTimeMSec.GetValueOrDefault().Equals(other._connectTimeMSec.GetValueOrDefault()) &&
               _mailAuthenticationTimeMSec.GetValueOrDefault().Equals(other._mailAuthenticationTimeMSec.GetValueOrDefault()) &&
               _mailGreetingTimeMSec.GetValueOrDefault().Equals(other._mailGreetingTimeMSec.GetValueOrDefault()) &&
               (!needVersionEqual || _mailHeloTimeMSec.GetValueOrDefault().Equals(other._mailHeloTimeMSec.GetValueOrDefault())) &&
               _mailSendTimeMSec.GetValueOrDefault().Equals(other._mailSendTimeMSec.GetValueOrDefault()) &&
               (!needVersionEqual || _mailSslTimeMSec.GetValueOrDefault().Equals(other._mailSslTimeMSec.GetValueOrDefault())) &&
               _mailSize.GetValueOrDefault().Equals(other._mailSize.GetValueOrDefault());
    }

    /// <inheritdoc />
    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        // Base data is randomized first. The SMTP fields below are then filled stage by stage.
        base.Randomize(parameters);

        // The version is drawn from the parameters and stored through the validating setter. It
        // decides below whether greeting, helo and SSL are generated at all.
        VersionSmtp = RandomizeUtility.RandomByte(parameters, RandomizeVersionSmtp);
        // The error-code parameter lists None five times among its nine entries. The drawn code
        // decides at which stage generation stops.
        AvailableSmtpErrorCode errorCode = (AvailableSmtpErrorCode)(byte)RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);

        // DNS time is always drawn. Each later stage is drawn only if the error code does not mark
        // the previous stage as failed. Fields for stages not reached keep whatever value they had
        // before this call.
        _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
        if (!SmtpData.IsErrorDns(errorCode))
        {
            // If IsErrorConnection is true for the drawn code, only DNS and connect times are set
            // in this call.
            _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
            if (!SmtpData.IsErrorConnection(errorCode))
            {
                bool authentication = false;
                // Version 2 walks greeting, then helo, then SSL, and reaches authentication only
                // when none of those stages failed.
                if (_versionSmtp > 1)
                {
                    // Greeting time is drawn even when the greeting itself fails; only the stages
                    // after it are skipped.
                    _mailGreetingTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailGreetingTimeMSec);
                    if (!SmtpData.IsErrorGreeting(errorCode))
                    {
                        _mailHeloTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailHeloTimeMSec);
                        if (!SmtpData.IsErrorHelo(errorCode))
                        {
                            _mailSslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailSslTimeMSec);
                            // Go to next stage
                            if (!SmtpData.IsErrorSsl(errorCode))
                                authentication = true;
                        }
                    }
                }
                else
                {
                    // Only authentication checked in the previous version
                    authentication = true;
                }

                // Version 1 always reaches this point once connect succeeds. Version 2 needs
                // greeting, helo and SSL to pass first.
                if (authentication)
                {
                    // Authentication, then send, then mail size, with each drawn only if the error
                    // code does not stop at the stage before it.
                    _mailAuthenticationTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailAuthenticationTimeMSec);
                    if (!SmtpData.IsErrorAuthentication(errorCode))
                    {
                        _mailSendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeMailSendTimeMSec);
                        if (!SmtpData.IsErrorSend(errorCode))
                            _mailSize = RandomizeUtility.RandomInt(parameters, RandomizeMailSize);
                    }
                }
            }
        }
        // The base Version, not VersionSmtp, decides whether the drawn error code is stored in the
        // record.
        if (Version > 1)
            ErrorCode = (int)errorCode;
    }

    /// <inheritdoc />
    public override void Clear()
    {
        // Resets all eight stage values to null after the base reset. The version byte is kept.
        base.Clear();

        _dnsTimeMSec = null;
        _connectTimeMSec = null;
        _mailAuthenticationTimeMSec = null;
        _mailGreetingTimeMSec = null;
        _mailHeloTimeMSec = null;
        _mailSendTimeMSec = null;
        _mailSslTimeMSec = null;
        _mailSize = null;
    }

    /// <inheritdoc />
    public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
    {
        // Anything other than SMTP test results is ignored completely, and the base class is not
        // updated either.
        if (data is not SyntheticNodeSmtpTestResultsData smtpTestData) return;

        // Base values are updated before the SMTP stages are copied.
        base.Update(data, useTransactionValue);

        // Stages are copied in protocol order, and each failure flag stops the copy after that
        // stage's own time. For example, HasSslFailure copies DNS, connect, greeting, helo and SSL
        // but leaves authentication, send and mail size as they were.
        _dnsTimeMSec = smtpTestData.ResponseTimeMSecDns;
        if (smtpTestData.HasDnsFailure) return;

        // Reached only when DNS did not fail.
        _connectTimeMSec = smtpTestData.ResponseTimeMSecConnect;
        if (smtpTestData.HasConnectionFailure) return;

        // Greeting takes its value from the test's "wait" response time, which is also the value
        // exposed as the Wait metric and macro.
        _mailGreetingTimeMSec = smtpTestData.ResponseTimeMSecWait;
        if (smtpTestData.HasGreetingFailure) return;

        _mailHeloTimeMSec = smtpTestData.ResponseTimeMSecHelo;
        if (smtpTestData.HasHeloFailure) return;

        // Unlike Randomize, this path copies greeting, helo and SSL regardless of VersionSmtp.
        _mailSslTimeMSec = smtpTestData.ResponseTimeMSecSsl;
        if (smtpTestData.HasSslFailure) return;

        // Move to next step
        _mailAuthenticationTimeMSec = smtpTestData.ResponseTimeMSecAuthentication;
        if (smtpTestData.HasAuthenticationFailure) return;

        // Send time is copied only after authentication succeeds.
        _mailSendTimeMSec = smtpTestData.ResponseTimeMSecSend;
        if (smtpTestData.HasSendFailure) return;

        // Mail size is the last value and is set only when every earlier stage succeeded.
        _mailSize = smtpTestData.MailBytes;
    }

    /// <inheritdoc />
    public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
        // Every int? case converts implicitly to double?, so an unset stage yields null rather
        // than 0.
        double? result = null;
        switch (metricType)
        {
            // Each SMTP metric maps to one field. The same mapping must stay in step with
            // AggregateMeasurement and RegisteredMetrics.
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecAuthentication:
                result = _mailAuthenticationTimeMSec;
                break;
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecConnect:
                result = _connectTimeMSec;
                break;
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecDns:
                result = _dnsTimeMSec;
                break;
            // Four byte and size metric types all report the mail size, so a generic Bytes query
            // on an SMTP record returns the mail size.
            case AvailablePartitionTestReportMetricType.ByteMail:
            case AvailablePartitionTestReportMetricType.Size:
            case AvailablePartitionTestReportMetricType.ByteDownload:
            case AvailablePartitionTestReportMetricType.Bytes:
                result = _mailSize;
                break;
            // The protocol-response metric reports the helo time for SMTP.
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecProtocolResponse: // Helo
                result = _mailHeloTimeMSec;
                break;
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecSend:
                result = _mailSendTimeMSec;
                break;
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecSsl:
                result = _mailSslTimeMSec;
                break;
            case AvailablePartitionTestReportMetricType.Throughput:
                // Throughput is computed on each request from mail size and send time, with null
                // treated as 0 before SyntheticUtility.CalculateThroughput is called.
                result = Throughput;
                break;
            // The wait metric reports the greeting time, matching the "Wait" JSON key.
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecWait:
                result = _mailGreetingTimeMSec;
                break;
            default:
                // Any metric not handled here, including base metrics, is resolved by the base
                // class.
                result = base.GetMetricValue(metricType, helperData);
                break;
        }
        return result;
    }

    /// <inheritdoc />
    public override bool AggregateMeasurement(Measurements.IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
        // Uses the same metric-to-field mapping as GetMetricValue, passing the nullable field to
        // the value-based AggregateMeasurement overload.
        bool result;
        switch (metricType)
        {
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecAuthentication:
                result = AggregateMeasurement(measurement, _mailAuthenticationTimeMSec);
                break;
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecConnect:
                result = AggregateMeasurement(measurement, _connectTimeMSec);
                break;
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecDns:
                result = AggregateMeasurement(measurement, _dnsTimeMSec);
                break;
            // The same four byte and size types map to mail size here as in GetMetricValue.
            case AvailablePartitionTestReportMetricType.ByteMail:
            case AvailablePartitionTestReportMetricType.Size:
            case AvailablePartitionTestReportMetricType.ByteDownload:
            case AvailablePartitionTestReportMetricType.Bytes:
                result = AggregateMeasurement(measurement, _mailSize);
                break;
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecProtocolResponse: // Helo
                result = AggregateMeasurement(measurement, _mailHeloTimeMSec);
                break;
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecSend:
                result = AggregateMeasurement(measurement, _mailSendTimeMSec);
                break;
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecSsl:
                result = AggregateMeasurement(measurement, _mailSslTimeMSec);
                break;
            // Throughput is recomputed for each aggregated record, not stored.
            case AvailablePartitionTestReportMetricType.Throughput:
                result = AggregateMeasurement(measurement, Throughput);
                break;
            case AvailablePartitionTestReportMetricType.ResponseTimeMSecWait:
                result = AggregateMeasurement(measurement, _mailGreetingTimeMSec);
                break;
            default:
                // Metrics not handled here are aggregated by the base class.
                result = base.AggregateMeasurement(measurement, metricType, helperData);
                break;
        }
        return result;
    }

    /// <inheritdoc />
    public override bool HandleMacros(string keyword, string[] parameters, out string result)
    {
        // The result starts as null so the return value reports whether any handler produced text.
        result = null;
        // Keywords are matched without regard to case, and the base class receives the lowercased
        // keyword.
        keyword = keyword.ToLowerInvariant();
        switch (keyword)
        {
            case "bytemail":
                // An unset value yields an empty string, which still counts as handled because the
                // result is not null. Numbers use the current culture's default integer
                // formatting.
                result = _mailSize is null ? string.Empty : _mailSize.Value.ToString();
                break;
            case "timingauth":
                result = _mailAuthenticationTimeMSec is null ? string.Empty : _mailAuthenticationTimeMSec.Value.ToString();
                break;
            case "timingconnect":
                result = _connectTimeMSec is null ? string.Empty : _connectTimeMSec.Value.ToString();
                break;
            case "timingdns":
                result = _dnsTimeMSec is null ? string.Empty : _dnsTimeMSec.Value.ToString();
                break;
            case "timingsend":
                result = _mailSendTimeMSec is null ? string.Empty : _mailSendTimeMSec.Value.ToString();
                break;
            case "timingssl":
                result = _mailSslTimeMSec is null ? string.Empty : _mailSslTimeMSec.Value.ToString();
                break;
            case "timingwait":
                result = _mailGreetingTimeMSec is null ? string.Empty : _mailGreetingTimeMSec.Value.ToString();
                break;
            default:
                // Keywords not listed here are passed on to the base class, whose output decides
                // the return value.
                base.HandleMacros(keyword, parameters, out result);
                break;
        }
        // True whenever some handler set a result, including an empty string for a missing value.
        return result is not null;
    }

    #region HTML Generation
    /// <inheritdoc />
    protected override string GetMonitorHeaderAdditional(MonitorFormat format)
    {
        // Base header cells come first. The eight SMTP headers that follow must stay in the same
        // order as the cells in GetMonitorContentAdditional, or the columns misalign.
        HtmlWriter monitorData = new HtmlWriter();
        monitorData.Append(base.GetMonitorHeaderAdditional(format));
        monitorData.Th("DNS<br/>Time").Th("Connect<br/>Time").Th("Mail-Greeting<br/>Time").Th("Mail-Helo<br/>Time").Th("Mail-Ssl<br/>Time")
            .Th("Mail-Authentication<br/>Time").Th("Mail-Send<br/>Time").Th("Mail<br/>Size");
        return monitorData.ToString();
    }

    /// <inheritdoc />
    protected override string GetMonitorContentAdditional(MonitorFormat format)
    {
        // Base cells are added first, matching the header order built above.
        HtmlWriter monitorData = new();
        monitorData.Append(base.GetMonitorContentAdditional(format));
        // A null value renders as a non-breaking space, so every row keeps all eight columns.
        // Values use "n0" with the invariant culture, so 1234567 becomes "1,234,567" on any
        // server.
        monitorData
            .Td(_dnsTimeMSec == null ? "&nbsp;" : _dnsTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture))
            .Td(_connectTimeMSec == null ? "&nbsp;" : _connectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture))
            .Td(_mailGreetingTimeMSec == null ? "&nbsp;" : _mailGreetingTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture))
            .Td(_mailHeloTimeMSec == null ? "&nbsp;" : _mailHeloTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture))
            .Td(_mailSslTimeMSec == null ? "&nbsp;" : _mailSslTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture))
            .Td(_mailAuthenticationTimeMSec == null ? "&nbsp;" : _mailAuthenticationTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture))
            .Td(_mailSendTimeMSec == null ? "&nbsp;" : _mailSendTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture))
            .Td(_mailSize == null ? "&nbsp;" : _mailSize.Value.ToString("n0", CultureInfo.InvariantCulture));
        // Returns only the markup built by the HtmlWriter: the base cells followed by the eight
        // SMTP cells.
        return monitorData.ToString();
    }
    #endregion
}
