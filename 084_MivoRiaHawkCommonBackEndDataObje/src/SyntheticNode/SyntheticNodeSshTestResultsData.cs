/*
 * Holds the result of one synthetic SSH test run: the shared synthetic-test fields from the base
 * class plus one SshData record of timings, error code, host, address and command output. Most
 * result properties the base contract asks for (address, error flags, response times, content,
 * byte length) are answered by reading that SshData, so it is the single store for SSH-specific
 * values. Binary Write and Read put an SSH version byte and then the SshData payload after the
 * base payload, so the two must keep the same order. Alert checks map alert subtypes or metric
 * types to SshData timings, and page-failure alert checks may overwrite the SshData error code,
 * which later reads of ErrorCode and CheckAlertPageFailure see.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Marked for both binary and data-contract serialization; in this class only the Ssh property
    /// carries DataMember.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SyntheticNodeSshTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData,
    IVersionValidator, IEquatable<SyntheticNodeSshTestResultsData>
    {
        #region Static Methods

        /// <summary>
        /// The base layer is always asked for its version 2 parameters, whatever version is passed;
        /// only the SSH layer uses the requested version, under RandomizeVersionSshKey with
        /// CurrentVersionValueSsh as the current value.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
        {
            IDictionary<string, RandomizeParameter> newParameters = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters( 2, parameters );
            return RandomizeUtility.GetVersionParameters( version, newParameters, CurrentVersionValueSsh, RandomizeVersionSshKey );
        }

        #endregion //Static Methods

        public SyntheticNodeSshTestResultsData() : base() { }

        /// <summary>
        /// The flag is true only for the SyntheticNodeSshTest monitor type; CreateRawData later
        /// hands it to the raw-data object.
        /// </summary>
        public SyntheticNodeSshTestResultsData( AvailableMonitorType monitorType ) : base()
        {
            _doCustomInsightHandling = monitorType == AvailableMonitorType.SyntheticNodeSshTest;
        }

        public SyntheticNodeSshTestResultsData( bool applySyntheticNodeMachineName ) : base( applySyntheticNodeMachineName ) { }

        /// <summary>
        /// SshData is copied through its own copy constructor, so the clone gets its own SshData
        /// instance; the version byte is copied as stored, without revalidation.
        /// </summary>
        public SyntheticNodeSshTestResultsData( SyntheticNodeSshTestResultsData copyFrom ) : base( copyFrom )
        {
            _versionSsh = copyFrom._versionSsh;
            _sshData = new SshData( copyFrom._sshData );
            _doCustomInsightHandling = copyFrom._doCustomInsightHandling;
        }

        /// <summary>
        /// The Ssh setter ignores null, so a null sshData keeps the empty SshData from the field
        /// initializer; _doCustomInsightHandling stays false on this path.
        /// </summary>
        public SyntheticNodeSshTestResultsData( DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, SshData sshData ) : base( copyFrom, true, false )
        {
            Ssh = sshData;
        }

        /// <summary>
        /// The SshData instance is cleared in place rather than replaced; the SSH version byte is
        /// left as it is.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _sshData.Clear();
        }

        public override object Clone()
        {
            return new SyntheticNodeSshTestResultsData( this );
        }

        public override BaseSyntheticNodeRawData CreateRawData()
        {
            return new SyntheticNodeSshRawData( _doCustomInsightHandling );
        }

        /// <summary>
        /// Any error returns null at once. Without a metric type the alert subtype picks the
        /// timing; with one, the metric type picks it and also covers authentication,
        /// banner-exchange and service-request-exchange times. A raw timing of zero counts as not
        /// measured and falls through to the base class; exec-command time uses a null check
        /// instead. Example: metric type DnsTime with DnsTimeMSec 0 leaves responseTime null, so
        /// the base result is returned.
        /// </summary>
        public override int? GetAlertResponseTime( FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue )
        {
            if ( HasError ) return null;

            int? responseTime = null;
            if ( alertGroupItem.MetricTypeId == null )
            {
                switch ( ( AvailableAlertSubtype ) alertGroupItem.AlertSubtypeId )
                {
                    case AvailableAlertSubtype.SyntheticNodeTestResponseDnsTime:
                        if ( _sshData.DnsTimeMSec != 0 ) responseTime = _sshData.DnsTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.SyntheticNodeTestResponseConnectTime:
                        if ( _sshData.ConnectTimeMSec != 0 ) responseTime = _sshData.ConnectTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.SyntheticNodeTestResponseExecCommandTime:
                    // Both exec-command and service-request subtypes report the exec-command time.
                    case AvailableAlertSubtype.SyntheticNodeTestResponseServiceRequestTime:
                        if ( _sshData.ExecCommandTimeMSec != null ) responseTime = _sshData.ExecCommandTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.SyntheticNodeTestResponseSslTime:
                        if ( _sshData.KeyExchangeTimeMSec != 0 ) responseTime = _sshData.KeyExchangeTimeMSecNormalized;
                        break;
                }
            }
            else
            {
                switch ( ( AvailablePartitionTestReportMetricType ) alertGroupItem.MetricTypeId.Value )
                {
                    case AvailablePartitionTestReportMetricType.SyntheticNodeTestResponseDnsTime:
                        if ( _sshData.DnsTimeMSec != 0 ) responseTime = _sshData.DnsTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticNodeTestResponseConnectTime:
                        if ( _sshData.ConnectTimeMSec != 0 ) responseTime = _sshData.ConnectTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticNodeTestResponseExecCommandTime:
                    case AvailablePartitionTestReportMetricType.SyntheticNodeTestResponseServiceRequestTime:
                        if ( _sshData.ExecCommandTimeMSec != null ) responseTime = _sshData.ExecCommandTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticNodeTestResponseSslTime:
                        if ( _sshData.KeyExchangeTimeMSec != 0 ) responseTime = _sshData.KeyExchangeTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticNodeTestResponseSshAuthenticationTime:
                        if ( _sshData.AuthenticationTimeMSec != 0 ) responseTime = _sshData.AuthenticationTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticNodeTestResponseSshBannerExchangeTime:
                        if ( _sshData.BannerExchangeTimeMSec != 0 ) responseTime = _sshData.BannerExchangeTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SyntheticNodeTestResponseSshServiceRequestExchangeTime:
                        if ( _sshData.ServiceRequestExchangeTimeMSec != 0 ) responseTime = _sshData.ServiceRequestExchangeTimeMSecNormalized;
                        break;
                }

            }
            // Unmatched subtypes or metric types and unmeasured timings fall back to the base
            // calculation.
            return responseTime ?? base.GetAlertResponseTime( alertGroupItem, forceTransactionValue );
        }

        /// <summary>
        /// Order matters only for which random values each layer draws: base first, then the
        /// version byte through the validating private setter, then SshData.
        /// </summary>
        public override void Randomize( IDictionary<string, RandomizeParameter> parameters )
        {
            base.Randomize( parameters );
            VersionSsh = RandomizeUtility.RandomByte( parameters, RandomizeVersionSsh );
            _sshData.Randomize( parameters );
        }

        /// <summary>
        /// Mirrors Write: base payload, SSH version byte, then SshData. The byte is stored raw
        /// here, without the reading validation the private setter applies.
        /// </summary>
        public override void Read( BinaryReader reader )
        {
            base.Read( reader );
            _versionSsh = reader.ReadByte();
            _sshData.Read( reader );
        }

        public override void Write( BinaryWriter writer )
        {
            base.Write( writer );
            // The field is passed by ref, so the validation can change the stored version as well
            // as supply the byte written.
            writer.Write( BaseVersionedData.ValidateVersionForWriting( ref _versionSsh, CurrentVersionValueSsh ) );
            _sshData.Write( writer );
        }

        /// <summary>
        /// Zero means no error. Otherwise the SshData tests run in the order DNS, connection,
        /// content, so a code matching more than one gets the first match; a code matching none is
        /// generic.
        /// </summary>
        public override AvailableSyntheticErrorType GetErrorType( int errorCode )
        {
            AvailableSyntheticErrorType errorType = AvailableSyntheticErrorType.None;
            if ( errorCode != 0 )
            {
                if ( SshData.IsErrorDns( errorCode ) ) errorType = AvailableSyntheticErrorType.DnsError;
                else if ( SshData.IsErrorConnection( errorCode ) ) errorType = AvailableSyntheticErrorType.ConnectionError;
                else if ( SshData.IsErrorPageContent( errorCode ) ) errorType = AvailableSyntheticErrorType.PageContentError;
                else errorType = AvailableSyntheticErrorType.GenericError;
            }
            return errorType;
        }

        public override void ValidateVersion()
        {
            base.ValidateVersion();
            BinaryFileUtility.ValidateVersion( this, "VersionSsh", VersionSsh, CurrentVersionValueSsh );
            // The null-conditional call skips SshData validation if the record is missing.
            _sshData?.ValidateVersion();
        }

        public override bool Equals( PrimaryBaseSyntheticNodeTestResultsData other )
        {
            // A null or any other result type gives false, since the pattern match fails for both.
            return other is SyntheticNodeSshTestResultsData sshTestResultsData ? Equals( sshTestResultsData ) : false;
        }

        /// <summary>
        /// Compares the base fields, the SSH version byte and the SshData; _doCustomInsightHandling
        /// is not part of equality.
        /// </summary>
        public bool Equals( SyntheticNodeSshTestResultsData other )
        {
            bool equals = base.Equals( other ) && _versionSsh.Equals( other._versionSsh ) &&
                         _sshData.Equals( other._sshData );
            return equals;
        }

        public const byte CurrentVersionValueSsh = 1;
        public const string RandomizeVersionSshKey = "SyntheticNodeSshTestResultsData.Version";

        #region Properties
        /// <summary>
        /// The setter ignores null, so assigning null keeps the existing record.
        /// </summary>
        [DataMember]
        public SshData Ssh
        {
            get
            {
                return _sshData;
            }
            set
            {
                if ( value != null ) _sshData = value;
            }
        }
        public int BannerExchangeTimeMSec => _sshData.BannerExchangeTimeMSecNormalized;
        public int ExecCommandResultsBytes
        {
            get
            {
                return _sshData.ExecCommandResultsBytes;
            }
        }
        public bool HasAuthenticationFailure
        {
            get { return _sshData.HasAuthenticationFailure; }
        }
        public bool HasExecCommandFailure
        {
            get { return _sshData.HasExecCommandFailure; }
        }
        public byte VersionSsh
        {
            get
            {
                return _versionSsh;
            }
            // Private; reached from Randomize, and passes the value through the reading validation
            // against CurrentVersionValueSsh.
            private set
            {
                _versionSsh = BaseVersionedData.ValidateVersionForReading( value, CurrentVersionValueSsh );
            }
        }
        /// <summary>
        /// Reads and writes the field directly, skipping the validation the other paths apply.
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
        public uint? ReturnCode
        {
            get
            {
                return _sshData.ReturnCode;
            }
        }
        public int ServiceRequestExchangeTimeMSec => _sshData.ServiceRequestExchangeTimeMSecNormalized;
        #endregion //Properties

        #region IBaseSyntheticNodeTestResultsData
        public override IPAddress Address
        {
            get
            {
                return _sshData.Address;
            }
        }
        /// <summary>
        /// For SSH the page size is the size of the exec-command output.
        /// </summary>
        public override long? ByteLengthPage
        {
            get
            {
                return _sshData.ExecCommandResultsBytes;
            }
        }

        /// <summary>
        /// A missing output size counts as 0 bytes.
        /// </summary>
        public override long ByteLengthTotalPageWithoutLoadCheck => ByteLengthPage ?? 0;

        public override object ContentData => _sshData.ExecCommandResults;

        /// <summary>
        /// Casts the SshData error-code enum to its integer value.
        /// </summary>
        public override int ErrorCode => ( int ) _sshData.ErrorCode;

        public override bool HasConnectionFailure
        {
            get { return _sshData.HasConnectionFailure; }
        }
        public override bool HasDnsFailure
        {
            get { return _sshData.HasDnsFailure; }
        }
        public override bool HasError
        {
            get { return _sshData.HasError; }
        }

        public override bool HasPageContentFailure => _sshData.HasPageContentFailure;

        public override string Host
        {
            get { return _sshData.Host; }
        }
        /// <summary>
        /// Reports HostAddress, not Host, as the result name.
        /// </summary>
        public override string Name
        {
            get { return _sshData.HostAddress; }
        }
        public override int? ResponseTimeMSecAuthentication
        {
            get { return _sshData.AuthenticationTimeMSecNormalized; }
        }
        public override int ResponseTimeMSecConnect
        {
            get { return _sshData.ConnectTimeMSecNormalized; }
        }
        public override int ResponseTimeMSecDns
        {
            get { return _sshData.DnsTimeMSecNormalized; }
        }
        /// <summary>
        /// The SSL slot of the shared contract carries the SSH key-exchange time.
        /// </summary>
        public override int ResponseTimeMSecSsl
        {
            get { return _sshData.KeyExchangeTimeMSecNormalized; }
        }
        /// <summary>
        /// The receive slot carries the exec-command time.
        /// </summary>
        public override int ResponseTimeMSecReceive
        {
            get { return _sshData.ExecCommandTimeMSecNormalized; }
        }

        #endregion //IBaseSyntheticNodeTestResultsData

        #region Protected Methods
        /// <summary>
        /// When the base check passes and the alert treats failures as page failures, only the
        /// ExecCommandReceived subtype becomes a failure: it records CommandExecFailed in SshData
        /// and returns false. Every other subtype keeps the base result of true.
        /// </summary>
        protected override bool CheckAlertAddress( FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex )
        {
            bool check = base.CheckAlertAddress( alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex );
            if ( check && alertGroupItem.DoTreatAsPageFailure )
            {
                check = false;
                switch ( ( AvailableAlertSubtype ) alertGroupItem.AlertSubtypeId )
                {
                    case AvailableAlertSubtype.SyntheticNodeTestResponseExecCommandReceived:
                        _sshData.ErrorCode = AvailableSshErrorCode.CommandExecFailed;
                        break;
                    default:
                        check = true;
                        break;
                }
            }
            return check;
        }

        /// <summary>
        /// Only the content-match and no-content-match subtypes reach the base check; every other
        /// subtype returns false. A passing match under treat-as-page-failure records
        /// ContentMatchFailed and returns false.
        /// </summary>
        protected override bool CheckAlertContentMatch( FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue )
        {
            bool check = false;
            switch ( ( AvailableAlertSubtype ) alertGroupItem.AlertSubtypeId )
            {
                case AvailableAlertSubtype.SyntheticNodeTestResponseContentMatch:
                case AvailableAlertSubtype.SyntheticNodeTestResponseNoContentMatch:
                    check = base.CheckAlertContentMatch( alertGroupItem, docSource, ref isCritical, ref errorValue );
                    if ( check && alertGroupItem.DoTreatAsPageFailure )
                    {
                        check = false;
                        _sshData.ErrorCode = AvailableSshErrorCode.ContentMatchFailed;
                    }
                    break;
            }
            return check;
        }

        /// <summary>
        /// Fails when SshData holds an error the alert does not ignore; errorCode is written only
        /// in that case, as a ushort cast of the SSH error code, and the transaction step arguments
        /// are left untouched.
        /// </summary>
        protected override bool CheckAlertPageFailure( FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName )
        {
            bool check = _sshData.HasError && !IsErrorIgnorable( alertGroupItem );
            if ( check ) errorCode = ( ushort ) _sshData.ErrorCode;
            return check;
        }

        protected override void GetMonitorContent( HtmlWriter writer )
        {
            MonitorFormat format = new MonitorFormat();

            base.GetMonitorContent( writer );
            // Appends the SshData as one "Ssh" row after the rows the base class writes.
            writer.TableKeyValueRecord( "Ssh", MonitorQuerySingleton.GetMonitorHeaderContentFooter( format, _sshData ) );
        }
        #endregion //Protected Methods

        #region Private Variables
        /// <summary>
        /// Starts at the current version; Read, Randomize and Write may replace or adjust it.
        /// </summary>
        private byte _versionSsh = CurrentVersionValueSsh;
        /// <summary>
        /// Created at construction, so the forwarding properties have a record before any Read or
        /// assignment.
        /// </summary>
        private SshData _sshData = new SshData();
        /// <summary>
        /// Set only by the monitor-type constructor and the copy constructor; false otherwise.
        /// </summary>
        private bool _doCustomInsightHandling;
        /// <summary>
        /// Lists CurrentVersionValueSsh as its only value for the SSH version key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionSsh = new RandomizeParameter( RandomizeVersionSshKey, new long[] { CurrentVersionValueSsh } );
        private const string ThisClass = "SyntheticNodeSshTestResultsData";
        #endregion //Private Variables
    }
}
