/*
 * Holds the result of one SMTP synthetic test by wrapping a single SmtpData instance and exposing
 * its address, mail size, failure flags and normalized phase timings through the base result's
 * overridable members. Binary Write and Read handle the base fields first, then a one-byte SMTP
 * section version, then the SmtpData payload, and both must keep that order. Alert evaluation
 * picks the SMTP phase timing that an alert subtype or metric type asks for, and falls back to the
 * base class when there is no match or the phase was not timed. When an alert item says to treat a
 * failure as a page failure, some checks write an SMTP error code into the payload instead of
 * reporting the alert.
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
    public class SyntheticNodeSmtpTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, IEquatable<SyntheticNodeSmtpTestResultsData>
    {
        /// <summary>
        /// Version of the SMTP-specific section only. It is written after everything the base class
        /// writes.
        /// </summary>
        public const byte CurrentVersionValueSmtp = 1;
        public const string RandomizeVersionSmtpKey = "SyntheticNodeSmtpTestResultsData.Version";
        private static readonly RandomizeParameter RandomizeVersionSmtp =
            new RandomizeParameter(RandomizeVersionSmtpKey, CurrentVersionValueSmtp);
        private byte _versionSmtp = CurrentVersionValueSmtp;
        /// <summary>
        /// Starts as an empty payload, and no path in this class replaces it with null: the Smtp
        /// setter ignores null, and the copy constructor and Read reuse or rebuild an instance.
        /// </summary>
        private SmtpData _smtpData = new SmtpData();

        [DataMember]
        public SmtpData Smtp { get { return _smtpData; } set { if (value != null) _smtpData = value; } }

        /// <summary>
        /// The private setter passes the value through ValidateVersionForReading against the
        /// current version. Randomize uses it so a random version is checked.
        /// </summary>
        public byte VersionSmtp { get { return _versionSmtp; } private set { _versionSmtp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSmtp); } }

        /// <summary>
        /// Sets the field directly without version validation, so tests can store any version byte.
        /// </summary>
        public byte VersionSmtpForUnitTest { get { return _versionSmtp; } set { _versionSmtp = value; } }

        public override IPAddress Address { get { return _smtpData.Address; } }

        /// <summary>
        /// Both the page length and the send length report MailBytes. Here it is widened to long,
        /// so this value always has a value.
        /// </summary>
        public override long? ByteLengthPage { get { return _smtpData.MailBytes; } }

        public override int? ByteLengthSend { get { return _smtpData.MailBytes; } }

        /// <summary>
        /// Equals MailBytes, because ByteLengthPage comes from a non-nullable int.
        /// </summary>
        public override long ByteLengthTotalPageWithoutLoadCheck { get { return ByteLengthPage.GetValueOrDefault(); } }

        public override object ContentData { get { return _smtpData.ServerData; } }

        /// <summary>
        /// Casts the SmtpData error code enum to its integer value.
        /// </summary>
        public override int ErrorCode { get { return (int) _smtpData.ErrorCode; } }

        public bool HasAuthenticationFailure { get { return _smtpData.HasAuthenticationFailure; } }

        public override bool HasConnectionFailure { get { return _smtpData.HasConnectionFailure; } }

        public override bool HasDnsFailure { get { return _smtpData.HasDnsFailure; } }

        public override bool HasError { get { return _smtpData.HasError; } }

        public bool HasGreetingFailure { get { return _smtpData.HasGreetingFailure; } }

        public bool HasHeloFailure { get { return _smtpData.HasHeloFailure; } }

        public override bool HasPageContentFailure { get { return _smtpData.HasPageContentFailure; } }

        public bool HasSendFailure { get { return _smtpData.HasSendFailure; } }

        public override bool HasSslFailure { get { return _smtpData.HasSslFailure; } }

        public override string Host { get { return _smtpData.Host; } }

        public int MailBytes { get { return _smtpData.MailBytes; } }

        /// <summary>
        /// Reports HostAddress rather than Host.
        /// </summary>
        public override string Name { get { return _smtpData.HostAddress; } }

        public override int? ResponseTimeMSecAuthentication { get { return _smtpData.MailAuthenticationTimeMSecNormalized; } }

        public override int ResponseTimeMSecConnect { get { return _smtpData.ConnectTimeMSecNormalized; } }

        public override int ResponseTimeMSecDns { get { return _smtpData.DnsTimeMSecNormalized; } }

        public int ResponseTimeMSecHelo { get { return _smtpData.MailHeloTimeMSecNormalized; } }

        public override int ResponseTimeMSecSend { get { return _smtpData.MailSendTimeMSecNormalized; } }

        public override int ResponseTimeMSecSsl { get { return _smtpData.MailSslTimeMSecNormalized; } }

        /// <summary>
        /// The base class's wait time is the SMTP greeting time.
        /// </summary>
        public override int ResponseTimeMSecWait { get { return _smtpData.MailGreetingTimeMSecNormalized; } }

        public SyntheticNodeSmtpTestResultsData()
        {
        }

        public SyntheticNodeSmtpTestResultsData(bool applySyntheticNodeMachineName) :
            base(applySyntheticNodeMachineName)
        {
        }

        /// <summary>
        /// Copies the payload into a new SmtpData, so a clone and its source do not share the same
        /// SMTP object.
        /// </summary>
        public SyntheticNodeSmtpTestResultsData(SyntheticNodeSmtpTestResultsData copyFrom) :
            base(copyFrom)
        {
            _versionSmtp = copyFrom._versionSmtp;
            _smtpData = new SmtpData(copyFrom._smtpData);
        }

        /// <summary>
        /// Takes the base fields from another result and attaches the given payload through the
        /// Smtp setter. A null payload therefore leaves the fresh empty SmtpData in place.
        /// </summary>
        public SyntheticNodeSmtpTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom,
            SmtpData portTcpData) : base(copyFrom, true, false)
        {
            Smtp = portTcpData;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base parameters are always requested for version 2, whatever version is passed.
            // The SMTP version parameter is then layered on top under RandomizeVersionSmtpKey.
            var basePar = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
            return RandomizeUtility.GetVersionParameters(version, basePar, CurrentVersionValueSmtp, RandomizeVersionSmtpKey);
        }

        public override object Clone()
        {
            return new SyntheticNodeSmtpTestResultsData(this);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The version field is passed by ref, so the validation can change the stored byte
            // before it is written.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSmtp, CurrentVersionValueSmtp));
            _smtpData.Write(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Reads the raw version byte and then the payload, in the same order Write used.
            _versionSmtp = reader.ReadByte();
            _smtpData.Read(reader);
        }

        public override void Clear()
        {
            base.Clear();
            // Clears the existing payload in place rather than replacing it.
            _smtpData.Clear();
        }

        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            // Any other result type, and null, compares as not equal.
            var smtpOther = other as SyntheticNodeSmtpTestResultsData;
            return smtpOther != null && Equals(smtpOther);
        }

        public bool Equals(SyntheticNodeSmtpTestResultsData other)
        {
            // Short-circuits: the version and the payload are only compared once the base fields
            // match.
            var result = base.Equals(other) &&
                         _versionSmtp.Equals(other._versionSmtp) &&
                         _smtpData.Equals(other._smtpData);
            return result;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // Goes through the private setter, so the random version is checked against
            // CurrentVersionValueSmtp.
            VersionSmtp = RandomizeUtility.RandomByte(parameters, RandomizeVersionSmtp);
            _smtpData.Randomize(parameters);
        }

        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            // A failed test has no response time for any alert.
            if (HasError)
                return null;
            var result = new int?();
            // A metric type, when present, takes priority over the alert subtype. Helo and
            // server-response timings can only be reached through a metric type.
            if (!alertGroupItem.MetricTypeId.HasValue)
            {
                switch ((AvailableAlertSubtype) alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.SmtpConnect:
                        // A raw timing of 0 means the phase was not measured. The result stays
                        // null, and the base value is used. Example: SmtpConnect with
                        // ConnectTimeMSec 0 gives null, which then falls through to
                        // base.GetAlertResponseTime.
                        result = _smtpData.ConnectTimeMSec != 0
                                     ? _smtpData.ConnectTimeMSecNormalized
                                     : new int?();
                        break;
                    case AvailableAlertSubtype.SmtpDns:
                        result = _smtpData.DnsTimeMSec != 0 ? _smtpData.DnsTimeMSecNormalized : new int?();
                        break;
                    case AvailableAlertSubtype.SmtpMailSend:
                        result = _smtpData.MailSendTimeMSec != 0
                                     ? _smtpData.MailSendTimeMSecNormalized
                                     : new int?();
                        break;
                    case AvailableAlertSubtype.SmtpAuth:
                        result = _smtpData.MailAuthenticationTimeMSec != 0
                                     ? _smtpData.MailAuthenticationTimeMSecNormalized
                                     : new int?();
                        break;
                    case AvailableAlertSubtype.SmtpSslHandshake:
                        result = _smtpData.MailSslTimeMSec != 0
                                     ? _smtpData.MailSslTimeMSecNormalized
                                     : new int?();
                        break;
                }
            }
            else
            {
                switch ((AvailablePartitionTestReportMetricType) alertGroupItem.MetricTypeId.Value)
                {
                    case AvailablePartitionTestReportMetricType.SmptAuthenticationTime:
                        result = _smtpData.MailAuthenticationTimeMSec != 0
                                     ? _smtpData.MailAuthenticationTimeMSecNormalized
                                     : new int?();
                        break;
                    case AvailablePartitionTestReportMetricType.SmtpConnectionTime:
                        result = _smtpData.ConnectTimeMSec != 0
                                     ? _smtpData.ConnectTimeMSecNormalized
                                     : new int?();
                        break;
                    case AvailablePartitionTestReportMetricType.SmtpDns:
                        result = _smtpData.DnsTimeMSec != 0 ? _smtpData.DnsTimeMSecNormalized : new int?();
                        break;
                    case AvailablePartitionTestReportMetricType.SmtpHeloTime:
                        result = 0 != _smtpData.MailHeloTimeMSec
                                     ? _smtpData.MailHeloTimeMSecNormalized
                                     : new int?();
                        break;
                    case AvailablePartitionTestReportMetricType.SmtpMailSendTime:
                        result = _smtpData.MailSendTimeMSec != 0
                                     ? _smtpData.MailSendTimeMSecNormalized
                                     : new int?();
                        break;
                    case AvailablePartitionTestReportMetricType.SmtpSslHandshakeTime:
                        result = _smtpData.MailSslTimeMSec != 0
                                     ? _smtpData.MailSslTimeMSecNormalized
                                     : new int?();
                        break;
                    case AvailablePartitionTestReportMetricType.SmtpServerResponseTime:
                        // Server response time is the greeting phase timing.
                        result = 0 != _smtpData.MailGreetingTimeMSec
                                     ? _smtpData.MailGreetingTimeMSecNormalized
                                     : new int?();
                        break;
                }
            }
            // Any unmatched subtype or metric, or any unmeasured phase, defers to the base
            // implementation.
            return result ?? base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
        }

        public override BaseSyntheticNodeRawData CreateRawData()
        {
            return new SyntheticNodeSmtpRawData();
        }

        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            // Error code 0 maps to Undefined. For other codes the checks run in order DNS,
            // connection, SSL, page content, and the first match wins. A code that matches none of
            // them maps to Other.
            var type = AvailableSyntheticErrorType.Undefined;
            if (errorCode != 0)
            {
                if (SmtpData.IsErrorDns(errorCode))
                    type = AvailableSyntheticErrorType.Dns;
                else if (SmtpData.IsErrorConnection(errorCode))
                    type = AvailableSyntheticErrorType.Connection;
                else if (SmtpData.IsErrorSsl(errorCode))
                    type = AvailableSyntheticErrorType.Ssl;
                else if (SmtpData.IsErrorPageContent(errorCode))
                    type = AvailableSyntheticErrorType.PageContent;
                else
                    type = AvailableSyntheticErrorType.Other;
            }
            return type;
        }

        public override void ValidateVersion()
        {
            base.ValidateVersion();
            // Checks the SMTP section version after the base version, and then the payload's own
            // version.
            this.ValidateVersion(nameof(this.VersionSmtp), this.VersionSmtp, CurrentVersionValueSmtp);
            _smtpData?.ValidateVersion();
        }

        protected override void GetMonitorContent(HtmlWriter writer)
        {
            const MonitorFormat format = MonitorFormat.Html;
            base.GetMonitorContent(writer);
            // Adds a row labelled Smtp that holds the payload's HTML header, content and footer.
            writer.TableKeyValueRecord("Smtp", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _smtpData));
        }

        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
            // An SMTP error counts only when the alert item does not mark it ignorable. Only
            // errorCode is filled in, narrowed to ushort. The other ref parameters are left as
            // they came in.
            var isError = _smtpData.HasError && !this.IsErrorIgnorable(alertGroupItem);
            if (isError)
                errorCode = (ushort) _smtpData.ErrorCode;
            return isError;
        }

        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue)
        {
            var isError = false;
            // Only the FindText and DoNotFindText subtypes are checked here. Every other subtype
            // returns false.
            switch ((AvailableAlertSubtype) alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.FindText:
                case AvailableAlertSubtype.DoNotFindText:
                    isError = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
                    // In treat-as-page-failure mode, a text match failure is recorded as
                    // PageValidationFailure in the payload, and no content error is reported here.
                    if (isError && alertGroupItem.DoTreatAsPageFailure)
                    {
                        isError = false;
                        _smtpData.ErrorCode = AvailableSmtpErrorCode.PageValidationFailure;
                    }
                    break;
            }
            return isError;
        }

        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
        {
            var isError = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            // In treat-as-page-failure mode, an Address failure becomes ResolverFailure in the
            // payload and is not reported. Any other subtype keeps reporting the error.
            if (isError && alertGroupItem.DoTreatAsPageFailure)
            {
                isError = false;
                switch ((AvailableAlertSubtype) alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.Address:
                        _smtpData.ErrorCode = AvailableSmtpErrorCode.ResolverFailure;
                        break;
                    default:
                        isError = true;
                        break;
                }
            }
            return isError;
        }
    }
}
