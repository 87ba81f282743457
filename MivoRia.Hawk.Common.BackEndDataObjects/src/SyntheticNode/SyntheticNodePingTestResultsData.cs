/*
 * Holds one ping test result from a synthetic node: a PingData plus optional trace-route data,
 * optional DNS-trace data and a debug-on-error flag. Most result properties, such as error code,
 * host, address, failure flags and round-trip time, read straight from the wrapped PingData. Write
 * and Read must mirror each other: base fields, then the ping version byte, then ping data, then
 * trace route and DNS trace only above version 1, and the debug flag only above version 2.
 * Randomize uses the same version gates, so a randomized object survives a write/read round trip.
 * The alert overrides turn ping errors into page failures and can rewrite the failure status for
 * load-balancing address alerts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Represents the ping test results returned from a synthetic node.
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContract]
    [ProtoBuf.ProtoContract]
    public class SyntheticNodePingTestResultsData : PrimaryBaseSyntheticNodeTestResultsData, IDebugOnErrorTestResultsData, IPingData, IDnsTraceData, ITraceRouteData, IEquatable<SyntheticNodePingTestResultsData>
    {
        /// <summary>
        /// Newest ping format. Version 2 adds trace route and DNS trace to the stream, and version
        /// 3 adds the debug-on-error flag.
        /// </summary>
        public const byte CurrentVersionValuePing = 3;

        /// <summary>
        /// Field initializers leave a fresh PingData, null trace parts, a false flag and the
        /// current version.
        /// </summary>
        public SyntheticNodePingTestResultsData()
        {
        }

        public SyntheticNodePingTestResultsData(Boolean applySyntheticNodeMachineName) :
            base(applySyntheticNodeMachineName)
        {
        }

        /// <summary>
        /// Deep copy: the ping data is always cloned, while trace-route and DNS-trace data are
        /// cloned only when the source has them, so absent parts stay null.
        /// </summary>
        public SyntheticNodePingTestResultsData(SyntheticNodePingTestResultsData copyFrom) :
            base(copyFrom)
        {
            _versionPing = copyFrom._versionPing;

            _pingData = new PingData(copyFrom._pingData);

            if (copyFrom._dnsTraceData != null)
            {
                _dnsTraceData = new DnsTraceData(copyFrom._dnsTraceData);
            }

            if (copyFrom._traceRouteData != null)
            {
                _traceRouteData = new TraceRouteData(copyFrom._traceRouteData);
            }

            _isDebugOnErrorData = copyFrom._isDebugOnErrorData;
        }

        /// <summary>
        /// Builds a ping result from another result and a given PingData, which is stored as passed
        /// rather than cloned. Total time comes from the ping's span.
        /// </summary>
        public SyntheticNodePingTestResultsData(PrimaryBaseSyntheticNodeTestResultsData copyFrom, PingData pingData) :
            base(copyFrom, true, false)
        {
            TotalTimeMSec = pingData.SpanMSec;

            _pingData = pingData;
            _isDebugOnErrorData = pingData.IsFromDebugOnFailure;

            // Internet services are copied into a new set, so later changes to either object's set
            // don't reach the other.
            IEnumerable<short> setInternetServices = copyFrom.SetInternetServicesUsed;

            if (setInternetServices != null)
            {
                SetInternetServicesUsed = new HashSet<short>(setInternetServices);
            }

            // Only the stack-map services tied to this ping's address are carried over. A null
            // result leaves the property as the base constructor set it.
            IEnumerable<int> setStackMapServices = copyFrom.GetStackMapServicesForAdditionalMonitor(pingData.Address);

            if (setStackMapServices != null)
            {
                SetStackMapServicesUsed = new HashSet<int>(setStackMapServices);
            }
        }

        /// <summary>
        /// Gets the base-class parameters for a fixed base version first, then adds the ping
        /// version parameter under RandomizeVersionPingKey.
        /// </summary>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<String, RandomizeParameter> parameters)
        {
            IDictionary<String, RandomizeParameter> parms = PrimaryBaseSyntheticNodeTestResultsData.GetVersionParameters(17, parameters);

            return RandomizeUtility.GetVersionParameters(version, parms, CurrentVersionValuePing,
                RandomizeVersionPingKey);
        }

        #region public override Object Clone()
        public override Object Clone()
        {
            return new SyntheticNodePingTestResultsData(this);
        }

        #endregion

        #region public override void Write(BinaryWriter writer)

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // The version is passed by ref, so it can be updated here before the gates below read
            // it. This keeps the written byte and the fields that follow it consistent.
            writer.Write(ValidateVersionForWriting(ref _versionPing, CurrentVersionValuePing));

            _pingData.Write(writer);

            // The nesting matters: a version-2 stream has the two trace objects but no flag, and a
            // version-1 stream has neither.
            if (_versionPing > 1)
            {
                // Trace route goes before DNS trace, and Read relies on this order.
                BinaryFileUtility.WriteObject(writer, _traceRouteData);

                BinaryFileUtility.WriteObject(writer, _dnsTraceData);

                if (_versionPing > 2)
                {
                    writer.Write(_isDebugOnErrorData);
                }
            }
        }

        #endregion
        #region public override void Read(BinaryReader reader)

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Goes through the VersionPing setter so the stored version is validated against
            // CurrentVersionValuePing before it chooses which fields to read.
            VersionPing = reader.ReadByte();

            // Reads into the existing PingData instance instead of making a new one.
            _pingData.Read(reader);

            if (_versionPing > 1)
            {
                // The field is passed by ref because ReadObject may replace it, including with
                // null when the stream holds no object.
                BinaryFileUtility.ReadObject(reader, ref _traceRouteData);

                BinaryFileUtility.ReadObject(reader, ref _dnsTraceData);

                if (_versionPing > 2)
                {
                    _isDebugOnErrorData = reader.ReadBoolean();
                }
            }
        }

        #endregion

        #region public override void Clear()

        /// <summary>
        /// The PingData object is kept and cleared in place, while the optional parts go back to
        /// null and the flag to false.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            _pingData.Clear();

            _traceRouteData = null;

            _dnsTraceData = null;

            _isDebugOnErrorData = false;
        }

        #endregion

        #region public override Boolean Equals(PrimaryBaseSyntheticNodeTestResultsData other)

        /// <summary>
        /// Returns false for null and for any other result type, even one with equal base fields.
        /// </summary>
        public override Boolean Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            SyntheticNodePingTestResultsData thisOther = other as SyntheticNodePingTestResultsData;

            if (thisOther is null)
            {
                return false;
            }

            return Equals(thisOther);
        }

        #endregion
        #region public Boolean Equals(SyntheticNodePingTestResultsData other)

        public Boolean Equals(SyntheticNodePingTestResultsData other)
        {
            // The nullable trace parts go through ObjectUtility.Equals, while ping data uses its
            // own Equals, so the versions must match too.
            Boolean isEqual =
                base.Equals(other) &&
                _versionPing.Equals(other._versionPing) &&
                _isDebugOnErrorData.Equals(other._isDebugOnErrorData) &&
                _pingData.Equals(other._pingData) &&
                ObjectUtility.Equals(_traceRouteData, other._traceRouteData) &&
                ObjectUtility.Equals(_dnsTraceData, other._dnsTraceData);

            return isEqual;
        }

        #endregion

        #region public override void Randomize(IDictionary<String, RandomizeParameter> parameters)

        /// <summary>
        /// The optional fields are reset first, so when a low version is drawn they stay null or
        /// false, which is what Read would produce for that version.
        /// </summary>
        public override void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // Set through the property so the drawn version is validated before the gates below
            // use it.
            VersionPing = RandomizeUtility.RandomByte(parameters, RandomizeVersionPing);

            _pingData.Randomize(parameters);

            _traceRouteData = null;

            _dnsTraceData = null;

            _isDebugOnErrorData = false;

            if (_versionPing > 1)
            {
                // Each optional part is included on its own independent random boolean, so any mix
                // of present and absent parts can come out.
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeTraceRoute))
                {
                    _traceRouteData = RandomizeUtility.RandomizeObject<TraceRouteData>(parameters);
                }

                if (RandomizeUtility.RandomBoolean(parameters, RandomizeDnsTrace))
                {
                    _dnsTraceData = RandomizeUtility.RandomizeObject<DnsTraceData>(parameters);
                }

                if (_versionPing > 2)
                {
                    _isDebugOnErrorData = RandomizeUtility.RandomBoolean(parameters, RandomizeIsDebugOnErrorData);
                }
            }
        }

        #endregion

        public override BaseSyntheticNodeRawData CreateRawData()
        {
            BaseSyntheticNodeRawData ret = new  SyntheticNodePingRawData();

            return ret;
        }

        /// <summary>
        /// Zero maps to Success. Other codes are tested in order DNS, connection, timeout, so a
        /// code matching more than one takes the first match, and one matching none becomes
        /// ErrorOther.
        /// </summary>
        public override AvailableSyntheticErrorType GetErrorType(Int32 errorCode)
        {
            AvailableSyntheticErrorType errorType = AvailableSyntheticErrorType.Success;
            
            if (errorCode != 0)
            {
                if (PingData.IsErrorDns(errorCode))
                {
                    errorType = AvailableSyntheticErrorType.ErrorDownDns;
                }
                else if (PingData.IsErrorConnection(errorCode))
                {
                    errorType = AvailableSyntheticErrorType.ErrorConnectionFailure;
                }
                else if (PingData.IsErrorTimeout(errorCode))
                {
                    errorType = AvailableSyntheticErrorType.ErrorDownLatency;
                }
                else
                {
                    errorType = AvailableSyntheticErrorType.ErrorOther;
                }
            }

            return errorType;
        }

        /// <summary>
        /// Force the validation of the version
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            // Checks this class's version, then asks the ping data and any present trace parts to
            // check theirs.
            BinaryFileUtility.ValidateVersion(this, nameof(VersionPing), VersionPing, CurrentVersionValuePing);

            _pingData?.ValidateVersion();

            _traceRouteData?.ValidateVersion();

            _dnsTraceData?.ValidateVersion();
        }

        /// <summary>
        /// Always writes the debug flag and ping rows. Trace-route and DNS rows appear only when
        /// that data exists.
        /// </summary>
        protected override void GetMonitorContent(HtmlWriter writer)
        {
            MonitorFormat monitorFormat = MonitorFormat.All;

            base.GetMonitorContent(writer);

            writer.TableKeyValueRecord("Is-Debug-on-Error?", _isDebugOnErrorData);

            writer.TableKeyValueRecord("Ping", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _pingData));

            if (_traceRouteData != null)
            {
                writer.TableKeyValueRecord("Trace-Route", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _traceRouteData));
            }
            if (_dnsTraceData != null)
            {
                writer.TableKeyValueRecord("Dns-Traversal", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _dnsTraceData));
            }
        }

        /// <summary>
        /// A failure counts when the ping has an error and the alert group doesn't mark it as
        /// ignorable. Only errorCode is filled in, from the ping's failure status; the other ref
        /// values are left unchanged.
        /// </summary>
        protected override Boolean CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref UInt16 errorCode, ref String errorValue, ref Byte transactionStepIndex, ref String transactionStepName)
        {
            Boolean isPageFailure =
                _pingData.HasError &&
                !IsErrorIgnorable(alertGroupItem);

            if (isPageFailure)
            {
                errorCode = (UInt16)_pingData.FailureStatus;
            }

            return isPageFailure;
        }

        /// <summary>
        /// Starts from the base address check. When the alert group treats address alerts as page
        /// failures, a load-balancing trace subtype becomes a changed ping failure status instead
        /// of an address alert.
        /// </summary>
        protected override Boolean CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref String errorKey, ref String errorValue, ref Byte transactionStepIndex)
        {
            Boolean ret = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);

            if (ret)
            {
                if (alertGroupItem.DoTreatAsPageFailure)
                {
                    // Cleared first; only the default branch below sets it back to true.
                    ret = false;

                    AvailableAlertSubtype availableAlertSubtype = alertGroupItem.AvailableAlertSubtype;

                    switch (availableAlertSubtype)
                    {
                        case AvailableAlertSubtype.AddressTraceLb:
                        {
                            // This changes the stored ping data itself, so ErrorCode and later
                            // alert checks see the load-balancing status.
                            _pingData.FailureStatus = AvailablePingErrorCode.ERROR_SYNTH_LOADBALANCING;

                            break;
                        }
                        default:
                        {
                            ret = true;
                            break;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// A failed ping reports no response time rather than the base timing.
        /// </summary>
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            int? ret;

            if (HasError)
            {
                ret = null;
            }
            else
            {
                ret = base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
            }

            return ret;
        }

        #region public override Int32? PingRoundTripTimeMSecAvg

        public override Int32? PingRoundTripTimeMSecAvg
        {
            get { return _pingData.RoundTripTimeMSecAvg; }
        }

        #endregion
        #region public override Single? PingPacketLossPct

        /// <summary>
        /// Narrows the nullable double to a float and passes null through unchanged.
        /// </summary>
        public override Single? PingPacketLossPct
        {
            get
            {
                double? packetLossPct = _pingData.PacketLossPctNullable;
                Single? ret;

                if (packetLossPct.HasValue)
                {
                    ret = (Single)packetLossPct;
                }
                else
                {
                    ret = null;
                }

                return ret;
            }
        }

        #endregion
        /// <summary>
        /// Uses the average round-trip time; when there is none, the value is 0.
        /// </summary>
        public override Int32 ResponseTimeMSecApdex
        {
            get { return PingRoundTripTimeMSecAvg.GetValueOrDefault(); }
        }


        #region [required: protobuf net] public byte VersionPing {get; set;}

        /// <summary>
        /// Get the Version used to write this object.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public byte VersionPing
        {
            get { return _versionPing; }
            // Validated on every assignment, including protobuf deserialization through
            // ProtoMember 1.
            set { _versionPing = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValuePing); }
        }

        /// <summary>
        /// Sets the version with no validation, so tests can force any version value.
        /// </summary>
        public byte VersionPingForUnitTest
        {
            get { return _versionPing; }
            set { _versionPing = value; }
        }

        /// <summary>
        /// Starts at the current version, so new objects write the newest format unless this is
        /// changed.
        /// </summary>
        private byte _versionPing = CurrentVersionValuePing;

        #endregion

        #region [required: protobuf net] public Boolean IsDebugOnErrorData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is debug on error data.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is debug on error data; otherwise, <c>false</c>.
        /// </value>
        [ProtoBuf.ProtoMember(2)]
        [System.Runtime.Serialization.DataMember]
        public Boolean IsDebugOnErrorData
        {
            get { return _isDebugOnErrorData; }
            set { _isDebugOnErrorData = value; }
        }

        private bool _isDebugOnErrorData;

        #endregion

        #region public override IPAddress Address

        /// <summary>
        /// Also the address used to pick stack-map services in the constructor that takes a
        /// PingData.
        /// </summary>
        public override IPAddress Address
        {
            get { return _pingData.Address; }
        }

        #endregion
        #region [required: protobuf net] public DnsTraceData DnsTrace { get; set; }

        [ProtoBuf.ProtoMember(3)]
        [System.Runtime.Serialization.DataMember]
        public DnsTraceData DnsTrace
        {
            get { return _dnsTraceData; }
            set { _dnsTraceData = value; }
        }

        private DnsTraceData _dnsTraceData;
        #endregion

        #region public override Int32 ErrorCode

        public override Int32 ErrorCode
        {
            get { return (Int32)_pingData.FailureStatus; }
        }

        #endregion
        #region public override Boolean HasConnectionFailure

        public override Boolean HasConnectionFailure
        {
            get { return _pingData.HasConnectionFailure; }
        }

        #endregion
        #region public override Boolean HasDnsFailure

        public override Boolean HasDnsFailure
        {
            get { return _pingData.HasDnsFailure; }
        }

        #endregion
        #region public override Boolean HasError

        public override Boolean HasError
        {
            get { return _pingData.HasError; }
        }

        #endregion
        #region public override Boolean HasTimeoutFailure

        public override Boolean HasTimeoutFailure
        {
            get { return _pingData.HasTimeoutFailure; }
        }

        #endregion
        #region public override String Host

        public override String Host
        {
            get { return _pingData.HostName; }
        }

        #endregion
        #region public override String Name

        /// <summary>
        /// Uses HostNameAddress, while Host and NameFinal both use HostName.
        /// </summary>
        public override String Name
        {
            get { return _pingData.HostNameAddress; }
        }

        #endregion
        #region public override String NameFinal

        public override String NameFinal
        {
            get { return _pingData.HostName; }
        }

        #endregion
        #region [required: protobuf net] public PingData Ping { get; set; }

        [ProtoBuf.ProtoMember(4)]
        [System.Runtime.Serialization.DataMember]
        public PingData Ping
        {
            get { return _pingData; }
            // Null is ignored and the previous ping data is kept, so deserializing a missing
            // member can't null the field this way.
            set
            {
                if (value != null)
                {
                    _pingData = value;
                }
            }
        }

        private PingData _pingData = new PingData();
        #endregion

        /// <summary>
        /// Read straight from the ping data; it has no own field and isn't written by Write.
        /// </summary>
        public Boolean IsContinuousPingThresholdViolated
        {
            get { return _pingData.IsContinuousPingThresholdViolated; }
        }

        #region [required: protobuf net] public TraceRouteData TraceRoute { get; set; }

        [ProtoBuf.ProtoMember(5)]
        [System.Runtime.Serialization.DataMember]
        public TraceRouteData TraceRoute
        {
            get { return _traceRouteData; }
            set { _traceRouteData = value; }
        }

        private TraceRouteData _traceRouteData;
        #endregion

        /// <summary>
        /// The version parameter defaults to the current version, so randomized objects use the
        /// newest format unless a caller's parameters say otherwise.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionPing = new RandomizeParameter(RandomizeVersionPingKey, CurrentVersionValuePing);
        /// <summary>
        /// The three optional-part parameters share one argument shape and are drawn with
        /// RandomBoolean in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDnsTrace = new RandomizeParameter(RandomizeDnsTraceKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeIsDebugOnErrorData = new RandomizeParameter(RandomizeIsDebugOnErrorDataKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeTraceRoute = new RandomizeParameter(RandomizeTraceRouteKey, 0, 0, 0, 0, 1);

        /// <summary>
        /// Public dictionary keys that callers use to override the randomize parameters above.
        /// </summary>
        public const String RandomizeVersionPingKey = "SyntheticNodePingTestResultsData.Version";
        public const String RandomizeDnsTraceKey = "SyntheticNodePingTestResultsData.DnsTrace";
        public const String RandomizeIsDebugOnErrorDataKey = "SyntheticNodePingTestResultsData.IsDebugOnErrorData";
        public const String RandomizeTraceRouteKey = "SyntheticNodePingTestResultsData.TraceRoute";
    }
}
