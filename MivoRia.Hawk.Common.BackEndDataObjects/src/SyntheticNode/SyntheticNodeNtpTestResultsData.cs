/*
 * Holds the result of one synthetic NTP test on top of the shared debug-on-error result base,
 * adding its own version byte and an NtpData payload. The address, host, error flags, error code
 * and DNS and load times the base asks for are all read live from that payload. Write and Read
 * handle the base first, then the version byte, then the payload, so both must keep that order.
 * Alert evaluation turns alert subtypes or report metric types into millisecond values and falls
 * back to the base when none applies.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [DataContract]
    public class SyntheticNodeNtpTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, IEquatable<SyntheticNodeNtpTestResultsData>
    {
        #region CONST

        /// <summary>
        /// Version byte this class writes after the base data, and the value ValidateVersion and
        /// the version setter check against.
        /// </summary>
        public const byte CurrentVersionValueNtp = 1;

        public const string ClassName = "SyntheticNodeNtpTestResultsData";
        
        #endregion

        #region Randomize

        /// <summary>
        /// Can use RandomizeVersionNtpKey even though it is declared below, because a const is
        /// fixed at compile time rather than by static field order.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionNtp = new RandomizeParameter(RandomizeVersionNtpKey, CurrentVersionValueNtp);
        public const string RandomizeVersionNtpKey = "SyntheticNodeNtpTestResultsData.Version";

        #endregion

        #region DATA MEMBER - CORE
        
        [DataMember]
        public NtpData Ntp { get { return _ntpData; } set { if (value != null) _ntpData = value; } }


        private byte _versionNtp = CurrentVersionValueNtp;
        /// <summary>
        /// The private setter, used by Randomize, passes the value through
        /// ValidateVersionForReading against the current version.
        /// </summary>
        public byte VersionNtp { get { return _versionNtp; } private set { _versionNtp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueNtp); } }
        /// <summary>
        /// Skips the validation the VersionNtp setter does, so a test can set any byte, including
        /// unsupported versions.
        /// </summary>
        public byte VersionNtpForUnitTest { get { return _versionNtp; } set { _versionNtp = value; } }


        /// <summary>
        /// Starts as an empty payload so a default-constructed instance can be written, read,
        /// cleared or compared without null checks.
        /// </summary>
        private NtpData _ntpData = new NtpData();

        #endregion

        #region CONSTRUCTORS

        public SyntheticNodeNtpTestResultsData() : base() { }

        public SyntheticNodeNtpTestResultsData(bool applySyntheticNodeMachineName) : base(applySyntheticNodeMachineName) { }

        /// <summary>
        /// The payload is rebuilt through the NtpData copy constructor, so a copy or Clone does not
        /// share it with the source.
        /// </summary>
        public SyntheticNodeNtpTestResultsData(SyntheticNodeNtpTestResultsData copyFrom) : base(copyFrom)
        {
            _versionNtp = copyFrom._versionNtp;
            _ntpData = new NtpData(copyFrom._ntpData);
        }

        /// <summary>
        /// The payload goes through the Ntp setter, so a null NtpData leaves the fresh empty
        /// payload; the version stays at the current value.
        /// </summary>
        public SyntheticNodeNtpTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, NtpData NtpData) : base(copyFrom, true, false)
        {
            Ntp = NtpData;
        }

        /// <summary>
        /// Base parameters are always built for base version 2, whatever version is requested; only
        /// the NTP version key follows the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var newParameters = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
            return RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueNtp, RandomizeVersionNtpKey);
        }

        #endregion
        
        public override string ToString()
        {
            // Shows only the payload; base fields do not appear.
            return _ntpData.ToString();
        }
        
        #region INTERFACE ICLONE

        public override object Clone() { return new SyntheticNodeNtpTestResultsData(this); }

        #endregion

        #region INTERFACE IREADERWRITER

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // The field is passed by reference, and the byte returned by ValidateVersionForWriting
            // is what goes into the stream.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionNtp, CurrentVersionValueNtp));
            _ntpData.Write(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Stored raw, without the setter's check; ValidateVersion later compares this byte
            // against the current version.
            _versionNtp = reader.ReadByte();
            _ntpData.Read(reader);
        }

        #endregion

        #region INTERFACE ICLEAR


        public override void Clear()
        {
            base.Clear();

            // Resets the payload in place rather than replacing it, so it stays non-null.
            _ntpData.Clear();
        }

        #endregion
        
        #region INTERFACE IEQUATABLE
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            // Only an instance of this exact type hierarchy reaches the typed comparison; any
            // other result type gives false.
            if (other is SyntheticNodeNtpTestResultsData thisOther)
                return Equals(thisOther);

            return false;
        }
        public bool Equals(SyntheticNodeNtpTestResultsData other)
        {
            // Equal only when base fields, version byte and payload all match.
            var equals = base.Equals(other) &&
                VersionNtp.Equals(other.VersionNtp) &&
                _ntpData.Equals(other._ntpData);

            return equals;
        }
        #endregion

        #region INTERFACE IRANDOMIZE

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // Assigned through the private setter, so the random byte is run through
            // ValidateVersionForReading.
            VersionNtp = RandomizeUtility.RandomByte(parameters, RandomizeVersionNtp);

            _ntpData.Randomize(parameters);
        }

        #endregion


        /// <summary>
        /// An errored result returns null without consulting the base. With no metric type the
        /// alert subtype picks the value; otherwise the metric type does. Any case that leaves
        /// timeValue null falls through to the base implementation.
        /// </summary>
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            int? timeValue = null;

            if (HasError)
                return null;

            if (!alertGroupItem.MetricTypeId.HasValue)
            {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.NtpDns:
                        timeValue = _ntpData.DnsTimeMSecNormalized;
                        break;

                    case AvailableAlertSubtype.NtpResponseTime:
                    case AvailableAlertSubtype.NtpRoundTripDelay:
                    case AvailableAlertSubtype.NtpRoundTripLoad:
                    case AvailableAlertSubtype.NtpRoundTripNew:
                        timeValue = _ntpData.ResponseTimeMSecNormalized;
                        break;

                                        
                    default:
                        break;
                }
            }
            else
            {
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value)
                {
                    case AvailablePartitionTestReportMetricType.NtpDnsTime:
                        timeValue = _ntpData.DnsTimeMSecNormalized;
                        break;

                    case AvailablePartitionTestReportMetricType.NtpClockOffset:

                        // Offsets in seconds become milliseconds: 0.25 s gives 250. A zero offset
                        // counts as positive and yields 0.
                        if (_ntpData.LocalClockOffsetSec.HasValue)
                        {
                            if (0 <= _ntpData.LocalClockOffsetSec.Value)
                                timeValue = Convert.ToInt32(_ntpData.LocalClockOffsetSec.Value * 1000);
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.NtpNegativeClockOffset:

                        // Only negative offsets apply, and the sign is flipped so the value is
                        // positive: -0.5 s gives -500, then 500. A positive offset leaves null, so
                        // the base decides.
                        if (_ntpData.LocalClockOffsetSec.HasValue)
                        {
                            if (0 > _ntpData.LocalClockOffsetSec.Value)
                                timeValue = -Convert.ToInt32(_ntpData.LocalClockOffsetSec.Value * 1000);
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.Time:
                    case AvailablePartitionTestReportMetricType.LastMile:
                    case AvailablePartitionTestReportMetricType.MidMile:
                        timeValue = _ntpData.ResponseTimeMSecNormalized;
                        break;

                    case AvailablePartitionTestReportMetricType.NtpRoundTripDelay:

                        // Negative delays are clamped to 0 before scaling; 0.03 s gives 30.
                        if (_ntpData.RoundTripDelaySec.HasValue)
                            timeValue = Convert.ToInt32(Math.Max(0, _ntpData.RoundTripDelaySec.Value) * 1000);
                        break;

                    case AvailablePartitionTestReportMetricType.NtpRootDelay:

                        if (_ntpData.RootDelaySec.HasValue)
                            timeValue = Convert.ToInt32(Math.Max(0, _ntpData.RootDelaySec.Value) * 1000);
                        break;

                    case AvailablePartitionTestReportMetricType.NtpRootDispersion:

                        // Used as stored, without seconds-to-milliseconds scaling, and rounded to
                        // even: 2.5 gives 2, 3.5 gives 4.
                        if (_ntpData.RootDispersion.HasValue)
                            timeValue = (int)Math.Round(_ntpData.RootDispersion.Value, MidpointRounding.ToEven);
                        break;


                    default:
                        break;
                }
            }

            if (!timeValue.HasValue)
                return base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);

            return timeValue;
        }

        public override BaseSyntheticNodeRawData CreateRawData()
        {
            // Supplies the NTP-specific raw data type for this result.
            return new SyntheticNodeNtpRawData();
        }

        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            // Zero means no error. Otherwise the checks run in a fixed order, so a code matching
            // several predicates is classed by the first: DNS, then connection, then timeout, then
            // page content.
            var errorType = AvailableSyntheticErrorType.NoError;

            if (errorCode != 0)
            {
                if (NtpData.IsErrorDns(errorCode))
                {
                    errorType = AvailableSyntheticErrorType.DNS;
                }
                else if (NtpData.IsErrorConnection(errorCode))
                {
                    errorType = AvailableSyntheticErrorType.ConnectionError;
                }
                else if (NtpData.IsErrorTimeout(errorCode))
                {
                    errorType = AvailableSyntheticErrorType.Timeout;
                }
                else if (NtpData.IsErrorPageContent(errorCode))
                {
                    errorType = AvailableSyntheticErrorType.PageContent;
                }
                else
                {
                    errorType = AvailableSyntheticErrorType.OtherError;
                }
            }

            return errorType;
        }

        /// <summary>
        /// Checks the base, then this class's version, then the payload's own versions.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            BinaryFileUtility.ValidateVersion(this, nameof(VersionNtp), VersionNtp, CurrentVersionValueNtp);

            _ntpData?.ValidateVersion();
        }

        #region FinalCheck

        protected override void GetMonitorContent(HtmlWriter writer)
        {
            var monitorFormat = MonitorFormat.Default;

            // Base rows come first, then a single row named Ntp holding the payload's monitor
            // content.
            base.GetMonitorContent(writer);

            var content = MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _ntpData);
            writer.TableKeyValueRecord(nameof(Ntp), content);
        }

        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
            // Fails only if the payload reports an error the alert item does not ignore. errorCode
            // is written only on failure and is left untouched otherwise.
            var result = _ntpData.HasError && !IsErrorIgnorable(alertGroupItem);
            if (result)
                errorCode = (ushort)_ntpData.ErrorCode;

            return result;
        }

        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
        {
            // Only an address alert the base already raised can change here.
            bool result = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);

            if (result)
            {
                // For items treated as page failures, NtpResponseContent is turned into a
                // page-content error on the payload and the address alert is dropped; ErrorCode
                // and HasError read that payload afterwards. Any other subtype keeps the address
                // alert.
                if (alertGroupItem.DoTreatAsPageFailure)
                {
                    result = false;

                    var alertSubtype = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;
                    if (alertSubtype == AvailableAlertSubtype.NtpResponseContent)
                        _ntpData.ErrorCode = AvailableNtpErrorCode.CDPNTP_NTP_PAGE_CONTENT_FAILURE;
                    else
                        result = true;
                }
            }

            return result;
        }

        #endregion 

        /// <summary>
        /// These members read the payload on each access, so any later change to it, such as the
        /// error code set in CheckAlertAddress, shows at once.
        /// </summary>
        public override IPAddress Address => _ntpData.Address;
        public override object ContentData => _ntpData.ServerData;
        public override int ErrorCode => (int)_ntpData.ErrorCode;
        public override bool HasConnectionFailure => _ntpData.HasConnectionFailure;
        public override bool HasDnsFailure => _ntpData.HasDnsFailure;
        public override bool HasError => _ntpData.HasError;
        public override bool HasPageContentFailure => _ntpData.HasPageContentFailure;
        public override bool HasTimeoutFailure => _ntpData.HasTimeoutFailure;
        public override string Host => _ntpData.Host;
        public override string Name => _ntpData.HostAddress;
        /// <summary>
        /// A missing DNS or load time reads as 0 here, unlike GetAlertResponseTime, where null
        /// leads to the base fallback.
        /// </summary>
        public override int ResponseTimeMSecDns => _ntpData.DnsTimeMSecNormalized.GetValueOrDefault();
        public override int ResponseTimeMSecLoad => _ntpData.ResponseTimeMSecNormalized.GetValueOrDefault();
    }
}
