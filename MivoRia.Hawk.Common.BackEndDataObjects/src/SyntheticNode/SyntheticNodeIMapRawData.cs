/*
 * Carries the results of one synthetic mail server test run: ten nullable millisecond timings, one
 * nullable message size and an IMAP version byte, layered on the shared fields of
 * BaseSyntheticNodeCustomRawData. Values come in through Update, which copies them from a
 * SyntheticNodeIMapTestResultsData in stages cut short by a DNS or connection failure, or through
 * Randomize, which fills them in stages steered by a random error code. They go out and come back
 * through matched writer and reader pairs for a positional binary record, nested JSON dictionaries
 * and XML nodes. They are also exposed as HTML monitor cells, report metric values and text
 * macros. The serialization, Clear, Randomize, Update and monitor overrides call the base member
 * before touching their own fields, so base data is always handled before IMAP data, and each
 * reader must walk its format in the order its writer used.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using AvailablePartitionTestReportMetricType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  //-----------------------------------------------------------------------
  // This class represents the internet email test raw data
  /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData"]/*' />
  //-----------------------------------------------------------------------
  [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.ReadabilityRules",
    "SA1124:DoNotUseRegions", Justification = "Logical grouping")]
  public class SyntheticNodeIMapRawData : BaseSyntheticNodeCustomRawData, System.IEquatable<SyntheticNodeIMapRawData>
  {
    #region IMap Version
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeVersionImapKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeVersionImapKey = "SyntheticNodeIMapRawData.Version";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeVersionImap =
      new RandomizeParameter("SyntheticNodeIMapRawData.Version", 0x01);

    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.VersionImap"]/*' />
    //-----------------------------------------------------------------------
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
    public byte VersionImap
    {
      // Returns the raw stored byte. After ReadNoEndOfRecord it holds whatever the stream
      // contained. On a freshly constructed object it stays at CurrentVersionValueIMap, because
      // JSON and XML reading never assign it.
      get { return _versionImap; }
      // The value is checked against the current IMAP version before it is stored, so reading or
      // randomizing cannot keep an unsupported version.
      private set { _versionImap = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueIMap); }
    }
    //-----------------------------------------------------------------------
    private byte _versionImap = CurrentVersionValueIMap;
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.CurrentVersionValueIMap"]/*' />
    //-----------------------------------------------------------------------
    public const byte CurrentVersionValueIMap = 0x01;
    #endregion

    #region Constants
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.JsonSizeV1"]/*' />
    //-----------------------------------------------------------------------
    private const int JsonSizeV1 = 12;
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml'
    ///   path='doc/member[@name="SyntheticNodeIMapRawData.ImapClassName"]/*' />
    //-----------------------------------------------------------------------
    public const string ImapClassName = "SyntheticNodeIMapRawData";
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml'
    ///   path='doc/member[@name="SyntheticNodeIMapRawData.JsonSubKeyAuthenticationTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    private const string JsonSubKeyAuthenticationTimeMSec = "Auth";
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml'
    ///   path='doc/member[@name="SyntheticNodeIMapRawData.JsonSubKeyLogoutTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    private const string JsonSubKeyLogoutTimeMSec = "Logout";
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml'
    ///   path='doc/member[@name="SyntheticNodeIMapRawData.JsonSubKeySearchTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    private const string JsonSubKeySearchTimeMSec = "Search";
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml'
    ///   path='doc/member[@name="SyntheticNodeIMapRawData.JsonSubKeyListTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    private const string JsonSubKeyListTimeMSec = "List";
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml'
    ///   path='doc/member[@name="SyntheticNodeIMapRawData.JsonSubKeyFetchTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    private const string JsonSubKeyFetchTimeMSec = "Load";
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml'
    ///   path='doc/member[@name="SyntheticNodeIMapRawData.JsonSubKeySendTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    private const string JsonSubKeySendTimeMSec = "Send";
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml'
    ///   path='doc/member[@name="SyntheticNodeIMapRawData.JsonSubKeyMessageSize"]/*' />
    //-----------------------------------------------------------------------
    private const string JsonSubKeyMessageSize = "Msg";
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml'
    ///   path='doc/member[@name="SyntheticNodeIMapRawData.JsonSubKeyResponseTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    private const string JsonSubKeyResponseTimeMSec = "Response";
    #endregion

    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData()"]/*' />
    //-----------------------------------------------------------------------
    public SyntheticNodeIMapRawData() {}

    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData(SyntheticNodeIMapRawData)"]/*' />
    //-----------------------------------------------------------------------
    public SyntheticNodeIMapRawData(SyntheticNodeIMapRawData copyFrom)
      : base(copyFrom)
    {
      // Every field, including the version byte, is copied so that Clone gives an object equal to
      // the source.
      _versionImap = copyFrom._versionImap;
      // The timings are int? values, a struct type, so each assignment copies the value itself and
      // the clone shares no mutable state with the source for these fields.
      _connectTimeMSec = copyFrom._connectTimeMSec;
      _dnsTimeMSec = copyFrom._dnsTimeMSec;
      _waitTimeMSec = copyFrom._waitTimeMSec;
      _authenticationTimeMSec = copyFrom._authenticationTimeMSec;
      _logoutTimeMSec = copyFrom._logoutTimeMSec;
      _searchTimeMSec = copyFrom._searchTimeMSec;
      _listTimeMSec = copyFrom._listTimeMSec;
      _fetchTimeMSec = copyFrom._fetchTimeMSec;
      _sendTimeMSec = copyFrom._sendTimeMSec;
      _messageSize = copyFrom._messageSize;
      // The set of copied fields must match the fields compared in
      // Equals(SyntheticNodeIMapRawData). A field left out here makes a clone compare unequal to
      // its source as soon as that field holds a value.
      _responseTimeMSec = copyFrom._responseTimeMSec;
    }

    #region Utility Methods
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.GetVersionParameters(byte, IDictionary{string, RandomizeParameter})"]/*' />
    //-----------------------------------------------------------------------
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
      IDictionary<string, RandomizeParameter> parameters)
    {
      // The base class is always asked for its parameters at version 4, whatever version is
      // requested here; only the IMAP-level entries follow the given version.
      IDictionary<string, RandomizeParameter> tempParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters(
        4, parameters);
      // Adds or adjusts the IMAP version entry under RandomizeVersionImapKey on top of the base
      // parameters.
      return RandomizeUtility.GetVersionParameters(version, tempParameters, CurrentVersionValueIMap,
        RandomizeVersionImapKey);
    }
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.Clone()"]/*' />
    //-----------------------------------------------------------------------
    public override object Clone()
    {
      // Copying goes through the copy constructor, so a new field must be added there to survive
      // cloning.
      return new SyntheticNodeIMapRawData(this);
    }
    #endregion

    #region Timings / Byte Counter
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.DnsTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    /// <summary>
    /// Populated from IMapTestResultsData.ResponseTimeMSecDns
    /// </summary>
    public int? DnsTimeMSec
    {
      get
      {
        // Null means no DNS value was recorded. Update overwrites this field on every matching
        // call, even with null, because DNS is copied before any failure check.
        return _dnsTimeMSec;
      }
      set
      {
        // The setter has no range check, so a negative or very large value is stored as given and
        // later written to every format unchanged.
        _dnsTimeMSec = value;
      }
    }
    /// <summary>
    /// First slot of the binary record and the Dns sub-key of the timings group in JSON and XML.
    /// Reported as TestTimeDns, shown in the first monitor column and returned by the timingdns
    /// macro. Randomize draws it before looking at the error code, so it is filled for every error
    /// code.
    /// </summary>
    private int? _dnsTimeMSec;

    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.ConnectTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    /// <summary>
    /// Populated from IMapTestResultsData.ResponseTimeMSecConnect
    /// </summary>
    public int? ConnectTimeMSec
    {
      get
      {
        return _connectTimeMSec;
      }
      set
      {
        // Like the other timing setters, this only stores the value: the version byte and the base
        // fields are left as they are.
        _connectTimeMSec = value;
      }
    }
    /// <summary>
    /// Second binary slot and the Connect sub-key. Reported as TestTimeConnect and returned by
    /// timingconnect. Randomize and Update both fill it unless there was a DNS error or failure, so
    /// a connection failure still carries a connect time.
    /// </summary>
    private int? _connectTimeMSec;
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.WaitTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    public int? WaitTimeMSec
    {
      get
      {
        return _waitTimeMSec;
      }
      set
      {
        _waitTimeMSec = value;
      }
    }
    /// <summary>
    /// Third binary slot and the Wait sub-key. Reported as TestTimeWait and returned by timingwait.
    /// Filled only when neither the DNS stage nor the connection stage failed.
    /// </summary>
    private int? _waitTimeMSec;
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.AuthenticationTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    /// <summary>
    /// Populated from IMapTestResultsData.ResponseTimeMSecAuthentication
    /// </summary>
    public int? AuthenticationTimeMSec
    {
      get
      {
        return _authenticationTimeMSec;
      }
      set
      {
        // Stored as given. GetMetricValue and AggregateMeasurement read this field for the
        // TestTimeDownloadMSec metric type.
        _authenticationTimeMSec = value;
      }
    }

    /// <summary>
    /// Fourth binary slot and the Auth sub-key. Reported under TestTimeDownloadMSec and returned by
    /// timingauth. Randomize fills it in the same stage as wait and response time, so an
    /// authentication error still has a value here.
    /// </summary>
    private int? _authenticationTimeMSec;

    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.LogoutTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    /// <summary>
    /// Populated from IMapTestResultsData.ResponseTimeMSecLogOut
    /// </summary>
    public int? LogoutTimeMSec
    {
      get
      {
        return _logoutTimeMSec;
      }
      set
      {
        _logoutTimeMSec = value;
      }
    }
    /// <summary>
    /// Fifth binary slot and the Logout sub-key. Reported as TestTimeLogout and returned by
    /// timinglogout. Randomize sets it only when the error code is not an authentication error,
    /// while Update copies it whenever the connection succeeded.
    /// </summary>
    private int? _logoutTimeMSec;

    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.SearchTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    /// <summary>
    /// Populated from IMapTestResultsData.ResponseTimeMSecSearch
    /// </summary>
    public int? SearchTimeMSec
    {
      get
      {
        return _searchTimeMSec;
      }
      set
      {
        _searchTimeMSec = value;
      }
    }
    /// <summary>
    /// Eighth binary slot, after list and fetch, and the Search sub-key. Reported as TestTimeSearch
    /// and returned by timingsearch. Randomize leaves it untouched for a command error.
    /// </summary>
    private int? _searchTimeMSec;

    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.ListTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    /// <summary>
    /// Populated from IMapTestResultsData.ResponseTimeMSecList
    /// </summary>
    public int? ListTimeMSec
    {
      get
      {
        return _listTimeMSec;
      }
      set
      {
        _listTimeMSec = value;
      }
    }
    /// <summary>
    /// Sixth binary slot and the List sub-key. Reported as TestTimeList and returned by timinglist.
    /// It belongs to the same last Randomize stage as search and fetch.
    /// </summary>
    private int? _listTimeMSec;

    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.FetchTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    /// <summary>
    /// Populated from IMapTestResultsData.ResponseTimeMSecLoad
    /// </summary>
    public int? FetchTimeMSec
    {
      get
      {
        return _fetchTimeMSec;
      }
      set
      {
        _fetchTimeMSec = value;
      }
    }
    /// <summary>
    /// Seventh binary slot. In JSON and XML it is stored under the Load sub-key, not Fetch, and
    /// Update takes it from ResponseTimeMSecLoad. Reported as TestTimeFetch and returned by
    /// timingfetch.
    /// </summary>
    private int? _fetchTimeMSec;

    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.SendTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    /// <summary>
    /// Populated from IMapTestResultsData.ResponseTimeMSecSend
    /// </summary>
    public int? SendTimeMSec
    {
      get
      {
        return _sendTimeMSec;
      }
      set
      {
        _sendTimeMSec = value;
      }
    }
    /// <summary>
    /// Ninth binary slot and the Send sub-key. Reported as TestTimeSendUpload and returned by
    /// timingsend. Randomize fills it together with logout and message size.
    /// </summary>
    private int? _sendTimeMSec;

    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.MessageSize"]/*' />
    //-----------------------------------------------------------------------
    /// <summary>
    /// Populated from IMapTestResultsData.ByteLengthSend
    /// </summary>
    public int? MessageSize
    {
      get
      {
        return _messageSize;
      }
      set
      {
        _messageSize = value;
      }
    }
    /// <summary>
    /// Tenth binary slot. In JSON and XML it is the Msg entry of the byte-counter group, not a
    /// timing. IMapSize, ByteCounterDownload, ApplicationMessageSizeDownload and
    /// ApplicationTimeDownloadKBitsPerSec all report it, and the bytereceive macro returns it.
    /// </summary>
    private int? _messageSize;

    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.ResponseTimeMSec"]/*' />
    //-----------------------------------------------------------------------
    public int? ResponseTimeMSec
    {
      get
      {
        return _responseTimeMSec;
      }
      set
      {
        _responseTimeMSec = value;
      }
    }
    /// <summary>
    /// Eleventh and last binary slot and the Response sub-key. Reported as TestTimeTransaction and
    /// returned by timingresponse. It appears fifth in the monitor table, between the
    /// authentication and logout columns.
    /// </summary>
    private int? _responseTimeMSec;
    #endregion

    #region Serialization - Version Specific
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.WriteNoEndOfRecord(BinaryWriter)"]/*' />
    //-----------------------------------------------------------------------
    public override void WriteNoEndOfRecord(BinaryWriter writer)
    {
      // The base part must come first because ReadNoEndOfRecord calls base.ReadNoEndOfRecord
      // before it reads the IMAP version byte. Both sides therefore walk the stream in the same
      // sequence.
      base.WriteNoEndOfRecord(writer);
      // Writes the IMAP version byte after the base record, so a reader always meets the base
      // fields first and then this byte.
      writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionImap,
        CurrentVersionValueIMap));
      // The binary layout is positional: list, fetch, search here differ from the JSON and XML
      // order. ReadNoEndOfRecord must read the same fields in exactly this order, so any change
      // here has to be mirrored there and usually needs a version bump.
      BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
      // Connect fills the second nullable slot, matching the second ReadNullable call. Swapping
      // any two writes here without swapping the reads silently exchanges the two values on
      // reading.
      BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _waitTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _authenticationTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _logoutTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _listTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _fetchTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _searchTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _sendTimeMSec);
      // Message size travels in the same run of nullable slots as the timings, unlike JSON and XML
      // where it sits in a separate byte-counter group.
      BinaryFileUtility.WriteNullable(writer, _messageSize);
      // Response time is the last value before the end marker. A new field has to be inserted
      // before WriteEndOfRecord here and at the matching position in ReadNoEndOfRecord.
      BinaryFileUtility.WriteNullable(writer, _responseTimeMSec);

      // Closes the record. ReadNoEndOfRecord consumes this marker with ReadEndOfRecord right after
      // reading the eleventh value.
      BinaryFileUtility.WriteEndOfRecord(writer);
    }
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.ReadNoEndOfRecord(BinaryReader)"]/*' />
    //-----------------------------------------------------------------------
    public override void ReadNoEndOfRecord(BinaryReader reader)
    {
      // Base fields are consumed first, mirroring base.WriteNoEndOfRecord being called before the
      // IMAP version byte is written.
      base.ReadNoEndOfRecord(reader);
      // The version byte is assigned straight to the field, bypassing the validating VersionImap
      // setter used by Randomize.
      _versionImap = reader.ReadByte();
      // Same order as WriteNoEndOfRecord: dns, connect, wait, auth, logout, list, fetch, search,
      // send, message size, response.
      BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
      // Each out argument writes straight into the backing field, so no property setter runs while
      // reading and the values are kept exactly as read.
      BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _waitTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _authenticationTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _logoutTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _listTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _fetchTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _searchTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _sendTimeMSec);
      // Message size is the tenth slot, read between send and response, at the position where it
      // was written.
      BinaryFileUtility.ReadNullable(reader, out _messageSize);
      BinaryFileUtility.ReadNullable(reader, out _responseTimeMSec);

      // Each record ends with a marker, so a reader that takes fewer or more fields than were
      // written stops at the wrong place here.
      BinaryFileUtility.ReadEndOfRecord(reader);
    }
    #endregion

    #region Serialization - Json
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.JsonVersion"]/*' />
    //-----------------------------------------------------------------------
    public override byte JsonVersion
    {
      // The JSON version always reports the current IMAP version, whatever the stored version byte
      // holds.
      get { return CurrentVersionValueIMap; }
    }
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.Write(IDictionary{string, JsonObject})"]/*' />
    //-----------------------------------------------------------------------
    public override void Write(IDictionary<string, JsonObject> dictionary)
    {
      // Base entries go into the same top-level dictionary first. This method only adds the two
      // nested groups named by JsonKeyTimings and JsonKeyByteCounters.
      base.Write(dictionary);

      IDictionary<string, JsonObject> tempDictionary;
      JsonSerializationBuilder builder;

      // All timings share one nested timings dictionary and the size goes into a separate
      // byte-counter dictionary; Read expects the same split and the same sub-keys.
      tempDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
      // The builder writes into tempDictionary, the nested dictionary returned for JsonKeyTimings,
      // so the timing entries land under that key and not at the top level.
      builder = new JsonSerializationBuilder(tempDictionary);
      // Connect, Dns and Wait use literal keys, while the other timings use the private constants.
      // Read must use identical spellings; fetch time, for example, is stored under Load, not
      // Fetch.
      builder.AddEntry("Connect", _connectTimeMSec).
      AddEntry("Dns", _dnsTimeMSec).
      AddEntry("Wait", _waitTimeMSec).
      AddEntry(JsonSubKeyAuthenticationTimeMSec, _authenticationTimeMSec).
      AddEntry(JsonSubKeyLogoutTimeMSec, _logoutTimeMSec).
      AddEntry(JsonSubKeySearchTimeMSec, _searchTimeMSec).
      AddEntry(JsonSubKeyListTimeMSec, _listTimeMSec).
      AddEntry(JsonSubKeyFetchTimeMSec, _fetchTimeMSec).
      AddEntry(JsonSubKeySendTimeMSec, _sendTimeMSec).
      AddEntry(JsonSubKeyResponseTimeMSec, _responseTimeMSec);

      // A second nested dictionary is fetched for the byte counters and the builder is replaced,
      // so the size entry cannot end up among the timings.
      tempDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
      builder = new JsonSerializationBuilder(tempDictionary);
      // Message size is the only byte counter this class writes.
      builder.AddEntry(JsonSubKeyMessageSize, _messageSize);
    }
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.Read(IDictionary{string, JsonObject})"]/*' />
    //-----------------------------------------------------------------------
    public override void Read(IDictionary<string, JsonObject> dictionary)
    {
      // Base fields are read from the same top-level dictionary before the two nested groups.
      base.Read(dictionary);

      IDictionary<string, JsonObject> tempDictionary;
      JsonDeserializer deserializer;

      // A key that is missing comes back as null, so old or partial JSON leaves those timings
      // unset.
      tempDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
      // A fresh deserializer wraps only the timings group, so all ten timing reads below look up
      // keys inside that group.
      deserializer = new JsonDeserializer(tempDictionary);

      // Every timing is assigned here, so reading into a reused object replaces its old values
      // instead of merging with them. Read(XmlNode) differs: it keeps values whose nodes are
      // absent.
      _connectTimeMSec = deserializer.GetIntNullable("Connect");
      _dnsTimeMSec = deserializer.GetIntNullable("Dns");
      _waitTimeMSec = deserializer.GetIntNullable("Wait");
      _authenticationTimeMSec = deserializer.GetIntNullable(JsonSubKeyAuthenticationTimeMSec);
      _logoutTimeMSec = deserializer.GetIntNullable(JsonSubKeyLogoutTimeMSec);
      _searchTimeMSec = deserializer.GetIntNullable(JsonSubKeySearchTimeMSec);
      _listTimeMSec = deserializer.GetIntNullable(JsonSubKeyListTimeMSec);
      // Fetch time is read from the Load key, the same key Write used for it.
      _fetchTimeMSec = deserializer.GetIntNullable(JsonSubKeyFetchTimeMSec);
      _sendTimeMSec = deserializer.GetIntNullable(JsonSubKeySendTimeMSec);
      _responseTimeMSec = deserializer.GetIntNullable(JsonSubKeyResponseTimeMSec);

      // Message size is looked up in the byte-counter group. A size written among the timings
      // under Msg would not be found here.
      tempDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
      deserializer = new JsonDeserializer(tempDictionary);
      _messageSize = deserializer.GetIntNullable(JsonSubKeyMessageSize);
    }
    #endregion

    #region Serialization - Xml
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.Write(XmlNode, XmlDocument)"]/*' />
    //-----------------------------------------------------------------------
    public override void Write(XmlNode parent, XmlDocument document)
    {
      // Base nodes are written under parent first, and the IMAP groups follow as further children
      // of the same parent.
      base.Write(parent, document);

      // The timings node is created even when every timing is null, while the byte-counter node is
      // created only when a size exists.
      XmlNode xmlTemp = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);

      // Timings
      if (_connectTimeMSec.HasValue)
      {
        // Each timing child is written only when it has a value. A null timing therefore leaves no
        // element, and Read(XmlNode) then keeps whatever value the reading object already had for
        // it.
        XmlUtility.GetXmlNodeForWritingValue(xmlTemp, document, "Connect", _connectTimeMSec.Value);
      }
      if (_dnsTimeMSec.HasValue)
      {
        XmlUtility.GetXmlNodeForWritingValue(xmlTemp, document, "Dns", _dnsTimeMSec.Value);
      }
      if (_waitTimeMSec.HasValue)
      {
        XmlUtility.GetXmlNodeForWritingValue(xmlTemp, document, "Wait", _waitTimeMSec.Value);
      }
      if (_authenticationTimeMSec.HasValue)
      {
        XmlUtility.GetXmlNodeForWritingValue(xmlTemp, document, JsonSubKeyAuthenticationTimeMSec, _authenticationTimeMSec.Value);
      }
      if (_logoutTimeMSec.HasValue)
      {
        XmlUtility.GetXmlNodeForWritingValue(xmlTemp, document, JsonSubKeyLogoutTimeMSec, _logoutTimeMSec.Value);
      }
      if (_searchTimeMSec.HasValue)
      {
        XmlUtility.GetXmlNodeForWritingValue(xmlTemp, document, JsonSubKeySearchTimeMSec, _searchTimeMSec.Value);
      }
      if (_listTimeMSec.HasValue)
      {
        XmlUtility.GetXmlNodeForWritingValue(xmlTemp, document, JsonSubKeyListTimeMSec, _listTimeMSec.Value);
      }
      if (_fetchTimeMSec.HasValue)
      {
        // Fetch time uses the Load element name, the same sub-key the JSON form uses.
        XmlUtility.GetXmlNodeForWritingValue(xmlTemp, document, JsonSubKeyFetchTimeMSec, _fetchTimeMSec.Value);
      }
      if (_sendTimeMSec.HasValue)
      {
        XmlUtility.GetXmlNodeForWritingValue(xmlTemp, document, JsonSubKeySendTimeMSec, _sendTimeMSec.Value);
      }
      if (_responseTimeMSec.HasValue)
      {
        // Response is the last timing child. The element order is connect, dns, wait, auth,
        // logout, search, list, fetch, send, response, the same order as the JSON builder.
        XmlUtility.GetXmlNodeForWritingValue(xmlTemp, document, JsonSubKeyResponseTimeMSec, _responseTimeMSec.Value);
      }

      // Byte Count
      if (_messageSize.HasValue)
      {
        // xmlTemp is reused for the byte-counter node; the reference to the timings node is not
        // needed after this point.
        xmlTemp = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyByteCounters);
        // Message size is the only child written under the byte-counter node.
        XmlUtility.GetXmlNodeForWritingValue(xmlTemp, document, JsonSubKeyMessageSize, _messageSize.Value);
      }
    }
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.Read(XmlNode)"]/*' />
    //-----------------------------------------------------------------------
    public override void Read(XmlNode parent)
    {
      // Base values are read from parent before the IMAP groups.
      base.Read(parent);

      // xmlTemp holds each child element in turn, while xmlTemp2 holds the current group node:
      // first the timings group, then the byte counters.
      XmlNode xmlTemp;
      // A missing timings or byte-counter node, or a missing child, leaves the current field value
      // untouched instead of setting it to null.
      XmlNode xmlTemp2 = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
      // When the timings group is missing, all ten timing reads are skipped together and those
      // fields keep their values.
      if (xmlTemp2 != null)
      {
        // Timings
        xmlTemp = XmlUtility.GetXmlNodeForReading(xmlTemp2, "Connect");
        // Each child is looked up by the same name Write(XmlNode, XmlDocument) used, and only a
        // node that was found is converted.
        if (xmlTemp != null)
        {
          _connectTimeMSec = XmlUtility.GetXmlNodeInt(xmlTemp);
        }
        xmlTemp = XmlUtility.GetXmlNodeForReading(xmlTemp2, "Dns");
        if (xmlTemp != null)
        {
          _dnsTimeMSec = XmlUtility.GetXmlNodeInt(xmlTemp);
        }
        xmlTemp = XmlUtility.GetXmlNodeForReading(xmlTemp2, "Wait");
        if (xmlTemp != null)
        {
          _waitTimeMSec = XmlUtility.GetXmlNodeInt(xmlTemp);
        }
        xmlTemp = XmlUtility.GetXmlNodeForReading(xmlTemp2, JsonSubKeyAuthenticationTimeMSec);
        if (xmlTemp != null)
        {
          _authenticationTimeMSec = XmlUtility.GetXmlNodeInt(xmlTemp);
        }
        xmlTemp = XmlUtility.GetXmlNodeForReading(xmlTemp2, JsonSubKeyLogoutTimeMSec);
        if (xmlTemp != null)
        {
          _logoutTimeMSec = XmlUtility.GetXmlNodeInt(xmlTemp);
        }
        xmlTemp = XmlUtility.GetXmlNodeForReading(xmlTemp2, JsonSubKeySearchTimeMSec);
        if (xmlTemp != null)
        {
          _searchTimeMSec = XmlUtility.GetXmlNodeInt(xmlTemp);
        }
        xmlTemp = XmlUtility.GetXmlNodeForReading(xmlTemp2, JsonSubKeyListTimeMSec);
        if (xmlTemp != null)
        {
          _listTimeMSec = XmlUtility.GetXmlNodeInt(xmlTemp);
        }
        xmlTemp = XmlUtility.GetXmlNodeForReading(xmlTemp2, JsonSubKeyFetchTimeMSec);
        if (xmlTemp != null)
        {
          // Fetch time is read from the Load element, matching the writer.
          _fetchTimeMSec = XmlUtility.GetXmlNodeInt(xmlTemp);
        }
        xmlTemp = XmlUtility.GetXmlNodeForReading(xmlTemp2, JsonSubKeySendTimeMSec);
        if (xmlTemp != null)
        {
          _sendTimeMSec = XmlUtility.GetXmlNodeInt(xmlTemp);
        }
        xmlTemp = XmlUtility.GetXmlNodeForReading(xmlTemp2, JsonSubKeyResponseTimeMSec);
        if (xmlTemp != null)
        {
          _responseTimeMSec = XmlUtility.GetXmlNodeInt(xmlTemp);
        }
      }

      // Byte Count
      xmlTemp2 = XmlUtility.GetXmlNodeForReading(parent, JsonKeyByteCounters);
      // The byte-counter group is looked up directly under parent, not under the timings node,
      // because that is where Write placed it.
      if (xmlTemp2 != null)
      {
        xmlTemp = XmlUtility.GetXmlNodeForReading(xmlTemp2, JsonSubKeyMessageSize);
        if (xmlTemp != null)
        {
          _messageSize = XmlUtility.GetXmlNodeInt(xmlTemp);
        }
      }
    }
    #endregion

    #region Interface - IEquatable
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.Equals(BaseSyntheticNodeRawData)"]/*' />
    //-----------------------------------------------------------------------
    public override bool Equals(BaseSyntheticNodeRawData other)
    {
      // The cast hands matching objects to the typed overload, so both entry points share one
      // field-by-field comparison.
      SyntheticNodeIMapRawData castOther = other as SyntheticNodeIMapRawData;
      // Any object that is not this type, including null, is never equal.
      return castOther != null && Equals(castOther);
    }
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.Equals(SyntheticNodeIMapRawData)"]/*' />
    //-----------------------------------------------------------------------
    public bool Equals(SyntheticNodeIMapRawData other)
    {
      // The IMAP version byte is compared only when at least one side came from binary data,
      // because JSON and XML do not carry it for this level and a parsed object keeps its default.
      bool isCompComplete = IsReadFromBinary || other.IsReadFromBinary;
      // Message size is part of this comparison, so two objects that differ only in size count
      // as different.
      bool equals =
        base.Equals(other) &&
        (!isCompComplete || _versionImap.Equals(other._versionImap)) &&
        ObjectUtility.Equals(_dnsTimeMSec, other._dnsTimeMSec) &&
        ObjectUtility.Equals(_connectTimeMSec, other._connectTimeMSec) &&
        ObjectUtility.Equals(_waitTimeMSec, other._waitTimeMSec) &&
        ObjectUtility.Equals(_authenticationTimeMSec, other._authenticationTimeMSec) &&
        ObjectUtility.Equals(_logoutTimeMSec, other._logoutTimeMSec) &&
        ObjectUtility.Equals(_searchTimeMSec, other._searchTimeMSec) &&
        ObjectUtility.Equals(_listTimeMSec, other._listTimeMSec) &&
        ObjectUtility.Equals(_fetchTimeMSec, other._fetchTimeMSec) &&
        ObjectUtility.Equals(_sendTimeMSec, other._sendTimeMSec) &&
        ObjectUtility.Equals(_messageSize, other._messageSize) &&
        ObjectUtility.Equals(_responseTimeMSec, other._responseTimeMSec);

      // base.Equals is the first term, so two objects with identical IMAP fields still differ if
      // their base data differs. The terms are joined with &&, so the first mismatch ends the
      // comparison.
      return equals;
    }
    #endregion

    #region Interface - IRandomize
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeDnsTimeMSecKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeDnsTimeMSecKey = "SyntheticNodeIMapRawData.DnsTimeMSec";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(
      RandomizeDnsTimeMSecKey, 0x01, 0x3E8);
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeErrorCodeKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeErrorCodeKey = "SyntheticNodeIMapRawData.ErrorCode";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeErrorCode
      = new RandomizeParameter(RandomizeErrorCodeKey,
        0x00,
        0x00,
        0x3A,
        0xFF);
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeHostKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeHostKey = "SyntheticNodeIMapRawData.Host";
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeConnectTimeMSecKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeConnectTimeMSecKey = "SyntheticNodeIMapRawData.ConnectTime";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeConnectTimeMSec =
      new RandomizeParameter(RandomizeConnectTimeMSecKey, 0x01, 0x3E8);
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeWaitTimeMSecKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeWaitTimeMSecKey = "SyntheticNodeIMapRawData.WaitTime";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeWaitTimeMSec =
      new RandomizeParameter(RandomizeWaitTimeMSecKey, 0x01, 0x3E8);
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeAuthenticationTimeMSecKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeAuthenticationTimeMSecKey = "SyntheticNodeIMapRawData.AuthenticationTime";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeAuthenticationTimeMSec =
      new RandomizeParameter(RandomizeAuthenticationTimeMSecKey, 0x01, 0x3E8);
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeLogoutTimeMSecKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeLogoutTimeMSecKey = "SyntheticNodeIMapRawData.LogoutTime";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeLogoutTimeMSec =
      new RandomizeParameter(RandomizeLogoutTimeMSecKey, 0x01, 0x3E8);
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeSearchTimeMSecKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeSearchTimeMSecKey = "SyntheticNodeIMapRawData.SearchTime";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeSearchTimeMSec =
      new RandomizeParameter(RandomizeSearchTimeMSecKey, 0x01, 0x3E8);
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeListTimeMSecKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeListTimeMSecKey = "SyntheticNodeIMapRawData.ListTime";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeListTimeMSec =
      new RandomizeParameter(RandomizeListTimeMSecKey, 0x01, 0x3E8);
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeFetchTimeMSecKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeFetchTimeMSecKey = "SyntheticNodeIMapRawData.FetchTime";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeFetchTimeMSec =
      new RandomizeParameter(RandomizeFetchTimeMSecKey, 0x01, 0x3E8);
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeMessageSizeKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeMessageSizeKey = "SyntheticNodeIMapRawData.MessageSize";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeMessageSize =
      new RandomizeParameter(RandomizeMessageSizeKey, 0x01, 0x3E8);
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeSendTimeMSecKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeSendTimeMSecKey = "SyntheticNodeIMapRawData.SendTime";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeSendTimeMSec =
      new RandomizeParameter(RandomizeSendTimeMSecKey, 0x01, 0x3E8);
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeSpanMSecKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeSpanMSecKey = "SyntheticNodeIMapRawData.SpanMSec";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeSpanMSec =
      new RandomizeParameter(RandomizeSpanMSecKey, 0x01, 0x7D0);
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RandomizeResponseTimeMSecKey"]/*' />
    //-----------------------------------------------------------------------
    public const string RandomizeResponseTimeMSecKey = "SyntheticNodeIMapRawData.ResponseTime";
    //-----------------------------------------------------------------------
    private static readonly RandomizeParameter RandomizeResponseTimeMSec =
      new RandomizeParameter(RandomizeResponseTimeMSecKey, 0x01, 0x7D0);
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.Randomize(IDictionary{string, RandomizeParameter})"]/*' />
    //-----------------------------------------------------------------------
    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // Base fields are randomized first with the same dictionary. Each call below pairs that
      // dictionary with one of the static RandomizeParameter fields, each built with its matching
      // Randomize...Key constant.
      base.Randomize(parameters);
      // Goes through the validating setter, so an out-of-range random version is rejected the same
      // way as on reading.
      VersionImap = RandomizeUtility.RandomByte(parameters, RandomizeVersionImap);
      // The random value is drawn from the RandomizeErrorCode parameter and only steers which
      // fields get values; it is not stored.
      AvailableIMapErrorCode errorCode =
        (AvailableIMapErrorCode) RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);
      // DNS time is drawn before the error code is tested, so even a sample with a DNS error
      // carries a DNS timing.
      _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);

      // Fields are filled in stages that follow the test flow: a DNS error leaves everything after
      // DNS null, a connection error stops after connect, an authentication error stops before
      // send, logout and size, and a command error leaves search, fetch and list null. Clear is
      // not called here, so fields skipped by the error stage keep their previous values.
      if (!IMapData.IsErrorDns(errorCode))
      {
        // Reached only when the code is not a DNS error. Connect time is drawn even for a
        // connection error, because the connection check comes after this assignment. For a code
        // that IsErrorConnection accepts but IsErrorDns rejects, only DNS and connect get new
        // values.
        _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
        if (!IMapData.IsErrorConnection(errorCode))
        {
          // Wait, authentication and response times are drawn together once the connection stage
          // passes, so a sample with an authentication error still has all three.
          _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
          _authenticationTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeAuthenticationTimeMSec);
          _responseTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeResponseTimeMSec);

          if (!IMapData.IsErrorAuthentication(errorCode))
          {
            // Send, logout and size need a code that is not an authentication error. A command
            // error still receives them, because the command check comes after this stage.
            _sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
            _logoutTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLogoutTimeMSec);
            _messageSize = RandomizeUtility.RandomInt(parameters, RandomizeMessageSize);

            if (!IMapData.IsErrorCommand(errorCode))
            {
              // Only when none of the four error checks holds do search, fetch and list receive
              // values, so a complete sample with all eleven fields needs a code that IMapData
              // treats as no error at all.
              _searchTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSearchTimeMSec);
              _fetchTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeFetchTimeMSec);
              _listTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeListTimeMSec);
            }
          }
        }
      }
    }
    #endregion

    #region Interface - IClear
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.Clear()"]/*' />
    //-----------------------------------------------------------------------
    public override void Clear()
    {
      // Base state is cleared first. The eleven fields below then become null, which the XML
      // writer turns into absent elements, the monitor into blank cells and the macros into empty
      // strings.
      base.Clear();
      // The version byte is not reset here, only the measured values.
      _dnsTimeMSec = null;
      _connectTimeMSec = null;
      _waitTimeMSec = null;
      _authenticationTimeMSec = null;
      _logoutTimeMSec = null;
      _searchTimeMSec = null;
      _listTimeMSec = null;
      _fetchTimeMSec = null;
      _sendTimeMSec = null;
      _messageSize = null;
      _responseTimeMSec = null;
    }
    #endregion

    #region Interface - IDataObjectUpdate
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.Update(PrimaryBaseSyntheticNodeTestResultsData, bool)"]/*' />
    //-----------------------------------------------------------------------
    public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
    {
      // Data of any other result type is ignored completely, including the base update.
      SyntheticNodeIMapTestResultsData iMapData = data as SyntheticNodeIMapTestResultsData;
      if (iMapData == null) { return; }

      // The base receives the already cast object. useTransactionValue is passed only to the base;
      // the IMAP fields below do not use it.
      base.Update(iMapData, useTransactionValue);
      // DNS time is always copied; later stages are copied only when the earlier stage did not
      // fail, so after a DNS failure the other fields keep what they held before.
      _dnsTimeMSec = iMapData.ResponseTimeMSecDns;
      if (!iMapData.HasDnsFailure)
      {
        // For a result with HasDnsFailure false and HasConnectionFailure true, DNS and connect are
        // copied, and the nine later fields keep their previous values.
        _connectTimeMSec = iMapData.ResponseTimeMSecConnect;
        // Update has two gates, DNS and connection, while Randomize has four. An authentication or
        // command failure in the result data is therefore reflected only by the source values
        // themselves.
        if (!iMapData.HasConnectionFailure)
        {
          // Past a successful connection every remaining stage is copied at once, without checks
          // for authentication or command failures, so source nulls come through as nulls.
          _waitTimeMSec = iMapData.ResponseTimeMSecWait;
          _authenticationTimeMSec = iMapData.ResponseTimeMSecAuthentication;
          _responseTimeMSec = iMapData.ResponseTimeMSecResponse;
          _logoutTimeMSec = iMapData.ResponseTimeMSecLogOut;
          // Fetch time comes from ResponseTimeMSecLoad, the same Load naming used for the JSON and
          // XML key.
          _fetchTimeMSec = iMapData.ResponseTimeMSecLoad;
          _listTimeMSec = iMapData.ResponseTimeMSecList;
          _searchTimeMSec = iMapData.ResponseTimeMSecSearch;
          _sendTimeMSec = iMapData.ResponseTimeMSecSend;
          // The size is taken from ByteLengthSend. The macros expose it as bytereceive, and the
          // metrics report it as download byte counters.
          _messageSize = iMapData.ByteLengthSend;
        }
      }
    }
    #endregion

    #region Monitor
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.GetMonitorHeaderAdditional(MonitorFormat)"]/*' />
    //-----------------------------------------------------------------------
    protected override string GetMonitorHeaderAdditional(MonitorFormat format)
    {
      // A new writer is created on each call. The base header cells are appended first, so the
      // IMAP columns follow the base columns.
      HtmlWriter htmlWriter = new HtmlWriter();
      htmlWriter.Append(base.GetMonitorHeaderAdditional(format));

      // Header cells must stay in the same order as the content cells in
      // GetMonitorContentAdditional.
      htmlWriter.
      Th("DNS<br/>Time").
      Th("Connect<br/>Time").
      Th("Wait<br/>Time").
      Th("Authenticaion<br/>Time").
      Th("Response<br/>Time").
      Th("Logout<br/>Time").
      Th("Search<br/>Time").
      Th("List<br/>Time").
      Th("Fetch<br/>Time").
      Th("Send<br/>Time").
      Th("Message<br/>Size");

      // Eleven header cells are produced here. The count must equal the eleven Td calls in
      // GetMonitorContentAdditional, or every column after the difference shifts.
      return htmlWriter.ToString();
    }
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.GetMonitorContentAdditional(MonitorFormat)"]/*' />
    //-----------------------------------------------------------------------
    protected override string GetMonitorContentAdditional(MonitorFormat format)
    {
      HtmlWriter htmlWriter = new HtmlWriter();
      // Base cells come first, mirroring the header, so each value lines up under the header built
      // in GetMonitorHeaderAdditional.
      htmlWriter.Append(base.GetMonitorContentAdditional(format));

      // Null values become a non-breaking space so the table cell keeps its shape; numbers use
      // group separators in invariant culture, so 12345 shows as 12,345.
      htmlWriter.
      Td(_dnsTimeMSec != null ? _dnsTimeMSec.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
      Td(_connectTimeMSec != null ? _connectTimeMSec.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
      Td(_waitTimeMSec != null ? _waitTimeMSec.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
      Td(_authenticationTimeMSec != null ? _authenticationTimeMSec.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
      Td(_responseTimeMSec != null ? _responseTimeMSec.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
      Td(_logoutTimeMSec != null ? _logoutTimeMSec.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
      Td(_searchTimeMSec != null ? _searchTimeMSec.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
      Td(_listTimeMSec != null ? _listTimeMSec.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
      Td(_fetchTimeMSec != null ? _fetchTimeMSec.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
      Td(_sendTimeMSec != null ? _sendTimeMSec.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;").
      Td(_messageSize != null ? _messageSize.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;");

      return htmlWriter.ToString();
    }
    #endregion

    #region Delegators
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.RegisteredMetrics"]/*' />
    //-----------------------------------------------------------------------
    public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
    {
      // One metric type is registered per field. TestTimeDownloadMSec stands for the
      // authentication time and TestTimeTransaction for the response time, as GetMetricValue
      // resolves them.
      get
      {
        // IMapSize, ApplicationMessageSizeDownload and ApplicationTimeDownloadKBitsPerSec are
        // answered by GetMetricValue and AggregateMeasurement but are not registered here.
        List<AvailablePartitionTestReportMetricType> metrics = new List<AvailablePartitionTestReportMetricType>();
        metrics.Add(AvailablePartitionTestReportMetricType.TestTimeDownloadMSec);
        metrics.Add(AvailablePartitionTestReportMetricType.TestTimeConnect);
        metrics.Add(AvailablePartitionTestReportMetricType.TestTimeDns);
        metrics.Add(AvailablePartitionTestReportMetricType.ByteCounterDownload);
        metrics.Add(AvailablePartitionTestReportMetricType.TestTimeList);
        metrics.Add(AvailablePartitionTestReportMetricType.TestTimeLogout);
        metrics.Add(AvailablePartitionTestReportMetricType.TestTimeFetch);
        metrics.Add(AvailablePartitionTestReportMetricType.TestTimeSearch);
        metrics.Add(AvailablePartitionTestReportMetricType.TestTimeSendUpload);
        metrics.Add(AvailablePartitionTestReportMetricType.TestTimeTransaction);
        metrics.Add(AvailablePartitionTestReportMetricType.TestTimeWait);
        // Own metrics come first, then the base list; RegisteredMetrics builds a new list on every
        // call.
        metrics.AddRange(base.RegisteredMetrics);
        // Because the list is built fresh on each call, a caller that modifies it does not affect
        // later calls or the base list.
        return metrics;
      }
    }
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.GetMetricValue(AvailablePartitionTestReportMetricType, ReportAggregationHelperData)"]/*' />
    //-----------------------------------------------------------------------
    public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
      // Starts as null. Every IMAP case assigns a field that may itself be null, so a missing
      // measurement yields null rather than zero.
      double? value = null;
      // The int? fields convert implicitly to double?, and a null stays null. A connect time of
      // 250, for example, comes back as 250.0.
      switch (metricType)
      {
        // The download-time metric reports the authentication time, and the same pairing is used
        // in AggregateMeasurement; keep the two switches in step.
        case AvailablePartitionTestReportMetricType.TestTimeDownloadMSec:
          value = _authenticationTimeMSec; break;
        case AvailablePartitionTestReportMetricType.TestTimeConnect:
          value = _connectTimeMSec; break;
        case AvailablePartitionTestReportMetricType.TestTimeDns:
          value = _dnsTimeMSec; break;
        // Four metric kinds all report the raw message size; the KBits-per-second metric gets
        // bytes, not a rate.
        case AvailablePartitionTestReportMetricType.IMapSize:
        case AvailablePartitionTestReportMetricType.ByteCounterDownload:
        case AvailablePartitionTestReportMetricType.ApplicationMessageSizeDownload:
        case AvailablePartitionTestReportMetricType.ApplicationTimeDownloadKBitsPerSec:
          // A message size of 4096 bytes comes back as 4096.0 for each of these four metric types.
          value = _messageSize; break;
        case AvailablePartitionTestReportMetricType.TestTimeList:
          value = _listTimeMSec; break;
        case AvailablePartitionTestReportMetricType.TestTimeLogout:
          value = _logoutTimeMSec; break;
        case AvailablePartitionTestReportMetricType.TestTimeFetch:
          value = _fetchTimeMSec; break;
        case AvailablePartitionTestReportMetricType.TestTimeSearch:
          value = _searchTimeMSec; break;
        case AvailablePartitionTestReportMetricType.TestTimeSendUpload:
          value = _sendTimeMSec; break;
        // The transaction metric maps to the response time.
        case AvailablePartitionTestReportMetricType.TestTimeTransaction:
          value = _responseTimeMSec; break;
        case AvailablePartitionTestReportMetricType.TestTimeWait:
          value = _waitTimeMSec; break;
        default:
          // Metric types this class does not map go to the base together with helperData. The IMAP
          // cases do not use helperData.
          value = base.GetMetricValue(metricType, helperData);
          break;
      }
      return value;
    }
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.AggregateMeasurement(HawkMeasurement, AvailablePartitionTestReportMetricType, ReportAggregationHelperData)"]/*' />
    //-----------------------------------------------------------------------
    public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
      // Each case passes the mapped field to the two-argument AggregateMeasurement overload and
      // returns its result. The field-to-metric pairing matches GetMetricValue case for case,
      // including authentication time for TestTimeDownloadMSec.
      bool valid;
      switch (metricType)
      {
        case AvailablePartitionTestReportMetricType.TestTimeDownloadMSec:
          valid = AggregateMeasurement(measurement, _authenticationTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.TestTimeConnect:
          valid = AggregateMeasurement(measurement, _connectTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.TestTimeDns:
          valid = AggregateMeasurement(measurement, _dnsTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.TestTimeWait:
          valid = AggregateMeasurement(measurement, _waitTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.TestTimeLogout:
          valid = AggregateMeasurement(measurement, _logoutTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.TestTimeSearch:
          valid = AggregateMeasurement(measurement, _searchTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.TestTimeList:
          valid = AggregateMeasurement(measurement, _listTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.TestTimeFetch:
          valid = AggregateMeasurement(measurement, _fetchTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.TestTimeSendUpload:
          valid = AggregateMeasurement(measurement, _sendTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.IMapSize:
        case AvailablePartitionTestReportMetricType.ByteCounterDownload:
        case AvailablePartitionTestReportMetricType.ApplicationMessageSizeDownload:
        case AvailablePartitionTestReportMetricType.ApplicationTimeDownloadKBitsPerSec:
          // The four size-related metric types share one aggregation of the raw byte count, so the
          // same samples enter each of them.
          valid = AggregateMeasurement(measurement, _messageSize);
          break;
        case AvailablePartitionTestReportMetricType.TestTimeTransaction:
          valid = AggregateMeasurement(measurement, _responseTimeMSec);
          break;
        default:
          // Only unmapped metric types reach the base, and helperData is used only there.
          valid = base.AggregateMeasurement(measurement, metricType, helperData);
          break;
      }
      return valid;
    }
    //-----------------------------------------------------------------------
    /// <include file='SummaryDocumentation.xml' path='doc/member[@name="SyntheticNodeIMapRawData.HandleMacros(string, string[], out string)"]/*' />
    //-----------------------------------------------------------------------
    public override bool HandleMacros(string keyword, string[] parameters, out string result)
    {
      // result is set to null up front so the out parameter is assigned on every path, and a null
      // at the end means that no handler matched.
      result = null;
      // The keyword is lower-cased before matching, so macro names match regardless of case and
      // the base handler gets the lower-cased form.
      keyword = keyword.ToLowerInvariant();
      // The parameters array is ignored by every IMAP keyword and matters only when the keyword
      // falls through to the base. For example, ByteReceive and BYTERECEIVE both become
      // bytereceive and match the first case.
      switch (keyword)
      {
        case "bytereceive":
          // An unset value gives an empty string, not null, so the macro still counts as handled.
          // Values use the current culture here, unlike the invariant monitor cells.
          result = _messageSize.HasValue ? _messageSize.Value.ToString():string.Empty; break;
        // Timing keywords return the plain integer text without group separators, for example 1234
        // rather than the 1,234 shown in the monitor cell.
        case "timingdns":
          result = _dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString():string.Empty; break;
        case "timingconnect":
          result = _connectTimeMSec.HasValue ? _connectTimeMSec.Value.ToString():string.Empty; break;
        case "timingwait":
          result = _waitTimeMSec.HasValue ? _waitTimeMSec.Value.ToString():string.Empty; break;
        case "timingauth":
          result = _authenticationTimeMSec.HasValue ? _authenticationTimeMSec.Value.ToString():string.Empty; break;
        case "timingresponse":
          // The timingresponse macro returns the response time, which is the value reported as
          // TestTimeTransaction.
          result = _responseTimeMSec.HasValue ? _responseTimeMSec.Value.ToString():string.Empty; break;
        case "timinglogout":
          result = _logoutTimeMSec.HasValue ? _logoutTimeMSec.Value.ToString():string.Empty; break;
        case "timingsend":
          result = _sendTimeMSec.HasValue ? _sendTimeMSec.Value.ToString():string.Empty; break;
        case "timingsearch":
          result = _searchTimeMSec.HasValue ? _searchTimeMSec.Value.ToString():string.Empty; break;
        case "timinglist":
          result = _listTimeMSec.HasValue ? _listTimeMSec.Value.ToString():string.Empty; break;
        // The timingfetch macro reads the fetch field, which is stored under Load in JSON and XML.
        case "timingfetch":
          result = _fetchTimeMSec.HasValue ? _fetchTimeMSec.Value.ToString():string.Empty; break;
        default:
          // The base result decides the return value: anything non-null means the keyword was
          // handled.
          base.HandleMacros(keyword, parameters, out result); break;
      }
      // Returns false only when neither this class nor the base produced a result.
      return result != null;
    }
    #endregion
  }
}
