/*
 * Holds the result of one SSH synthetic-node test by wrapping an SshData and exposing its timings,
 * sizes and failure flags through the overrides the base result type expects. Binary serialization
 * writes the base data, then this class's version byte, then the SshData, and Read must consume
 * them in that same order. Alert evaluation first looks up SSH-specific timings by alert subtype
 * or metric type and falls back to the base class when none applies. The address and content alert
 * checks can write an error code into the shared SshData, which ErrorCode, HasError and
 * CheckAlertPageFailure then read back.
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
using MivoRia.Hawk.Common.Interfaces.DataObjects;
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [DataContract]
    public class SyntheticNodeSshTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, IEquatable<SyntheticNodeSshTestResultsData>
    {
        public const byte CurrentVersionValueSsh = 1;

        public const string RandomizeVersionSshKey = "SyntheticNodeSshTestResultsData.Version";

        private const string ThisClass = "SyntheticNodeSshTestResultsData";

        /// <summary>
        /// Randomization entry for the SSH version, registered under the same key string as
        /// RandomizeVersionSshKey.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionSsh = new RandomizeParameter("SyntheticNodeSshTestResultsData.Version", 1L);

        /// <summary>
        /// Only the monitor-type and copy constructors set this; it is handed to CreateRawData.
        /// Read, Clear and the other constructors leave it as it is, so a deserialized instance
        /// keeps false.
        /// </summary>
        private bool _doCustomInsightHandling;

        private byte _versionSsh = 1;

        /// <summary>
        /// Starts as an empty instance, and the Ssh setter refuses null, so the many pass-through
        /// properties below can read it directly.
        /// </summary>
        private SshData _sshData = new SshData();

        [DataMember]
        public SshData Ssh
        {
            get
            {
                return _sshData;
            }
            set
            {
                // A null assignment is ignored and the current SshData is kept rather than
                // cleared.
                if (value != null)
                {
                    _sshData = value;
                }
            }
        }

        public int BannerExchangeTimeMSec => _sshData.BannerExchangeTimeMSecNormalized;

        public int ExecCommandResultsBytes => _sshData.ExecCommandResultsBytes;

        public bool HasAuthenticationFailure => _sshData.HasAuthenticationFailure;

        public bool HasExecCommandFailure => _sshData.HasExecCommandFailure;

        public byte VersionSsh
        {
            get
            {
                return _versionSsh;
            }
            private set
            {
                // The private setter runs the value through ValidateVersionForReading with version
                // 1, so Randomize cannot store an unchecked version.
                _versionSsh = BaseVersionedData.ValidateVersionForReading(value, 1);
            }
        }

        /// <summary>
        /// Unlike VersionSsh, this setter writes the field with no validation, so a test can plant
        /// an unsupported version before calling Write or ValidateVersion.
        /// </summary>
        public byte VersionSshForUnitTest
        {
            get
            {
                return _versionSsh;
            }
            set
            {
                _versionSsh = value;
            }
        }

        public uint? ReturnCode => _sshData.ReturnCode;

        public int ServiceRequestExchangeTimeMSec => _sshData.ServiceRequestExchangeTimeMSecNormalized;

        public override IPAddress Address => _sshData.Address;

        public override long? ByteLengthPage => _sshData.ExecCommandResultsBytes;

        public override long ByteLengthTotalPageWithoutLoadCheck
        {
            get
            {
                long? byteLengthPage = ByteLengthPage;
                // A null page length becomes 0 here.
                return byteLengthPage.GetValueOrDefault();
            }
        }

        public override object ContentData => _sshData.ExecCommandResults;

        /// <summary>
        /// The SSH error enum is converted to its integer value for the base error handling.
        /// </summary>
        public override int ErrorCode => (int)_sshData.ErrorCode;

        public override bool HasConnectionFailure => _sshData.HasConnectionFailure;

        public override bool HasDnsFailure => _sshData.HasDnsFailure;

        public override bool HasError => _sshData.HasError;

        public override bool HasPageContentFailure => _sshData.HasPageContentFailure;

        public override string Host => _sshData.Host;

        public override string Name => _sshData.HostAddress;

        public override int? ResponseTimeMSecAuthentication => _sshData.AuthenticationTimeMSecNormalized;

        public override int ResponseTimeMSecConnect => _sshData.ConnectTimeMSecNormalized;

        public override int ResponseTimeMSecDns => _sshData.DnsTimeMSecNormalized;

        public override int ResponseTimeMSecSsl => _sshData.KeyExchangeTimeMSecNormalized;

        public override int ResponseTimeMSecReceive => _sshData.ExecCommandTimeMSecNormalized;

        public SyntheticNodeSshTestResultsData()
        {
        }

        public SyntheticNodeSshTestResultsData(AvailableMonitorType monitorType)
        {
            // The flag is true only for the NodeSSHInsight monitor type; every other type leaves
            // it false.
            _doCustomInsightHandling = monitorType == AvailableMonitorType.NodeSSHInsight;
        }

        public SyntheticNodeSshTestResultsData(bool applySyntheticNodeMachineName)
            : base(applySyntheticNodeMachineName)
        {
        }

        public SyntheticNodeSshTestResultsData(SyntheticNodeSshTestResultsData copyFrom)
            : base(copyFrom)
        {
            _versionSsh = copyFrom._versionSsh;
            // A new SshData is built from the source's, so the clone does not hold the same
            // SshData object as the original.
            _sshData = new SshData(copyFrom._sshData);
            _doCustomInsightHandling = copyFrom._doCustomInsightHandling;
        }

        public SyntheticNodeSshTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, SshData sshData)
            : base(copyFrom, true, false)
        {
            // Goes through the Ssh setter, so a null sshData leaves the fresh empty SshData in
            // place; version stays 1 and the insight flag stays false.
            Ssh = sshData;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base class's parameters are gathered at its version 2, and then RandomizeUtility
            // adds this class's version entry at version 1 under its key.
            IDictionary<string, RandomizeParameter> versionParameters = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
            return RandomizeUtility.GetVersionParameters(version, versionParameters, 1, "SyntheticNodeSshTestResultsData.Version");
        }

        public override void Clear()
        {
            base.Clear();
            // Resets the wrapped SshData after the base fields; the version byte and insight flag
            // are not touched.
            _sshData.Clear();
        }

        public override object Clone()
        {
            return new SyntheticNodeSshTestResultsData(this);
        }

        public override BaseSyntheticNodeRawData CreateRawData()
        {
            // The raw-data object receives the insight flag chosen at construction.
            return new SyntheticNodeSshRawData(_doCustomInsightHandling);
        }

        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            // A failed test yields no response time for any alert.
            if (HasError)
            {
                return null;
            }
            int? result = null;
            // With no metric type the alert subtype picks the timing; otherwise the metric type
            // does. A raw timing of 0 counts as not measured, so no value is produced for it.
            if (!alertGroupItem.MetricTypeId.HasValue)
            {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.ConnectResponseTime:
                        if (_sshData.ConnectTimeMSec != 0)
                        {
                            result = _sshData.ConnectTimeMSecNormalized;
                        }
                        break;
                    case AvailableAlertSubtype.DnsResponseTime:
                        if (_sshData.DnsTimeMSec != 0)
                        {
                            result = _sshData.DnsTimeMSecNormalized;
                        }
                        break;
                    case AvailableAlertSubtype.ResponseTime:
                        {
                            // Execution time is tested for presence rather than for 0, so a
                            // measured 0 ms still returns its normalized value.
                            int? execCommandTimeMSec = _sshData.ExecCommandTimeMSec;
                            if (execCommandTimeMSec.HasValue)
                            {
                                result = _sshData.ExecCommandTimeMSecNormalized;
                            }
                            break;
                        }
                    case AvailableAlertSubtype.ResponseTimeSsl:
                        if (_sshData.KeyExchangeTimeMSec != 0)
                        {
                            result = _sshData.KeyExchangeTimeMSecNormalized;
                        }
                        break;
                }
            }
            else
            {
                // Metric types map onto SSH phases: ResponseTimeSsl reads authentication,
                // DnsResponseTimeSsh banner exchange, DnsResponseTimeSsl service-request exchange
                // and ResponseTimeSsh key exchange. ResponseTime and Network both read execution
                // time.
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value)
                {
                    case AvailablePartitionTestReportMetricType.ResponseTimeSsl:
                        if (_sshData.AuthenticationTimeMSec != 0)
                        {
                            result = _sshData.AuthenticationTimeMSecNormalized;
                        }
                        break;
                    case AvailablePartitionTestReportMetricType.DnsResponseTimeSsh:
                        if (_sshData.BannerExchangeTimeMSec != 0)
                        {
                            result = _sshData.BannerExchangeTimeMSecNormalized;
                        }
                        break;
                    case AvailablePartitionTestReportMetricType.ConnectResponseTime:
                        if (_sshData.ConnectTimeMSec != 0)
                        {
                            result = _sshData.ConnectTimeMSecNormalized;
                        }
                        break;
                    case AvailablePartitionTestReportMetricType.DnsResponseTime:
                        if (_sshData.DnsTimeMSec != 0)
                        {
                            result = _sshData.DnsTimeMSecNormalized;
                        }
                        break;
                    case AvailablePartitionTestReportMetricType.ResponseTime:
                    case AvailablePartitionTestReportMetricType.Network:
                        if (_sshData.ExecCommandTimeMSec.HasValue)
                        {
                            result = _sshData.ExecCommandTimeMSecNormalized;
                        }
                        break;
                    case AvailablePartitionTestReportMetricType.DnsResponseTimeSsl:
                        if (_sshData.ServiceRequestExchangeTimeMSec != 0)
                        {
                            result = _sshData.ServiceRequestExchangeTimeMSecNormalized;
                        }
                        break;
                    case AvailablePartitionTestReportMetricType.ResponseTimeSsh:
                        if (_sshData.KeyExchangeTimeMSec != 0)
                        {
                            result = _sshData.KeyExchangeTimeMSecNormalized;
                        }
                        break;
                }
            }
            // Covers both unlisted subtypes or metric types and zero timings. For example, a
            // DnsResponseTime alert with DnsTimeMSec 0 leaves result null, and the base class
            // answers instead.
            if (!result.HasValue)
            {
                return base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
            }
            return result;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // Assigning through VersionSsh applies its read validation to the random byte.
            VersionSsh = RandomizeUtility.RandomByte(parameters, RandomizeVersionSsh);
            _sshData.Randomize(parameters);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // The field is assigned directly, so the VersionSsh setter's validation is not applied
            // to the byte read; ValidateVersion can check it afterwards.
            _versionSsh = reader.ReadByte();
            _sshData.Read(reader);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The field is passed by ref to ValidateVersionForWriting, and the byte that method
            // returns is what gets written, between the base data and the SshData.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSsh, 1));
            _sshData.Write(writer);
        }

        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            AvailableSyntheticErrorType result = AvailableSyntheticErrorType.Unknown;
            // Error code 0 means no error and stays Unknown. Otherwise the SshData classifiers are
            // tried in order (DNS, connection, page content), the first match wins, and anything
            // else is GeneralError.
            if (errorCode != 0)
            {
                if (SshData.IsErrorDns(errorCode))
                {
                    result = AvailableSyntheticErrorType.Dns;
                }
                else if (SshData.IsErrorConnection(errorCode))
                {
                    result = AvailableSyntheticErrorType.Connect;
                }
                else if (SshData.IsErrorPageContent(errorCode))
                {
                    result = AvailableSyntheticErrorType.PageContentError;
                }
                else
                {
                    result = AvailableSyntheticErrorType.GeneralError;
                }
            }
            return result;
        }

        public override void ValidateVersion()
        {
            base.ValidateVersion();
            // Checks this class's version against 1 and then lets the SshData check its own.
            BinaryFileUtility.ValidateVersion(this, "VersionSsh", VersionSsh, 1);
            _sshData?.ValidateVersion();
        }

        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            // Any other result type, or null, compares unequal.
            if (!(other is SyntheticNodeSshTestResultsData other2))
            {
                return false;
            }
            return Equals(other2);
        }

        public bool Equals(SyntheticNodeSshTestResultsData other)
        {
            // The insight-handling flag is not part of equality; only the base data, the SSH
            // version and the SshData are compared.
            bool isEqual = base.Equals(other) && _versionSsh.Equals(other._versionSsh) && _sshData.Equals(other._sshData);
            return isEqual;
        }

        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
        {
            bool result = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            // The override acts only when the base check passed and the alert is configured to
            // count as a page failure.
            if (result && alertGroupItem.DoTreatAsPageFailure)
            {
                result = false;
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    // An address match becomes a failure: the result turns false and the Alert
                    // error code is stored in the SshData, where ErrorCode and
                    // CheckAlertPageFailure see it. Other subtypes keep the base result of true.
                    case AvailableAlertSubtype.AddressMatch:
                        _sshData.ErrorCode = AvailableSshErrorCode.Alert;
                        break;
                    default:
                        result = true;
                        break;
                }
            }
            return result;
        }

        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue)
        {
            bool result = false;
            // Only the two content-match subtypes reach the base check; every other subtype
            // returns false without consulting it.
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.ContentMatch:
                case AvailableAlertSubtype.ContentMatchRegex:
                    result = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
                    // A match configured as a page failure is turned into a failure, with the
                    // ContentMatch error code recorded in the SshData.
                    if (result && alertGroupItem.DoTreatAsPageFailure)
                    {
                        result = false;
                        _sshData.ErrorCode = AvailableSshErrorCode.ContentMatch;
                    }
                    break;
            }
            return result;
        }

        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
            bool hasError = _sshData.HasError;
            if (hasError)
            {
                // An error is reported only when IsErrorIgnorable rejects ignoring it for this
                // alert.
                hasError = !IsErrorIgnorable(alertGroupItem);
                if (hasError)
                {
                    // Only errorCode is filled in, narrowed to ushort; errorValue and the
                    // transaction-step arguments are left unchanged.
                    errorCode = (ushort)_sshData.ErrorCode;
                }
            }
            return hasError;
        }

        protected override void GetMonitorContent(HtmlWriter writer)
        {
            MonitorFormat monitorFormat = MonitorFormat.Html;
            base.GetMonitorContent(writer);
            // Adds a row keyed "Ssh" after the base content, holding the SshData rendered in HTML
            // monitor format.
            writer.TableKeyValueRecord("Ssh", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _sshData));
        }
    }
}
