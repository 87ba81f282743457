/*
 * Holds the results of one streaming synthetic test. Nearly all timing, host, address and error
 * values are forwarded from a single StreamingData instance, which sits alongside an optional list
 * of film-strip snapshot images and an optional final image. Binary persistence appends a
 * streaming version byte, the StreamingData payload, the image list and the final image after the
 * base data, and Read consumes them in the same order. The alert overrides map alert subtypes or
 * metric types to normalized timings. For content or address alerts treated as page failures, they
 * write streaming error codes onto that shared StreamingData. Randomize and GetVersionParameters
 * drive test-data generation through the static parameters and keys at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Har;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Of the members declared in this class, only Streaming, FinalImage and ListFilmStripImages
	/// carry DataMember. The binary Write/Read pair handles the version byte and the same three
	/// values separately.
	/// </summary>
	[Serializable]
	[DataContract]
	public class SyntheticNodeStreamingTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData,
		IEquatable<SyntheticNodeStreamingTestResultsData>, IScreenShotResultsData
	{
		/// <summary>
		/// Write picks the newer list encoding when the version byte is above 1, so with a current
		/// value of 2 new data uses WriteCollection2, while version 1 data keeps the older
		/// encoding.
		/// </summary>
		public const byte CurrentVersionValueStreaming = 2;

		public byte BufferingCounter => _streamingData.BufferingCounter;

		public byte CountFilmStripImages => (byte) (_listFilmStripImages == null ? 0 : _listFilmStripImages.Count);

		/// <summary>
		/// Treats a null list as empty, so the copy constructor, Equals, monitor output and
		/// RemoveFilmStripImage need no null check of their own.
		/// </summary>
		private int FilmStripImageCount() => _listFilmStripImages == null ? 0 : _listFilmStripImages.Count;

		public bool HasFinalImage => _finalImage != null;

		[DataMember]
		public StreamingData Streaming
		{
			get => _streamingData;

			set
			{
				// A null assignment is ignored, which keeps _streamingData non-null; every
				// forwarding property below dereferences it without a check.
				if (value != null)
					_streamingData = value;
			}
		}

		public byte VersionStreaming
		{
			get => _versionStreaming;

			// Randomize is the only caller in this class; Read assigns the backing field directly
			// and so bypasses this validation.
			private set => _versionStreaming = BaseVersionedData.ValidateVersionForReading(value,
				CurrentVersionValueStreaming);
		}

		public byte VersionStreamingForUnitTest
		{
			// Reads and writes the backing field directly, with none of the version validation
			// that the private VersionStreaming setter applies.
			get => _versionStreaming;
			set => _versionStreaming = value;
		}

		public override IPAddress Address => _streamingData.Address;

		public override object ContentData => _streamingData.MetaData;

		public override int ErrorCode => (int) _streamingData.ErrorCode;

		[DataMember]
		public SyntheticNodeSnapshotImageData FinalImage
		{
			get => _finalImage;
			set => _finalImage = value;
		}

		public override bool HasConnectionFailure => _streamingData.HasConnectionFailure;

		public override bool HasDnsFailure => _streamingData.HasDnsFailure;

		public override bool HasError => _streamingData.HasError;

		public bool HasErrorPage => HasError;

		public bool HasFileFailure => _streamingData.HasFileFailure;

		/// <summary>
		/// Constant true, independent of the streaming data.
		/// </summary>
		public bool HasLoadedIgnoreResponseFailures => true;

		public override bool HasPageContentFailure => _streamingData.HasPageContentFailure;

		public bool HasPlayFailure => _streamingData.HasPlayFailure;

		public override bool HasTimeoutFailure => _streamingData.HasTimeoutFailure;

		public override string Host => _streamingData.Host;

		[DataMember]
		public List<SyntheticNodeSnapshotImageData> ListFilmStripImages
		{
			get => _listFilmStripImages;
			set => _listFilmStripImages = value;
		}

		public override string Name => _streamingData.Name;

		public override int ResponseTimeMSecBlocked => _streamingData.BlockedTimeMSecNormalized;

		public int ResponseTimeMSecBufferingInitialTime => _streamingData.BufferingInitialTimeMSecNormalized;

		public int ResponseTimeMSecBufferingTotalTime => _streamingData.BufferingTotalTimeMSecNormalized;

		public override int ResponseTimeMSecConnect => _streamingData.ConnectTimeMSecNormalized;

		public override int ResponseTimeMSecDns => _streamingData.DnsTimeMSecNormalized;

		public override int ResponseTimeMSecFirstByte => _streamingData.FirstByteTimeMSecNormalized;

		public override int ResponseTimeMSecLoad => _streamingData.LoadTimeMSecNormalized;

		public int ResponseTimeMSecStreamingPlay => _streamingData.StreamingPlayTimeMSecNormalized;

		public override int ResponseTimeMSecReceive => _streamingData.ReceiveTimeMSecNormalized;

		public override int ResponseTimeMSecSend => _streamingData.SendTimeMSecNormalized;

		public override int ResponseTimeMSecSsl => _streamingData.SslTimeMSecNormalized;

		public override int ResponseTimeMSecWaitReceive => _streamingData.WaitReceiveTimeMSecNormalized;

		public int ResponseTimeMSecStreamingWait => _streamingData.StreamingWaitTimeMSecNormalized;

		public override int ResponseTimeMSecWait => _streamingData.WaitTimeMSecNormalized;

		public override double? Throughput
		{
			get
			{
				// Throughput is null when no HTTP timings exist. Otherwise the content byte count
				// and the normalized wait-receive time go to SyntheticUtility.CalculateThroughput.
				var httpTimings = _streamingData.HttpTimings;

				return httpTimings == null
					? null
					: SyntheticUtility.CalculateThroughput(httpTimings.ContentBytes,
						httpTimings.WaitReceiveTimeMSecNormalized);
			}
		}


		/// <summary>
		/// Not marked DataMember, and not touched by Write, Read, the copy constructor, Equals or
		/// Clear in this class.
		/// </summary>
		public ScreenShotHarLog ScreenShotHarLogObject
		{
			get => _screenShotHarLog;
			set => _screenShotHarLog = value;
		}


		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
			IDictionary<string, RandomizeParameter> parameters)
		{
			// The parameters first pass through the base class's version handling at the current
			// streaming version. RandomizeUtility then applies the requested version under the
			// streaming version key.
			IDictionary<string, RandomizeParameter> newParameters =
				DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(CurrentVersionValueStreaming, parameters);

			return RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueStreaming,
				RandomizeVersionStreamingKey);
		}


		public SyntheticNodeStreamingTestResultsData()
		{
		}


		public SyntheticNodeStreamingTestResultsData(bool applySyntheticNodeMachineName) : base(
			applySyntheticNodeMachineName)
		{
		}


		public SyntheticNodeStreamingTestResultsData(SyntheticNodeStreamingTestResultsData copyFrom) : base(copyFrom)
		{
			// Deep copy: StreamingData and each snapshot are rebuilt through their copy
			// constructors. A null or empty source list leaves the new list null, which Equals
			// still accepts because both counts are 0.
			_versionStreaming = copyFrom._versionStreaming;
			_streamingData = new StreamingData(copyFrom._streamingData);
			int count = copyFrom.FilmStripImageCount();


			if (count > 0)
			{
				_listFilmStripImages = new List<SyntheticNodeSnapshotImageData>(count);

				for (int n = 0; n < count; n++)
					_listFilmStripImages.Add(new SyntheticNodeSnapshotImageData(copyFrom._listFilmStripImages[n]));
			}

			if (copyFrom._finalImage != null)
				_finalImage = new SyntheticNodeSnapshotImageData(copyFrom._finalImage);
		}

		/// <summary>
		/// Assigning through the Streaming setter means a null streamingData keeps the default
		/// StreamingData created by the field initializer.
		/// </summary>
		public SyntheticNodeStreamingTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom,
			StreamingData streamingData) : base(copyFrom, true,
			false) => Streaming = streamingData;

		public override object Clone() => new SyntheticNodeStreamingTestResultsData(this);

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			// The version field is passed by ref, and the returned byte is what gets written. The
			// list-encoding test below reads the field after this call.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionStreaming,
				CurrentVersionValueStreaming));

			_streamingData.Write(writer);

			// Read chooses ReadList2 or ReadList1 with the same version test, so the two branches
			// must change together or the stream misaligns.
			if (_versionStreaming > 1)
				writer.WriteCollection2(_listFilmStripImages);
			else
				writer.WriteCollection1(_listFilmStripImages);

			writer.WriteObject(_finalImage);
		}


		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			// The raw byte is stored unvalidated; ValidateVersion is where it is later checked
			// against CurrentVersionValueStreaming.
			_versionStreaming = reader.ReadByte();

			_streamingData.Read(reader);

			if (_versionStreaming > 1)
				reader.ReadList2(ref _listFilmStripImages);
			else
				reader.ReadList1(ref _listFilmStripImages);

			reader.ReadObject(ref _finalImage, false);
		}

		public override void Clear()
		{
			base.Clear();
			// Clear empties the existing film-strip list but keeps the instance, whereas
			// ResetCapturedData sets it to null.
			_streamingData.Clear();
			_finalImage = null;

			if (_listFilmStripImages != null)
				_listFilmStripImages.Clear();
		}

		public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other) =>
			other is SyntheticNodeStreamingTestResultsData streamingOther && Equals(streamingOther);

		public bool Equals(SyntheticNodeStreamingTestResultsData other)
		{
			// Comparing the counts before the loop keeps the element-wise indexing into the other
			// list in range. The final image goes through ObjectUtility.Equals, so two nulls
			// compare equal.
			var ret = base.Equals(other) && _versionStreaming.Equals(other._versionStreaming) &&
					  _streamingData.Equals(other._streamingData) && FilmStripImageCount() == other
						  .FilmStripImageCount() &&
					  ObjectUtility.Equals(_finalImage, other._finalImage);

			int count = FilmStripImageCount();

			// When both counts are 0, either list may be null, so the loop is skipped entirely.
			// Otherwise elements are compared in order, and the first mismatch ends the loop.
			if (ret && count > 0)
			{
				for (int n = 0; n < count; n++)
				{
					ret = _listFilmStripImages[n].Equals(other._listFilmStripImages[n]);

					if (!ret)
						break;
				}
			}

			return ret;
		}

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			// Assigning through the private setter runs the version validation on the drawn byte.
			VersionStreaming = RandomizeUtility.RandomByte(parameters, RandomizeVersionStreaming);

			_streamingData.Randomize(parameters);
			RandomizeUtility.RandomizeList(ref _listFilmStripImages,
				RandomizeUtility.RandomByte(parameters, RandomizeCountFilmStripImages), true);

			// When the draw says no final image, the field is explicitly nulled so a reused
			// instance does not keep an earlier image.
			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasFinalImage))
				_finalImage = RandomizeUtility.RandomizeObject<SyntheticNodeSnapshotImageData>(parameters);
			else
				_finalImage = null;
		}


		public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
		{
			// Any streaming error suppresses response-time alerts entirely by returning null
			// before the fallback to the base class.
			if (HasError)
				return null;

			int? ret = null;

			// Without a metric type, the alert subtype picks the timing; with one, the metric type
			// picks it. A raw value of 0 counts as unmeasured and leaves ret null. For example, a
			// Dns subtype with DnsTimeMSec 0 returns whatever the base implementation gives.
			if (!alertGroupItem.MetricTypeId.HasValue)
			{
				switch ((AvailableAlertSubtype) alertGroupItem.AlertSubtypeId)
				{
					case AvailableAlertSubtype.Dns:
						if (_streamingData.DnsTimeMSec != 0)
							ret = _streamingData.DnsTimeMSecNormalized;

						break;

					case AvailableAlertSubtype.Connect:
						// Cases that read HttpTimings check HasHttpTimings first, so HttpTimings
						// is only dereferenced when present.
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.ConnectTimeMSec != 0)
							ret = _streamingData.HttpTimings.ConnectTimeMSecNormalized;

						break;

					case AvailableAlertSubtype.WaitReceive:
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.WaitReceiveTimeMSec != 0)
							ret = _streamingData.HttpTimings.WaitReceiveTimeMSecNormalized;

						break;

					case AvailableAlertSubtype.Send:
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.SendTimeMSec != 0)
							ret = _streamingData.HttpTimings.SendTimeMSecNormalized;

						break;

					case AvailableAlertSubtype.ServerResponse:
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.ServerResponseTimeMSec != 0)
							ret = _streamingData.HttpTimings.ServerResponseTimeMSecNormalized;

						break;

					case AvailableAlertSubtype.FirstByte:
						if (_streamingData.HasHttpTimings && _streamingData.FirstByteTimeMSec != 0)
							ret = _streamingData.FirstByteTimeMSecNormalized;

						break;

					case AvailableAlertSubtype.Load:
						if (_streamingData.HasHttpTimings && _streamingData.LoadTimeMSec != 0)
							ret = _streamingData.LoadTimeMSecNormalized;

						break;

					case AvailableAlertSubtype.Wait:
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.WaitTimeMSec != 0)
							ret = _streamingData.HttpTimings.WaitTimeMSecNormalized;

						break;

					case AvailableAlertSubtype.Receive:
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.ReceiveTimeMSec != 0)
							ret = _streamingData.HttpTimings.ReceiveTimeMSecNormalized;

						break;

					case AvailableAlertSubtype.Ssl:
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.SslTimeMSec != 0)
							ret = _streamingData.HttpTimings.SslTimeMSecNormalized;

						break;
				}
			}
			else
			{
				switch ((AvailablePartitionTestReportMetricType) alertGroupItem.MetricTypeId.Value)
				{
					case AvailablePartitionTestReportMetricType.Connection:
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.ConnectTimeMSec != 0)
							ret = _streamingData.HttpTimings.ConnectTimeMSecNormalized;

						break;

					case AvailablePartitionTestReportMetricType.DNS:
						if (_streamingData.DnsTimeMSec != 0)
							ret = _streamingData.DnsTimeMSecNormalized;

						break;

					case AvailablePartitionTestReportMetricType.DownloadBandwidth:
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.ReceiveTimeMSec != 0)
							ret = _streamingData.HttpTimings.ReceiveTimeMSecNormalized;

						break;

					case AvailablePartitionTestReportMetricType.SendBandwidth:
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.SendTimeMSec != 0)
							ret = _streamingData.HttpTimings.SendTimeMSecNormalized;

						break;

					case AvailablePartitionTestReportMetricType.ServerResponse:
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.ServerResponseTimeMSec != 0)
							ret = _streamingData.HttpTimings.ServerResponseTimeMSecNormalized;

						break;

					case AvailablePartitionTestReportMetricType.Ssl:
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.SslTimeMSec != 0)
							ret = _streamingData.HttpTimings.SslTimeMSecNormalized;

						break;

					// The streaming-specific metrics read StreamingData directly and do not
					// require HTTP timings.
					case AvailablePartitionTestReportMetricType.StreamingInitialBuffering:
						if (_streamingData.BufferingInitialTimeMSec != 0)
							ret = _streamingData.BufferingInitialTimeMSecNormalized;

						break;

					case AvailablePartitionTestReportMetricType.StreamingRebuffering:
						if (_streamingData.BufferingTotalTimeMSec != 0)
							ret = _streamingData.BufferingTotalTimeMSecNormalized;

						break;

					case AvailablePartitionTestReportMetricType.StreamingPlay:
						if (_streamingData.StreamingPlayTimeMSec != 0)
							ret = _streamingData.StreamingPlayTimeMSecNormalized;

						break;

					case AvailablePartitionTestReportMetricType.StreamingWait:
						if (_streamingData.StreamingWaitTimeMSec != 0)
							ret = _streamingData.StreamingWaitTimeMSecNormalized;

						break;

					case AvailablePartitionTestReportMetricType.FirstByte:
						if (_streamingData.HasHttpTimings && _streamingData.FirstByteTimeMSec != 0)
							ret = _streamingData.FirstByteTimeMSecNormalized;

						break;

					case AvailablePartitionTestReportMetricType.LoadPage:
						if (_streamingData.HasHttpTimings && _streamingData.LoadTimeMSec != 0)
							ret = _streamingData.LoadTimeMSecNormalized;

						break;

					case AvailablePartitionTestReportMetricType.WaitSomethingToDownload:
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.WaitReceiveTimeMSec != 0)
							ret = _streamingData.HttpTimings.WaitReceiveTimeMSecNormalized;

						break;

					case AvailablePartitionTestReportMetricType.WaitSomethingToSend:
						if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.WaitTimeMSec != 0)
							ret = _streamingData.HttpTimings.WaitTimeMSecNormalized;

						break;
				}
			}


			// Unlisted subtypes and metric types, as well as zero timings, all fall back to the
			// base implementation.
			return ret ?? base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
		}


		public override BaseSyntheticNodeRawData CreateRawData() => new SyntheticNodeStreamingRawData();

		/// <summary>
		/// Classification uses the errorCode argument, not the stored code. The tests run in order
		/// (DNS, connection, timeout, page content) and the first match wins; any other nonzero
		/// code maps to Others.
		/// </summary>
		public override AvailableSyntheticErrorType GetErrorType(int errorCode)
		{
			AvailableSyntheticErrorType ret = AvailableSyntheticErrorType.Success;

			if (errorCode != 0)
			{
				if (StreamingData.IsErrorDns(errorCode))
					ret = AvailableSyntheticErrorType.Dns;
				else if (StreamingData.IsErrorConnection(errorCode))
					ret = AvailableSyntheticErrorType.Connection;
				else if (StreamingData.IsErrorTimeout(errorCode))
					ret = AvailableSyntheticErrorType.Timeout;
				else if (StreamingData.IsErrorPageContent(errorCode))
					ret = AvailableSyntheticErrorType.InvalidTransactionSteps_2_10;
				else
					ret = AvailableSyntheticErrorType.Others;
			}

			return ret;
		}

		public override void ValidateVersion()
		{
			base.ValidateVersion();
			// Checks the stored streaming version, then the nested streaming data, each list
			// element and the final image. The null-conditional calls skip absent objects.
			BinaryFileUtility.ValidateVersion(this, "VersionStreaming", VersionStreaming, CurrentVersionValueStreaming);
			_streamingData?.ValidateVersion();
			BinaryFileUtility.ValidateListVersion(_listFilmStripImages);
			_finalImage?.ValidateVersion();
		}

		protected override void GetMonitorContent(HtmlWriter writer)
		{
			const MonitorFormat monitorFormat = MonitorFormat.Text;
			base.GetMonitorContent(writer);

			writer.TableKeyValueRecord("Streaming",
				MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _streamingData));

			// Film-strip and final-image rows are emitted only when present, while the streaming
			// row is always written.
			if (FilmStripImageCount() > 0)
			{
				writer.TableKeyValueRecord("Film-Strip-Images",
					MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _listFilmStripImages));
			}


			if (HasFinalImage)
			{
				writer.TableKeyValueRecord("Final-Image",
					MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _finalImage));
			}
		}

		protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode,
			ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
		{
			// A page failure is reported only when the streaming data has an error and the alert
			// does not ignore it. The stored error code is then narrowed to ushort, and the other
			// ref outputs are left unchanged.
			bool ret = _streamingData.HasError && !IsErrorIgnorable(alertGroupItem);

			if (ret)
				errorCode = (ushort) _streamingData.ErrorCode;

			return ret;
		}


		protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource,
			ref bool isCritical, ref string errorValue)
		{
			bool ret = false;

			// Only regex and string-match subtypes reach the base check; every other subtype
			// returns false without evaluating content.
			switch ((AvailableAlertSubtype) alertGroupItem.AlertSubtypeId)
			{
				case AvailableAlertSubtype.RegexMatch:
				case AvailableAlertSubtype.StringMatch:
					ret = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);

					// A match on an alert treated as a page failure is not reported as a content
					// alert. Instead it is recorded as the streaming content-check error code on
					// the shared StreamingData.
					if (ret && alertGroupItem.DoTreatAsPageFailure)
					{
						ret = false;
						_streamingData.ErrorCode = AvailableStreamingErrorCode.MethodIssueStreamingContentCheckFailure;
					}

					break;
			}


			return ret;
		}

		protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey,
			ref string errorValue, ref byte transactionStepIndex)
		{
			bool ret = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);

			// Under page-failure treatment, a MiscTime hit becomes the streaming check-failure
			// error code and returns false, while every other subtype still returns true.
			if (ret && alertGroupItem.DoTreatAsPageFailure)
			{
				ret = false;

				switch ((AvailableAlertSubtype) alertGroupItem.AlertSubtypeId)
				{
					case AvailableAlertSubtype.MiscTime:
						_streamingData.ErrorCode = AvailableStreamingErrorCode.MethodIssueStreamingCheckFailure;

						break;

					default:
						ret = true;

						break;
				}
			}

			return ret;
		}

		public bool AddFilmStripImage(SyntheticNodeSnapshotImageData image)
		{
			if (image == null)
				throw new ArgumentNullException(nameof(image));

			// The list is created lazily with capacity 32. Once it holds 300 images, further
			// images are rejected and false is returned.
			if (_listFilmStripImages == null)
				_listFilmStripImages = new List<SyntheticNodeSnapshotImageData>(32);

			bool ret = _listFilmStripImages.Count < 300;

			if (ret)
				_listFilmStripImages.Add(image);

			return ret;
		}

		public bool RemoveFilmStripImage(int index)
		{
			// FilmStripImageCount is 0 for a null list, so a null list returns false without
			// being dereferenced.
			bool ret = index >= 0 && index < FilmStripImageCount();

			if (ret)
				_listFilmStripImages.RemoveAt(index);

			return ret;
		}

		public override void ResetCapturedData()
		{
			// Both captured-image fields become null; the streaming data and base state are left
			// untouched.
			if (_listFilmStripImages != null)
				_listFilmStripImages = null;

			if (_finalImage != null)
				_finalImage = null;
		}


		public int UpdateTotalTime()
		{
			// TotalTimeMSec is overwritten with the streaming span and returned, so callers get
			// the value just stored.
			TotalTimeMSec = _streamingData.SpanMSec;
			return TotalTimeMSec;
		}

		/// <summary>
		/// The version defaults to the current value and StreamingData starts as a fresh instance,
		/// so a new object can be written or read without further setup.
		/// </summary>
		private byte _versionStreaming = CurrentVersionValueStreaming;
		private StreamingData _streamingData = new StreamingData();
		private List<SyntheticNodeSnapshotImageData> _listFilmStripImages;
		private SyntheticNodeSnapshotImageData _finalImage;
		private ScreenShotHarLog _screenShotHarLog;

		/// <summary>
		/// Static parameters read by Randomize through RandomizeUtility, each built with its
		/// matching public key declared below.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersionStreaming =
			new RandomizeParameter(RandomizeVersionStreamingKey, CurrentVersionValueStreaming);

		private static readonly RandomizeParameter RandomizeCountFilmStripImages = new RandomizeParameter(
			RandomizeCountFilmStripImagesKey, 0, 0, 0, 0,
			0, 1, 2, 3, 4, 5);

		private static readonly RandomizeParameter RandomizeHasFinalImage =
			new RandomizeParameter(RandomizeHasFinalImageKey, 0, 0, 0, 0, 1);

		public const string RandomizeVersionStreamingKey = "SyntheticNodeStreamingTestResultsData.Version";

		public const string RandomizeCountFilmStripImagesKey =
			"SyntheticNodeStreamingTestResultsData.CountFilmStripImages";

		public const string RandomizeHasFinalImageKey = "SyntheticNodeStreamingTestResultsData.HasFinalImage";
	}
}
