/*
 * Holds the outcome of one IMAP synthetic test by wrapping an IMapData instance, which nearly
 * every overridden member reads from, so the shared result base class can report host, failures,
 * timings and sizes without knowing the protocol. Binary Write and Read, Equals, Randomize and
 * ValidateVersion each call the base class first and then add this type's version byte and the
 * IMapData, so all of them share one field order. Alert checks pick a specific IMAP timing or
 * error code and fall back to the base class when none applies.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Marked both [Serializable] and [DataContract], so only members tagged [DataMember], such as
	/// IMap, take part in data-contract serialization, while the binary path goes through Write and
	/// Read.
	/// </summary>
	[Serializable]
	[DataContract]
	public class SyntheticNodeIMapTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData
	{
		
		#region Constructors
		public SyntheticNodeIMapTestResultsData()
		{
		}

		public SyntheticNodeIMapTestResultsData(bool applySyntheticNodeMachineName) :
			base(applySyntheticNodeMachineName)
		{
		}

		/// <summary>
		/// Builds a new IMapData from the source's instead of sharing its reference, so a later
		/// Clear or Read on the clone leaves the source's IMAP data alone.
		/// </summary>
		public SyntheticNodeIMapTestResultsData(SyntheticNodeIMapTestResultsData copyFrom) :
			base(copyFrom)
		{
			_versionIMap = copyFrom._versionIMap;
			_imapData = new IMapData(copyFrom._imapData);
		}

		/// <summary>
		/// Because the IMap setter ignores null, a null portTcpData leaves the empty IMapData
		/// created by the field initializer in place.
		/// </summary>
		public SyntheticNodeIMapTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, IMapData portTcpData) :
			base(copyFrom, true, false)
		{
			IMap = portTcpData;
		}

		#endregion // Constructors

		/// <summary>
		/// The setter never stores null, so the getters below can use _imapData without null checks
		/// as long as nothing else assigns the field.
		/// </summary>
		[DataMember]
		public IMapData IMap
		{
			get
			{
				return _imapData;
			}
			set
			{
				// If we get a valid value, use it.
				if (value != null)
					_imapData = value;
			}
		}

        /// <summary>
        /// Base-level parameters are always requested for version 2, whatever version is passed in;
        /// the version argument only selects the IMAP version entry under RandomizeVersionIMapKey.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            var versionParameters = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
            return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueIMap, RandomizeVersionIMapKey);
        }
        #region Fields

        public const byte CurrentVersionValueIMap = 1;
        public const string RandomizeVersionIMapKey = "SyntheticNodeIMapTestResultsData.Version";

        #endregion

        #region Properties
        /// <summary>
        /// Assignments go through ValidateVersionForReading against CurrentVersionValueIMap, so
        /// Randomize cannot store a version this code does not accept.
        /// </summary>
        public byte VersionIMap
        {
            get
            {
                return _versionIMap;
            }
            private set
            {
                _versionIMap = ValidateVersionForReading(value, CurrentVersionValueIMap);
            }
        }

        /// <summary>
        /// Reads and writes the field directly and skips the validation VersionIMap applies, so
        /// tests can set versions the private setter would reject.
        /// </summary>
        public byte VersionIMapForUnitTest
        {
            get { return _versionIMap; }
            set { _versionIMap = value; }
        }

        public override IPAddress Address
        {
            get { return _imapData.Address; }
        }

        public override object ContentData
        {
            get { return _imapData.ServerData; }
        }

        public override int ErrorCode
        {
            get { return (int)_imapData.ErrorCode; }
        }


        public bool HasAuthenticationFailure
        {
            get
            {  return _imapData.HasAuthenticationFailure; }
        }

        public override bool HasConnectionFailure
        {
            get { return _imapData.HasConnectionFailure; }
        }

        public override bool HasDnsFailure
        {
            get { return _imapData.HasDnsFailure; }
        }

        public override bool HasError
        {
            get { return _imapData.HasError; }
        }

        public override bool HasPageContentFailure
        {
            get { return _imapData.HasPageContentFailure; }
        }

        public override bool HasTimeoutFailure
        {
            get { return _imapData.HasTimeoutFailure; }
        }

        public bool HasCommandFailure
        {
            get { return _imapData.HasCommandFailure; }
        }

        public override string Host
        {
            get { return _imapData.Host; }
        }

        /// <summary>
        /// Returns the IMAP host address rather than Host.
        /// </summary>
        public override string Name
        {
            get { return _imapData.HostAddress; }
        }

        public override int? ResponseTimeMSecAuthentication
        {
            get { return _imapData.AuthenticationTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecConnect
        {
            get { return _imapData.ConnectTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecDns
        {
            get { return _imapData.DnsTimeMSecNormalized; }
        }

        public int? ResponseTimeMSecResponse
        {
            get { return _imapData.ResponseTimeMSecNormalized; }
        }

        public int? ResponseTimeMSecLogOut
        {
            get { return _imapData.LogOutTimeMSecNormalized; }
        }

        

        public override int ResponseTimeMSecSend
        {
            get { return _imapData.SendTimeMSecNormalized; }
        }

        public int? ResponseTimeMSecSearch
        {
            get { return _imapData.SearchTimeMSecNormalized; }
        }

        public int? ResponseTimeMSecList
        {
            get { return _imapData.ListTimeMSecNormalized; }
        }

        /// <summary>
        /// The base class's load time is taken from the IMAP fetch time.
        /// </summary>
        public override int ResponseTimeMSecLoad
        {
            get { return _imapData.FetchTimeMSecNormalized; }
        }

        /// <summary>
        /// ByteLengthSend and ByteLengthPage both come from MessageSize, so sent and page sizes
        /// always match for this test type.
        /// </summary>
        public override int? ByteLengthSend
        {
            get { return _imapData.MessageSize; }
        }

        public override long? ByteLengthPage
        {
            get {  return _imapData.MessageSize; }
        }

        /// <summary>
        /// A missing message size counts as zero bytes, for example MessageSize null gives 0 and
        /// 2048 gives 2048.
        /// </summary>
        public override long ByteLengthTotalPageWithoutLoadCheck
        {
            get { return ByteLengthPage ?? 0; }
        }

        #endregion // Properties


        /// <summary>
        /// Starts at the current version so a newly built object writes and validates without
        /// further setup.
        /// </summary>
        private byte _versionIMap = CurrentVersionValueIMap;
        private IMapData _imapData = new IMapData();
        /// <summary>
        /// Randomize uses this to draw VersionIMap under the same key that GetVersionParameters
        /// fills.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionIMap = new RandomizeParameter(RandomizeVersionIMapKey, 1);


        #region IBinaryCopyFromReader Members
        public override object Clone()
        {
            return new SyntheticNodeIMapTestResultsData(this);
        }

        /// <summary>
        /// The field order is base data, IMAP version byte, then IMAP data, and Read must consume
        /// exactly the same sequence. _versionIMap is passed by ref, so ValidateVersionForWriting
        /// may change the stored field as well as the byte written.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(ValidateVersionForWriting(ref _versionIMap, CurrentVersionValueIMap));
            _imapData.Write(writer);
        }

        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);
            // The byte is stored without validation; a bad version is reported later by
            // ValidateVersion, not while reading.
            _versionIMap = reader.ReadByte();
            _imapData.Read(reader);
        }

        public override void Clear()
        {
            base.Clear();
            _imapData.Clear();
        }

        /// <summary>
        /// Any other result type, or null, compares unequal; a match goes on to the typed overload
        /// below.
        /// </summary>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            SyntheticNodeIMapTestResultsData copyFrom = other as SyntheticNodeIMapTestResultsData;
            if (copyFrom == null)
                return false;

            return Equals(copyFrom);
        }

        public bool Equals(SyntheticNodeIMapTestResultsData other)
        {
            // Two results are equal only when the base fields, the IMAP version and the IMAP data
            // all match.
            bool retVal = base.Equals(other) &&
                _versionIMap.Equals(other._versionIMap) &&
                _imapData.Equals(other._imapData);

            return retVal;
        }

        #endregion

        #region IRandomize Members

        /// <summary>
        /// Uses the same order as Write, and sets the version through the validating property
        /// rather than the field.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            VersionIMap = RandomizeUtility.RandomByte(parameters, RandomizeVersionIMap);

            _imapData.Randomize(parameters);
        }

        #endregion


        /// <summary>
        /// A result with an error gives no response time at all, not even the base fallback. Each
        /// case checks the raw timing for a value but returns the normalized one. If no case
        /// matches, or the raw value is null, the base class answers instead. For example,
        /// MetricTypeId LoadFetchTimeIMAP with FetchTimeMSec set returns FetchTimeMSecNormalized.
        /// </summary>
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            int? retVal = null;

            if (HasError)
                return null;


            // Need to use appropriate item of data object
            if (!alertGroupItem.MetricTypeId.HasValue)
            {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.ConnectionTimeMSec:
                        if (_imapData.ConnectTimeMSec.HasValue)
                            retVal = _imapData.ConnectTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.DnsTimeMSec:
                        if (_imapData.DnsTimeMSec.HasValue)
                            retVal = _imapData.DnsTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.SendTimeMSEc:
                        if (_imapData.SendTimeMSec.HasValue)
                            retVal = _imapData.SendTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.WaitTimeMSec:
                        if (_imapData.WaitTimeMSec.HasValue)
                            retVal = _imapData.WaitTimeMSecNormalized;
                        break;
                }
            }
            else
            {
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value)
                {
                    case AvailablePartitionTestReportMetricType.AuthenticationTime:
                        if (_imapData.AuthenticationTimeMSec.HasValue)
                            retVal = _imapData.AuthenticationTimeMSecNormalized;
                        break; case AvailablePartitionTestReportMetricType.ConnectionTime:
                        if (_imapData.ConnectTimeMSec.HasValue)
                            retVal = _imapData.ConnectTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.DnsTime:
                        if (_imapData.DnsTimeMSec.HasValue)
                            retVal = _imapData.DnsTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.ResponseTimeIMap:
                        if (_imapData.ResponseTimeMSec.HasValue)
                            retVal = _imapData.ResponseTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SendTime:
                        if (_imapData.SendTimeMSec.HasValue)
                            retVal = _imapData.SendTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.LoadLogOutTimeTimeIMAP:
                        if (_imapData.LogOutTimeMSec.HasValue)
                            retVal = _imapData.LogOutTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.WaitTime:
                        if (_imapData.WaitTimeMSec.HasValue)
                            retVal = _imapData.WaitTimeMSecNormalized;
                        break; case AvailablePartitionTestReportMetricType.LoadListTimeIMAP:
                        if (_imapData.ListTimeMSec.HasValue)
                            retVal = _imapData.ListTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.LoadFetchTimeIMAP:
                        if (_imapData.FetchTimeMSec.HasValue)
                            retVal = _imapData.FetchTimeMSecNormalized;
                        break;
                    // This metric is answered from the search time.
                    case AvailablePartitionTestReportMetricType.SendSearchTimeIMAP:
                        if (_imapData.SearchTimeMSec.HasValue)
                            retVal = _imapData.SearchTimeMSecNormalized;
                        break;
                }
            }

            return retVal ?? base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
        }

        public override BaseSyntheticNodeRawData CreateRawData()
        {
            return new SyntheticNodeIMapRawData();
        }

        #region Versioning
        /// <summary>
        /// The checks run in this order and the first match wins, so a code that both IsErrorDns
        /// and IsErrorTimeout accept is reported as Dns. Any nonzero code that no predicate accepts
        /// becomes Service.
        /// </summary>
        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            AvailableSyntheticErrorType retVal = AvailableSyntheticErrorType.NoError;

            if (errorCode != (int)AvailableIMapErrorCode.NoError)
            {
                if (IMapData.IsErrorDns(errorCode))
                    retVal = AvailableSyntheticErrorType.Dns;
                else if (IMapData.IsErrorConnection(errorCode))
                    retVal = AvailableSyntheticErrorType.Connection;
                else if (IMapData.IsErrorTimeout(errorCode))
                    retVal = AvailableSyntheticErrorType.Timeout;
                else if (IMapData.IsErrorPageContent(errorCode))
                    retVal = AvailableSyntheticErrorType.PageContent;
                else
                    retVal = AvailableSyntheticErrorType.Service;
            }

            return retVal;
        }

        public override void ValidateVersion()
        {
            base.ValidateVersion();

            // Checks the IMAP version under the name "VersionIMap" after the base fields and
            // before the nested IMapData.
            BinaryFileUtility.ValidateVersion(this, "VersionIMap", VersionIMap, CurrentVersionValueIMap);

            _imapData?.ValidateVersion();
        }

        #endregion


        #region Interface implementations.
        /// <summary>
        /// The base rows come first, then one "IMap" row rendered from the IMAP data with the
        /// default MonitorFormat value.
        /// </summary>
        protected override void GetMonitorContent(HtmlWriter writer)
        {
            MonitorFormat monitorFormat = 0;

            base.GetMonitorContent(writer);

            //
            // IMap
            //
            writer.TableKeyValueRecord("IMap", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _imapData));
        }
        #endregion // Interface implementations.

        #region Overrides
        /// <summary>
        /// An IMAP error counts as a page failure unless the alert item marks it as ignorable. Only
        /// errorCode is filled in, by casting the IMAP error code to ushort; the other ref
        /// arguments are left as they came in.
        /// </summary>
        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
            bool retVal = _imapData.HasError && !IsErrorIgnorable(alertGroupItem);
            if (retVal)
                errorCode = (ushort) _imapData.ErrorCode;
            return retVal;
        }

        /// <summary>
        /// Only content match and content not match subtypes are evaluated; every other subtype
        /// returns false.
        /// </summary>
        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue)
        {
            bool retVal = false;

            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.ContentMatchType:
                case AvailableAlertSubtype.ContentNotMatchType:
                    retVal = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
                    // When the item asks to treat a content hit as a page failure, the hit is
                    // turned into an IMAP error code on this result and reported as no content
                    // match. This changes the stored result, so later checks see the new error
                    // code.
                    if (retVal && alertGroupItem.DoTreatAsPageFailure)
                        {
                            retVal = false;
                            _imapData.ErrorCode = AvailableIMapErrorCode.PageContentAlertCondition;
                        }
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Only a base hit whose item asks for page-failure treatment is changed here; other hits
        /// and misses pass through unchanged.
        /// </summary>
        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
        {
            bool retVal = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            if (retVal && alertGroupItem.DoTreatAsPageFailure)
            {
                retVal = false;
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    // An IMAP command alert becomes CommandAlertCondition on the result and
                    // returns false, so it is reported through the error code rather than as an
                    // address alert.
                    case AvailableAlertSubtype.ErrorIMapCommand:
                        _imapData.ErrorCode = AvailableIMapErrorCode.CommandAlertCondition;
                        break;
                    default:
                        // Alert never triggered; only way to get here (right now) is if an enum wasn't handled above; 
                        // this is basically a double safeguard.
                        retVal = true;
                        break;
                }
            }

            return retVal;
        }

        #endregion Overrides
    }
}
