/*
 * Holds the result of one synthetic FTP test run and exposes its measurements to the shared
 * drill-down, alert and monitor code of the base result class. Every override reads or writes one
 * FtpData instance, so alert checks that set its ErrorCode change what later reads of that
 * instance report. Binary Write and Read must move data in the same order: base fields, then the
 * FTP version byte, then the FtpData. Randomize and GetVersionParameters feed this class into
 * randomized tests, while GetAlertResponseTime and the CheckAlert overrides map FTP timings and
 * failures onto the generic alert model.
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
    public class SyntheticNodeFtpTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, IEquatable<SyntheticNodeFtpTestResultsData>
    {
        public const byte CurrentVersionValueFtp = 1;
        public const string RandomizeVersionFtpKey = "SyntheticNodeFtpTestResultsData.Version";
        /// <summary>
        /// Randomized versions are drawn from a set that holds only 1, the same value as
        /// CurrentVersionValueFtp.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionFtp = new RandomizeParameter(SyntheticNodeFtpTestResultsData.RandomizeVersionFtpKey, new long[] { 1 /* CurrentVersionValueFtp */});
        private byte _versionFtp = SyntheticNodeFtpTestResultsData.CurrentVersionValueFtp;
        /// <summary>
        /// Starts as an empty FtpData, and the Ftp setter ignores null, so the members below read
        /// it without null checks.
        /// </summary>
        private FtpData _ftpData = new FtpData();

        #region Constructor

        public SyntheticNodeFtpTestResultsData()
        {
        }

        public SyntheticNodeFtpTestResultsData(bool applySyntheticNodeMachineName) : base(applySyntheticNodeMachineName)
        {
        }

        /// <summary>
        /// Builds a new FtpData from the source's, so the copy and the source do not hold the same
        /// FtpData instance.
        /// </summary>
        public SyntheticNodeFtpTestResultsData(SyntheticNodeFtpTestResultsData copyFrom) : base(copyFrom)
        {
            _versionFtp = copyFrom._versionFtp;
            _ftpData = new FtpData(copyFrom._ftpData);
        }

        /// <summary>
        /// Assigns through the Ftp property, so a null ftpData keeps the default empty FtpData; the
        /// FTP version stays at its current value.
        /// </summary>
        public SyntheticNodeFtpTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, FtpData ftpData) : base(copyFrom, true, false)
        {
            Ftp = ftpData;
        }

        #endregion

        #region Interface properties

        [DataMember]
        public FtpData Ftp
        {
            get { return _ftpData; }
            set { if (value != null) _ftpData = value; }
        }

        /// <summary>
        /// A raw delete time of 0 means the step was not measured and yields null; otherwise the
        /// normalized time is returned.
        /// </summary>
        public int? ResponseTimeMSecFtpDelete => _ftpData.DeleteFileTimeMSec == 0 ? (int?)null : _ftpData.DeleteFileTimeMSecNormalized;

        public byte VersionFtp
        {
            get { return _versionFtp; }
            // Only Randomize uses this setter, so randomized values pass through the read-time
            // version check.
            private set { _versionFtp = BaseVersionedData.ValidateVersionForReading(value, SyntheticNodeFtpTestResultsData.CurrentVersionValueFtp); }
        }

        /// <summary>
        /// Sets the version with no check, so a test can store a value the validated setter would
        /// reject.
        /// </summary>
        public byte VersionFtpForUnitTest
        {
            get { return _versionFtp; }
            set { _versionFtp = value; }
        }

        #region IDrillDown

        public override IPAddress Address => _ftpData.Address;

        /// <summary>
        /// Whether a value is reported depends on the get-size timing, not on the size: a time of 0
        /// gives null even if GetFileSize is nonzero.
        /// </summary>
        public override long? ByteLengthPage => _ftpData.GetFileSizeTimeMSec == 0 ? (long?)null : _ftpData.GetFileSize;

        /// <summary>
        /// Same rule as above, using the download time to decide whether DownloadFileSize is
        /// reported.
        /// </summary>
        public override long? ByteLengthPageResponseContent => _ftpData.DownloadFileTimeMSec == 0 ? (long?)null : _ftpData.DownloadFileSize;

        public override object ContentData => _ftpData.DownloadData;

        public override int ErrorCode => (int)_ftpData.ErrorCode;
        
        public override bool HasConnectionFailure => _ftpData.HasConnectionFailure;

        public override bool HasDnsFailure => _ftpData.HasDnsFailure;

        public override bool HasError => _ftpData.HasError;

        public override bool HasObjectContentSystemFailure => _ftpData.HasObjectContentSystemFailure;
        
        public override int ResponseTimeMSecSsl => _ftpData.SslTimeMsecNormalized;

        public override int ResponseTimeMSecConnect => _ftpData.ConnectTimeMsecNormalized;
        
        public override bool HasPageContentFailure => _ftpData.HasPageContentFailure;

        /// <summary>
        /// Reads the host from the FtpData's parsed URL object.
        /// </summary>
        public override string Host => _ftpData.UrlCompactObject.Host;

        public override bool IsSsl => _ftpData.IsFtps;

        public override string Name => _ftpData.Name;
        
        public override int ResponseTimeMSecDns => _ftpData.DnsTimeMSecNormalized;
        
        #endregion ///////////////////////////////////////////////////////////
        #endregion

        #region Public methods

        /// <summary>
        /// First applies the base debug-on-error parameters at a fixed base version 2, whatever the
        /// requested version, then adds the FTP version entry under RandomizeVersionFtpKey.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var parametersWithDebugOnErrorVersion = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters((byte)2, parameters);
            return RandomizeUtility.GetVersionParameters(version, parametersWithDebugOnErrorVersion, SyntheticNodeFtpTestResultsData.CurrentVersionValueFtp, SyntheticNodeFtpTestResultsData.RandomizeVersionFtpKey);
        }

        #endregion
        #region ICloneable

        public override object Clone()
        {
            return new SyntheticNodeFtpTestResultsData(this);
        }

        #endregion
        #region IBinaryReaderWriter

        /// <summary>
        /// ValidateVersionForWriting receives the version by ref, so it may change _versionFtp
        /// before the byte is written; Read depends on this exact field order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionFtp, SyntheticNodeFtpTestResultsData.CurrentVersionValueFtp));
            _ftpData.Write(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Stores the raw byte with no check here; ValidateVersion checks it later against
            // CurrentVersionValueFtp.
            _versionFtp = reader.ReadByte();
            _ftpData.Read(reader);
        }

        /// <summary>
        /// Resets base fields and the FtpData contents; _versionFtp keeps its value.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _ftpData.Clear();
        }

        #endregion
        #region IEquatable

        /// <summary>
        /// Any result that is not an FTP result, including null, compares unequal; otherwise the
        /// typed overload below decides.
        /// </summary>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            return other is SyntheticNodeFtpTestResultsData && Equals((SyntheticNodeFtpTestResultsData)other);
        }

        public bool Equals(SyntheticNodeFtpTestResultsData other)
        {
            // Equality needs the base fields, the FTP version and the FtpData contents all to
            // match.
            var isEqual = base.Equals(other)
                          && _versionFtp.Equals(other._versionFtp)
                          && _ftpData.Equals(other._ftpData);
            return isEqual;
        }

        #endregion
        #region IRandomize

        /// <summary>
        /// Follows the same base, version, FtpData order as Write and Read.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);   
            VersionFtp = RandomizeUtility.RandomByte(parameters, SyntheticNodeFtpTestResultsData.RandomizeVersionFtp);
            _ftpData.Randomize(parameters);
        }

        #endregion
        #region IAlert

        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            // A failed run gives no response time for any alert.
            if (HasError) return null;

            int? alerResponseTime = null;
            // A null MetricTypeId selects the alert subtype table; otherwise the partition-report
            // metric table is used. In both tables a raw time of 0 leaves the result null.
            if (alertGroupItem.MetricTypeId == null)
            {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.FtpDnsTime:
                        if (_ftpData.DnsTimeMSec != 0) alerResponseTime = _ftpData.DnsTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.FtpDownloadFileTime:
                        if (_ftpData.DownloadFileTimeMSec != 0) alerResponseTime = _ftpData.DownloadFileTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.FtpDeleteFileTime:
                        if (_ftpData.DeleteFileTimeMSec != 0) alerResponseTime = _ftpData.DeleteFileTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.FtpUploadedFileTime:
                        if (_ftpData.UploadFileTimeMSec != 0) alerResponseTime = _ftpData.UploadFileTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.FtpDownloadedFileSize:
                        if (_ftpData.GetFileSizeTimeMSec != 0) alerResponseTime = _ftpData.GetFileSizeTimeMSecNormalized;
                        break;
                    default:
                        break;
                }
            }
            else
            {

                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId)
                {
                    case AvailablePartitionTestReportMetricType.Dns:
                        if (_ftpData.DnsTimeMSec != 0) alerResponseTime = _ftpData.DnsTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.Delete:
                        if (_ftpData.DeleteFileTimeMSec != 0) alerResponseTime = _ftpData.DeleteFileTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.Download:
                        if (_ftpData.DownloadFileTimeMSec != 0) alerResponseTime = _ftpData.DownloadFileTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.Upload:
                        if (_ftpData.UploadFileTimeMSec != 0) alerResponseTime = _ftpData.UploadFileTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.FileSize:
                        if (_ftpData.GetFileSizeTimeMSec != 0) alerResponseTime = _ftpData.GetFileSizeTimeMSecNormalized;
                        break;

                    default:
                        break;
                }
            }

            // Any case left null falls back to the base class. For example, subtype
            // FtpDownloadFileTime with DownloadFileTimeMSec 0 skips the FTP value and returns the
            // base result.
            return alerResponseTime ?? base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
        }

        #endregion
        #region IBaseSyntheticNodeTestResultsData

        public override BaseSyntheticNodeRawData CreateRawData()
        {
            return new SyntheticNodeFtpRawData();
        }

        /// <summary>
        /// Maps a raw FTP error code to a coarse category. The checks run in order and the first
        /// match wins: DNS, then connection, then content, else Other.
        /// </summary>
        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            var errorType = AvailableSyntheticErrorType.NoError;
            // The NoError code maps straight to NoError, without calling any classifier.
            if (errorCode != (int)AvailableFtpErrorCode.NoError)
            {
                if (FtpData.IsErrorDns(errorCode)) errorType = AvailableSyntheticErrorType.DnsFailure;
                else if (FtpData.IsErrorConnection(errorCode)) errorType = AvailableSyntheticErrorType.ConnectionTimeout;
                else if (FtpData.IsErrorPageContent(errorCode)) errorType = AvailableSyntheticErrorType.PageContentFailure;
                else errorType = AvailableSyntheticErrorType.Other;
            }

            return errorType;
        }

        /// <summary>
        /// Checks the base version, then the FTP version under the name "VersionFtp", then the
        /// FtpData's own versions when it is present.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            BinaryFileUtility.ValidateVersion(this, "VersionFtp", VersionFtp, SyntheticNodeFtpTestResultsData.CurrentVersionValueFtp);
            _ftpData?.ValidateVersion();
        }

        #endregion

        #region Protected methods

        protected override void GetMonitorContent(HtmlWriter writer)
        {
            const MonitorFormat monitorFormat = MonitorFormat.Html;

            base.GetMonitorContent(writer);

            // Adds one row after the base rows, labeled "SFtp" or "Ftp" by the FtpData's IsSftp
            // flag.
            writer.TableKeyValueRecord(_ftpData.IsSftp ? "SFtp" : "Ftp", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _ftpData));
        }

        /// <summary>
        /// A page failure is reported only when the FtpData has an error and the alert does not
        /// ignore it. Only then is the FTP error code copied into errorCode, narrowed to ushort;
        /// the other ref values are left unchanged.
        /// </summary>
        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
            var needToCheckContent = _ftpData.HasError && !IsErrorIgnorable(alertGroupItem);
            if (needToCheckContent) errorCode = (ushort)_ftpData.ErrorCode;

            return needToCheckContent;
        }

        /// <summary>
        /// For ObjectSize alerts, records a ByteLengthContent error on the FtpData and returns
        /// false; every other subtype returns true.
        /// </summary>
        protected override bool CheckAlertByteLengthPageFailure(FeederAlertGroupItem alertGroupItem)
        {
            var checkObjectSize = true;
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.ObjectSize:
                    _ftpData.ErrorCode = AvailableFtpErrorCode.ByteLengthContent;
                    checkObjectSize = false;
                    break;
                default:
                    break;
            }

            return checkObjectSize;
        }

        #region BaseDebugOnErrorSyntheticNodeAlert

        /// <summary>
        /// When the base check passes and the alert treats matches as page failures, the three
        /// known subtypes are recorded as FTP error codes and return false. Any other subtype keeps
        /// the base result of true.
        /// </summary>
        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue)
        {
            var checkContent = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
            if (checkContent && alertGroupItem.DoTreatAsPageFailure)
            {
                checkContent = false;
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.HtmlElementExist:
                        _ftpData.ErrorCode = AvailableFtpErrorCode.AbsentContent;
                        break;
                    case AvailableAlertSubtype.HtmlElementPresent:
                        _ftpData.ErrorCode = AvailableFtpErrorCode.PresentContent;
                        break;
                    case AvailableAlertSubtype.ElementTag:
                        _ftpData.ErrorCode = AvailableFtpErrorCode.ObjectMissing;
                        break;
                    default:
                        checkContent = true;
                        break;
                }
            }

            return checkContent;
        }

        #endregion ///////////////////////////////////////////////////////////

        /// <summary>
        /// Same pattern as the content check: under DoTreatAsPageFailure, only ExpectedFtpErrorCode
        /// is recorded on the FtpData and returns false. Every other case keeps the base result.
        /// </summary>
        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
        {
            var checkAddress = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            if (checkAddress && alertGroupItem.DoTreatAsPageFailure)
            {
                checkAddress = false;
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.ExpectedFtpErrorCode:
                        _ftpData.ErrorCode = AvailableFtpErrorCode.ExpectedFtpErrorCode;
                        break;
                    default:
                        checkAddress = true;
                        break;
                }
            }

            return checkAddress;
        }

        #endregion
    }
}
