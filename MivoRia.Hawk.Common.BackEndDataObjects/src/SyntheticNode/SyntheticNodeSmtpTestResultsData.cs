/*
 * Presents an SmtpData record as a synthetic-node test result, forwarding its address, mail byte
 * count, failure flags and normalized timings to the members the base result class exposes. The
 * class adds its own version byte: Write emits the base data, then that byte, then the SMTP data,
 * and Read consumes them in the same order. GetAlertResponseTime picks an SMTP timing by metric
 * type or alert subtype and falls back to the base result when none applies. The alert-check
 * overrides can write an SMTP error code into the shared SmtpData, turning a content or address
 * alert into a page failure.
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
    /// <summary>
    /// Two serialization paths coexist: the data contract, where Smtp is this class's only
    /// DataMember, and the binary Write/Read pair, which also carries the SMTP version byte.
    /// </summary>
    [DataContract]
    [Serializable]
    public class SyntheticNodeSmtpTestResultsData :
        DebugOnErrorBaseSyntheticNodeTestResultsData, ITestResultsData, IEquatable<SyntheticNodeSmtpTestResultsData>
    {
        public SyntheticNodeSmtpTestResultsData()
        {
        }

        public SyntheticNodeSmtpTestResultsData(bool isFrameworkData)
            : base(isFrameworkData)
        {
        }

        /// <summary>
        /// Builds a new SmtpData from the source's rather than sharing the reference, so the copy
        /// and the original hold separate objects; Clone depends on this constructor.
        /// </summary>
        public SyntheticNodeSmtpTestResultsData(SyntheticNodeSmtpTestResultsData copyFrom)
            : base(copyFrom)
        {
            _versionSmtp = copyFrom._versionSmtp;
            _smtpData = new SmtpData(copyFrom._smtpData);
        }

        /// <summary>
        /// Assigns through the Smtp property, so a null portTcpData is ignored and the field keeps
        /// the empty SmtpData from its initializer.
        /// </summary>
        public SyntheticNodeSmtpTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom,
                                                SmtpData portTcpData)
            : base(copyFrom, true, false)
        {
            Smtp = portTcpData;
        }

        /// <summary>
        /// Version written by Write and accepted by the version checks; raising it requires
        /// matching changes in Write, Read and GetVersionParameters.
        /// </summary>
        public const byte CurrentVersionValueSmtp = 1;
        public const string RandomizeVersionSmtpKey = "SyntheticNodeSmtpTestResultsData.Version";
        /// <summary>
        /// The only candidate value listed for randomization is CurrentVersionValueSmtp.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionSmtp = new RandomizeParameter(RandomizeVersionSmtpKey, new long[] { CurrentVersionValueSmtp });

        [DataMember]
        public SmtpData Smtp
        {
            get
            {
                return _smtpData;
            }

            set
            {
                // Null assignments are dropped, so this setter never leaves _smtpData null; the
                // forwarding getters below dereference it without checks.
                if (value != null)
                {
                    _smtpData = value;
                }
            }
        }

        public byte VersionSmtp
        {
            get
            {
                return _versionSmtp;
            }

            private set
            {
                // Used by Randomize; Read assigns the field directly, and ValidateVersion checks
                // the stored value later.
                _versionSmtp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSmtp);
            }
        }

        /// <summary>
        /// Sets the byte with no validation, letting tests store versions the normal setter would
        /// reject.
        /// </summary>
        public byte VersionSmtpForUnitTest
        {
            get
            {
                return _versionSmtp;
            }

            set
            {
                _versionSmtp = value;
            }
        }

        public override IPAddress Address
        {
            get
            {
                return _smtpData.Address;
            }
        }

        /// <summary>
        /// Both this and ByteLengthSend return the same int MailBytes, which converts implicitly to
        /// the nullable type and so is never null here.
        /// </summary>
        public override long? ByteLengthPage
        {
            get
            {
                return _smtpData.MailBytes;
            }
        }

        public override int? ByteLengthSend
        {
            get
            {
                return _smtpData.MailBytes;
            }
        }

        /// <summary>
        /// Because ByteLengthPage is never null, this equals MailBytes; for example 2048 mail bytes
        /// give 2048.
        /// </summary>
        public override long ByteLengthTotalPageWithoutLoadCheck
        {
            get
            {
                return ByteLengthPage.GetValueOrDefault();
            }
        }

        public override object ContentData
        {
            get
            {
                return _smtpData.ServerData;
            }
        }

        public override int ErrorCode
        {
            get
            {
                return (int)_smtpData.ErrorCode;
            }
        }

        public bool HasAuthenticationFailure
        {
            get
            {
                return _smtpData.HasAuthenticationFailure;
            }
        }

        public override bool HasConnectionFailure
        {
            get
            {
                return _smtpData.HasConnectionFailure;
            }
        }

        public override bool HasDnsFailure
        {
            get
            {
                return _smtpData.HasDnsFailure;
            }
        }

        public override bool HasError
        {
            get
            {
                return _smtpData.HasError;
            }
        }

        public bool HasGreetingFailure
        {
            get
            {
                return _smtpData.HasGreetingFailure;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704")]
        public bool HasHeloFailure
        {
            get
            {
                return _smtpData.HasHeloFailure;
            }
        }

        public override bool HasPageContentFailure
        {
            get
            {
                return _smtpData.HasPageContentFailure;
            }
        }

        public bool HasSendFailure
        {
            get
            {
                return _smtpData.HasSendFailure;
            }
        }

        public override bool HasSslFailure
        {
            get
            {
                return _smtpData.HasSslFailure;
            }
        }

        public override string Host
        {
            get
            {
                return _smtpData.Host;
            }
        }

        public int MailBytes
        {
            get
            {
                return _smtpData.MailBytes;
            }
        }

        /// <summary>
        /// Uses HostAddress, not Host, as the display name.
        /// </summary>
        public override string Name
        {
            get
            {
                return _smtpData.HostAddress;
            }
        }

        public override int? ResponseTimeMSecAuthentication
        {
            get
            {
                return _smtpData.MailAuthenticationTimeMSecNormalized;
            }
        }

        public override int ResponseTimeMSecConnect
        {
            get
            {
                return _smtpData.ConnectTimeMSecNormalized;
            }
        }

        public override int ResponseTimeMSecDns
        {
            get
            {
                return _smtpData.DnsTimeMSecNormalized;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704")]
        public int ResponseTimeMSecHelo
        {
            get
            {
                return _smtpData.MailHeloTimeMSecNormalized;
            }
        }

        public override int ResponseTimeMSecSend
        {
            get
            {
                return _smtpData.MailSendTimeMSecNormalized;
            }
        }

        public override int ResponseTimeMSecSsl
        {
            get
            {
                return _smtpData.MailSslTimeMSecNormalized;
            }
        }

        /// <summary>
        /// The SMTP greeting time serves as the generic wait time.
        /// </summary>
        public override int ResponseTimeMSecWait
        {
            get
            {
                return _smtpData.MailGreetingTimeMSecNormalized;
            }
        }

        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base parameters are always requested for version 2; the version argument only
            // selects the SMTP-level parameters keyed by RandomizeVersionSmtpKey.
            IDictionary<string, RandomizeParameter> versionParameters = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
            return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueSmtp, RandomizeVersionSmtpKey);
        }

        public override object Clone()
        {
            return new SyntheticNodeSmtpTestResultsData(this);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The version is passed by ref so the helper can act on the field before it is
            // written; the byte must sit between the base data and the SMTP data for Read to parse
            // it.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSmtp, CurrentVersionValueSmtp));
            _smtpData.Write(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Read order must mirror Write exactly: base fields, SMTP version byte, then SmtpData.
            _versionSmtp = reader.ReadByte();
            _smtpData.Read(reader);
        }

        public override void Clear()
        {
            base.Clear();
            _smtpData.Clear();
        }

        /// <summary>
        /// Any other result type, or null, compares unequal, because the cast yields null.
        /// </summary>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            SyntheticNodeSmtpTestResultsData smtp = other as SyntheticNodeSmtpTestResultsData;

            if (smtp == null)
            {
                return false;
            }

            return Equals(smtp);
        }

        public bool Equals(SyntheticNodeSmtpTestResultsData other)
        {
            // Equality covers the base fields, the SMTP version and the SMTP data.
            var ret = base.Equals(other) &&
                   _versionSmtp.Equals(other._versionSmtp) &&
                   _smtpData.Equals(other._smtpData);
            return ret;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // Goes through the private setter, so the randomized byte passes the same read-time
            // version validation.
            VersionSmtp = RandomizeUtility.RandomByte(parameters, RandomizeVersionSmtp);
            _smtpData.Randomize(parameters);
        }

        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            // An errored result reports no response time at all, not even the base value.
            if (HasError)
            {
                return null;
            }

            int? responseTime = null;

            // Without a metric type, the alert subtype picks the timing; subtypes not listed leave
            // the result null.
            if (!alertGroupItem.MetricTypeId.HasValue)
            {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.Connection:
                        // Only positive raw times count; for example a DnsTimeMSec of 0 for a Dns
                        // alert leaves null, so the base value is returned.
                        if (_smtpData.ConnectTimeMSec > 0)
                        {
                            responseTime = _smtpData.ConnectTimeMSecNormalized;
                        }

                        break;
                    case AvailableAlertSubtype.Dns:
                        if (_smtpData.DnsTimeMSec > 0)
                        {
                            responseTime = _smtpData.DnsTimeMSecNormalized;
                        }

                        break;
                    case AvailableAlertSubtype.Send:
                        if (_smtpData.MailSendTimeMSec > 0)
                        {
                            responseTime = _smtpData.MailSendTimeMSecNormalized;
                        }

                        break;
                    case AvailableAlertSubtype.Authentication:
                        if (_smtpData.MailAuthenticationTimeMSec > 0)
                        {
                            responseTime = _smtpData.MailAuthenticationTimeMSecNormalized;
                        }

                        break;
                    case AvailableAlertSubtype.Ssl:
                        // SSL uses a null test instead of "> 0", so a measured SSL time of 0 still
                        // yields a value.
                        if (_smtpData.MailSslTimeMSec != null)
                        {
                            responseTime = _smtpData.MailSslTimeMSecNormalized;
                        }

                        break;
                }
            }
            else
            {
                // Metric types map onto SMTP phases: ResponseWait to authentication,
                // ResponseTransfer to HELO, Processing to send, and GreetingTime to greeting.
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value)
                {
                    case AvailablePartitionTestReportMetricType.ResponseWait:
                        // ResponseWait reads the authentication time here, whereas the
                        // ResponseTimeMSecWait property reads the greeting time.
                        if (_smtpData.MailAuthenticationTimeMSec > 0)
                        {
                            responseTime = _smtpData.MailAuthenticationTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.Connect:
                        if (_smtpData.ConnectTimeMSec > 0)
                        {
                            responseTime = _smtpData.ConnectTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.Dns:
                        if (_smtpData.DnsTimeMSec > 0)
                        {
                            responseTime = _smtpData.DnsTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.ResponseTransfer:
                        // HELO and greeting use "!= 0", so a negative raw time would still produce
                        // a value, unlike the "> 0" checks.
                        if (_smtpData.MailHeloTimeMSec != 0)
                        {
                            responseTime = _smtpData.MailHeloTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.Processing:
                        if (_smtpData.MailSendTimeMSec > 0)
                        {
                            responseTime = _smtpData.MailSendTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.SmtpSslTime:
                        if (_smtpData.MailSslTimeMSec != null)
                        {
                            responseTime = _smtpData.MailSslTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.GreetingTime:
                        if (_smtpData.MailGreetingTimeMSec != 0)
                        {
                            responseTime = _smtpData.MailGreetingTimeMSecNormalized;
                        }

                        break;
                }
            }

            // A null result from either switch defers to the base class's response time.
            return responseTime ?? base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
        }

        public override BaseSyntheticNodeRawData CreateRawData()
        {
            return new SyntheticNodeSmtpRawData();
        }

        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            AvailableSyntheticErrorType ret = AvailableSyntheticErrorType.None;

            // Zero means no error. Otherwise the categories are tested in order DNS, connection,
            // SSL, page content; the first match wins and the remaining codes become Other.
            if (errorCode != 0)
            {
                if (SmtpData.IsErrorDns(errorCode))
                {
                    ret = AvailableSyntheticErrorType.Dns;
                }
                else if (SmtpData.IsErrorConnection(errorCode))
                {
                    ret = AvailableSyntheticErrorType.Connection;
                }
                else if (SmtpData.IsErrorSsl(errorCode))
                {
                    ret = AvailableSyntheticErrorType.Ssl;
                }
                else if (SmtpData.IsErrorPageContent(errorCode))
                {
                    ret = AvailableSyntheticErrorType.PageContent;
                }
                else
                {
                    ret = AvailableSyntheticErrorType.Other;
                }
            }

            return ret;
        }

        public override void ValidateVersion()
        {
            base.ValidateVersion();
            BinaryFileUtility.ValidateVersion(this, nameof(VersionSmtp), VersionSmtp, CurrentVersionValueSmtp);
            // The null-conditional call skips SMTP validation when no SmtpData is present.
            _smtpData?.ValidateVersion();
        }

        private byte _versionSmtp = CurrentVersionValueSmtp;
        private SmtpData _smtpData = new SmtpData();

        protected override void GetMonitorContent(HtmlWriter writer)
        {
            // Always renders in HTML; the SMTP block follows the base monitor content as one
            // key/value row.
            MonitorFormat format = MonitorFormat.Html;

            base.GetMonitorContent(writer);
            writer.TableKeyValueRecord(nameof(Smtp),
                                        MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _smtpData));
        }

        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode,
                                                      ref string errorValue, ref byte transactionStepIndex,
                                                      ref string transactionStepName)
        {
            // An SMTP error counts as a page failure unless the alert marks it ignorable; only
            // then is the SMTP code reported, truncated to ushort.
            bool ret = _smtpData.HasError && !IsErrorIgnorable(alertGroupItem);

            if (ret)
            {
                errorCode = (ushort)_smtpData.ErrorCode;
            }

            return ret;
        }

        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue)
        {
            bool ret = false;

            // Only the content subtypes are evaluated; every other subtype reports no content
            // match.
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.ManualContent:
                case AvailableAlertSubtype.Content:
                    ret = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
                    // When the alert treats matches as page failures, the content alert is
                    // suppressed and recorded instead as the SMTP ContentMismatchExpected error
                    // code, which CheckAlertPageFailure can later report.
                    if (ret && alertGroupItem.DoTreatAsPageFailure)
                    {
                        ret = false;
                        _smtpData.ErrorCode = AvailableSmtpErrorCode.ContentMismatchExpected;
                    }

                    break;
            }

            return ret;
        }

        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey,
                                                  ref string errorValue, ref byte transactionStepIndex)
        {
            bool ret = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            // Only ExpectedConnectionToIpAddress is converted into an SMTP error code; for any
            // other subtype the default branch restores true, so the address alert still fires.
            if (ret && alertGroupItem.DoTreatAsPageFailure)
            {
                ret = false;
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.ExpectedConnectionToIpAddress:
                        _smtpData.ErrorCode = AvailableSmtpErrorCode.AddressLookupIpMismatchMVT;
                        break;

                    default:
                        ret = true;
                        break;
                }
            }
            return ret;
        }
    }
}
