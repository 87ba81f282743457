using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
 [Serializable]
 [DataContract]
 public class SshData : BaseVersionedData, ICloneable, IDiagnosticData, IEquatable<SshData>, IJsonReaderWriter, IRandomize, ITextWriter {
  #region Constants

  /// <summary>
  ///   Current version value in JSon
  /// </summary>
  public const byte CurrentVersionValue = 3;

  /// <summary>
  ///   Class name in meta-data
  /// </summary>
  public const string ClassName = "SshData";

  /// <summary>
  ///   Address key in test meta-data
  /// </summary>
  public const string RandomizeAddressKey = "SshData.Address";

  /// <summary>
  ///   Authentication Time (msec) in test meta-data
  /// </summary>
  public const string RandomizeAuthTimeMSececKey = "SshData.AuthTimeMSecec";

  /// <summary>
  ///   Banner-Exchange Time (msec) in test meta-data
  /// </summary>
  public const string RandomizeBannerExchangeTimeMSecKey = "SshData.BannerExchangeTimeMSec";

  /// <summary>
  ///   Connect Time (msec) in test meta-data
  /// </summary>
  public const string RandomizeConnectTimeMSececKey = "SshData.ConnectTimeMSecec";

  /// <summary>
  ///   DNS Time (msec) in test meta-data
  /// </summary>
  public const string RandomizeDnsTimeMSececKey = "SshData.DnsTimeMSecec";

  /// <summary>
  ///   Host key in test meta-data
  /// </summary>
  public const string RandomizeHostKey = "SshData.Host";

  /// <summary>
  ///   Error Code key in test meta-data
  /// </summary>
  public const string RandomizeErrorCodeKey = "SshData.ErrorCode";

  /// <summary>
  ///   Execute Command result bytes in test meta-data
  /// </summary>
  public const string RandomizeExecCommandResultsBytesKey = "SshData.ExecCommandResultsBytes";

  /// <summary>
  ///   Execute Command Timing-Elapsed (msec) in test meta-data
  /// </summary>
  public const string RandomizeExecCommandTimeMSececKey = "SshData.ExecCommandTimeMSecec";

  /// <summary>
  ///   Key-Exchange Time (msec) in test meta-data
  /// </summary>
  public const string RandomizeKeyExchTimeMSececKey = "SshData.KeyExchTimeMSecec";

  /// <summary>
  ///   Port key in test meta-data
  /// </summary>
  public const string RandomizePortKey = "SshData.Port";

  /// <summary>
  ///   Return Code key in test meta-data
  /// </summary>
  public const string RandomizeReturnCodeKey = "SshData.ReturnCode";

  /// <summary>
  ///   Service-Request Time (msec) in test meta-data
  /// </summary>
  public const string RandomizeServiceRequestExchangeTimeMSecKey = "SshData.ServiceRequestExchangeTimeMSec";

  /// <summary>
  ///   Version key in test meta-data
  /// </summary>
  public const string RandomizeVersionKey = "SshData.Version";

  /// <summary>
  ///   Expected JSon size [ version 1 ].
  /// </summary>
  private const int JsonSizeV1 = 11;

  /// <summary>
  ///   Expected JSon size [ version 2 ].
  /// </summary>
  private const int JsonSizeV2 = 12;

  /// <summary>
  ///   Expected JSon size [ version 3 ].
  /// </summary>
  private const int JsonSizeV3 = 14;

  #endregion

  #region Member

  /// <summary>
  ///   Host Os remote address
  /// </summary>
  private IPAddress _address;

  /// <summary>
  ///   Total time to authenticate
  /// </summary>
  private int _authTimeMSec;

  /// <summary>
  ///   TCP Connect Time (msec)
  /// </summary>
  private int _connectTimeMSec;

  /// <summary>
  ///   Time Spent in Domain Name Resolution (msec)
  /// </summary>
  private int _dnsTimeMSec;

  /// <summary>
  ///   Return Code
  /// </summary>
  private AvailableSshErrorCode _errorCode;

  /// <summary>
  ///   Total number of result bytes in command execution
  /// </summary>
  private int _execCommandResultsBytes;

  /// <summary>
  ///   WWW host name parsed from URL
  /// </summary>
  private string _host;

  /// <summary>
  ///   Time (msec) following Connect until Authentication begins
  /// </summary>
  private int _keyExchTimeMSec;

  /// <summary>
  ///   WWW host port to which connection is made
  /// </summary>
  private ushort _port;

  /// <summary>
  ///   Reject code returned during connection or command execution
  /// </summary>
  private uint? _returnCode;

  /// <summary>
  ///   Time Spent in Command Execution on Remote Computer (may be null)
  /// </summary>
  private int? _execCommandTimeMSec;

  /// <summary>
  ///   Result bytes of the SSH command execution
  /// </summary>
  private string _execCommandResults;

  /// <summary>
  ///   Hash signature for identifying host
  /// </summary>
  private string _hostSignature;

  #endregion

  #region Properties

  /// <summary>
  ///   Time spent in authentication (milliseconds) normalized
  /// </summary>
  /// <value>The time spent in authentication (milliseconds) normalized</value>
  public int AuthenticationTimeMSecNormalized {
   get { return BaseWaterfallMetric.GetNormalizedMSec(_authTimeMSec); }
  }

  /// <summary>
  ///   Time spent in banner exchange (milliseconds) normalized
  /// </summary>
  /// <value>The time spent in banner exchange (milliseconds) normalized</value>
  public int BannerExchangeTimeMSecNormalized {
   get { return BaseWaterfallMetric.GetNormalizedMSec(BannerExchangeTimeMSec); }
  }

  /// <summary>
  ///   Time spent in connect (milliseconds) normalized
  /// </summary>
  /// <value>The time spent in connect (milliseconds) normalized</value>
  public int ConnectTimeMSecNormalized {
   get { return BaseWaterfallMetric.GetNormalizedMSec(_connectTimeMSec); }
  }

  /// <summary>
  ///   Time spent in domain name resolution (milliseconds) normalized
  /// </summary>
  /// <value>The time spent in domain name resolution (milliseconds) normalized</value>
  public int DnsTimeMSecNormalized {
   get { return BaseWaterfallMetric.GetNormalizedMSec(_dnsTimeMSec); }
  }

  /// <summary>
  ///   Time spent in executing command (milliseconds) normalized
  /// </summary>
  /// <value>The time spent in executing command (milliseconds) normalized</value>
  public int ExecCommandTimeMSecNormalized {
   get { return _execCommandTimeMSec.HasValue ? BaseWaterfallMetric.GetNormalizedMSec(_execCommandTimeMSec.Value) : 0; }
  }

  /// <summary>
  ///   Time spent in key-exchange (milliseconds) normalized
  /// </summary>
  /// <value>The time spent in key-exchange (milliseconds) normalized</value>
  public int KeyExchangeTimeMSecNormalized {
   get { return BaseWaterfallMetric.GetNormalizedMSec(_keyExchTimeMSec); }
  }

  /// <summary>
  ///   Error occurred during authentication?
  /// </summary>
  /// <value><c>true</c> if error occurred during authentication; otherwise, <c>false</c></value>
  public bool HasAuthenticationFailure {
   get { return IsErrorAuthentication(_errorCode); }
  }

  /// <summary>
  ///   Error occurred during TCP connect
  /// </summary>
  /// <value><c>true</c> if error occurred during TCP connect; otherwise, <c>false</c></value>
  public bool HasConnectionFailure {
   get { return IsErrorConnection(_errorCode); }
  }

  /// <summary>
  ///   Error occurred during hostname resolution?
  /// </summary>
  /// <value><c>true</c> if error occurred during hostname resolution; otherwise, <c>false</c></value>
  public bool HasDnsFailure {
   get { return IsErrorDns(_errorCode); }
  }

  /// <summary>
  ///   Error occurred during process of executing command on remote computer
  /// </summary>
  /// <value><c>true</c> if error occurred during process of executing command on remote computer; otherwise, <c>false</c></value>
  public bool HasExecCommandFailure {
   get { return IsErrorExecCommand(_errorCode); }
  }

  /// <summary>
  ///   Error occurred during process of Check Pattern in Webpage Content
  /// </summary>
  /// <value><c>true</c> if error occurred during process of Check Pattern in Webpage Content; otherwise, <c>false</c></value>
  public bool HasPageContentFailure {
   get { return IsErrorPageContent(_errorCode); }
  }

  /// <summary>
  ///   Host-Address [as string]
  /// </summary>
  /// <value>The host address [as string].</value>
  public string HostAddress {
   get {
    var s = new StringBuilder();
    if (_host != null) {
     if (_address != null && !_address.ToString().Equals(_host)) {
      s.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1} [{2}]", _host, _port, _address.ToString());
     } else {
      s.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}", _host, _port);
     }
    } else if (_address != null) {
     s.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}", _address, _port);
    }
    // Returns null rather than an empty string when neither host nor address is set, so callers
    // can substitute their own placeholder.
    return 0 < s.Length ? s.ToString() : null;
   }
  }

  /// <summary>
  ///   Hash signature for identifying host, in the form of host:port[/os-address]
  /// </summary>
  /// <value>The hash signature for identifying host, in the form of host:port[/os-address]</value>
  public string HostSignature {
   get { return _hostSignature; }
   set { _hostSignature = value; }
  }

  /// <summary>
  ///   Time spent in service-request exchange (milliseconds) normalized
  /// </summary>
  /// <value>The time spent in service-request exchange (milliseconds) normalized</value>
  public int ServiceRequestExchangeTimeMSecNormalized {
   get { return BaseWaterfallMetric.GetNormalizedMSec(ServiceRequestExchangeTimeMSec); }
  }

  /// <summary>
  ///   Host Os remote address
  /// </summary>
  [DataMember]
  public IPAddress Address {
   get { return _address; }
   set { _address = value; }
  }

  /// <summary>
  ///   Remote Host Os address as array of bytes [ length 4 is IPv4 or 16 for Ipv6 ]
  /// </summary>
  [DataMember]
  public byte[] AddressBytes {
   get { return Address?.GetAddressBytes(); }
   // The setter ignores its value so data-contract serializers that need a writable member can
   // still include the property; the address is restored from Address.
   set {
    /* we do not serialize this, but provides properties to make sure json2 */
   }
  }

  /// <summary>
  ///   Total time to authenticate
  /// </summary>
  [DataMember]
  public int AuthenticationTimeMSec {
   get { return _authTimeMSec; }
   set { _authTimeMSec = value; }
  }

  /// <summary>
  ///   Time (msec) following Authentication until reading of SSH banner exchange
  /// </summary>
  [DataMember]
  public int BannerExchangeTimeMSec { get; set; }

  /// <summary>
  ///   TCP Connect Time (msec)
  /// </summary>
  [DataMember]
  public int ConnectTimeMSec {
   get { return _connectTimeMSec; }
   set { _connectTimeMSec = value; }
  }

  /// <summary>
  ///   Time Spent in Domain Name Resolution (msec)
  /// </summary>
  [DataMember]
  public int DnsTimeMSec {
   get { return _dnsTimeMSec; }
   set { _dnsTimeMSec = value; }
  }

  /// <summary>
  ///   Error reported
  /// </summary>
  [DataMember]
  public AvailableSshErrorCode ErrorCode {
   get { return _errorCode; }
   // Undefined numeric values are stored as Unknown, so the setter never holds a code outside the
   // enum; Read assigns the field directly and bypasses this check.
   set { _errorCode = Enum.IsDefined(typeof(AvailableSshErrorCode), value) ? value : AvailableSshErrorCode.Unknown; }
  }

  /// <summary>
  ///   Total number of result bytes in command execution
  /// </summary>
  [DataMember]
  public int ExecCommandResultsBytes {
   get { return _execCommandResultsBytes; }
   set { _execCommandResultsBytes = value; }
  }

  /// <summary>
  ///   Time Spent in Command Execution on Remote Computer (may be null)
  /// </summary>
  [DataMember]
  public int? ExecCommandTimeMSec {
   get { return _execCommandTimeMSec; }
   set { _execCommandTimeMSec = value; }
  }

  /// <summary>
  ///   WWW host name parsed from URL
  /// </summary>
  [DataMember]
  public string Host {
   get { return _host; }
   set {
    ConfigParameter.SetMember(ref _host,
     value,
     (int)AvailableMaxLengthValues.WwwHost,
     RandomizeHostKey,
     ConfigParameter.SetMemberOptions.Force | ConfigParameter.SetMemberOptions.StrictSize);
   }
  }

  /// <summary>
  ///   Time (msec) following Connect until Authentication begins
  /// </summary>
  [DataMember]
  public int KeyExchangeTimeMSec {
   get { return _keyExchTimeMSec; }
   set { _keyExchTimeMSec = value; }
  }

  /// <summary>
  ///   SSH host port to which connection is made
  /// </summary>
  [DataMember]
  public ushort Port {
   get { return _port; }
   set { _port = value; }
  }

  /// <summary>
  ///   Reject code returned during connection or command execution
  /// </summary>
  [DataMember]
  public uint? ReturnCode {
   get { return _returnCode; }
   set { _returnCode = value; }
  }

  /// <summary>
  ///   Time (msec) following SSH banner exchange until service-request begins
  /// </summary>
  [DataMember]
  public int ServiceRequestExchangeTimeMSec { get; set; }

  /// <summary>
  ///   Version number of instance
  /// </summary>
  public override byte CurrentVersion => CurrentVersionValue;

  /// <summary>
  ///   Json size.
  /// </summary>
  public virtual int JsonSize {
   get {
    // Versions 0 and 1 share the version 1 layout, and any version above 2 uses the version 3
    // layout of 14 elements.
    switch (Version) {
    case 0:
    case 1:
     return JsonSizeV1;
    case 2:
     return JsonSizeV2;
    default:
     return JsonSizeV3;
    }
   }
  }

  /// <summary>
  ///   <para>Contains result bytes of the SSH command execution.</para>
  ///   <para>Excluded from XML Data-Contract mapping.</para>
  /// </summary>
  [IgnoreDataMember]
  public string ExecCommandResults {
   get { return _execCommandResults; }
   set { _execCommandResults = value; }
  }

  #endregion

  #region Constructor(s)

  /// <summary>
  ///   Default instance constructor
  /// </summary>
  public SshData() { }

  /// <summary>
  ///   <para>Instance constructor.</para>
  ///   <para>
  ///     The second argument, the connection-error, defaults to
  ///     <see cref="AvailableSshErrorCode.None"></see>
  ///     .
  ///   </para>
  /// </summary>
  /// <param name="address">Host operating-system remote address</param>
  /// <param name="errorCode">The error code reported for connection dispoistion</param>
  public SshData(IPAddress address, AvailableSshErrorCode errorCode = AvailableSshErrorCode.None) {
   _address = address;
   _errorCode = errorCode;
  }

  /// <summary>
  ///   Copy constructor
  /// </summary>
  /// <param name="copyFrom">Source instance of data</param>
  public SshData(SshData copyFrom)
    : base(copyFrom) {
   // A new IPAddress is built from the bytes so the copy does not share the source's address
   // object.
   if (copyFrom._address != null) {
    _address = new IPAddress(copyFrom._address.GetAddressBytes());
   }
   _authTimeMSec = copyFrom._authTimeMSec;
   BannerExchangeTimeMSec = copyFrom.BannerExchangeTimeMSec;
   _connectTimeMSec = copyFrom._connectTimeMSec;
   _dnsTimeMSec = copyFrom._dnsTimeMSec;
   _errorCode = copyFrom._errorCode;
   _execCommandResultsBytes = copyFrom._execCommandResultsBytes;
   _execCommandTimeMSec = copyFrom._execCommandTimeMSec;
   _host = copyFrom._host;
   _keyExchTimeMSec = copyFrom._keyExchTimeMSec;
   _port = copyFrom._port;
   _returnCode = copyFrom._returnCode;
   ServiceRequestExchangeTimeMSec = copyFrom.ServiceRequestExchangeTimeMSec;
  }

  #endregion

  #region Methods

  /// <summary>
  ///   Build dictionaryl of version parameters
  /// </summary>
  /// <param name="version">Version</param>
  /// <param name="parameters">Current list of parameters</param>
  /// <returns>
  ///   Dictionary of version parameters for instance of specified version from input <paramref name="parameters" />.
  /// </returns>
  public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
   IDictionary<string, RandomizeParameter> parameters) {
   return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
  }

  /// <summary>
  ///   Build random test data for specified version of class
  /// </summary>
  private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
   CurrentVersionValue);

  /// <summary>
  ///   Build random test data for SSH host address OS
  /// </summary>
  /// <remark>
  ///   <para>
  ///     Despite the name of this key - it hosts all the possible values for
  ///     <see cref="SshData.Address" />
  ///     member of this data class.
  ///   </para>
  /// </remark>
  private static readonly RandomizeParameter RandomizeAddress = new RandomizeParameter(RandomizeAddressKey,
   "192.168.1.1",
   "203.0.113.56",
   "127.0.0.1");

  /// <summary>
  ///   Build random test data for the Authentication Time (msec)
  /// </summary>
  private static readonly RandomizeParameter RandomizeAuthTimeMSecec = new RandomizeParameter(
   RandomizeAuthTimeMSececKey,
   1,
   1000);

  /// <summary>
  ///   Build random test data for the Banner-Exchange Time (msec)
  /// </summary>
  private static readonly RandomizeParameter RandomizeBannerExchangeTimeMSec = new RandomizeParameter(
   RandomizeBannerExchangeTimeMSecKey,
   1,
   1000);

  /// <summary>
  ///   Build random test data for the Connect Time (msec)
  /// </summary>
  private static readonly RandomizeParameter RandomizeConnectTimeMSecec = new RandomizeParameter(
   RandomizeConnectTimeMSececKey,
   1,
   1000);

  /// <summary>
  ///   Build random test data for the DNS Time (msec)
  /// </summary>
  private static readonly RandomizeParameter RandomizeDnsTimeMSecec = new RandomizeParameter(
   RandomizeDnsTimeMSececKey,
   1,
   1000);

  /// <summary>
  ///   Build random test data for return-code
  /// </summary>
  private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(
   RandomizeErrorCodeKey,
   (int)AvailableSshErrorCode.None,
   (int)AvailableSshErrorCode.ConnectionRefused,
   (int)AvailableSshErrorCode.CommandExecutedWithErrorCode,
   (int)AvailableSshErrorCode.ConnectionTimeout);

  /// <summary>
  ///   Build random test data for the Execute Command total result bytes
  /// </summary>
  private static readonly RandomizeParameter RandomizeExecCommandResultsBytes = new RandomizeParameter(
   RandomizeExecCommandResultsBytesKey,
   100,
   100000);

  /// <summary>
  ///   Build random test data for the Execute Command Time (msec)
  /// </summary>
  private static readonly RandomizeParameter RandomizeExecCommandTimeMSecec = new RandomizeParameter(
   RandomizeExecCommandTimeMSececKey,
   1,
   1000);

  /// <summary>
  ///   Build random WWW host-name URL
  /// </summary>
  private static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter(RandomizeHostKey,
   RandomizeStringCase.Capitalize,
   5,
   12);

  /// <summary>
  ///   Build random test data for the Key-Exchange Time (msec)
  /// </summary>
  private static readonly RandomizeParameter RandomizeKeyExchTimeMSecec = new RandomizeParameter(
   RandomizeKeyExchTimeMSececKey,
   1,
   1000);

  /// <summary>
  ///   Build random test data for the host port used for SSH transaction
  /// </summary>
  private static readonly RandomizeParameter RandomizePort = new RandomizeParameter(RandomizePortKey,
   1024,
   ushort.MaxValue);

  /// <summary>
  ///   Build random test data for the reject-code returned during connection or command execution
  /// </summary>
  private static readonly RandomizeParameter RandomizeReturnCode = new RandomizeParameter(RandomizeReturnCodeKey,
   0,
   0,
   0,
   1,
   2,
   3,
   unchecked((uint)0x80000000));

  /// <summary>
  ///   Build random test data for the Service-Request Exchange Time (msec)
  /// </summary>
  private static readonly RandomizeParameter RandomizeServiceRequestExchangeTimeMSec = new RandomizeParameter(
   RandomizeServiceRequestExchangeTimeMSecKey,
   1,
   1000);

  /// <summary>
  ///   Get header for CSV (comma separated Values) file
  /// </summary>
  /// <returns>A header for CSV file</returns>
  public static string GetCsvHeader() {
   return "host,error,dns-time,conn-time,key-exch-time,auth-time,exec-cmd-time,exec-cmd-results-size,return-code,banner-exch-time,svc-req-exch-time\r\n";
  }

  /// <summary>
  ///   Is SSH Error Code an Authentication error?
  /// </summary>
  /// <param name="errorCode">The Error Code</param>
  /// <returns>
  ///   true if is SSH Error Code an Authentication error; otherwise, <c>false</c>
  /// </returns>
  public static bool IsErrorAuthentication(int errorCode) {
   // Only the low byte of the integer is used, matching the single byte the binary format stores;
   // for example 0x101 is tested as 1.
   return IsErrorAuthentication((AvailableSshErrorCode)(byte)errorCode);
  }

  /// <summary>
  ///   Is SSH Error Code an Authentication error?
  /// </summary>
  /// <param name="errorCode">The Error Code</param>
  /// <returns>
  ///   true if is SSH Error Code an Authentication error; otherwise, <c>false</c>
  /// </returns>
  public static bool IsErrorAuthentication(AvailableSshErrorCode errorCode) {
   return errorCode == AvailableSshErrorCode.AuthenticationFailed ||
    errorCode == AvailableSshErrorCode.AuthenticationHostNotTrusted;
  }

  /// <summary>
  ///   Is SSH Error Code a Connection error?
  /// </summary>
  /// <param name="errorCode">The Error Code</param>
  /// <returns>
  ///   true if is SSH Error Code a Connection error; otherwise, <c>false</c>
  /// </returns>
  public static bool IsErrorConnection(int errorCode) {
   return IsErrorConnection((AvailableSshErrorCode)(byte)errorCode);
  }

  /// <summary>
  ///   Is SSH Error Code a Connection error?
  /// </summary>
  /// <param name="errorCode">The Error Code</param>
  /// <returns>
  ///   true if is SSH Error Code a Connection error; otherwise, <c>false</c>
  /// </returns>
  public static bool IsErrorConnection(AvailableSshErrorCode errorCode) {
   switch (errorCode) {
   case AvailableSshErrorCode.ConnectionRefused:
   case AvailableSshErrorCode.ConnectionTimeout:
    return true;
   }
   if (errorCode == AvailableSshErrorCode.ConnectionDisconnected) {
    return true;
   }
   return false;
  }

  /// <summary>
  ///   Is SSH Error Code a DNS error?
  /// </summary>
  /// <param name="errorCode">The Error Code</param>
  /// <returns>
  ///   true if is SSH Error Code a DNS error; otherwise, <c>false</c>
  /// </returns>
  public static bool IsErrorDns(int errorCode) {
   return IsErrorDns((AvailableSshErrorCode)(byte)errorCode);
  }

  /// <summary>
  ///   Is SSH Error Code a DNS error?
  /// </summary>
  /// <param name="errorCode">The Error Code</param>
  /// <returns>
  ///   true if is SSH Error Code a DNS error; otherwise, <c>false</c>
  /// </returns>
  public static bool IsErrorDns(AvailableSshErrorCode errorCode) {
   return errorCode == AvailableSshErrorCode.UnknownHostName || errorCode == AvailableSshErrorCode.DnsLookupFailed;
  }

  /// <summary>
  ///   Is SSH Error Code an Execute Command error?
  /// </summary>
  /// <param name="errorCode">The Error Code</param>
  /// <returns>
  ///   true if is SSH Error Code an Execute Command error; otherwise, <c>false</c>
  /// </returns>
  public static bool IsErrorExecCommand(int errorCode) {
   return IsErrorExecCommand((AvailableSshErrorCode)(byte)errorCode);
  }

  /// <summary>
  ///   Is SSH Error Code an Execute Command error?
  /// </summary>
  /// <param name="errorCode">The Error Code</param>
  /// <returns>
  ///   true if is SSH Error Code an Execute Command error; otherwise, <c>false</c>
  /// </returns>
  public static bool IsErrorExecCommand(AvailableSshErrorCode errorCode) {
   // Both switch statements return true, so a code listed in either one counts as an exec-command
   // failure.
   switch (errorCode) {
   case AvailableSshErrorCode.CommandExecutedWithErrorCode:
   case AvailableSshErrorCode.PatternNotFound:
    return true;
   }
   switch (errorCode) {
   case AvailableSshErrorCode.CommandNotExisted:
   case AvailableSshErrorCode.Exception:
   case AvailableSshErrorCode.FailedToCompleteCommand:
   case AvailableSshErrorCode.FailedToOpenChannel:
   case AvailableSshErrorCode.FailedToReceiveData:
   case AvailableSshErrorCode.FailedToRunCommand:
   case AvailableSshErrorCode.FailedToSendCommand:
   case AvailableSshErrorCode.FailedToWaitForServerResponseAfterSendingCommand:
   case AvailableSshErrorCode.ResultsTooBig:
   case AvailableSshErrorCode.ResultsTooSmall:
   case AvailableSshErrorCode.SendCommandTimeout:
   case AvailableSshErrorCode.SessionFailedToInitiate:
   case AvailableSshErrorCode.ShellChannelHasChanged:
   case AvailableSshErrorCode.UnexpectedExecCommandBehavior:
   case AvailableSshErrorCode.UnexpectedExecCommandResultFormat:
    return true;
   }
   return false;
  }

  /// <summary>
  ///   Is SSH Error Code a Page Content error?
  /// </summary>
  /// <param name="errorCode">The Error Code</param>
  /// <returns>
  ///   true if is SSH Error Code a Page Content error; otherwise, <c>false</c>
  /// </returns>
  public static bool IsErrorPageContent(int errorCode) {
   return IsErrorPageContent((AvailableSshErrorCode)(byte)errorCode);
  }

  /// <summary>
  ///   Is SSH Error Code a Page Content error?
  /// </summary>
  /// <param name="errorCode">The Error Code</param>
  /// <returns>
  ///   true if is SSH Error Code a Page Content error; otherwise, <c>false</c>
  /// </returns>
  public static bool IsErrorPageContent(AvailableSshErrorCode errorCode) {
   var hasFailure = false;
   // Only codes above zero are tested, so None and negative values never count as a page-content
   // failure.
   if (0 < (int)errorCode) {
    if (errorCode == AvailableSshErrorCode.PatternIsNotValidRegularExpressionFormat ||
     errorCode == AvailableSshErrorCode.OutputTooLarge) {
     hasFailure = true;
    }
   }
   return hasFailure;
  }

  /// <summary>
  ///   Clear all data.
  /// </summary>
  public void Clear() {
   _address = null;
   _authTimeMSec = 0;
   BannerExchangeTimeMSec = 0;
   _connectTimeMSec = 0;
   _dnsTimeMSec = 0;
   _errorCode = AvailableSshErrorCode.None;
   _execCommandResults = null;
   _execCommandResultsBytes = 0;
   _execCommandTimeMSec = null;
   _host = null;
   _keyExchTimeMSec = 0;
   _port = 0;
   _returnCode = null;
   ServiceRequestExchangeTimeMSec = 0;
  }

  /// <summary>
  ///   <para>Read data from provided <see cref="BinaryReader" /> .</para>
  ///   <para>Data is read from binary file.</para>
  /// </summary>
  /// <param name="reader">Source <see cref="BinaryReader" />  for reading</param>
  public override void Read(BinaryReader reader) {
   base.Read(reader);
   var version = Version;
   // The return code is reset first because version 1 records carry none, so a value from an
   // earlier read must not survive.
   _returnCode = null;
   byte[] b = null;
   // The address is a length-prefixed byte array; null is written for a missing address and read
   // back as null, so the address round-trips as absent rather than empty.
   BinaryFileUtility.ReadVarBinary1(reader, ref b, true);
   _address = b != null ? new IPAddress(b) : null;
   BinaryFileUtility.ReadVarString1(reader, ref _host);
   _port = reader.ReadUInt16();
   _errorCode = (AvailableSshErrorCode)reader.ReadByte();
   _dnsTimeMSec = reader.ReadInt32();
   _connectTimeMSec = reader.ReadInt32();
   _authTimeMSec = reader.ReadInt32();
   _keyExchTimeMSec = reader.ReadInt32();
   BinaryFileUtility.ReadNullable(reader, out _execCommandTimeMSec);
   _execCommandResultsBytes = reader.ReadInt32();
   // Fields are appended per version and must be read in exactly the order Write emits them:
   // version 2 adds the nullable return code, version 3 adds the banner and service-request times.
   // Reading a version 1 record leaves the return code null and later fields at their prior
   // values.
   if (1 < version) {
    BinaryFileUtility.ReadNullable(reader, out _returnCode);
    if (2 < version) {
     BannerExchangeTimeMSec = reader.ReadInt32();
     ServiceRequestExchangeTimeMSec = reader.ReadInt32();
    }
   }
   BinaryFileUtility.ReadEndOfRecord(reader);
  }

  /// <summary>
  ///   <para>Write data to provided <see cref="BinaryWriter" /> .</para>
  ///   <para>Data is written to binary file.</para>
  /// </summary>
  /// <param name="writer">Target <see cref="BinaryWriter" />  for writing</param>
  public override void Write(BinaryWriter writer) {
   base.Write(writer);
   var version = Version;
   BinaryFileUtility.WriteVarBinary1(writer, _address?.GetAddressBytes());
   BinaryFileUtility.WriteVarString1(writer, _host);
   writer.Write(_port);
   writer.Write((byte)_errorCode);
   writer.Write(_dnsTimeMSec);
   writer.Write(_connectTimeMSec);
   writer.Write(_authTimeMSec);
   writer.Write(_keyExchTimeMSec);
   BinaryFileUtility.WriteNullable(writer, _execCommandTimeMSec);
   writer.Write(_execCommandResultsBytes);
   // Version gates must match Read exactly; writing a field for a version that Read does not
   // expect shifts every following field and breaks the end-of-record check.
   if (1 < version) {
    BinaryFileUtility.WriteNullable(writer, _returnCode);
    if (2 < version) {
     writer.Write(BannerExchangeTimeMSec);
     writer.Write(ServiceRequestExchangeTimeMSec);
    }
   }
   BinaryFileUtility.WriteEndOfRecord(writer);
  }

  /// <summary>
  ///   <para>Read data from provided <see cref="JsonObject" />.</para>
  ///   <para>Data is read from Json object.</para>
  /// </summary>
  /// <param name="reader">Source <see cref="JsonObject" /> for reading</param>
  public void Read(JsonObject reader) {
   reader.ValidateArray(JsonSizeV1);
   var objects = reader.ArrayObject;
   var index = 0;
   // The version is read first and only the minimum version 1 length is checked before it, because
   // the required array length depends on the version; JsonSize then rechecks against 11, 12 or 14
   // elements.
   Version = (byte)objects[index++].IntegerObject;
   var version = Version;
   reader.ValidateArray(JsonSize);
   _returnCode = null;
   var a = objects[index++].StringObject;
   // The address travels as a hex string of its bytes; null or an empty string both give a null
   // address.
   _address = a != null && 0 < a.Length ? new IPAddress(StringUtility.ConvertHexStringToByteArray(a)) : null;
   // Goes through the Host setter so the length limit of AvailableMaxLengthValues.WwwHost applies
   // to JSON input too.
   Host = objects[index++].StringObject;
   _port = (ushort)objects[index++].IntegerObject;
   _errorCode = (AvailableSshErrorCode)(byte)objects[index++].IntegerObject;
   _dnsTimeMSec = (int)objects[index++].IntegerObject;
   _connectTimeMSec = (int)objects[index++].IntegerObject;
   _authTimeMSec = (int)objects[index++].IntegerObject;
   _keyExchTimeMSec = (int)objects[index++].IntegerObject;
   // JSON stores a missing exec-command time as 0, so 0 is turned back into null here; a real time
   // of 0 therefore also reads back as null.
   _execCommandTimeMSec = (int)objects[index++].IntegerObject;
   if (_execCommandTimeMSec == 0) {
    _execCommandTimeMSec = null;
   }
   _execCommandResultsBytes = (int)objects[index++].IntegerObject;
   // A non-integer element, such as the empty object written for a null return code, leaves the
   // return code null.
   if (1 < version) {
    var temp = objects[index++];
    if (temp.IsInteger) {
     // The stored value is checked against the range 0 to uint.MaxValue before it is accepted.
     _returnCode = MathUtility.ValidateUInt(temp.IntegerObject, uint.MaxValue, 0);
    }
    if (2 < version) {
     BannerExchangeTimeMSec = (int)objects[index++].IntegerObject;
     ServiceRequestExchangeTimeMSec = (int)objects[index++].IntegerObject;
    }
   }
  }

  /// <summary>
  ///   <para>Write data to provided <see cref="JsonObject" />.</para>
  ///   <para>Data is written to Json object.</para>
  /// </summary>
  /// <param name="writer">Target <see cref="JsonObject" />  for writing</param>
  public void Write(out JsonObject writer) {
   var list = new List<JsonObject>(JsonSize);
   var version = Version;
   list.Add(new JsonObject((long)version));
   list.Add(_address != null ? new JsonObject(StringUtility.ConvertByteArrayToHexString(_address.GetAddressBytes())) : JsonObject.Null);
   list.Add(new JsonObject(_host));
   list.Add(new JsonObject((long)_port));
   // Written through uint so the enum's numeric value is stored; Read casts it back through byte.
   list.Add(new JsonObject((long)(uint)_errorCode));
   list.Add(new JsonObject((long)_dnsTimeMSec));
   list.Add(new JsonObject((long)_connectTimeMSec));
   list.Add(new JsonObject((long)_authTimeMSec));
   list.Add(new JsonObject((long)_keyExchTimeMSec));
   // A null exec-command time is written as 0, which Read turns back into null.
   list.Add(new JsonObject((long)_execCommandTimeMSec.GetValueOrDefault()));
   list.Add(new JsonObject((long)_execCommandResultsBytes));
   if (1 < version) {
    if (_returnCode != null) {
     list.Add(new JsonObject((long)_returnCode.Value));
    } else {
     list.Add(new JsonObject());
    }
    if (2 < version) {
     list.Add(new JsonObject((long)BannerExchangeTimeMSec));
     list.Add(new JsonObject((long)ServiceRequestExchangeTimeMSec));
    }
   }
   writer = new JsonObject(list);
  }

  /// <summary>
  ///   <para>Write data to provided <see cref="TextFile" />.</para>
  ///   <para>Data is written to text file [CSV].</para>
  /// </summary>
  /// <param name="writer">Target <see cref="TextFile" />  for writing</param>
  public void Write(TextFile writer) {
   writer.WriteNextField(HostAddress ?? "NA");
   writer.WriteNextField(_errorCode.ToString());
   writer.WriteNextField(DnsTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));
   // Zero timings are written as empty fields so a step that never ran is told apart from a
   // measured time; DNS time is always written.
   writer.WriteNextField(_connectTimeMSec != 0 ? ConnectTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : string.Empty);
   writer.WriteNextField(_keyExchTimeMSec != 0 ? KeyExchangeTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : string.Empty);
   writer.WriteNextField(_authTimeMSec != 0 ? AuthenticationTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : string.Empty);
   writer.WriteNextField(_execCommandTimeMSec != null ? ExecCommandTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : string.Empty);
   writer.WriteNextField(_execCommandResultsBytes != 0 ? ExecCommandResultsBytes.ToString(CultureInfo.InvariantCulture) : string.Empty);
   writer.WriteNextField(_returnCode.ToString() ?? string.Empty);
   writer.WriteNextField(BannerExchangeTimeMSecNormalized != 0 ? BannerExchangeTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : string.Empty);
   // The final true marks the last field of the row; the column order must stay aligned with
   // GetCsvHeader.
   writer.WriteNextField(ServiceRequestExchangeTimeMSecNormalized != 0 ? ServiceRequestExchangeTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : string.Empty, true);
  }

  /// <summary>
  ///   Indicates whether the current SshData is equal to another SshData.
  /// </summary>
  /// <param name="other">An SshData to compare with this SshData.</param>
  /// <returns>
  ///   true if the current SshData is equal to the <paramref name="other">other</paramref> parameter; otherwise, false.
  /// </returns>
  public bool Equals(SshData other) {
   // Addresses are compared by their text form, with a null address treated like an empty string,
   // so two null addresses are equal.
   return base.Equals(other) && string.Equals(_address != null ? _address.ToString() : string.Empty, other._address != null ? other._address.ToString() : string.Empty) && _authTimeMSec.Equals(other._authTimeMSec) && _connectTimeMSec.Equals(other._connectTimeMSec) && _dnsTimeMSec.Equals(other._dnsTimeMSec) && _errorCode.Equals(other._errorCode) && _execCommandResultsBytes.Equals(other._execCommandResultsBytes) && _execCommandTimeMSec.Equals(other._execCommandTimeMSec) && string.Equals(_host, other._host) && _keyExchTimeMSec.Equals(other._keyExchTimeMSec) && _port.Equals(other._port) && ObjectUtility.Equals(_returnCode, other._returnCode) && BannerExchangeTimeMSec.Equals(other.BannerExchangeTimeMSec) && ServiceRequestExchangeTimeMSec.Equals(other.ServiceRequestExchangeTimeMSec);
  }

  /// <summary>
  ///   Build random test data for instance.
  /// </summary>
  /// <param name="parameters">Dictionary of parameters</param>
  public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
   // Clearing first makes every step after a failure stay zero or null, so the random data follows
   // the order DNS, connect, key exchange, authentication, command.
   Clear();
   Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
   // If parsing fails, TryParse leaves the address null.
   IPAddress.TryParse(RandomizeUtility.RandomString(parameters, RandomizeAddress), out _address);
   Host = string.Format(CultureInfo.InvariantCulture, "www.{0}.com", RandomizeUtility.RandomString(parameters, RandomizeHost));
   // The port range is 1024 to 65535, but the value comes through RandomByte, so the result is
   // limited to what that call returns.
   _port = RandomizeUtility.RandomByte(parameters, RandomizePort);
   _errorCode = (AvailableSshErrorCode)RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);
   _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSecec);
   // Each later timing is only filled when no earlier step failed, so a record with a DNS error
   // has only a DNS time.
   if (!HasDnsFailure) {
    _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSecec);
    if (!HasConnectionFailure) {
     _keyExchTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeKeyExchTimeMSecec);
     if (!HasAuthenticationFailure) {
      _authTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeAuthTimeMSecec);
      if (!HasExecCommandFailure) {
       _execCommandResultsBytes = RandomizeUtility.RandomInt(parameters, RandomizeExecCommandResultsBytes);
       if (1 < Version) {
        _returnCode = RandomizeUtility.RandomUInt(parameters, RandomizeReturnCode);
        if (2 < Version) {
         BannerExchangeTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeBannerExchangeTimeMSec);
         ServiceRequestExchangeTimeMSec = RandomizeUtility.RandomInt(parameters,
          RandomizeServiceRequestExchangeTimeMSec);
        }
       }
      }
     }
    }
   }
  }

  /// <summary>
  ///   Clone this instance
  /// </summary>
  /// <returns>A <see cref="SshData" /> object that is a copy of the current instance.</returns>
  public object Clone() {
   return new SshData(this);
  }

  /// <summary>
  ///   <para>Get the HTML Table header formatting, so that it can be lifted by parent container such as HTML Data Monitor.</para>
  ///   <para>Content must be in HTML.</para>
  /// </summary>
  /// <param name="format">Format in which monitor is desired</param>
  /// <returns>HTML content of the data</returns>
  public override string GetMonitorHeader(MonitorFormat format) {
   var writer = new HtmlWriter();
   writer.Table().Tr()
    .Th("Host")
    .Th("Error<br/>Code")
    .Th("DNS<br/>Time (msec)")
    .Th("Connect<br/>Time (msec)")
    .Th("<nobr>Key-Exchange</nobr><br/>Time (msec)")
    .Th("Authentication<br/>Time (msec)")
    .Th("<nobr>Exec-Cmd</nobr><br/>Time (msec)")
    .Th("<nobr>Exec-Cmd</nobr><br/>Bytes")
    .Th("Return<br/>Code")
    .Th("<nobr>Banner-Exchange</nobr><br/>Time (msec")
    .Th("<nobr>Service-Request</nobr><br/>Exchange<br>Time (msec")
    .TrEnd();
   return writer.ToString();
  }

  /// <summary>
  ///   <para>Get the HTML Table data formatting, so that it can be lifted by parent container such as HTML Data Monitor.</para>
  ///   <para>Content must be in HTML.</para>
  /// </summary>
  /// <param name="format">Format in which monitor is desired</param>
  /// <returns>HTML content of the data</returns>
  public override string GetMonitorContent(MonitorFormat format) {
   var writer = new HtmlWriter();
   writer.Tr().Td(HtmlUtility.Nobr(HostAddress))
    .Td(HasError ? _errorCode.ToString() : "&nbsp;")
    .Td(BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, false) ?? "&nbsp;", "right")
    .Td(BaseWaterfallMetric.GetTimingString(_connectTimeMSec, false) ?? "&nbsp;", "right")
    .Td(BaseWaterfallMetric.GetTimingString(_keyExchTimeMSec, false) ?? "&nbsp;", "right")
    .Td(BaseWaterfallMetric.GetTimingString(_authTimeMSec, false) ?? "&nbsp;", "right")
    .Td(BaseWaterfallMetric.GetTimingString(_execCommandTimeMSec ?? 0, false) ?? "&nbsp;", "right")
    .Td(_execCommandResultsBytes > 0 ? string.Format(CultureInfo.InvariantCulture, "{0:n0}", _execCommandResultsBytes) : "&nbsp;", "right")
    .Td(_returnCode)
    .Td(BaseWaterfallMetric.GetTimingString(BannerExchangeTimeMSec, false) ?? "&nbsp;", "right")
    .Td(BaseWaterfallMetric.GetTimingString(ServiceRequestExchangeTimeMSec, false) ?? "&nbsp;", "right")
    .TrEnd();
   return writer.ToString();
  }

  /// <summary>
  ///   Build string (in English) description of instance
  /// </summary>
  /// <remarks>
  ///   <para>Mainly for debug purposes.</para>
  /// </remarks>
  /// <returns>String describing instance - for debug purposes in English</returns>
  public override string ToString() {
   var s = new StringBuilder();
   s.AppendFormat(CultureInfo.InvariantCulture, "host=\"{0}\"", HostAddress);
   if (_errorCode != AvailableSshErrorCode.None) {
    s.AppendFormat(CultureInfo.InvariantCulture, ", error={0}", _errorCode);
   }
   // Connect, key-exchange and authentication times are only shown when each earlier step has a
   // time, following the order of the connection steps.
   if (_dnsTimeMSec != 0) {
    s.AppendFormat(CultureInfo.InvariantCulture,
     ", dns={0}",
     BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, true));
    if (_connectTimeMSec != 0) {
     s.AppendFormat(CultureInfo.InvariantCulture,
      ", conn={0}",
      BaseWaterfallMetric.GetTimingString(_connectTimeMSec, true));
     if (_keyExchTimeMSec != 0) {
      s.AppendFormat(CultureInfo.InvariantCulture,
       ", key-exch={0}",
       BaseWaterfallMetric.GetTimingString(_keyExchTimeMSec, true));
      if (_authTimeMSec != 0) {
       s.AppendFormat(CultureInfo.InvariantCulture,
        ", auth={0}",
        BaseWaterfallMetric.GetTimingString(_authTimeMSec, true));
      }
     }
    }
    if (BannerExchangeTimeMSec != 0) {
     s.AppendFormat(CultureInfo.InvariantCulture,
      ", banner-exch={0}",
      BaseWaterfallMetric.GetTimingString(BannerExchangeTimeMSec, true));
    }
    if (ServiceRequestExchangeTimeMSec != 0) {
     s.AppendFormat(CultureInfo.InvariantCulture,
      ", srv-req-exch={0}",
      BaseWaterfallMetric.GetTimingString(ServiceRequestExchangeTimeMSec, true));
    }
   }
   if (_execCommandTimeMSec != null) {
    s.AppendFormat(CultureInfo.InvariantCulture, ", exec-cmd={0}", BaseWaterfallMetric.GetTimingString(_execCommandTimeMSec.Value, true));
    if (_execCommandResultsBytes != 0) {
     s.AppendFormat(CultureInfo.InvariantCulture, ", exec-cmd-results-size={0}", _execCommandResultsBytes);
    }
   }
   if (_returnCode != null) {
    s.AppendFormat(CultureInfo.InvariantCulture, ", return-code={0}", _returnCode);
   }
   return s.ToString();
  }

  #endregion

  #region IDiagnosticData Members

  /// <summary>
  ///   Test error has occurred during test?
  /// </summary>
  /// <value>true if error occurred during test, false otherwise</value>
  public bool HasError => 0 != (uint)_errorCode;

  /// <summary>
  ///   Time span in milliseconds
  /// </summary>
  public int SpanMSec {
   get {
    // The sum of all normalized step times; a null exec-command time adds 0.
    return AuthenticationTimeMSecNormalized +
     ConnectTimeMSecNormalized +
     DnsTimeMSecNormalized +
     ExecCommandTimeMSecNormalized +
     KeyExchangeTimeMSecNormalized +
     BannerExchangeTimeMSecNormalized +
     ServiceRequestExchangeTimeMSecNormalized;
   }
   // The span is always derived from the step times, so assigned values are discarded.
   set { }
  }

  #endregion
 }
}
