/*
 * Holds the results of one synthetic IMAP check and presents them through the shared
 * synthetic-node result contract, forwarding most properties to an inner IMapData object. Write,
 * Read, Equals, Clear, Randomize and ValidateVersion each run the base class step first, then
 * handle the IMAP version byte, then the IMapData. The binary layout is therefore base fields, one
 * version byte, then the IMAP fields, and Read must keep the same order as Write. The alert
 * methods choose a timing by alert subtype or metric type and fall back to base logic. Some of
 * them rewrite the IMAP error code so that a content or address match is reported as a page
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Node;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [DataContract]
    public class SyntheticNodeIMapTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData,
        ITestResultsData, IEquatable<SyntheticNodeIMapTestResultsData>
    {
        /// <summary>
        /// The IMAP section version that Write emits and that ValidateVersion checks the stored
        /// byte against.
        /// </summary>
        public const byte CurrentVersionValueIMap = 1;
        public const string RandomizeVersionIMapKey = "SyntheticNodeIMapTestResultsData.Version";
        /// <summary>
        /// Parameter that Randomize draws the IMAP version byte from. It is looked up under
        /// RandomizeVersionIMapKey.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionIMap = new(RandomizeVersionIMapKey, 1);

        /// <summary>
        /// Starts at the current version, so a freshly built instance writes the current version
        /// unless something changes it.
        /// </summary>
        private byte _versionIMap = CurrentVersionValueIMap;

        /// <summary>
        /// Never null. It is initialised here, and the IMap setter refuses null, so every
        /// forwarding property below can read it without a check.
        /// </summary>
        private IMapData _imapData = new();

        [DataMember]
        public IMapData IMap
        {
            get => _imapData;
            set
            {
                // A null assignment is silently ignored and the previous instance stays. The
                // two-argument copy constructor therefore keeps the default empty IMapData when it
                // is passed null.
                if (value != null)
                    _imapData = value;
            }
        }

        public byte VersionIMap
        {
            get => _versionIMap;
            // The private setter runs the read-side version check, so Randomize cannot store an
            // out-of-range version through this property.
            private set => _versionIMap = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueIMap);
        }

        /// <summary>
        /// Reads and writes the same field as VersionIMap but skips validation. This lets tests set
        /// any version byte, including invalid ones, to exercise ValidateVersion.
        /// </summary>
        public byte VersionIMapForUnitTest
        {
            get => _versionIMap;
            set => _versionIMap = value;
        }

        public override IPAddress Address => _imapData.Address;
        public override object ContentData => _imapData.ServerData;
        /// <summary>
        /// Converts the IMAP error code enum to the int that the base contract expects.
        /// </summary>
        public override int ErrorCode => (int)_imapData.ErrorCode;
        public bool HasAuthenticationFailure => _imapData.HasAuthenticationFailure;
        public override bool HasConnectionFailure => _imapData.HasConnectionFailure;
        public override bool HasDnsFailure => _imapData.HasDnsFailure;
        public override bool HasError => _imapData.HasError;
        public override bool HasPageContentFailure => _imapData.HasPageContentFailure;
        public override bool HasTimeoutFailure => _imapData.HasTimeoutFailure;
        public bool HasCommandFailure => _imapData.HasCommandFailure;
        public override string Host => _imapData.Host;
        /// <summary>
        /// Name is taken from HostAddress, not from Host.
        /// </summary>
        public override string Name => _imapData.HostAddress;
        /// <summary>
        /// The timing properties return the normalized values, not the raw millisecond fields that
        /// GetAlertResponseTime checks for presence.
        /// </summary>
        public override int? ResponseTimeMSecAuthentication => _imapData.AuthenticationTimeMSecNormalized;
        public override int ResponseTimeMSecConnect => _imapData.ConnectTimeMSecNormalized;
        public override int ResponseTimeMSecDns => _imapData.DnsTimeMSecNormalized;
        public int? ResponseTimeMSecResponse => _imapData.ResponseTimeMSecNormalized;
        public int? ResponseTimeMSecLogOut => _imapData.LogOutTimeMSecNormalized;
        public override int ResponseTimeMSecSend => _imapData.SendTimeMSecNormalized;
        public int? ResponseTimeMSecSearch => _imapData.SearchTimeMSecNormalized;
        public int? ResponseTimeMSecList => _imapData.ListTimeMSecNormalized;
        /// <summary>
        /// The base "load" timing is served by the IMAP fetch step.
        /// </summary>
        public override int ResponseTimeMSecLoad => _imapData.FetchTimeMSecNormalized;
        /// <summary>
        /// Both the send length and the page length come from the same MessageSize value.
        /// </summary>
        public override int? ByteLengthSend => _imapData.MessageSize;
        public override long? ByteLengthPage => _imapData.MessageSize;
        /// <summary>
        /// A missing message size counts as 0 bytes.
        /// </summary>
        public override long ByteLengthTotalPageWithoutLoadCheck => ByteLengthPage ?? 0;

        public SyntheticNodeIMapTestResultsData()
        {
        }

        public SyntheticNodeIMapTestResultsData(bool applySyntheticNodeMachineName)
            : base(applySyntheticNodeMachineName)
        {
        }

        /// <summary>
        /// Builds a new IMapData from the source's instance. The copy then holds its own object
        /// instead of sharing the reference, so Clear or an error-code rewrite on one does not
        /// touch the other.
        /// </summary>
        public SyntheticNodeIMapTestResultsData(SyntheticNodeIMapTestResultsData copyFrom)
            : base(copyFrom)
        {
            _versionIMap = copyFrom._versionIMap;
            _imapData = new IMapData(copyFrom._imapData);
        }

        /// <summary>
        /// Takes the base part from another result and attaches the given IMAP data through the
        /// null-ignoring IMap setter.
        /// </summary>
        public SyntheticNodeIMapTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom,
            IMapData portTcpData)
            : base(copyFrom, true, false)
        {
            IMap = portTcpData;
        }

        /// <summary>
        /// Builds the base parameters with a fixed base version of 2. RandomizeUtility then adds
        /// the IMAP version entry under RandomizeVersionIMapKey for the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            var parametersLocal = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(
                2, parameters);
            return RandomizeUtility.GetVersionParameters(version, parametersLocal, CurrentVersionValueIMap,
                RandomizeVersionIMapKey);
        }

        public override object Clone() => new SyntheticNodeIMapTestResultsData(this);

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The version field is passed by ref, so validation may update _versionIMap before the
            // byte is written.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionIMap, CurrentVersionValueIMap));
            _imapData.Write(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // The raw byte is stored without going through the validating setter. Checking it is
            // left to ValidateVersion.
            _versionIMap = reader.ReadByte();
            _imapData.Read(reader);
        }


        /// <summary>
        /// Resets the base and IMAP data but keeps the version byte.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _imapData.Clear();
        }

        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other) =>
            other is SyntheticNodeIMapTestResultsData data
            && Equals(data);

        public bool Equals(SyntheticNodeIMapTestResultsData other)
        {
            // The version byte is part of equality. Two results with identical data but different
            // IMAP versions compare unequal.
            var bln = base.Equals(other)
                      && _versionIMap.Equals(other._versionIMap)
                      && _imapData.Equals(other._imapData);
            return bln;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // Goes through the private validating setter rather than writing the field directly.
            VersionIMap = RandomizeUtility.RandomByte(parameters, RandomizeVersionIMap);
            _imapData.Randomize(parameters);
        }

        /// <summary>
        /// Returns null whenever the IMAP data reports an error. If no metric type is set, the
        /// alert subtype picks the timing; otherwise the metric type picks it. In each case the raw
        /// timing is checked for presence, and only then is the normalized value used. For example,
        /// with metric SyntheticImapList and ListTimeMSec null, time stays null and the base result
        /// is returned.
        /// </summary>
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            if (HasError) return null;

            int? time = null;
            int? time2;
            // Subtypes and metric types not listed leave time null and reach the base fallback.
            if (!alertGroupItem.MetricTypeId.HasValue)
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.Connection:
                        time2 = _imapData.ConnectTimeMSec;
                        if (time2.HasValue) time = _imapData.ConnectTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.DnsResolution:
                        time2 = _imapData.DnsTimeMSec;
                        if (time2.HasValue) time = _imapData.DnsTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.IMapSend:
                        time2 = _imapData.SendTimeMSec;
                        if (time2.HasValue) time = _imapData.SendTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.SmtpWait:
                        time2 = _imapData.WaitTimeMSec;
                        if (time2.HasValue) time = _imapData.WaitTimeMSecNormalized;
                        break;
                }
            else
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value)
                {
                    case AvailablePartitionTestReportMetricType.SyntheticImapAuthentication:
                        time2 = _imapData.AuthenticationTimeMSec;
                        if (time2.HasValue) time = _imapData.AuthenticationTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticConnect:
                        time2 = _imapData.ConnectTimeMSec;
                        if (time2.HasValue) time = _imapData.ConnectTimeMSecNormalized;
                        break;

                    case AvailablePartitionTestReportMetricType.SyntheticDns:
                        time2 = _imapData.DnsTimeMSec;
                        if (time2.HasValue) time = _imapData.DnsTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticImapResponse:
                        time2 = _imapData.ResponseTimeMSec;
                        if (time2.HasValue) time = _imapData.ResponseTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticSend:
                        time2 = _imapData.SendTimeMSec;
                        if (time2.HasValue) time = _imapData.SendTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticImapLogOut:
                        time2 = _imapData.LogOutTimeMSec;
                        if (time2.HasValue) time = _imapData.LogOutTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticWait:
                        time2 = _imapData.WaitTimeMSec;
                        if (time2.HasValue) time = _imapData.WaitTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticImapList:
                        time2 = _imapData.ListTimeMSec;
                        if (time2.HasValue) time = _imapData.ListTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticImapFetch:
                        time2 = _imapData.FetchTimeMSec;
                        if (time2.HasValue) time = _imapData.FetchTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticImapSearch:
                        time2 = _imapData.SearchTimeMSec;
                        if (time2.HasValue) time = _imapData.SearchTimeMSecNormalized;
                        break;
                }

            // The base implementation covers unmatched cases and timings that are absent.
            return time ?? base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
        }

        public override BaseSyntheticNodeRawData CreateRawData() => new SyntheticNodeIMapRawData();

        /// <summary>
        /// Maps a code to an error category. Zero gives None. Otherwise the checks run in order
        /// (DNS, connection, timeout, content) and the first match wins, so a code matching several
        /// categories gets the earliest one. A code matching none gives Unknown.
        /// </summary>
        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            var available = AvailableSyntheticErrorType.None;
            if (errorCode != 0)
            {
                if (IMapData.IsErrorDns(errorCode)) available = AvailableSyntheticErrorType.Dns;
                else if (IMapData.IsErrorConnection(errorCode)) available = AvailableSyntheticErrorType.Connection;
                else if (IMapData.IsErrorTimeout(errorCode)) available = AvailableSyntheticErrorType.Timeout;
                else if (IMapData.IsErrorPageContent(errorCode)) available = AvailableSyntheticErrorType.Content;
                else available = AvailableSyntheticErrorType.Unknown;
            }

            return available;
        }

        public override void ValidateVersion()
        {
            base.ValidateVersion();
            BinaryFileUtility.ValidateVersion(this, nameof(VersionIMap), VersionIMap, CurrentVersionValueIMap);
            // Runs after the base and IMAP-version checks, so a bad outer version is reported
            // before any inner one.
            _imapData?.ValidateVersion();
        }

        protected override void GetMonitorContent(HtmlWriter writer)
        {
            // Appends an "IMap" row, rendered by the monitor query helper, after the base rows.
            const MonitorFormat format = MonitorFormat.None;
            base.GetMonitorContent(writer);
            writer.TableKeyValueRecord(
                "IMap",
                MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _imapData));
        }

        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode,
            ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
            // Only the IMAP error decides the failure, and an ignorable error does not count. On
            // failure the IMAP code is copied into errorCode, while the other ref outputs are left
            // unchanged.
            var fail = _imapData.HasError && !IsErrorIgnorable(alertGroupItem);
            if (fail) errorCode = (ushort)_imapData.ErrorCode;
            return fail;
        }

        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource,
            ref bool isCritical, ref string errorValue)
        {
            var fail = false;
            // Only the IMapCommand and IMapMessage subtypes run the base content match. Every
            // other subtype returns false here.
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.IMapCommand:
                case AvailableAlertSubtype.IMapMessage:
                    fail = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
                    // When the alert treats a match as a page failure, the content failure is
                    // cleared. The IMAP error code is set to UnknownError instead, so the result
                    // is then seen through the error path.
                    if (fail && alertGroupItem.DoTreatAsPageFailure)
                    {
                        fail = false;
                        _imapData.ErrorCode = AvailableIMapErrorCode.UnknownError;
                    }

                    break;
            }

            return fail;
        }

        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey,
            ref string errorValue, ref byte transactionStepIndex)
        {
            // A base address match is turned into a page failure only for IMapMessage, by clearing
            // the result and setting UnknownError. Every other subtype keeps its true result.
            var result = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            if (result && alertGroupItem.DoTreatAsPageFailure)
            {
                result = false;
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.IMapMessage:
                        _imapData.ErrorCode = AvailableIMapErrorCode.UnknownError;
                        break;
                    default:
                        result = true;
                        break;
                }
            }

            return result;
        }
    }
}
