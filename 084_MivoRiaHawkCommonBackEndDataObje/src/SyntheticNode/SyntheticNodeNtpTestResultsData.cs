using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Provides data results for Ntp operation test results for the Synthetic Node.
	/// </summary>
	[Serializable]
	[DataContract]
	public class SyntheticNodeNtpTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, IEquatable<SyntheticNodeNtpTestResultsData>
	{
		#region ---------- Constants / Nested Classes ------------

		/// <summary>
		/// Current version of the class.
		/// </summary>
		public const byte CurrentVersionValueNtp = 1;

	    /// <summary>
	    /// Class Name.
	    /// </summary>
	    public new const string ClassName = "SyntheticNodeNtpTestResultsData";

        /// <summary>Randomize Version Key.</summary>
        public const string RandomizeVersionNtpKey = "SyntheticNodeNtpTestResultsData.Version";

        /// <summary>Randomize Version parameter.</summary>
        private static readonly RandomizeParameter RandomizeVersionNtp = new RandomizeParameter(RandomizeVersionNtpKey, new long[] { CurrentVersionValueNtp });

		#endregion

		#region ------------- Private members --------------------

		
		private byte _versionNtp = CurrentVersionValueNtp;

		private NtpData _ntpData = new NtpData();

	    #endregion

		#region ------------- Public Properties --------------

        /// <summary>The Ntp data.</summary>
        [DataMember]
        public NtpData Ntp
        {
            get { return _ntpData; }
            // A null assignment is ignored, so _ntpData is never null after construction and every
            // getter below can dereference it.
            set { if (value != null) _ntpData = value; }
        }

        /// <summary>Version of the class for binary IO - (using a field) </summary>
        public byte VersionNtp
        {
            get { return _versionNtp; }
            private set { _versionNtp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueNtp); }
        }

        /// <summary>Version of the class for binary IO - (using a field) Parameter must be the value sent for unit testing.</summary>
        public byte VersionNtpForUnitTest
        {
            get { return _versionNtp; }
            // This setter bypasses version validation, so a test can store an out-of-range version
            // and check that write or validate rejects it.
            set { _versionNtp = value; }
        }

        /// <summary>
        /// DNS address of the synthetic system.
        /// </summary>
        public override IPAddress Address
        {
            get
            {
                return _ntpData.Address;
            }
        }

        /// <summary>
        /// Gets the content type.
        /// </summary>
        /// <value>
        /// The content data.
        ///   </value>
        public override object ContentData
        {
            get
            {
                return _ntpData.ServerData;
            }
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public override int ErrorCode
        {
            get { return (int)_ntpData.ErrorCode; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has connection failure.
        /// </summary>
        public override bool HasConnectionFailure
        {
            get { return _ntpData.HasConnectionFailure; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has DNS failure.
        /// </summary>
        public override bool HasDnsFailure
        {
            get { return _ntpData.HasDnsFailure; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has error.
        /// </summary>
        public override bool HasError
        {
            get { return _ntpData.HasError; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has page content failure.
        /// </summary>
        public override bool HasPageContentFailure
        {
            get { return _ntpData.HasPageContentFailure; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has timeout failure.
        /// </summary>
        public override bool HasTimeoutFailure
        {
            get { return _ntpData.HasTimeoutFailure; }
        }

        /// <summary>
        /// HTTP hostname of the synthetic testing target.
        /// </summary>
        public override string Host
        {
            get { return _ntpData.Host; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        ///   </value>
        public override string Name
        {
            // Name returns the NTP host address rather than a separate display name.
            get { return _ntpData.HostAddress; }
        }

        /// <summary>
        /// Gets the response time for DNS.
        /// </summary>
        /// <value>
        /// The response time for DNS.
        /// </value>
        public override int ResponseTimeMSecDns
        {
            // A missing DNS time reads as 0 ms here. GetAlertResponseTime keeps the null instead.
            get { return _ntpData.DnsTimeMSecNormalized.GetValueOrDefault(); }
        }

        /// <summary>
        /// Gets the response time load.
        /// </summary>
        public override int ResponseTimeMSecLoad
        {
            get { return _ntpData.ResponseTimeMSecNormalized.GetValueOrDefault(); }
        }
        #endregion

		#region ------------- Constructors ---------------

		/// <summary>
		/// Constructor
		/// </summary>
		public SyntheticNodeNtpTestResultsData()
		{ }

        /// <summary>
        /// Constructor
        /// </summary>
        public SyntheticNodeNtpTestResultsData(bool applySyntheticNodeMachineName)
            : base(applySyntheticNodeMachineName)
        { }

        /// <summary>
        /// Copy Constructor. Copy values from a prepopulated class.
        /// </summary>
        /// <param name="copyFrom"></param>
        public SyntheticNodeNtpTestResultsData(SyntheticNodeNtpTestResultsData copyFrom)
            : base(copyFrom)
        {
            _versionNtp = copyFrom._versionNtp;
            
            // A new NtpData is built from the source's data rather than sharing the reference, so
            // changes to the clone do not reach the original.
            _ntpData = new NtpData(copyFrom._ntpData);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SyntheticNodeNtpTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, NtpData NtpData)
            : base(copyFrom, true, false)
        {
            // This goes through the Ntp setter, so a null NtpData keeps the freshly constructed
            // default instead.
            Ntp = NtpData;
        }

        #endregion

		#region ------------- Methods -------------

		/// <summary>Randomize the Version.</summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base class version is fixed at 2 here, whatever the version argument. Only the
            // NTP-level version follows the caller's value.
            var parametersNew = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
            return RandomizeUtility.GetVersionParameters(version, parametersNew, CurrentVersionValueNtp, RandomizeVersionNtpKey);
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            return _ntpData.ToString();
        }

        #region ------------ ICloneable ------------

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone()
        {
            return new SyntheticNodeNtpTestResultsData(this);
        }

        #endregion

        #region --------- IBinaryReaderWriter ------------

        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(BinaryWriter writer)
        {
            // Write the base information
            base.Write(writer);

            // The write order must be the base fields, then the version byte, then the NTP data,
            // because Read consumes them in exactly that sequence.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionNtp, CurrentVersionValueNtp));
            _ntpData.Write(writer);
        }

        /// <summary>
        /// Reads the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // The raw byte is stored without the validation done by the VersionNtp setter.
            // ValidateVersion can be used to check it afterwards.
            _versionNtp = reader.ReadByte();
            _ntpData.Read(reader);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            _ntpData.Clear();
        }

        #endregion

        #region ------------ IEquatable<SyntheticNodeNtpTestResultsData> ------------

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            // Any other subclass, or null, compares unequal.
            var otherAsFTP = other as SyntheticNodeNtpTestResultsData;
            if (otherAsFTP != null)
                return Equals(otherAsFTP);
            return false;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        public bool Equals(SyntheticNodeNtpTestResultsData other)
        {
            // Both the version byte and the NTP payload take part in equality, so two results
            // differing only in version are unequal.
            bool isEqual = base.Equals(other) && _versionNtp.Equals(other._versionNtp) && _ntpData.Equals(other._ntpData);
            return isEqual;
        }

        #endregion

        #region --------- IRandomize -------------

        /// <summary>
        /// Randomizes the Content within the subsequent ranges.
        /// </summary>
        /// <param name="parameters"></param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // Assigning through the private setter runs ValidateVersionForReading on the random
            // byte instead of storing it raw.
            VersionNtp = RandomizeUtility.RandomByte(parameters, RandomizeVersionNtp);
            _ntpData.Randomize(parameters);
        }

        #endregion

        #region ----------- Others ------------

        /// <summary>
        /// Result Time 
        /// </summary>
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            // A failed check yields no response time at all, even for metrics whose value might
            // still be populated.
            if (HasError)
                return null;

            int? responseTime = null;

            //Alert only the following types of events
            if (alertGroupItem.MetricTypeId == null)
            {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.DnsTime:
                        responseTime = _ntpData.DnsTimeMSecNormalized;
                        break;
                        
                    case AvailableAlertSubtype.NtpOffset:
                    case AvailableAlertSubtype.NtpResponseTimeLoadTime:
                    case AvailableAlertSubtype.NtpRootDelay:
                    case AvailableAlertSubtype.NtpRootDispersion:
                        responseTime = _ntpData.ResponseTimeMSecNormalized;
                        break;

                    // Backward and forward offset subtypes deliberately leave responseTime null
                    // here, so the base implementation decides.
                    case AvailableAlertSubtype.NtpOffsetBackward:
                    case AvailableAlertSubtype.NtpOffsetForward:
                       break;

                    default:
                        break;
                }
            }
            else
            {
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value)
                {
                    case AvailablePartitionTestReportMetricType.DnsResponseTime:
                        responseTime = _ntpData.DnsTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.NtpOffset:
                        // Offsets are split by sign, so NtpOffset only reports a clock at or ahead
                        // of the server. Seconds become milliseconds, so 0.0125 s gives 13 ms
                        // after Convert's round-to-even.
                        if (_ntpData.LocalClockOffsetSec != null && _ntpData.LocalClockOffsetSec.Value >= 0)
                            responseTime = Convert.ToInt32(_ntpData.LocalClockOffsetSec.Value* 1000);
                        break;
                    case AvailablePartitionTestReportMetricType.NtpOffsetNegative:
                        // This is the negative half of the offset split, and the result is negated
                        // so the alert value is always non-negative. For example, -0.25 s gives
                        // 250 ms. A zero offset is reported by NtpOffset only.
                        if (_ntpData.LocalClockOffsetSec != null && _ntpData.LocalClockOffsetSec.Value < 0)
                            responseTime = -Convert.ToInt32(_ntpData.LocalClockOffsetSec.Value* 1000);
                        break;
                    case AvailablePartitionTestReportMetricType.ResponseTime:
                    case AvailablePartitionTestReportMetricType.RootDispersion:
                    case AvailablePartitionTestReportMetricType.LoadTime:
                        responseTime = _ntpData.ResponseTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.NtpRoundTripDelay:
                        if (_ntpData.RoundTripDelaySec != null)
                            responseTime = Convert.ToInt32(Math.Max(0,_ntpData.RoundTripDelaySec.Value)*1000);
                        break;
                    case AvailablePartitionTestReportMetricType.NtpRootDelay:
                        if (_ntpData.RootDelaySec != null)
                            responseTime = Convert.ToInt32(Math.Max(0, _ntpData.RootDelaySec.Value) * 1000);
                        break;
                    case AvailablePartitionTestReportMetricType.NtpRootDispersion:
                        if (_ntpData.RootDispersion != null)
                            responseTime = (int) Math.Round(_ntpData.RootDispersion.Value, 0);
                        break;
                    default:
                        break;
                }
            }
            // Null means no metric for this item matched, or the needed value was missing. Only
            // then does the base class get a chance to supply a response time. A zero computed
            // above is not null, so it is returned as-is.
            return responseTime ?? base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
        }

        /// <summary>
        /// Creates a raw instance of the object
        /// </summary>
        /// <returns></returns>
        public override BaseSyntheticNodeRawData CreateRawData()
        {
            return new SyntheticNodeNtpRawData();
        }
        /// <summary>
        /// Returns the error type for the error code
        /// </summary>
        /// <param name="errorCode">Gets the error code.</param>
        /// <returns></returns>
        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            AvailableSyntheticErrorType errorType = default(AvailableSyntheticErrorType);
            // Zero means no error and maps to the enum default. The checks run in order DNS,
            // connection, timeout, page content, so the first match wins and anything unmatched
            // becomes FailureTest.
            if (errorCode != 0)
            {
                if (NtpData.IsErrorDns(errorCode))
                    errorType = AvailableSyntheticErrorType.FailureDns;
                else if (NtpData.IsErrorConnection(errorCode))
                    errorType = AvailableSyntheticErrorType.FailureConnection;
                else if (NtpData.IsErrorTimeout(errorCode))
                    errorType = AvailableSyntheticErrorType.FailureTimeout;
                else if (NtpData.IsErrorPageContent(errorCode))
                    errorType = AvailableSyntheticErrorType.FailurePageContent;
                else
                    errorType = AvailableSyntheticErrorType.FailureTest;
            }
            return errorType;
        }

        /// <summary>
        /// Verifies that the version is valid.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            BinaryFileUtility.ValidateVersion(this, "VersionNtp", VersionNtp, CurrentVersionValueNtp);
          
            // The null-conditional is defensive, since the Ntp setter never lets the field become
            // null.
            _ntpData?.ValidateVersion();
        }

        /// <summary>
        /// Gets the monitor content.
        /// </summary>
        protected override void GetMonitorContent(HtmlWriter writer)
        {
            MonitorFormat format = MonitorFormat.Default;

            base.GetMonitorContent(writer);
            writer.TableKeyValueRecord("Ntp", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _ntpData));
        }

        /// <summary>
        /// Checks for Alert Page Failure and assign the error code &amp; value.
        /// </summary>
        /// <param name="alertGroupItem">The alert group item.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="errorValue">The error value.</param>
        /// <param name="transactionStepIndex">The transaction step index.</param>
        /// <param name="transactionStepName">The transaction step name.</param>
        /// <returns></returns>
        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
           // A failure counts only if the NTP data reports an error and the alert group item does
           // not mark it ignorable. The error code is copied out only in that case, so callers'
           // values stay unchanged otherwise.
           bool hasFailure = _ntpData.HasError && !IsErrorIgnorable(alertGroupItem);
           if (hasFailure)
              errorCode = (ushort) _ntpData.ErrorCode;
            return hasFailure;
        }

        /// <summary>
        /// Checks for Alert Address Failure and assign the error key &amp; value.
        /// </summary>
        /// <param name="alertGroupItem">The alert group item.</param>
        /// <param name="errorKey">The error key.</param>
        /// <param name="errorValue">The error value.</param>
        /// <param name="transactionStepIndex">Index of the transaction step.</param>
        /// <returns></returns>
        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
        {
            bool hasFailure = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            // When the alert treats address failures as page failures, the address failure is
            // normally suppressed. NtpResponseTimeNot0 instead writes an error code into the NTP
            // data, which mutates this result. Any other subtype keeps the failure.
            if (hasFailure && alertGroupItem.DoTreatAsPageFailure)
            {
                hasFailure = false;
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.NtpResponseTimeNot0:
                        _ntpData.ErrorCode = AvailableNtpErrorCode.StatusAuthNotOk;
                        break;

                    default:
                        hasFailure = true;
                        break;
                }
            }
            return hasFailure;
        }

        #endregion

        #endregion
    }
}
