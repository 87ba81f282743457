/*
 * Holds one synthetic-node ping test result: the ping measurement, an optional trace route, an
 * optional DNS trace and a debug-on-error flag, all layered on the shared synthetic-node result
 * base. Most host, error and timing overrides read straight from the wrapped PingData, so that
 * object drives how the result is classified, alerted and timed. Write and Read must stay in step:
 * base data first, then the ping version byte and ping data, then fields gated by that version.
 * Randomize uses the same version gates, so generated objects only hold fields their version can
 * carry through a binary round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.DebugOnError;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  [Serializable]
  [DataContract]
  [ProtoContract]
  public class SyntheticNodePingTestResultsData : PrimaryBaseSyntheticNodeTestResultsData, IDebugOnErrorTestResultsData, IPingData, IDnsTraceData, ITraceRouteData, IEquatable<SyntheticNodePingTestResultsData>
  {
    /// <summary>
    /// Ping-level layout version: 2 adds trace route and DNS trace, 3 adds the debug-on-error flag.
    /// </summary>
    public const byte CurrentVersionValuePing = 3;
    public const string RandomizeVersionPingKey = "SyntheticNodePingTestResultsData.Version";
    /// <summary>
    /// Keyed by the same string as RandomizeVersionPingKey, which GetVersionParameters uses to pin
    /// the version that Randomize draws.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersionPing = new RandomizeParameter("SyntheticNodePingTestResultsData.Version", 3);

    public const string RandomizeDnsTraceKey = "SyntheticNodePingTestResultsData.DnsTrace";
    private static readonly RandomizeParameter RandomizeDnsTrace = new RandomizeParameter("SyntheticNodePingTestResultsData.DnsTrace", 0, 0, 0, 0, 1);

    public const string RandomizeIsDebugOnErrorDataKey = "SyntheticNodePingTestResultsData.IsDebugOnErrorData";
    private static readonly RandomizeParameter RandomizeIsDebugOnErrorData = new RandomizeParameter("SyntheticNodePingTestResultsData.IsDebugOnErrorData", 0, 0, 0, 0, 1);

    public const string RandomizeTraceRouteKey = "SyntheticNodePingTestResultsData.TraceRoute";
    private static readonly RandomizeParameter RandomizeTraceRoute = new RandomizeParameter("SyntheticNodePingTestResultsData.TraceRoute", 0, 0, 0, 0, 1);

    /// <summary>
    /// Starts at the current version, so new objects write the newest layout.
    /// </summary>
    private byte _versionPing = CurrentVersionValuePing;

    [ProtoMember(1)]
    public byte VersionPing { get { return _versionPing; } set { _versionPing = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValuePing); } }
    /// <summary>
    /// Skips the version check so tests can set any byte.
    /// </summary>
    public byte VersionPingForUnitTest { get { return _versionPing; } set { _versionPing = value; } }

    private bool _isDebugOnErrorData;
    [ProtoMember(2)]
    [DataMember]
    public bool IsDebugOnErrorData { get { return _isDebugOnErrorData; } set { _isDebugOnErrorData = value; } }

    public override IPAddress Address { get { return _pingData.Address; } }
    /// <summary>
    /// Null when no trace route was captured; Write, Read, Equals and the monitor output all allow
    /// for null.
    /// </summary>
    private TraceRouteData _traceRouteData;
    [ProtoMember(3)]
    [DataMember]
    public DnsTraceData DnsTrace { get { return _dnsTraceData; } set { _dnsTraceData = value; } }

    /// <summary>
    /// The ping FailureStatus as an int; GetErrorType maps such codes to synthetic error types.
    /// </summary>
    public override int ErrorCode { get { return (int)_pingData.FailureStatus; } }

    public override bool HasConnectionFailure { get { return _pingData.HasConnectionFailure; } }

    public override bool HasDnsFailure { get { return _pingData.HasDnsFailure; } }

    public override bool HasError { get { return _pingData.HasError; } }

    public override bool HasTimeoutFailure { get { return _pingData.HasTimeoutFailure; } }

    public override string Host { get { return _pingData.HostName; } }

    public override string Name { get { return _pingData.HostNameAddress; } }
    public override string NameFinal { get { return _pingData.HostName; } }

    /// <summary>
    /// Created here, and the Ping setter ignores null, so the delegating properties can read it
    /// without checks.
    /// </summary>
    private PingData _pingData = new PingData();
    [ProtoMember(4)]
    [DataMember]
    public PingData Ping { get { return _pingData; } set { if (value != null) _pingData = value; } }
    public override int? PingRoundTripTimeMSecAvg { get { return _pingData.RoundTripTimeMSecAvg; } }
    public override float? PingPacketLossPct { get { return (float?)_pingData.PacketLossPctNullable; } }
    /// <summary>
    /// With no average round trip the Apdex time is 0, via GetValueOrDefault.
    /// </summary>
    public override int ResponseTimeMSecApdex { get { return PingRoundTripTimeMSecAvg.GetValueOrDefault(); } }
    private DnsTraceData _dnsTraceData;
    [ProtoMember(5)]
    [DataMember]
    public TraceRouteData TraceRoute { get { return _traceRouteData; } set { _traceRouteData = value; } }

    public bool IsContinuousPingThresholdViolated { get { return _pingData.IsContinuousPingThresholdViolated; } }

    public SyntheticNodePingTestResultsData()
      : base()
    {
    }

    public SyntheticNodePingTestResultsData(bool applySyntheticNodeMachineName)
      : base(applySyntheticNodeMachineName)
    {
    }

    public SyntheticNodePingTestResultsData(SyntheticNodePingTestResultsData copyFrom)
      : base(copyFrom)
    {
      _versionPing = copyFrom._versionPing;
      // Deep copy so changes to the clone, such as CheckAlertAddress setting FailureStatus, do not
      // reach the source; the optional traces are copied only when present.
      _pingData = new PingData(copyFrom._pingData);
      if (copyFrom._dnsTraceData != null)
        _dnsTraceData = new DnsTraceData(copyFrom._dnsTraceData);
      if (copyFrom._traceRouteData != null)
        _traceRouteData = new TraceRouteData(copyFrom._traceRouteData);
      _isDebugOnErrorData = copyFrom._isDebugOnErrorData;
    }

    /// <summary>
    /// Builds a ping result from another result plus one ping measurement.
    /// </summary>
    public SyntheticNodePingTestResultsData(PrimaryBaseSyntheticNodeTestResultsData copyFrom, PingData pingData)
      : base(copyFrom, true, false)
    {
      // Total time is taken from the ping's span.
      TotalTimeMSec = pingData.SpanMSec;
      // Keeps the passed PingData instance itself rather than a copy.
      _pingData = pingData;

      _isDebugOnErrorData = pingData.IsFromDebugOnFailure;
      // Each set is copied into a new HashSet so this result does not share the source's
      // collection; a null set stays unset.
      var setStackMapServicesUsed = copyFrom.SetInternetServicesUsed;
      if (setStackMapServicesUsed != null)
        SetInternetServicesUsed = new HashSet<Int16>(setStackMapServicesUsed);
      // Stack-map services are looked up for the ping's own address.
      var setUriAppsUsed = copyFrom.GetStackMapServicesForAdditionalMonitor(pingData.Address);
      if (setUriAppsUsed != null)
        SetStackMapServicesUsed = new HashSet<int>(setUriAppsUsed);
    }

    public static IDictionary<String, RandomizeParameter> GetVersionParameters(byte version, IDictionary<String, RandomizeParameter> parameters)
    {
      // The base parameters are built with base version 17, then the ping version is applied under
      // RandomizeVersionPingKey.
      var useParameters = PrimaryBaseSyntheticNodeTestResultsData.GetVersionParameters(17, parameters);
      return RandomizeUtility.GetVersionParameters(version, useParameters, CurrentVersionValuePing, RandomizeVersionPingKey);
    }

    public override object Clone()
    {
      return new SyntheticNodePingTestResultsData(this);
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      // The version byte follows the base data and precedes the ping data; Read expects this exact
      // order.
      writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionPing, CurrentVersionValuePing));
      _pingData.Write(writer);
      // A version 1 layout ends after the ping data.
      if (_versionPing > 1)
      {
        // Trace route goes before DNS trace; Read must use the same order.
        BinaryFileUtility.WriteObject(writer, _traceRouteData);
        BinaryFileUtility.WriteObject(writer, _dnsTraceData);
        if (_versionPing > 2)
        {
          writer.Write(_isDebugOnErrorData);
        }
      }
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      // Set via the property so the read version is validated before it gates the fields below.
      VersionPing = reader.ReadByte();
      _pingData.Read(reader);
      // Fields absent from an older version are not reset; a version 2 stream leaves
      // _isDebugOnErrorData at whatever it held before.
      if (_versionPing > 1)
      {
        BinaryFileUtility.ReadObject(reader, ref _traceRouteData, false);
        BinaryFileUtility.ReadObject(reader, ref _dnsTraceData, false);
        if (_versionPing > 2)
        {
          _isDebugOnErrorData = reader.ReadBoolean();
        }
      }
    }
    public override void Clear()
    {
      base.Clear();
      // Ping data is cleared in place rather than replaced.
      _pingData.Clear();
      _traceRouteData = null;
      _dnsTraceData = null;
      _isDebugOnErrorData = false;
    }

    public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
    {
      // Results of any other type compare unequal.
      return (other is SyntheticNodePingTestResultsData) ? Equals((SyntheticNodePingTestResultsData)other) : false;
    }

    public bool Equals(SyntheticNodePingTestResultsData other)
    {
      // The version takes part, so identical data under different ping versions is unequal.
      return base.Equals(other)
        && _versionPing.Equals(other._versionPing)
        && _isDebugOnErrorData.Equals(other._isDebugOnErrorData)
        && _pingData.Equals(other._pingData)
        && ObjectUtility.Equals<TraceRouteData>(_traceRouteData, other._traceRouteData)
        && ObjectUtility.Equals<DnsTraceData>(_dnsTraceData, other._dnsTraceData)
        ;
    }

    public override void Randomize(IDictionary<String, RandomizeParameter> parameters)
    {
      base.Randomize(parameters);
      VersionPing = RandomizeUtility.RandomByte(parameters, RandomizeVersionPing);
      _pingData.Randomize(parameters);
      // Optional fields are reset first so a lower drawn version does not keep values its layout
      // cannot carry.
      _traceRouteData = null;
      _dnsTraceData = null;
      _isDebugOnErrorData = false;
      if (_versionPing > 1)
      {
        if (RandomizeUtility.RandomBoolean(parameters, RandomizeTraceRoute))
          _traceRouteData = RandomizeUtility.RandomizeObject<TraceRouteData>(parameters);
        if (RandomizeUtility.RandomBoolean(parameters, RandomizeDnsTrace))
          _dnsTraceData = RandomizeUtility.RandomizeObject<DnsTraceData>(parameters);
        if (_versionPing > 2)
        {
          _isDebugOnErrorData = RandomizeUtility.RandomBoolean(parameters, RandomizeIsDebugOnErrorData);
        }
      }
    }

    public override BaseSyntheticNodeRawData CreateRawData()
    {
      return new SyntheticNodePingRawData();
    }

    /// <summary>
    /// Checks run DNS, then connection, then timeout, and the first match wins; any other non-zero
    /// code becomes Unknown.
    /// </summary>
    public override AvailableSyntheticErrorType GetErrorType(int errorCode)
    {
      AvailableSyntheticErrorType errorType = AvailableSyntheticErrorType.NoError;
      if (errorCode != (int)AvailablePingErrorCode.NoError)
      {
        if (PingData.IsErrorDns(errorCode))
          errorType = AvailableSyntheticErrorType.DnsGeneral;
        else if (PingData.IsErrorConnection(errorCode))
          errorType = AvailableSyntheticErrorType.ConnectionGeneral;
        else if (PingData.IsErrorTimeout(errorCode))
          errorType = AvailableSyntheticErrorType.TimeoutToReceivePacket;
        else
          errorType = AvailableSyntheticErrorType.Unknown;
      }
      return errorType;
    }

    public override void ValidateVersion()
    {
      base.ValidateVersion();
      BinaryFileUtility.ValidateVersion(this, "VersionPing", VersionPing, CurrentVersionValuePing);
      // Each nested object is validated only when present.
      _pingData?.ValidateVersion();
      _traceRouteData?.ValidateVersion();
      _dnsTraceData?.ValidateVersion();
    }

    protected override void GetMonitorContent(MivoRia.Common.Core.Web.HtmlWriter writer)
    {
      // Nested sections are always rendered as HTML.
      var monitorFormat = MonitorFormat.Html;
      base.GetMonitorContent(writer);
      writer.TableKeyValueRecord("Is-Debug-on-Error?", _isDebugOnErrorData);
      writer.TableKeyValueRecord("Ping", MonitorQuerySingleton.GetMonitorHeaderContentFooter<PingData>(monitorFormat, _pingData));
      if (_traceRouteData != null)
        writer.TableKeyValueRecord("Trace-Route", MonitorQuerySingleton.GetMonitorHeaderContentFooter<TraceRouteData>(monitorFormat, _traceRouteData));
      if (_dnsTraceData != null)
        writer.TableKeyValueRecord("Dns-Traversal", MonitorQuerySingleton.GetMonitorHeaderContentFooter<DnsTraceData>(monitorFormat, _dnsTraceData));
    }

    protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
    {
      // A page failure needs a ping error that the alert group does not ignore; the code is
      // FailureStatus narrowed to ushort.
      var isError = _pingData.HasError && !IsErrorIgnorable(alertGroupItem);
      if (isError)
        errorCode = (ushort)_pingData.FailureStatus;
      return isError;
    }

    protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
    {
      var check = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
      // Only when the base reports an address alert and the group treats it as a page failure.
      if (check && alertGroupItem.DoTreatAsPageFailure)
      {
        check = false;
        switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
        {
          // For this subtype the address alert is suppressed and recorded instead as
          // HostnameNotValid in the ping data, which changes ErrorCode afterwards.
          case AvailableAlertSubtype.SpecialPing_HostNameNotVaid:
            _pingData.FailureStatus = AvailablePingErrorCode.HostnameNotValid;
            break;
          default:
            // Any other subtype keeps the address alert.
            check = true;
            break;
        }
      }
      return check;
    }

    public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
    {
      // A result with a ping error reports no response time.
      return HasError ? null : base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
    }
  }
}
