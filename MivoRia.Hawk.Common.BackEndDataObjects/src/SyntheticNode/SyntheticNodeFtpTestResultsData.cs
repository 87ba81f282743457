/*
 * Holds the result of one FTP synthetic test by wrapping an FtpData instance and exposing its
 * timings, sizes and error flags through the base class's overridable properties. Binary Write and
 * Read put a version byte and then the FtpData payload after the base fields, so the two must stay
 * in the same order. GetAlertResponseTime picks the FTP timing that matches an alert subtype or
 * metric type and falls back to the base class when none applies. The CheckAlert overrides can set
 * FtpData.ErrorCode as they run. Copy, Clone, Equals, Randomize, Clear and ValidateVersion each
 * call the base first and then handle the FTP version and FtpData.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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
	public class SyntheticNodeFtpTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, ITestResultsData, // IResultsData
	                                                                                             IBinaryReaderWriter, IJsonReaderWriterDictionary, // IMonitorContent
	                                                                                             ICloneable, IRandomize, IVersionValidator, IEquatable<SyntheticNodeFtpTestResultsData>, IIsSsl
	{
		#region Constructors

		public SyntheticNodeFtpTestResultsData() :
			base()
		{
		}

		public SyntheticNodeFtpTestResultsData(bool applySyntheticNodeMachineName) :
			base(applySyntheticNodeMachineName)
		{
		}

		public SyntheticNodeFtpTestResultsData(SyntheticNodeFtpTestResultsData copyFrom) :
			base(copyFrom)
		{
			// The clone gets a new FtpData built from the source's, not the same reference, so the
			// two records do not share one FtpData object.
			_versionFtp = copyFrom._versionFtp;
			_ftpData = new FtpData(copyFrom._ftpData);
		}

		public SyntheticNodeFtpTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, FtpData ftpData) :
			base(copyFrom, true, false)
		{
			// A null ftpData is ignored by the Ftp setter, which leaves the empty FtpData from the
			// field initializer in place.
			Ftp = ftpData;
		}

		#endregion

		#region Properties

		[DataMember]
		public FtpData Ftp
		{
			get => _ftpData;
			set
			{
				// Null is dropped here so that _ftpData stays non-null; every property below reads
				// it without a null check.
				if (value != null)
				{
					_ftpData = value;
				}
			}
		}

		/// <summary>
		/// A raw delete time of zero means no delete timing was recorded and gives null. For
		/// example, 0 gives null, while 250 gives DeleteFileTimeMSecNormalized.
		/// </summary>
		public int? ResponseTimeMSecFtpDelete =>
			_ftpData.DeleteFileTimeMSec == 0
				? null
				: (int?)_ftpData.DeleteFileTimeMSecNormalized;

		public override IPAddress Address => _ftpData.Address;

		/// <summary>
		/// The size-query timing decides whether a size is present: a zero GetFileSizeTimeMSec
		/// gives null, even if GetFileSize holds a value.
		/// </summary>
		public override long? ByteLengthPage =>
			_ftpData.GetFileSizeTimeMSec == 0
				? null
				: (long?)_ftpData.GetFileSize;

		/// <summary>
		/// The download timing decides this value in the same way, so a zero DownloadFileTimeMSec
		/// hides DownloadFileSize.
		/// </summary>
		public override long? ByteLengthPageResponseContent =>
			_ftpData.DownloadFileTimeMSec == 0
				? null
				: (long?)_ftpData.DownloadFileSize;

		public override object ContentData => _ftpData.DownloadData;

		public override int ErrorCode => (int)_ftpData.ErrorCode;

		public override bool HasConnectionFailure => _ftpData.HasConnectionFailure;

		public override bool HasDnsFailure => _ftpData.HasDnsFailure;

		public override bool HasError => _ftpData.HasError;

		public override bool HasObjectContentSystemFailure => _ftpData.HasObjectContentSystemFailure;

		public override int ResponseTimeMSecSsl => _ftpData.SslTimeMsecNormalized;

		public override int ResponseTimeMSecConnect => _ftpData.ConnectTimeMsecNormalized;

		public override bool HasPageContentFailure => _ftpData.HasPageContentFailure;

		public override string Host => _ftpData.UrlCompactObject.Host;

		public override bool IsSsl => _ftpData.IsFtps;

		public override string Name => _ftpData.Name;

		public override int ResponseTimeMSecDns => _ftpData.DnsTimeMSecNormalized;

		#endregion

		#region Version

		public const byte CurrentVersionValueFtp = 1;

		public byte VersionFtp
		{
			get => _versionFtp;
			// Values set through this private setter, which Randomize uses, are checked against
			// CurrentVersionValueFtp.
			private set => _versionFtp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueFtp);
		}

		public byte VersionFtpForUnitTest
		{
			get => _versionFtp;
			// This setter skips validation, so it can store a version that ValidateVersion would
			// then reject.
			set => _versionFtp = value;
		}

		public const string RandomizeVersionFtpKey = "SyntheticNodeFtpTestResultsData.Version";

		/// <summary>
		/// The default for randomizing is the current FTP version.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersionFtp = new RandomizeParameter(RandomizeVersionFtpKey, CurrentVersionValueFtp);

		#endregion

		#region Fields

		private byte _versionFtp = CurrentVersionValueFtp;
		private FtpData _ftpData = new FtpData();

		#endregion

		#region Versioning Methods

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// The base parameters are always built for base version 2, whatever version is passed
			// in; after that, the FTP version key is layered on for the requested version.
			IDictionary<string, RandomizeParameter> versionParameters = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
			return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueFtp, RandomizeVersionFtpKey);
		}

		#endregion

		#region Public Methods

		public override object Clone()
		{
			return new SyntheticNodeFtpTestResultsData(this);
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			// ValidateVersionForWriting takes the field by ref, so writing can change _versionFtp
			// before the byte goes out. The byte comes after the base fields and before FtpData,
			// which is the order Read expects.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionFtp, CurrentVersionValueFtp));

			_ftpData.Write(writer);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			// The raw byte is stored without the read-time check the VersionFtp setter applies;
			// ValidateVersion checks it later.
			_versionFtp = reader.ReadByte();

			_ftpData.Read(reader);
		}

		/// <summary>
		/// Clear does not reset _versionFtp, only the base state and FtpData.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			// clear variables specific to this class

			_ftpData.Clear();
		}

		public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
		{
			// Any other derived type, or null, fails this pattern and gives false.
			if (!(other is SyntheticNodeFtpTestResultsData newOther))
			{
				return false;
			}

			return Equals(newOther);
		}

		public bool Equals(SyntheticNodeFtpTestResultsData other)
		{
			// Equality needs equal base state, an equal FTP version byte and an equal FtpData.
			bool ret =
				base.Equals(other) &&

				_versionFtp.Equals(other._versionFtp) &&
				_ftpData.Equals(other._ftpData);

			return ret;
		}

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			// The randomized version goes through the validating private setter.
			VersionFtp = RandomizeUtility.RandomByte(parameters, RandomizeVersionFtp);

			_ftpData.Randomize(parameters);
		}

		[SuppressMessage("Microsoft.Performance", "CA1800")]
		public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
		{
			// A failed test reports no response time for any alert, so the base fallback is
			// skipped too.
			if (HasError)
			{
				return null;
			}

			int? returnValue = null;

			// With no metric type, the alert subtype picks the timing; otherwise the metric type
			// does. In both cases a timing is used only when its raw value is non-zero.
			if (alertGroupItem.MetricTypeId == null)
			{
				switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
				{
					case AvailableAlertSubtype.FtpDnsResponseTime:
						if (_ftpData.DnsTimeMSec != 0)
						{
							returnValue = _ftpData.DnsTimeMSecNormalized;
						}
						break;
					case AvailableAlertSubtype.FtpGetResponseTime:
						if (_ftpData.DownloadFileTimeMSec != 0)
						{
							returnValue = _ftpData.DownloadFileTimeMSecNormalized;
						}
						break;
					case AvailableAlertSubtype.FtpPutResponseTime:
						if (_ftpData.UploadFileTimeMSec != 0)
						{
							returnValue = _ftpData.UploadFileTimeMSecNormalized;
						}
						break;
					case AvailableAlertSubtype.FtpSizeResponseTime:
						if (_ftpData.GetFileSizeTimeMSec != 0)
						{
							returnValue = _ftpData.GetFileSizeTimeMSecNormalized;
						}
						break;
					case AvailableAlertSubtype.FtpDelResponseTime:
						if (_ftpData.DeleteFileTimeMSec != 0)
						{
							returnValue = _ftpData.DeleteFileTimeMSecNormalized;
						}
						break;
				}
			}
			else
			{
				switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value)
				{
					case AvailablePartitionTestReportMetricType.FtpDnsTime:
						if (_ftpData.DnsTimeMSec != 0)
						{
							returnValue = _ftpData.DnsTimeMSecNormalized;
						}
						break;
					case AvailablePartitionTestReportMetricType.FtpGetTime:
						if (_ftpData.DownloadFileTimeMSec != 0)
						{
							returnValue = _ftpData.DownloadFileTimeMSecNormalized;
						}
						break;
					case AvailablePartitionTestReportMetricType.FtpPutTime:
						if (_ftpData.UploadFileTimeMSec != 0)
						{
							returnValue = _ftpData.UploadFileTimeMSecNormalized;
						}
						break;
					case AvailablePartitionTestReportMetricType.FtpSizeTime:
						if (_ftpData.GetFileSizeTimeMSec != 0)
						{
							returnValue = _ftpData.GetFileSizeTimeMSecNormalized;
						}
						break;
					case AvailablePartitionTestReportMetricType.FtpDelTime:
						if (_ftpData.DeleteFileTimeMSec != 0)
						{
							returnValue = _ftpData.DeleteFileTimeMSecNormalized;
						}
						break;
				}
			}

			// If nothing matched, or the matching raw time was zero, the base class decides. For
			// example, FtpGetResponseTime with DownloadFileTimeMSec 0 leaves returnValue null, so
			// the base result is returned.
			if (returnValue.HasValue)
			{
				return returnValue;
			}

			return base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
		}

		public override BaseSyntheticNodeRawData CreateRawData()
		{
			return new SyntheticNodeFtpRawData();
		}

		public override AvailableSyntheticErrorType GetErrorType(int errorCode)
		{
			// An error code of zero maps to None. Otherwise the checks run in a fixed order: DNS,
			// then connection, then content, with PageOther for anything else. A code matching
			// more than one check takes the first.
			AvailableSyntheticErrorType ret = AvailableSyntheticErrorType.None;
			if (errorCode != 0)
			{
				if (FtpData.IsErrorDns(errorCode))
				{
					ret = AvailableSyntheticErrorType.Dns;
				}
				else if (FtpData.IsErrorConnection(errorCode))
				{
					ret = AvailableSyntheticErrorType.Connect;
				}
				else if (FtpData.IsErrorPageContent(errorCode))
				{
					ret = AvailableSyntheticErrorType.ContentValidate;
				}
				else
				{
					ret = AvailableSyntheticErrorType.PageOther;
				}
			}
			return ret;
		}

		public override void ValidateVersion()
		{
			base.ValidateVersion();

			this.ValidateVersion(nameof(VersionFtp), VersionFtp, CurrentVersionValueFtp);
			// The null-conditional call only guards; the Ftp setter never stores null.
			_ftpData?.ValidateVersion();
		}

		#endregion

		#region // Protected Methods

		#region // IMonitorContent

		protected override void GetMonitorContent(HtmlWriter writer)
		{
			const MonitorFormat monitorFormat = MonitorFormat.TableDataBinded;

			base.GetMonitorContent(writer);

			// The row label shows SFtp or Ftp depending on the IsSftp flag.
			writer.TableKeyValueRecord(_ftpData.IsSftp ? "SFtp" : "Ftp", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _ftpData));
		}

		#endregion

		#region //ConverToAlert

		protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem,
			ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
		{
			// A page failure needs an FTP error that the alert does not mark as ignorable. Only
			// then is errorCode set, and it is narrowed to ushort.
			bool returnValue = _ftpData.HasError && !IsErrorIgnorable(alertGroupItem);

			if (returnValue)
			{
				errorCode = (ushort)_ftpData.ErrorCode;
			}

			return returnValue;
		}

		protected override bool CheckAlertByteLengthPageFailure(FeederAlertGroupItem alertGroupItem)
		{
			bool returnValue = true;

			// Only FtpSizeResponseMinimum changes anything: it records ContentMinimumFailure and
			// returns false. Every other subtype returns true and leaves ErrorCode alone.
			switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
			{
				case AvailableAlertSubtype.FtpSizeResponseMinimum:
					_ftpData.ErrorCode = AvailableFtpErrorCode.ContentMinimumFailure;
					returnValue = false;
					break;
			}

			return returnValue;
		}

		protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue)
		{
			bool returnValue = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);

			// When the base check passes and the alert treats a content match as a page failure,
			// the three list-match subtypes each write their own error code and turn the result to
			// false. Other subtypes stay true.
			if (returnValue && alertGroupItem.DoTreatAsPageFailure)
			{
				returnValue = false;

				switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
				{
					case AvailableAlertSubtype.FtpDirectoryListContentMatch:
						_ftpData.ErrorCode = AvailableFtpErrorCode.ContentMatchFailure;
						break;
					case AvailableAlertSubtype.FtpFileNameListContentMatch:
						_ftpData.ErrorCode = AvailableFtpErrorCode.ContentDoesNotMatch;
						break;
					case AvailableAlertSubtype.FtpDirectoryNameListContentMatch:
						_ftpData.ErrorCode = AvailableFtpErrorCode.ContentMatchNotFound;
						break;
					default:
						returnValue = true;
						break;
				}
			}

			return returnValue;
		}

		protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
		{
			bool returnValue = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);

			// This follows the same pattern as the content-match check: only
			// FtpConnectResponseTime turns a passing base result into false and records
			// ErrorConnection.
			if (returnValue && alertGroupItem.DoTreatAsPageFailure)
			{
				returnValue = false;

				switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
				{
					case AvailableAlertSubtype.FtpConnectResponseTime:
						_ftpData.ErrorCode = AvailableFtpErrorCode.ErrorConnection;
						break;
					default:
						returnValue = true;
						break;
				}
			}

			return returnValue;
		}

		#endregion

		#endregion
	}
}
