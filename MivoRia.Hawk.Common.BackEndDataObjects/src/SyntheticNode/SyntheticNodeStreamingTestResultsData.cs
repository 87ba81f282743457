/*
 * Holds the result of a streaming synthetic test: one StreamingData record, an optional list of
 * film-strip images, an optional final image and a screenshot HAR log reference. Most result and
 * timing properties read straight from the StreamingData, so the base class sees streaming values
 * through its overrides. Binary Write and Read process the base fields first, then the streaming
 * version byte, the streaming data, the film-strip list and the final image, and the two methods
 * must keep that order. The stored version byte chooses which list format is used. The alert hooks
 * take timings from the streaming data and fall back to the base class, and some matched alerts
 * become streaming error codes.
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
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Har;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
    [Serializable]
    [DataContract]
    public class SyntheticNodeStreamingTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, IEquatable<SyntheticNodeStreamingTestResultsData>, MivoRia.Hawk.Common.BackEndDataObjects.Common.IScreenShotResultsData {
        /// <summary>
        /// Version 2 makes Write and Read use the second film-strip list format, and version 1 or
        /// lower uses the first, so raising this value changes the stream layout.
        /// </summary>
        public const byte CurrentVersionValueStreaming = 2;

        /// <summary>
        /// New instances start at the current version. Read overwrites this field with the byte
        /// found in the stream.
        /// </summary>
        private byte _versionStreaming = CurrentVersionValueStreaming;
        /// <summary>
        /// Starts non-null and the Streaming setter ignores null, so the many delegating getters
        /// below dereference it without checks. Read fills this existing instance rather than
        /// creating a new one.
        /// </summary>
        private StreamingData _streamingData = new StreamingData();
        /// <summary>
        /// Null means no film-strip images. Counting code treats null as zero, and
        /// AddFilmStripImage creates the list only when it is first needed.
        /// </summary>
        private List<SyntheticNodeSnapshotImageData> _listFilmStripImages;
        private SyntheticNodeSnapshotImageData _finalImage;
        private ScreenShotHarLog screenShotHarLog;
        public const string RandomizeVersionStreamingKey = "SyntheticNodeStreamingTestResultsData.Version";
        private static readonly RandomizeParameter RandomizeVersionStreaming = new RandomizeParameter(RandomizeVersionStreamingKey, CurrentVersionValueStreaming);
        public const string RandomizeCountFilmStripImagesKey = "SyntheticNodeStreamingTestResultsData.CountFilmStripImages";
        /// <summary>
        /// Passed to RandomizeUtility.RandomByte in Randomize to choose how many film-strip images
        /// the random list gets.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountFilmStripImages = new RandomizeParameter(RandomizeCountFilmStripImagesKey, 0, 0, 0, 0, 0, 1, 2, 3, 4, 5);
        public const string RandomizeHasFinalImageKey = "SyntheticNodeStreamingTestResultsData.HasFinalImage";
        /// <summary>
        /// Passed to RandomizeUtility.RandomBoolean in Randomize to decide whether a random final
        /// image is created or the field is set to null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasFinalImage = new RandomizeParameter(RandomizeHasFinalImageKey, 0, 0, 0, 0, 1);

        public byte BufferingCounter {
            get { return _streamingData.BufferingCounter; }
        }

        /// <summary>
        /// The cast to byte wraps above 255. AddFilmStripImage accepts up to 300 images, so 300
        /// images report 44 here (300 - 256). Internal code uses FilmStripImageCount instead.
        /// </summary>
        public byte CountFilmStripImages {
            get { return (byte)(_listFilmStripImages != null ? _listFilmStripImages.Count : 0); }
        }

        /// <summary>
        /// Int count with null treated as zero, so loops and comparisons avoid the byte truncation
        /// of CountFilmStripImages.
        /// </summary>
        private int FilmStripImageCount() {
            return _listFilmStripImages != null ? _listFilmStripImages.Count : 0;
        }

        public bool HasFinalImage {
            get {
                return FinalImage != null;
            }
        }

        /// <summary>
        /// A null assignment is ignored and keeps the current instance, so the field keeps the
        /// non-null rule the delegating getters rely on.
        /// </summary>
        [DataMember]
        public StreamingData Streaming {
            get { return _streamingData; }
            set {
                if (value != null) {
                    _streamingData = value;
                }
            }
        }

        /// <summary>
        /// The private setter passes the value through BaseVersionedData.ValidateVersionForReading
        /// against the current version. Randomize uses it, but Read assigns the field directly.
        /// </summary>
        public byte VersionStreaming {
            get {
                return _versionStreaming;
            }
            private set {
                _versionStreaming = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueStreaming);
            }
        }

        /// <summary>
        /// Skips all validation so tests can set any version, for example 1 to make Write choose
        /// the first list format.
        /// </summary>
        public byte VersionStreamingForUnitTest {
            get {
                return _versionStreaming;
            }
            set {
                _versionStreaming = value;
            }
        }

        #region Overrides

        public override IPAddress Address {
            get { return _streamingData.Address; }
        }

        public override object ContentData {
            get { return _streamingData.MetaData; }
        }

        public override int ErrorCode {
            get { return (int)_streamingData.ErrorCode; }
        }

        [DataMember]
        public SyntheticNodeSnapshotImageData FinalImage {
            get {
                return _finalImage;
            }
            set {
                _finalImage = value;
            }
        }

        public override bool HasConnectionFailure {
            get { return _streamingData.HasConnectionFailure; }
        }

        public override bool HasDnsFailure {
            get { return _streamingData.HasDnsFailure; }
        }

        public override bool HasError {
            get { return _streamingData.HasError; }
        }

        /// <summary>
        /// Same value as HasError: any streaming error counts as an error page.
        /// </summary>
        public bool HasErrorPage {
            get { return HasError; }
        }

        public bool HasFileFailure {
            get { return _streamingData.HasFileFailure; }
        }

        /// <summary>
        /// Always true for streaming results, whatever the stored data holds.
        /// </summary>
        public bool HasLoadedIgnoreResponseFailures { get { return true; } }

        public override bool HasPageContentFailure {
            get { return _streamingData.HasPageContentFailure; }
        }

        public bool HasPlayFailure {
            get { return _streamingData.HasPlayFailure; }
        }

        public override bool HasTimeoutFailure {
            get { return _streamingData.HasTimeoutFailure; }
        }

        public override string Host {
            get { return _streamingData.Host; }
        }

        [DataMember]
        public List<SyntheticNodeSnapshotImageData> ListFilmStripImages {
            get {
                return _listFilmStripImages;
            }
            set {
                _listFilmStripImages = value;
            }
        }

        public override string Name {
            get { return _streamingData.Name; }
        }

        public override int ResponseTimeMSecBlocked {
            get { return _streamingData.BlockedTimeMSecNormalized; }
        }

        public int ResponseTimeMSecBufferingInitialTime {
            get { return _streamingData.BufferingInitialTimeMSecNormalized; }
        }

        public int ResponseTimeMSecBufferingTotalTime {
            get { return _streamingData.BufferingTotalTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecConnect {
            get { return _streamingData.ConnectTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecDns {
            get { return _streamingData.DnsTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecFirstByte {
            get { return _streamingData.FirstByteTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecLoad {
            get { return _streamingData.LoadTimeMSecNormalized; }
        }

        public int ResponseTimeMSecStreamingPlay {
            get { return _streamingData.StreamingPlayTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecReceive {
            get { return _streamingData.ReceiveTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecSend {
            get { return _streamingData.SendTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecSsl {
            get { return _streamingData.SslTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecWaitReceive {
            get { return _streamingData.WaitReceiveTimeMSecNormalized; }
        }

        public int ResponseTimeMSecStreamingWait {
            get { return _streamingData.StreamingWaitTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecWait {
            get { return _streamingData.WaitTimeMSecNormalized; }
        }

        /// <summary>
        /// Returns null when the streaming data has no HTTP timings. Otherwise SyntheticUtility
        /// works it out from the content byte count and the normalized wait-receive time.
        /// </summary>
        public override double? Throughput {
            get {
                StreamingDataHttpTimings httpTimings;
                return (httpTimings = _streamingData.HttpTimings) != null ?
                    SyntheticUtility.CalculateThroughput(httpTimings.ContentBytes, httpTimings.WaitReceiveTimeMSecNormalized)
                    : null;
            }
        }

        public ScreenShotHarLog ScreenShotHarLogObject {
            get {
                return screenShotHarLog;
            }
            set {
                screenShotHarLog = value;
            }
        }

        #endregion

        /// <summary>
        /// Leaves every field at its initializer: current version, an empty StreamingData, no
        /// images and no HAR log.
        /// </summary>
        public SyntheticNodeStreamingTestResultsData() {
        }

        #region Constructors

        public SyntheticNodeStreamingTestResultsData(bool applySyntheticNodeMachineName) : base(applySyntheticNodeMachineName) {
        }

        /// <summary>
        /// Deep copy: the streaming data and each image are copied through their own copy
        /// constructors. A source list that is null or empty leaves this list null, and Equals
        /// still treats the two as equal because both count zero.
        /// </summary>
        public SyntheticNodeStreamingTestResultsData(SyntheticNodeStreamingTestResultsData copyFrom) : base(copyFrom) {
            _versionStreaming = copyFrom._versionStreaming;

            _streamingData = new StreamingData(copyFrom._streamingData);

            int countFilmStripImages = copyFrom.FilmStripImageCount();
            if (0 < countFilmStripImages) {
                _listFilmStripImages = new List<SyntheticNodeSnapshotImageData>(countFilmStripImages);
                for (int index = 0; index < countFilmStripImages; index++) {
                    _listFilmStripImages.Add(new SyntheticNodeSnapshotImageData(copyFrom._listFilmStripImages[index]));
                }
            }

            if (copyFrom._finalImage != null) {
                _finalImage = new SyntheticNodeSnapshotImageData(copyFrom._finalImage);
            }
        }

        /// <summary>
        /// Builds on an existing base-level result and attaches the given streaming data through
        /// the setter, so a null streamingData keeps the default empty instance.
        /// </summary>
        public SyntheticNodeStreamingTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, StreamingData streamingData)
            : base(copyFrom, true, false) {
            this.Streaming = streamingData;
        }

        #endregion

        /// <summary>
        /// Gets the base class parameter set for the current streaming version first, then
        /// RandomizeUtility adjusts it for the requested version under this class's version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            IDictionary<string, RandomizeParameter> newParameters = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(CurrentVersionValueStreaming, parameters);
            return RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueStreaming, RandomizeVersionStreamingKey);
        }

        public override object Clone() {
            return new SyntheticNodeStreamingTestResultsData(this);
        }

        /// <summary>
        /// The field order must match Read exactly. ValidateVersionForWriting takes the version by
        /// ref, so the value it leaves in the field is also the one the list-format check below
        /// uses.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            base.Write(writer);

            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref this._versionStreaming, CurrentVersionValueStreaming));
            this._streamingData.Write(writer);

            // Versions above 1 use the second collection format. Read makes the same choice from
            // the byte it read, which keeps old and new streams readable.
            if (1 < this._versionStreaming) {
                BinaryFileUtility.WriteCollection2(writer, this._listFilmStripImages);
            }
            else {
                BinaryFileUtility.WriteCollection1(writer, this._listFilmStripImages);
            }

            BinaryFileUtility.WriteObject(writer, this._finalImage);
        }

        /// <summary>
        /// Mirrors Write. The version byte is taken from the stream without validation and then
        /// alone decides which list format is read next.
        /// </summary>
        public override void Read(BinaryReader reader) {
            base.Read(reader);

            _versionStreaming = reader.ReadByte();
            this._streamingData.Read(reader);

            if (1 < this._versionStreaming) {
                BinaryFileUtility.ReadList2(reader, ref this._listFilmStripImages);
            }
            else {
                BinaryFileUtility.ReadList1(reader, ref this._listFilmStripImages);
            }

            BinaryFileUtility.ReadObject(reader, ref this._finalImage, false);
        }

        /// <summary>
        /// Unlike ResetCapturedData, the film-strip list is emptied but kept, while the final image
        /// is dropped. The HAR log reference is left as it is.
        /// </summary>
        public override void Clear() {
            base.Clear();
            _streamingData.Clear();

            _finalImage = null;
            _listFilmStripImages?.Clear();
        }

        /// <summary>
        /// Any other result type is unequal. A streaming result goes on to the typed comparison.
        /// </summary>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other) {
            if (!(other is SyntheticNodeStreamingTestResultsData syntheticNodeStreamingTestResultsData)) {
                return false;
            }
            return Equals(syntheticNodeStreamingTestResultsData);
        }

        /// <summary>
        /// Counts are compared before the loop, so indexing the other list inside it cannot go out
        /// of range. A null list and an empty list both count zero and compare equal.
        /// </summary>
        public bool Equals(SyntheticNodeStreamingTestResultsData other) {
            bool isEqual = base.Equals(other) &&
                this._versionStreaming.Equals(other._versionStreaming) &&
                this._streamingData.Equals(other._streamingData) &&
                this.FilmStripImageCount() == other.FilmStripImageCount() &&
                ObjectUtility.Equals(this._finalImage, other._finalImage);

            // Compares the images pairwise by position and stops at the first mismatch, so the
            // same images in a different order are unequal.
            int thisCount = this.FilmStripImageCount();
            if (isEqual && 0 < thisCount) {
                for (int index = 0; index < thisCount; index++) {
                    isEqual = this._listFilmStripImages[index].Equals(other._listFilmStripImages[index]);
                    if (!isEqual) {
                        break;
                    }
                }
            }

            return isEqual;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            base.Randomize(parameters);

            // Goes through the VersionStreaming setter, so the random byte is validated against
            // the current version before it is stored.
            VersionStreaming = RandomizeUtility.RandomByte(parameters, RandomizeVersionStreaming);

            _streamingData.Randomize(parameters);

            // The random count sizes the film-strip list, and RandomizeUtility fills or replaces
            // it through the ref.
            RandomizeUtility.RandomizeList(ref _listFilmStripImages, RandomizeUtility.RandomByte(parameters, RandomizeCountFilmStripImages), true);

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasFinalImage)) {
                _finalImage = RandomizeUtility.RandomizeObject<SyntheticNodeSnapshotImageData>(parameters);
            }
            else {
                _finalImage = null;
            }
        }

        /// <summary>
        /// Returns null for any errored result. Otherwise it picks a timing by the alert subtype
        /// when no metric type is set, and by the metric type when one is. Each case takes the
        /// normalized value only when the raw value is non-zero. For example, a Dns alert with
        /// DnsTimeMSec of 0 leaves the result null, so the base class answers.
        /// </summary>
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue) {
            if (HasError) {
                return null;
            }

            int? responseTimeMSec = null;
            if (!alertGroupItem.MetricTypeId.HasValue) {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId) {
                    case AvailableAlertSubtype.Dns:
                        if (_streamingData.DnsTimeMSec != 0) {
                            responseTimeMSec = _streamingData.DnsTimeMSecNormalized;
                        }
                        break;

                    case AvailableAlertSubtype.Connection:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.ConnectTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.ConnectTimeMSecNormalized;
                        }
                        break;

                    case AvailableAlertSubtype.FirstByte:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.WaitReceiveTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.WaitReceiveTimeMSecNormalized;
                        }
                        break;

                    case AvailableAlertSubtype.Request:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.SendTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.SendTimeMSecNormalized;
                        }
                        break;

                    case AvailableAlertSubtype.Response:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.ServerResponseTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.ServerResponseTimeMSecNormalized;
                        }
                        break;

                    // Both start-page subtypes report the first-byte time of the streaming data.
                    // HTTP timings must be present even though the value does not come from them.
                    case AvailableAlertSubtype.StartPage:
                    case AvailableAlertSubtype.StartPageStatusCode:
                        if (_streamingData.HasHttpTimings && _streamingData.FirstByteTimeMSec != 0) {
                            responseTimeMSec = _streamingData.FirstByteTimeMSecNormalized;
                        }
                        break;

                    case AvailableAlertSubtype.OnLoad:
                    case AvailableAlertSubtype.OnLoadStatusCode:
                        if (_streamingData.HasHttpTimings && _streamingData.LoadTimeMSec != 0) {
                            responseTimeMSec = _streamingData.LoadTimeMSecNormalized;
                        }
                        break;

                    // Uses the wait time from the HTTP timings, which differs from the FirstByte
                    // case that uses wait-receive time.
                    case AvailableAlertSubtype.Wait:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.WaitTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.WaitTimeMSecNormalized;
                        }
                        break;

                    case AvailableAlertSubtype.Ssl:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.SslTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.SslTimeMSecNormalized;
                        }
                        break;

                    case AvailableAlertSubtype.ContentReceive:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.ReceiveTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.ReceiveTimeMSecNormalized;
                        }
                        break;
                }
            }
            else {
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value) {
                    case AvailablePartitionTestReportMetricType.Dns:
                        if (_streamingData.DnsTimeMSec != 0) {
                            responseTimeMSec = _streamingData.DnsTimeMSecNormalized;
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.Connect:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.ConnectTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.ConnectTimeMSecNormalized;
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.Send:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.SendTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.SendTimeMSecNormalized;
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.Receive:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.ReceiveTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.ReceiveTimeMSecNormalized;
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.WaitReceive:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.WaitReceiveTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.WaitReceiveTimeMSecNormalized;
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.ServerResponse:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.ServerResponseTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.ServerResponseTimeMSecNormalized;
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.Wait:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.WaitTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.WaitTimeMSecNormalized;
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.Ssl:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.SslTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.SslTimeMSecNormalized;
                        }
                        break;

                    // Requires HTTP timings but reads the first-byte time from the streaming data
                    // itself, as the StartPage subtype does.
                    case AvailablePartitionTestReportMetricType.FirstByte:
                        if (_streamingData.HasHttpTimings && _streamingData.FirstByteTimeMSec != 0) {
                            responseTimeMSec = _streamingData.FirstByteTimeMSecNormalized;
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.PageLoad:
                        if (_streamingData.HasHttpTimings && _streamingData.LoadTimeMSec != 0) {
                            responseTimeMSec = _streamingData.LoadTimeMSecNormalized;
                        }
                        break;

                    // The four streaming metrics here do not require HTTP timings, because they
                    // live on the streaming data directly.
                    case AvailablePartitionTestReportMetricType.StreamingBufferingInitialTime:
                        if (_streamingData.BufferingInitialTimeMSec != 0) {
                            responseTimeMSec = _streamingData.BufferingInitialTimeMSecNormalized;
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.StreamingBufferingTotalTime:
                        if (_streamingData.BufferingTotalTimeMSec != 0) {
                            responseTimeMSec = _streamingData.BufferingTotalTimeMSecNormalized;
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.StreamingPlayTime:
                        if (_streamingData.StreamingPlayTimeMSec != 0) {
                            responseTimeMSec = _streamingData.StreamingPlayTimeMSecNormalized;
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.StreamingWaitTime:
                        if (_streamingData.StreamingWaitTimeMSec != 0) {
                            responseTimeMSec = _streamingData.StreamingWaitTimeMSecNormalized;
                        }
                        break;

                    // Reports the same wait-receive time as the WaitReceive metric.
                    case AvailablePartitionTestReportMetricType.WaitContentReceive:
                        if (_streamingData.HasHttpTimings && _streamingData.HttpTimings.WaitReceiveTimeMSec != 0) {
                            responseTimeMSec = _streamingData.HttpTimings.WaitReceiveTimeMSecNormalized;
                        }
                        break;
                }
            }

            // A null here covers an unmatched subtype or metric, a missing HTTP timing block and a
            // zero raw time. All of them fall back to the base class.
            return responseTimeMSec ?? base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
        }

        public override BaseSyntheticNodeRawData CreateRawData() {
            return new SyntheticNodeStreamingRawData();
        }

        /// <summary>
        /// Error code 0 maps to Download. Non-zero codes are tested as DNS, connection, timeout and
        /// page content, in that order, and the first match wins. A code matching none of them maps
        /// to Other.
        /// </summary>
        public override AvailableSyntheticErrorType GetErrorType(int errorCode) {
            var errorType = AvailableSyntheticErrorType.Download;
            if (errorCode != 0) {
                if (StreamingData.IsErrorDns(errorCode)) {
                    errorType = AvailableSyntheticErrorType.Dns;
                }
                else if (StreamingData.IsErrorConnection(errorCode)) {
                    errorType = AvailableSyntheticErrorType.Connection;
                }
                else if (StreamingData.IsErrorTimeout(errorCode)) {
                    errorType = AvailableSyntheticErrorType.Timeout;
                }
                else if (StreamingData.IsErrorPageContent(errorCode)) {
                    errorType = AvailableSyntheticErrorType.PageContent;
                }
                else {
                    errorType = AvailableSyntheticErrorType.Other;
                }
            }

            return errorType;
        }

        /// <summary>
        /// Checks the base fields, this class's version, then each nested object. The
        /// null-conditional calls skip an absent streaming data or final image.
        /// </summary>
        public override void ValidateVersion() {
            base.ValidateVersion();

            BinaryFileUtility.ValidateVersion(this, "VersionStreaming", VersionStreaming, CurrentVersionValueStreaming);
            _streamingData?.ValidateVersion();
            BinaryFileUtility.ValidateListVersion(_listFilmStripImages);
            _finalImage?.ValidateVersion();
        }

        /// <summary>
        /// The Streaming row is always written. Film-strip and final-image rows appear only when
        /// there is something to show.
        /// </summary>
        protected override void GetMonitorContent(HtmlWriter writer) {
            MonitorFormat monitorFormat = MonitorFormat.Web;

            base.GetMonitorContent(writer);
            writer.TableKeyValueRecord("Streaming", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _streamingData));

            if (0 < this.FilmStripImageCount()) {
                writer.TableKeyValueRecord("Film-Strip-Images", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _listFilmStripImages));
            }
            if (this.FinalImage != null) {
                writer.TableKeyValueRecord("Final-Image", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _finalImage));
            }
        }

        /// <summary>
        /// Reports a page failure only when the streaming data has an error that the alert does not
        /// mark as ignorable. Only then is errorCode overwritten, cast to ushort, and the other ref
        /// values are left untouched.
        /// </summary>
        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName) {
            bool result = _streamingData.HasError && !IsErrorIgnorable(alertGroupItem);
            if (result) {
                errorCode = (ushort)_streamingData.ErrorCode;
            }
            return result;
        }

        /// <summary>
        /// Only the two content subtypes are checked here, and every other subtype returns false. A
        /// match on an alert treated as a page failure is stored as the PageContentAlert streaming
        /// error, and the method returns false instead.
        /// </summary>
        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue) {
            bool result = false;
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId) {
                case AvailableAlertSubtype.ContentNotExpected:
                case AvailableAlertSubtype.ContentMissing:
                    result = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
                    if (result && alertGroupItem.DoTreatAsPageFailure) {
                        result = false;
                        _streamingData.ErrorCode = AvailableStreamingErrorCode.PageContentAlert;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// When the base finds an address match on an alert treated as a page failure, only the
        /// redirection subtype is turned into the RedirectionFailure streaming error with a false
        /// result. Any other subtype keeps the true result.
        /// </summary>
        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex) {
            bool result = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            if (result && alertGroupItem.DoTreatAsPageFailure) {
                result = false;
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId) {
                    case AvailableAlertSubtype.RedirectionAddress:
                        _streamingData.ErrorCode = AvailableStreamingErrorCode.RedirectionFailure;
                        break;

                    default:
                        result = true;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Throws on null. The first call creates the list with room for 32. Images are accepted
        /// while the list holds fewer than 300, so the 301st call returns false and adds nothing.
        /// </summary>
        public bool AddFilmStripImage(SyntheticNodeSnapshotImageData image) {
            if (image == null) {
                throw new ArgumentNullException("image");
            }

            if (this._listFilmStripImages == null) {
                this._listFilmStripImages = new List<SyntheticNodeSnapshotImageData>(32);
            }

            bool result = this._listFilmStripImages.Count < 300;
            if (result) {
                this._listFilmStripImages.Add(image);
            }
            return result;
        }

        /// <summary>
        /// Returns false for a negative index, an index at or past the count, or a null list, and
        /// removes nothing in those cases.
        /// </summary>
        public bool RemoveFilmStripImage(int index) {
            bool result = 0 <= index && index < this.FilmStripImageCount();
            if (result) {
                this._listFilmStripImages.RemoveAt(index);
            }
            return result;
        }

        /// <summary>
        /// Drops both the film-strip list and the final image entirely. The streaming data and the
        /// base fields are left as they are.
        /// </summary>
        public override void ResetCapturedData() {
            if (_listFilmStripImages != null) {
                _listFilmStripImages = null;
            }

            if (FinalImage != null) {
                FinalImage = null;
            }
        }

        /// <summary>
        /// Copies the streaming span into TotalTimeMSec and returns the value just stored, so
        /// callers get the updated total in one step.
        /// </summary>
        public int UpdateTotalTime() {
            this.TotalTimeMSec = _streamingData.SpanMSec; ;
            return this.TotalTimeMSec;
        }
    }
}
