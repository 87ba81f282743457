/*
 * Holds one synthetic streaming test run's measurements on top of the base custom raw-data record,
 * and moves them between a versioned binary stream, a JSON dictionary, XML nodes, HTML monitor
 * cells, macro strings and report metrics. Update fills the fields from a streaming test result,
 * while Randomize fills them from named random parameters. The streaming version byte decides
 * which fields the binary layout carries, and Randomize follows the same version gates. Every
 * override calls the base first, so base data always comes before this class's data. The
 * first-byte, load, server-response and wait-plus-receive totals are computed on each read and are
 * null while the HTTP-timings flag is false.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Each field added here must also be handled in the copy constructor, Clear, Equals, both
    /// binary methods, both JSON methods and both XML methods, because each of these lists the
    /// fields one by one and none of them loops over the fields.
    /// </summary>
    public class SyntheticNodeStreamingRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeStreamingRawData>
    {
        /// <summary>
        /// Newest layout of this class's binary block. Version 1 ends after the film-strip count.
        /// Version 2 adds the HTTP-timings flag, the five HTTP timings and the bandwidth and
        /// dropped-frames values. Version 3 adds content bytes and redirect time inside the timings
        /// block.
        /// </summary>
        public const byte CurrentVersionValueStreaming = 3;
        public const string ClassName = "SyntheticNodeStreamingRawData";
        /// <summary>
        /// Each key is the class name, a dot and the field name. A caller can override one draw by
        /// putting a parameter under that key in the dictionary passed to Randomize.
        /// </summary>
        public const string RandomizeVersionStreamingKey = ClassName + ".Version";
        /// <summary>
        /// Offers only the current version, so a randomized record uses the full version 3 layout
        /// unless the caller overrides this key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionStreaming = new RandomizeParameter(RandomizeVersionStreamingKey, new long[] { CurrentVersionValueStreaming });
        public const string RandomizeBandwidthKey = ClassName + ".Bandwidth";
        /// <summary>
        /// Bandwidth is drawn between 100 and 10000. A draw of zero can only come from an override,
        /// and Randomize turns a zero into null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBandwidth = new RandomizeParameter(RandomizeBandwidthKey, 100, 10000);
        public const string RandomizeBufferingInitialTimeMSecKey = ClassName + ".BufferingInitialTimeMSec";
        private static readonly RandomizeParameter RandomizeBufferingInitialTimeMSec = new RandomizeParameter(RandomizeBufferingInitialTimeMSecKey, 0, 100);
        public const string RandomizeBufferingTotalTimeMSecKey = ClassName + ".BufferingTotalTimeMSec";
        private static readonly RandomizeParameter RandomizeBufferingTotalTimeMSec = new RandomizeParameter(RandomizeBufferingTotalTimeMSecKey, 0, 100);
        public const string RandomizeBufferingCounterKey = ClassName + ".BufferingCounter";
        /// <summary>
        /// The range goes far beyond a byte, but Randomize reads this through RandomByte. How
        /// larger values are narrowed is decided inside RandomizeUtility.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBufferingCounter = new RandomizeParameter(RandomizeBufferingCounterKey, 10, 1000000);
        public const string RandomizeConnectTimeMSecKey = ClassName + ".ConnectTimeMSec";
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 0, 5000);
        public const string RandomizeContentBytesKey = ClassName + ".ContentBytes";
        /// <summary>
        /// Passed through the ContentBytes setter in Randomize, so any non-positive override value
        /// is stored as null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeContentBytes = new RandomizeParameter(RandomizeContentBytesKey, 10000, 1000000);
        public const string RandomizeCountFilmStripImagesKey = ClassName + ".CountFilmStripImages";
        /// <summary>
        /// Five of the ten listed values are zero, so this parameter weights toward records with no
        /// film-strip images when entries are picked evenly.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountFilmStripImages = new RandomizeParameter(RandomizeCountFilmStripImagesKey, new long[] { 0, 0, 0, 0, 0, 5, 10, 15, 20, 25 });
        public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 0, 3000);
        public const string RandomizeDroppedFramesKey = ClassName + ".DroppedFrames";
        private static readonly RandomizeParameter RandomizeDroppedFrames = new RandomizeParameter(RandomizeDroppedFramesKey, 0, 100);
        public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";
        /// <summary>
        /// Success appears five times among the nine entries. The other four codes appear once
        /// each, so most randomized records take the success path unless the caller overrides this
        /// key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, new long[] { (byte)AvailableStreamingErrorCode.Success, (byte)AvailableStreamingErrorCode.Success, (byte)AvailableStreamingErrorCode.Success, (byte)AvailableStreamingErrorCode.Success, (byte)AvailableStreamingErrorCode.Success, (byte)AvailableStreamingErrorCode.StreamingNotStarted, (byte)AvailableStreamingErrorCode.StreamingNotSupported, (byte)AvailableStreamingErrorCode.StreamingQualityNotMet, (byte)AvailableStreamingErrorCode.StreamingFailed });
        public const string RandomizeHasContentBytesKey = ClassName + ".HasContentBytes";
        /// <summary>
        /// Only one of the three entries is 1. Randomize reads it through RandomBoolean to decide
        /// whether content bytes are drawn at all.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasContentBytes = new RandomizeParameter(RandomizeHasContentBytesKey, new long[] { 0, 0, 1 });
        public const string RandomizeHasHttpTimingsKey = ClassName + ".HasHttpTimings";
        private static readonly RandomizeParameter RandomizeHasHttpTimings = new BooleanRandomizeParameter(RandomizeHasHttpTimingsKey);
        public const string RandomizeHasProgressDetailsKey = ClassName + ".HasProgressDetails";
        private static readonly RandomizeParameter RandomizeHasProgressDetails = new BooleanRandomizeParameter(RandomizeHasProgressDetailsKey);
        public const string RandomizeHasRedirectTimeKey = ClassName + ".HasRedirectTime";
        /// <summary>
        /// Uses the same one-in-three list as content bytes to decide whether a redirect time is
        /// drawn.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasRedirectTime = new RandomizeParameter(RandomizeHasRedirectTimeKey, new long[] { 0, 0, 1 });
        public const string RandomizeIsSslKey = ClassName + ".IsSsl";
        /// <summary>
        /// Controls only whether an SSL time is drawn. There is no matching field; when the draw is
        /// false, the SSL time stays as it was.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsSsl = new BooleanRandomizeParameter(RandomizeIsSslKey);
        public const string RandomizeReceiveTimeMSecKey = ClassName + ".ReceiveTimeMSec";
        private static readonly RandomizeParameter RandomizeReceiveTimeMSec = new RandomizeParameter(RandomizeReceiveTimeMSecKey, 0, 10000);
        public const string RandomizeRedirectTimeMSecKey = ClassName + ".RedirectTimeMSec";
        private static readonly RandomizeParameter RandomizeRedirectTimeMSec = new RandomizeParameter(RandomizeRedirectTimeMSecKey, 0, 10000);
        public const string RandomizeSendTimeMSecKey = ClassName + ".SendTimeMSec";
        /// <summary>
        /// Send time is drawn from a narrow range of 0 to 10, which is much smaller than the other
        /// timings.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSendTimeMSec = new RandomizeParameter(RandomizeSendTimeMSecKey, 0, 10);
        public const string RandomizeSslTimeMSecKey = ClassName + ".SslTimeMSec";
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 0, 5000);
        public const string RandomizeStreamingPlayTimeMSecKey = ClassName + ".StreamingPlayTimeMSec";
        private static readonly RandomizeParameter RandomizeStreamingPlayTimeMSec = new RandomizeParameter(RandomizeStreamingPlayTimeMSecKey, 0, 100);
        public const string RandomizeStreamingWaitTimeMSecKey = ClassName + ".StreamingWaitTimeMSec";
        private static readonly RandomizeParameter RandomizeStreamingWaitTimeMSec = new RandomizeParameter(RandomizeStreamingWaitTimeMSecKey, 0, 2000);
        public const string RandomizeWaitTimeMSecKey = ClassName + ".WaitTimeMSec";
        private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter(RandomizeWaitTimeMSecKey, 0, 2000);

        /// <summary>
        /// These sub-key names are used both as JSON keys and as XML element names. A rename here
        /// changes both formats and breaks reading data stored under the old name. Other keys such
        /// as Dns, Connect and Load are written inline.
        /// </summary>
        private const string JsonSubKeyBandwidth = "Bandwidth";
        private const string JsonSubKeyBufferingCounter = "Buffering";
        private const string JsonSubKeyBufferingInitialTimeMSec = "BufferingInit";
        private const string JsonSubKeyBufferingTotalTimeMSec = "BufferingTotal";
        private const string JsonSubKeyDroppedFrames = "DroppedFrames";
        private const string JsonSubKeyStreamingPlayTimeMSec = "Play";
        private const string JsonSubKeyStreamingWaitTimeMSec = "StreamingWait";

        /// <summary>
        /// Starts at the current version, so a newly built object writes the newest binary layout.
        /// </summary>
        private byte _versionStreaming = CurrentVersionValueStreaming;
        /// <summary>
        /// Not nullable. Zero counts as absent: JSON, XML and the monitor cell omit it.
        /// AggregateMeasurement still feeds zero into the measurement.
        /// </summary>
        private byte _bufferingCounter;
        private int? _bufferingInitialTimeMSec;
        private int? _bufferingTotalTimeMSec;
        /// <summary>
        /// Same zero-means-absent rule as the buffering counter in JSON, XML and the monitor cell.
        /// </summary>
        private byte _countFilmStripImages;
        /// <summary>
        /// Holds only positive values or null when set through the ContentBytes property. Update
        /// and ReadNoEndOfRecord write this field directly, without that check.
        /// </summary>
        private int? _contentBytes;
        private int? _dnsTimeMSec;
        private int? _streamingPlayTimeMSec;
        private int? _streamingWaitTimeMSec;
        /// <summary>
        /// Gates which fields are written, and makes the derived totals null when false. Only the
        /// binary layout stores the flag. JSON and XML reading never set it, so it keeps whatever
        /// value the object already had.
        /// </summary>
        private bool _hasHttpTimings;
        private int? _connectTimeMSec;
        private int? _sslTimeMSec;
        private int? _sendTimeMSec;
        private int? _waitTimeMSec;
        private int? _receiveTimeMSec;
        private int? _redirectTimeMSec;
        /// <summary>
        /// Bandwidth and dropped frames are floats. Equals compares them with a tolerance rather
        /// than exactly.
        /// </summary>
        private float? _bandwidth;
        private float? _droppedFrames;

        public SyntheticNodeStreamingRawData()
            : base()
        {
        }
        /// <summary>
        /// Copies every field of this class after the base copy. Clone relies on this constructor,
        /// so a field left out here would silently reset to its default in clones.
        /// </summary>
        public SyntheticNodeStreamingRawData(SyntheticNodeStreamingRawData copyFrom)
            : base(copyFrom)
        {
            this._versionStreaming = copyFrom._versionStreaming;
            this._bandwidth = copyFrom._bandwidth;
            this._bufferingCounter = copyFrom._bufferingCounter;
            this._bufferingInitialTimeMSec = copyFrom._bufferingInitialTimeMSec;
            this._bufferingTotalTimeMSec = copyFrom._bufferingTotalTimeMSec;
            this._connectTimeMSec = copyFrom._connectTimeMSec;
            this._contentBytes = copyFrom._contentBytes;
            this._countFilmStripImages = copyFrom._countFilmStripImages;
            this._dnsTimeMSec = copyFrom._dnsTimeMSec;
            this._droppedFrames = copyFrom._droppedFrames;
            this._hasHttpTimings = copyFrom._hasHttpTimings;
            this._receiveTimeMSec = copyFrom._receiveTimeMSec;
            this._redirectTimeMSec = copyFrom._redirectTimeMSec;
            this._sendTimeMSec = copyFrom._sendTimeMSec;
            this._sslTimeMSec = copyFrom._sslTimeMSec;
            this._streamingWaitTimeMSec = copyFrom._streamingWaitTimeMSec;
            this._streamingPlayTimeMSec = copyFrom._streamingPlayTimeMSec;
            this._waitTimeMSec = copyFrom._waitTimeMSec;
        }

        /// <summary>
        /// The private setter is used only by Randomize. It passes the drawn value through the base
        /// version check against the current version. The binary reader assigns the field directly
        /// instead.
        /// </summary>
        public byte VersionStreaming
        {
            get { return this._versionStreaming; }
            private set { this._versionStreaming = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueStreaming); }
        }

        public float? Bandwidth
        {
            get { return this._bandwidth; }
            set { this._bandwidth = value; }
        }
        public byte BufferingCounter
        {
            get { return this._bufferingCounter; }
            set { this._bufferingCounter = value; }
        }
        public int? BufferingInitialTimeMSec
        {
            get { return this._bufferingInitialTimeMSec; }
            set { this._bufferingInitialTimeMSec = value; }
        }
        public int? BufferingTotalTimeMSec
        {
            get { return this._bufferingTotalTimeMSec; }
            set { this._bufferingTotalTimeMSec = value; }
        }
        public int? ConnectTimeMSec
        {
            get { return this._connectTimeMSec; }
            set { this._connectTimeMSec = value; }
        }
        /// <summary>
        /// This setter is the only place that enforces the positive-or-null rule. The JSON reader,
        /// the XML reader and Randomize go through it, so values such as 0 or -5 become null, while
        /// 1200 stays 1200.
        /// </summary>
        public int? ContentBytes
        {
            get { return this._contentBytes; }
            set
            {
                // A null input becomes 0 here and then falls into the null branch below, so
                // assigning null still stores null.
                int intValue = value.GetValueOrDefault();
                if ((0 < intValue) && (Int32.MaxValue >= intValue))
                {
                    this._contentBytes = intValue;
                }
                else
                {
                    this._contentBytes = null;
                }
            }
        }
        public byte CountFilmStripImages
        {
            get { return this._countFilmStripImages; }
            set { this._countFilmStripImages = value; }
        }
        public int? DnsTimeMSec
        {
            get { return this._dnsTimeMSec; }
            set { this._dnsTimeMSec = value; }
        }
        public float? DroppedFrames
        {
            get { return this._droppedFrames; }
            set { this._droppedFrames = value; }
        }
        /// <summary>
        /// Combines DNS, connect, SSL, send and wait through GetSummedValue. It leaves out receive
        /// time, which is the only difference from LoadTimeMSec. It returns null whenever the
        /// HTTP-timings flag is false, even if the individual timings hold values.
        /// </summary>
        public int? FirstByteTimeMSec
        {
            get { return (this._hasHttpTimings) ? GetSummedValue(this._dnsTimeMSec, this._connectTimeMSec, this._sslTimeMSec, this._sendTimeMSec, this._waitTimeMSec) : null; }
        }
        public bool HasHttpTimings
        {
            get { return this._hasHttpTimings; }
            set { this._hasHttpTimings = value; }
        }
        /// <summary>
        /// Uses the same set as FirstByteTimeMSec plus receive time. TotalLoadTimePageMSec exposes
        /// this value to the base class.
        /// </summary>
        public int? LoadTimeMSec
        {
            get { return (this._hasHttpTimings) ? GetSummedValue(this._dnsTimeMSec, this._connectTimeMSec, this._sslTimeMSec, this._sendTimeMSec, this._waitTimeMSec, this._receiveTimeMSec) : null; }
        }
        public int? ReceiveTimeMSec
        {
            get { return this._receiveTimeMSec; }
            set { this._receiveTimeMSec = value; }
        }
        public int? RedirectTimeMSec
        {
            get { return this._redirectTimeMSec; }
            set { this._redirectTimeMSec = value; }
        }
        public int? SendTimeMSec
        {
            get { return this._sendTimeMSec; }
            set { this._sendTimeMSec = value; }
        }
        /// <summary>
        /// Unlike LoadTimeMSec, this total leaves out DNS time but keeps connect, SSL, send, wait
        /// and receive.
        /// </summary>
        public int? ServerResponseTimeMSec
        {
            get { return (this._hasHttpTimings) ? GetSummedValue(this._connectTimeMSec, this._sslTimeMSec, this._sendTimeMSec, this._waitTimeMSec, this._receiveTimeMSec) : null;}
        }
        public int? SslTimeMSec
        {
            get { return this._sslTimeMSec; }
            set { this._sslTimeMSec = value; }
        }
        public int? StreamingPlayTimeMSec
        {
            get { return this._streamingPlayTimeMSec; }
            set { this._streamingPlayTimeMSec = value; }
        }
        public int? StreamingWaitTimeMSec
        {
            get { return this._streamingWaitTimeMSec; }
            set { this._streamingWaitTimeMSec = value; }
        }
        /// <summary>
        /// Passes content bytes and the wait-plus-receive total to CalculateThroughput, with 0 used
        /// for either one when it is null. Without HTTP timings the duration argument is therefore
        /// always 0, and the result is left to that utility.
        /// </summary>
        public double? Throughput
        {
            get { return SyntheticUtility.CalculateThroughput(this._contentBytes.GetValueOrDefault(), this.WaitReceiveTimeMSec.GetValueOrDefault()); }
        }
        /// <summary>
        /// Only wait and receive time count here. This is the duration that Throughput divides by.
        /// </summary>
        public int? WaitReceiveTimeMSec
        {
            get { return (this._hasHttpTimings) ? GetSummedValue(this._waitTimeMSec, this._receiveTimeMSec) : null; }
        }
        public int? WaitTimeMSec
        {
            get { return this._waitTimeMSec; }
            set { this._waitTimeMSec = value; }
        }

        /// <summary>
        /// The JSON layout version of this class is fixed at 1. It is separate from the binary
        /// streaming version.
        /// </summary>
        public override byte JsonVersion
        {
            get { return 1; }
        }
        /// <summary>
        /// Builds a new list on every read: this class's metrics come first, then the base class's.
        /// Each entry added here needs a case in both GetMetricValue and AggregateMeasurement, or
        /// the request falls through to the base class.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> result = new List<AvailablePartitionTestReportMetricType>();
                result.Add(AvailablePartitionTestReportMetricType.ConnectTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.DnsTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.FilmStripImagesCount);
                result.Add(AvailablePartitionTestReportMetricType.FilmStripImagesCountNonZero);
                result.Add(AvailablePartitionTestReportMetricType.CapturedImageFinalCountAverage);
                result.Add(AvailablePartitionTestReportMetricType.ReceiveTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.RedirectTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.ContentBytes);
                result.Add(AvailablePartitionTestReportMetricType.sendTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.ServerResponseTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.SslTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.BandwidthMbps);
                result.Add(AvailablePartitionTestReportMetricType.VideoBufferingCounter);
                result.Add(AvailablePartitionTestReportMetricType.VideoBufferingInitialTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.VideoBufferingTotalTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.DroppedFrames);
                result.Add(AvailablePartitionTestReportMetricType.VideoPlayTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.VideoWaitTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.Throughput);
                result.Add(AvailablePartitionTestReportMetricType.FirstByteTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.LoadTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.WaitReceiveTimeMSec);
                result.Add(AvailablePartitionTestReportMetricType.WaitTimeMSec);
                result.AddRange(base.RegisteredMetrics);
                return result;
            }
        }
        /// <summary>
        /// Maps the base class's page load total to LoadTimeMSec, so it is null for records without
        /// HTTP timings.
        /// </summary>
        public override int? TotalLoadTimePageMSec
        {
            get { return this.LoadTimeMSec; }
        }

        /// <summary>
        /// Base parameters are always resolved for base version 4, whatever version is asked for.
        /// Only the streaming version key is then set from the requested version, so the base
        /// layout and the streaming layout are chosen separately.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> newParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters((byte)4, parameters);
            return RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueStreaming, RandomizeVersionStreamingKey);
        }

        public override object Clone()
        {
            return new SyntheticNodeStreamingRawData(this);
        }

        /// <summary>
        /// The field order and the version gates here must match ReadNoEndOfRecord exactly, because
        /// the binary block has no keys or lengths. A mismatch shifts every later read.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The version is written through the base write check, which receives the field by
            // reference. The byte written is the one returned by that check.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref this._versionStreaming, CurrentVersionValueStreaming));
            BinaryFileUtility.WriteNullable(writer, this._dnsTimeMSec);
            BinaryFileUtility.WriteNullable(writer, this._streamingWaitTimeMSec);
            writer.Write(this._bufferingCounter);
            BinaryFileUtility.WriteNullable(writer, this._bufferingInitialTimeMSec);
            BinaryFileUtility.WriteNullable(writer, this._bufferingTotalTimeMSec);
            BinaryFileUtility.WriteNullable(writer, this._streamingPlayTimeMSec);
            // Version 1 records end after this byte. Everything below is written only for version
            // 2 and later.
            writer.Write(this._countFilmStripImages);
            // For example, a version 2 record with the flag false writes the flag byte, then
            // bandwidth and dropped frames. With the flag true, it writes the five timings between
            // them. Version 3 adds content bytes and redirect only inside the true branch.
            if (this._versionStreaming > 1)
            {
                writer.Write(this._hasHttpTimings);
                if (this._hasHttpTimings)
                {
                    BinaryFileUtility.WriteNullable(writer, this._connectTimeMSec);
                    BinaryFileUtility.WriteNullable(writer, this._sslTimeMSec);
                    BinaryFileUtility.WriteNullable(writer, this._sendTimeMSec);
                    BinaryFileUtility.WriteNullable(writer, this._waitTimeMSec);
                    BinaryFileUtility.WriteNullable(writer, this._receiveTimeMSec);
                    if (this._versionStreaming > 2)
                    {
                        BinaryFileUtility.WriteNullable(writer, this._contentBytes);
                        BinaryFileUtility.WriteNullable(writer, this._redirectTimeMSec);
                    }
                }
                // Bandwidth and dropped frames are written for every version of 2 or more, whether
                // or not HTTP timings are present.
                BinaryFileUtility.WriteNullable(writer, this._bandwidth);
                BinaryFileUtility.WriteNullable(writer, this._droppedFrames);
            }
        }
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // The version byte from the stream is stored without the property check. It then
            // decides which of the following fields exist in this record.
            this._versionStreaming = reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out this._dnsTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out this._streamingWaitTimeMSec);
            this._bufferingCounter = reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out this._bufferingInitialTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out this._bufferingTotalTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out this._streamingPlayTimeMSec);
            this._countFilmStripImages = reader.ReadByte();
            // Resets every field that older versions or an unset flag do not carry. Without this,
            // a reused object would keep values from an earlier read or from Update.
            this._bandwidth = null;
            this._connectTimeMSec = null;
            this._contentBytes = null;
            this._droppedFrames = null;
            this._hasHttpTimings = false;
            this._sslTimeMSec = null;
            this._sendTimeMSec = null;
            this._waitTimeMSec = null;
            this._receiveTimeMSec = null;
            this._redirectTimeMSec = null;
            // Mirrors the version and flag gates of WriteNoEndOfRecord, in the same order.
            if (this._versionStreaming > 1)
            {
                this._hasHttpTimings = reader.ReadBoolean();
                if (this._hasHttpTimings)
                {
                    BinaryFileUtility.ReadNullable(reader, out this._connectTimeMSec);
                    BinaryFileUtility.ReadNullable(reader, out this._sslTimeMSec);
                    BinaryFileUtility.ReadNullable(reader, out this._sendTimeMSec);
                    BinaryFileUtility.ReadNullable(reader, out this._waitTimeMSec);
                    BinaryFileUtility.ReadNullable(reader, out this._receiveTimeMSec);
                    if (this._versionStreaming > 2)
                    {
                        BinaryFileUtility.ReadNullable(reader, out this._contentBytes);
                        BinaryFileUtility.ReadNullable(reader, out this._redirectTimeMSec);
                    }
                }
                BinaryFileUtility.ReadNullable(reader, out this._bandwidth);
                BinaryFileUtility.ReadNullable(reader, out this._droppedFrames);
            }
        }

        /// <summary>
        /// Writes base data first, then adds this class's values into the shared timings and
        /// counters dictionaries. Null timings and zero counters are left out. Redirect, the HTTP
        /// timings and content bytes are written only when the flag is set, so they vanish from
        /// JSON output for records without it.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);
            IDictionary<string, JsonObject> timings = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
            if (this._dnsTimeMSec != null)
            {
                // The DNS, connect, SSL, send, wait, load and redirect keys are inline literals
                // and must match the literals in Read.
                timings["Dns"] = new JsonObject((long)this._dnsTimeMSec.Value);
            }
            if (this._streamingWaitTimeMSec != null)
            {
                timings[JsonSubKeyStreamingWaitTimeMSec] = new JsonObject((long)this._streamingWaitTimeMSec.Value);
            }
            if (this._bufferingInitialTimeMSec != null)
            {
                timings[JsonSubKeyBufferingInitialTimeMSec] = new JsonObject((long)this._bufferingInitialTimeMSec.Value);
            }
            if (this._bufferingTotalTimeMSec != null)
            {
                timings[JsonSubKeyBufferingTotalTimeMSec] = new JsonObject((long)this._bufferingTotalTimeMSec.Value);
            }
            if (this._streamingPlayTimeMSec != null)
            {
                timings[JsonSubKeyStreamingPlayTimeMSec] = new JsonObject((long)this._streamingPlayTimeMSec.Value);
            }
            if (this._hasHttpTimings && this._redirectTimeMSec != null)
            {
                timings["Redirect"] = new JsonObject((long)this._redirectTimeMSec.Value);
            }
            IDictionary<string, JsonObject> counters = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyCounters);
            if (0 < this._bufferingCounter)
            {
                // The byte widens to long, so JSON stores it as an integer, which matches the
                // IsInteger check in Read.
                counters[JsonSubKeyBufferingCounter] = new JsonObject((long)this._bufferingCounter);
            }
            if (0 < this._countFilmStripImages)
            {
                counters["FilmstripImages"] = new JsonObject((long)this._countFilmStripImages);
            }
            if (this._bandwidth != null)
            {
                counters[JsonSubKeyBandwidth] = new JsonObject(this._bandwidth.Value);
            }
            if (this._droppedFrames != null)
            {
                counters[JsonSubKeyDroppedFrames] = new JsonObject(this._droppedFrames.Value);
            }
            if (this._hasHttpTimings)
            {
                if (this._connectTimeMSec != null)
                {
                    timings["Connect"] = new JsonObject((long)this._connectTimeMSec.Value);
                }
                if (this._sslTimeMSec != null)
                {
                    timings["Ssl"] = new JsonObject((long)this._sslTimeMSec.Value);
                }
                if (this._sendTimeMSec != null)
                {
                    timings["Send"] = new JsonObject((long)this._sendTimeMSec.Value);
                }
                if (this._waitTimeMSec != null)
                {
                    timings["Wait"] = new JsonObject((long)this._waitTimeMSec.Value);
                }
                if (this._receiveTimeMSec != null)
                {
                    // Receive time is stored under the key Load, not Receive. Both Read methods
                    // map Load back to the receive field.
                    timings["Load"] = new JsonObject((long)this._receiveTimeMSec.Value);
                }
                if (this._contentBytes != null)
                {
                    // Content bytes sit two levels down, under the byte-counters dictionary and
                    // then a Response dictionary. These containers are created only when there is
                    // a value to write.
                    IDictionary<string, JsonObject> byteCounters = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
                    IDictionary<string, JsonObject> response = JsonObject.GetJsonDictionaryForWriting(byteCounters, "Response");
                    response["Content"] = new JsonObject((long)this._contentBytes.Value);
                }
            }
        }
        /// <summary>
        /// Only keys that are present and, for the timings, hold integers change a field. Missing
        /// or wrong-typed keys leave the current value in place, and nothing is reset first. The
        /// HTTP-timings flag and the streaming version are not read here.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);
            JsonObject jsonObject;
            IDictionary<string, JsonObject> timings = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            if (timings != null)
            {
                if (timings.TryGetValue(JsonSubKeyBufferingInitialTimeMSec, out jsonObject))
                {
                    if (jsonObject.IsInteger)
                    {
                        // Each timing is checked against the full int range by MathUtility. The
                        // result is stored directly, so negative timings are accepted.
                        this._bufferingInitialTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
                    }
                }
                if (timings.TryGetValue(JsonSubKeyBufferingTotalTimeMSec, out jsonObject))
                {
                    if (jsonObject.IsInteger)
                    {
                        this._bufferingTotalTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
                    }
                }
                if (timings.TryGetValue(JsonSubKeyStreamingPlayTimeMSec, out jsonObject))
                {
                    if (jsonObject.IsInteger)
                    {
                        this._streamingPlayTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
                    }
                }
                if (timings.TryGetValue(JsonSubKeyStreamingWaitTimeMSec, out jsonObject))
                {
                    if (jsonObject.IsInteger)
                    {
                        this._streamingWaitTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
                    }
                }
                if (timings.TryGetValue("Dns", out jsonObject))
                {
                    if (jsonObject.IsInteger)
                    {
                        this._dnsTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
                    }
                }
                if (timings.TryGetValue("Connect", out jsonObject))
                {
                    if (jsonObject.IsInteger)
                    {
                        this._connectTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
                    }
                }
                if (timings.TryGetValue("Ssl", out jsonObject))
                {
                    if (jsonObject.IsInteger)
                    {
                        this._sslTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
                    }
                }
                if (timings.TryGetValue("Send", out jsonObject))
                {
                    if (jsonObject.IsInteger)
                    {
                        this._sendTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
                    }
                }
                if (timings.TryGetValue("Wait", out jsonObject))
                {
                    if (jsonObject.IsInteger)
                    {
                        this._waitTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
                    }
                }
                if (timings.TryGetValue("Load", out jsonObject))
                {
                    if (jsonObject.IsInteger)
                    {
                        this._receiveTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
                    }
                }
                if (timings.TryGetValue("Redirect", out jsonObject))
                {
                    if (jsonObject.IsInteger)
                    {
                        this._redirectTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
                    }
                }
            }
            IDictionary<string, JsonObject> counters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyCounters);
            if (counters != null)
            {
                if (counters.TryGetValue(JsonSubKeyBufferingCounter, out jsonObject))
                {
                    if (jsonObject.IsInteger)
                    {
                        // Counters are limited to the 0 to 255 range of a byte by MathUtility
                        // before storing.
                        this._bufferingCounter = MathUtility.ValidateByte(jsonObject.IntegerObject, Byte.MaxValue, 0);
                    }
                }
                if (counters.TryGetValue("FilmstripImages", out jsonObject))
                {
                    if (jsonObject.IsInteger)
                    {
                        this._countFilmStripImages = MathUtility.ValidateByte(jsonObject.IntegerObject, Byte.MaxValue, 0);
                    }
                }
                if (counters.TryGetValue(JsonSubKeyBandwidth, out jsonObject))
                {
                    // Unlike the other keys, bandwidth and dropped frames are read without an
                    // IsInteger check. Their value comes from FloatObject, is cast to float and is
                    // bounded by the float range.
                    this._bandwidth = MathUtility.ValidateFloat((float)jsonObject.FloatObject, float.MaxValue, float.MinValue);
                }
                if (counters.TryGetValue(JsonSubKeyDroppedFrames, out jsonObject))
                {
                    this._droppedFrames = MathUtility.ValidateFloat((float)jsonObject.FloatObject, float.MaxValue, float.MinValue);
                }
            }
            IDictionary<string, JsonObject> byteCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
            if (byteCounters != null)
            {
                IDictionary<string, JsonObject> response = JsonObject.GetJsonDictionaryForReading(byteCounters, "Response");
                if (response != null)
                {
                    if (response.TryGetValue("Content", out jsonObject) && jsonObject.IsInteger)
                    {
                        // Goes through the ContentBytes property, so a stored zero or negative
                        // value reads back as null.
                        this.ContentBytes = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same structure as the JSON Write: a timings node and a counters node under the
        /// parent, and content bytes under byte-counters and Response. The same omission rules
        /// apply to null values, zero counters and fields gated by the HTTP-timings flag.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            XmlNode timings = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);
            if (this._streamingWaitTimeMSec != null)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyStreamingWaitTimeMSec, this._streamingWaitTimeMSec.Value);
            }
            if (this._dnsTimeMSec != null)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, "Dns", this._dnsTimeMSec.Value);
            }
            if (this._bufferingInitialTimeMSec != null)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyBufferingInitialTimeMSec, this._bufferingInitialTimeMSec.Value);
            }
            if (this._bufferingTotalTimeMSec != null)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyBufferingTotalTimeMSec, this._bufferingTotalTimeMSec.Value);
            }
            if (this._streamingPlayTimeMSec != null)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyStreamingPlayTimeMSec, this._streamingPlayTimeMSec.Value);
            }
            if (this._hasHttpTimings && this._redirectTimeMSec != null)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, "Redirect", this._redirectTimeMSec.Value);
            }
            XmlNode counters = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyCounters);
            if (0 < this._bufferingCounter)
            {
                XmlUtility.GetXmlNodeForWritingValue(counters, document, JsonSubKeyBufferingCounter, this._bufferingCounter);
            }
            if (0 < this._countFilmStripImages)
            {
                XmlUtility.GetXmlNodeForWritingValue(counters, document, "FilmstripImages", this._countFilmStripImages);
            }
            if (this._bandwidth != null)
            {
                XmlUtility.GetXmlNodeForWritingValue(counters, document, JsonSubKeyBandwidth, this._bandwidth.Value);
            }
            if (this._droppedFrames != null)
            {
                XmlUtility.GetXmlNodeForWritingValue(counters, document, JsonSubKeyDroppedFrames, this._droppedFrames.Value);
            }
            if (this._hasHttpTimings)
            {
                if (this._connectTimeMSec != null)
                {
                    XmlUtility.GetXmlNodeForWritingValue(timings, document, "Connect", this._connectTimeMSec.Value);
                }
                if (this._sslTimeMSec != null)
                {
                    XmlUtility.GetXmlNodeForWritingValue(timings, document, "Ssl", this._sslTimeMSec.Value);
                }
                if (this._sendTimeMSec != null)
                {
                    XmlUtility.GetXmlNodeForWritingValue(timings, document, "Send", this._sendTimeMSec.Value);
                }
                if (this._waitTimeMSec != null)
                {
                    XmlUtility.GetXmlNodeForWritingValue(timings, document, "Wait", this._waitTimeMSec.Value);
                }
                if (this._receiveTimeMSec != null)
                {
                    XmlUtility.GetXmlNodeForWritingValue(timings, document, "Load", this._receiveTimeMSec.Value);
                }
                if (this._contentBytes != null)
                {
                    // The byte-counters and Response nodes are requested only when content bytes
                    // exist, so records without them get no such nodes.
                    XmlNode byteCounters = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyByteCounters);
                    XmlNode response = XmlUtility.GetXmlNodeForWriting(byteCounters, document, "Response");
                    XmlUtility.GetXmlNodeForWritingValue(response, document, "Content", this._contentBytes.Value);
                }
            }
        }
        /// <summary>
        /// Like the JSON Read, it overwrites only the fields whose elements exist and never sets
        /// the HTTP-timings flag or the streaming version. Values are converted by the XmlUtility
        /// getters, not by MathUtility.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);
            XmlNode node;
            XmlNode timings = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
            if (timings != null)
            {
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyBufferingInitialTimeMSec);
                if (node != null)
                {
                    this._bufferingInitialTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyBufferingTotalTimeMSec);
                if (node != null)
                {
                    this._bufferingTotalTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyStreamingWaitTimeMSec);
                if (node != null)
                {
                    this._streamingWaitTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyStreamingPlayTimeMSec);
                if (node != null)
                {
                    this._streamingPlayTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }
                node = XmlUtility.GetXmlNodeForReading(timings, "Dns");
                if (node != null)
                {
                    this._dnsTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }
                node = XmlUtility.GetXmlNodeForReading(timings, "Connect");
                if (node != null)
                {
                    this._connectTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }
                node = XmlUtility.GetXmlNodeForReading(timings, "Ssl");
                if (node != null)
                {
                    this._sslTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }
                node = XmlUtility.GetXmlNodeForReading(timings, "Send");
                if (node != null)
                {
                    this._sendTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }
                node = XmlUtility.GetXmlNodeForReading(timings, "Wait");
                if (node != null)
                {
                    this._waitTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }
                node = XmlUtility.GetXmlNodeForReading(timings, "Load");
                if (node != null)
                {
                    // The Load element fills the receive field, matching the name used by Write.
                    this._receiveTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }
                node = XmlUtility.GetXmlNodeForReading(timings, "Redirect");
                if (node != null)
                {
                    this._redirectTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }
            }
            XmlNode counters = XmlUtility.GetXmlNodeForReading(parent, JsonKeyCounters);
            if (counters != null)
            {
                node = XmlUtility.GetXmlNodeForReading(counters, JsonSubKeyBufferingCounter);
                if (node != null)
                {
                    this._bufferingCounter = XmlUtility.GetXmlNodeByte(node);
                }
                node = XmlUtility.GetXmlNodeForReading(counters, "FilmstripImages");
                if (node != null)
                {
                    this._countFilmStripImages = XmlUtility.GetXmlNodeByte(node);
                }
                node = XmlUtility.GetXmlNodeForReading(counters, JsonSubKeyBandwidth);
                if (node != null)
                {
                    this._bandwidth = XmlUtility.GetXmlNodeFloat(node);
                }
                node = XmlUtility.GetXmlNodeForReading(counters, JsonSubKeyDroppedFrames);
                if (node != null)
                {
                    this._droppedFrames = XmlUtility.GetXmlNodeFloat(node);
                }
            }
            XmlNode byteCounters = XmlUtility.GetXmlNodeForReading(parent, JsonKeyByteCounters);
            if (byteCounters != null)
            {
                XmlNode response = XmlUtility.GetXmlNodeForReading(byteCounters, "Response");
                if (response != null)
                {
                    node = XmlUtility.GetXmlNodeForReading(response, "Content");
                    if (node != null)
                    {
                        // Uses the property, so a non-positive value becomes null, as in the JSON
                        // path.
                        this.ContentBytes = XmlUtility.GetXmlNodeInt(node);
                    }
                }
            }
        }

        /// <summary>
        /// A record of any other type is never equal. This check also guards the typed overload
        /// from a null argument through this path.
        /// </summary>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            SyntheticNodeStreamingRawData otherData = other as SyntheticNodeStreamingRawData;
            return (otherData != null) ? Equals(otherData) : false;
        }
        /// <summary>
        /// The version byte and the HTTP-timings flag are compared only when at least one side was
        /// read from binary, because JSON and XML never restore them. All other fields must match
        /// exactly, except bandwidth and dropped frames.
        /// </summary>
        public bool Equals(SyntheticNodeStreamingRawData other)
        {
            bool readCheck = (this.IsReadFromBinary || other.IsReadFromBinary);
            // The two floats are rounded to three decimals and may differ by up to 0.002, with
            // null counted as 0. For example, 1.2341 and 1.2359 round to 1.234 and 1.236, which
            // are equal. A value of 1.237 against 1.234 is not equal, and a null bandwidth equals
            // a bandwidth of 0.
            bool result = ((base.Equals(other))
                && ((!readCheck) || (_versionStreaming.Equals(other._versionStreaming)))
                && (this._countFilmStripImages.Equals(other._countFilmStripImages))
                && (ObjectUtility.Equals(this._dnsTimeMSec, other._dnsTimeMSec))
                && (ObjectUtility.Equals(this._streamingWaitTimeMSec, other._streamingWaitTimeMSec))
                && (ObjectUtility.Equals(this._bufferingInitialTimeMSec, other._bufferingInitialTimeMSec))
                && (ObjectUtility.Equals(this._bufferingTotalTimeMSec, other._bufferingTotalTimeMSec))
                && (ObjectUtility.Equals(this._streamingPlayTimeMSec, other._streamingPlayTimeMSec))
                && (this._bufferingCounter.Equals(other._bufferingCounter))
                && ((!readCheck) || (this._hasHttpTimings.Equals(other._hasHttpTimings)))
                && (ObjectUtility.Equals(this._connectTimeMSec, other._connectTimeMSec))
                && (ObjectUtility.Equals(this._sslTimeMSec, other._sslTimeMSec))
                && (ObjectUtility.Equals(this._sendTimeMSec, other._sendTimeMSec))
                && (ObjectUtility.Equals(this._waitTimeMSec, other._waitTimeMSec))
                && (ObjectUtility.Equals(this._receiveTimeMSec, other._receiveTimeMSec))
                && (ObjectUtility.Equals(this._contentBytes, other._contentBytes))
                && (ObjectUtility.Equals(this._redirectTimeMSec, other._redirectTimeMSec))
                && (0.002 >= Math.Abs(Math.Round((double)this._bandwidth.GetValueOrDefault(), 3) - Math.Round((double)other._bandwidth.GetValueOrDefault(), 3)))
                && (0.002 >= Math.Abs(Math.Round((double)this._droppedFrames.GetValueOrDefault(), 3) - Math.Round((double)other._droppedFrames.GetValueOrDefault(), 3)))
                );
            return result;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The version is drawn first because the blocks below check the same version gates as
            // the binary writer, so a randomized record carries only fields its version can hold.
            this.VersionStreaming = RandomizeUtility.RandomByte(parameters, RandomizeVersionStreaming);
            // The drawn value is narrowed to a byte before the cast, matching the byte values in
            // the RandomizeErrorCode list.
            AvailableStreamingErrorCode errorCode = (AvailableStreamingErrorCode)(byte)RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);
            // DNS time is drawn for every error code. On a DNS error no other streaming field is
            // drawn, and the fields keep the values they had before this call.
            this._dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            if (StreamingData.IsErrorDns(errorCode))
            {
                // Nothing
            }
            else
            {
                this._countFilmStripImages = RandomizeUtility.RandomByte(parameters, RandomizeCountFilmStripImages);
                this._streamingWaitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeStreamingWaitTimeMSec);
                this._bufferingCounter = RandomizeUtility.RandomByte(parameters, RandomizeBufferingCounter);
                this._bufferingInitialTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeBufferingInitialTimeMSec);
                this._bufferingTotalTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeBufferingTotalTimeMSec);
                // Play time is drawn only on success. The four listed failure codes keep the
                // earlier play time.
                if (errorCode == AvailableStreamingErrorCode.Success)
                {
                    this._streamingPlayTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeStreamingPlayTimeMSec);
                }
                if (this._versionStreaming > 1)
                {
                    this._hasHttpTimings = RandomizeUtility.RandomBoolean(parameters, RandomizeHasHttpTimings);
                    if (this._hasHttpTimings)
                    {
                        this._connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
                        // SSL time is drawn only when the IsSsl draw is true, so many records keep
                        // a null or earlier SSL time.
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeIsSsl))
                        {
                            this._sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                        }
                        this._sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
                        this._waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
                        this._receiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeReceiveTimeMSec);
                        // Content bytes and redirect time exist only from version 3 on, and only
                        // inside the HTTP-timings block, just as in the binary layout.
                        if (this._versionStreaming > 2)
                        {
                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasContentBytes))
                            {
                                // Set through the property, so an overridden range that yields
                                // zero or less stores null.
                                this.ContentBytes = RandomizeUtility.RandomInt(parameters, RandomizeContentBytes);
                            }
                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRedirectTime))
                            {
                                this._redirectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeRedirectTimeMSec);
                            }
                        }
                    }
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasProgressDetails))
                    {
                        this._bandwidth = RandomizeUtility.RandomFloat(parameters, RandomizeBandwidth);
                        // A zero draw becomes null, so randomized records never hold a zero
                        // bandwidth or zero dropped frames. A zero would otherwise be written to
                        // JSON and XML, since those writers test only for null.
                        if (0 == this._bandwidth.GetValueOrDefault())
                        {
                            this._bandwidth = null;
                        }
                        this._droppedFrames = RandomizeUtility.RandomFloat(parameters, RandomizeDroppedFrames);
                        if (0 == this._droppedFrames.GetValueOrDefault())
                        {
                            this._droppedFrames = null;
                        }
                    }
                }
            }
            // The base Version, not the streaming version, decides whether the drawn error code is
            // stored. With base version 1 the code only steers which fields were drawn.
            if (this.Version > 1)
            {
                this.ErrorCode = (Int32)errorCode;
            }
        }

        /// <summary>
        /// Resets every streaming field after the base fields, but leaves the streaming version as
        /// it is, so a cleared object keeps its binary layout.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            this._bandwidth = null;
            this._bufferingCounter = 0;
            this._bufferingInitialTimeMSec = null;
            this._bufferingTotalTimeMSec = null;
            this._connectTimeMSec = null;
            this._contentBytes = null;
            this._countFilmStripImages = 0;
            this._dnsTimeMSec = null;
            this._droppedFrames = null;
            this._hasHttpTimings = false;
            this._receiveTimeMSec = null;
            this._redirectTimeMSec = null;
            this._sendTimeMSec = null;
            this._sslTimeMSec = null;
            this._streamingPlayTimeMSec = null;
            this._streamingWaitTimeMSec = null;
            this._waitTimeMSec = null;
        }
        /// <summary>
        /// Only a streaming test result updates this record. For any other type, the method returns
        /// before base.Update, so the base fields stay unchanged too.
        /// </summary>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            SyntheticNodeStreamingTestResultsData streamingTransaction = data as SyntheticNodeStreamingTestResultsData;
            if (streamingTransaction == null)
            {
                return;
            }
            base.Update(data, useTransactionValue);
            // The film-strip count is copied every time, even when it is zero. The final-image
            // flag is only ever set to true here and never cleared.
            this._countFilmStripImages = streamingTransaction.CountFilmStripImages;
            if (streamingTransaction.HasFinalImage)
            {
                this.HasCapturedImageFinal = true;
            }
            StreamingData streamingData = streamingTransaction.Streaming;
            // A zero value in the source is treated as not measured. The same zero check guards
            // play time and most HTTP timings, which leaves the current value in place rather than
            // storing zero.
            if (streamingData.DnsTimeMSec != 0)
            {
                this._dnsTimeMSec = streamingData.DnsTimeMSecNormalized;
            }
            // After a DNS failure, only the DNS time is taken. The streaming, buffering, HTTP and
            // progress values keep their earlier contents.
            if (!streamingData.HasDnsFailure)
            {
                this._streamingWaitTimeMSec = streamingData.StreamingWaitTimeMSecNormalized;
                this._bufferingCounter = streamingData.BufferingCounter;
                this._bufferingInitialTimeMSec = streamingData.BufferingInitialTimeMSecNormalized;
                this._bufferingTotalTimeMSec = streamingData.BufferingTotalTimeMSecNormalized;
                if (streamingData.StreamingPlayTimeMSec != 0)
                {
                    this._streamingPlayTimeMSec = streamingData.StreamingPlayTimeMSecNormalized;
                }
                StreamingDataHttpTimings httpTimings = streamingData.HttpTimings;
                if (httpTimings != null)
                {
                    // Any HTTP timings object from the source turns the flag on, even if every
                    // timing in it is zero. That makes the derived totals non-null.
                    this._hasHttpTimings = true;
                    if (httpTimings.ConnectTimeMSec != 0)
                    {
                        this._connectTimeMSec = httpTimings.ConnectTimeMSecNormalized;
                    }
                    // SSL time is checked against null, unlike the other timings, which are
                    // checked against zero.
                    if (httpTimings.SslTimeMSec != null)
                    {
                        this._sslTimeMSec = httpTimings.SslTimeMSecNormalized;
                    }
                    if (httpTimings.SendTimeMSec != 0)
                    {
                        this._sendTimeMSec = httpTimings.SendTimeMSecNormalized;
                    }
                    if (httpTimings.WaitTimeMSec != 0)
                    {
                        this._waitTimeMSec = httpTimings.WaitTimeMSecNormalized;
                    }
                    if (httpTimings.ReceiveTimeMSec != 0)
                    {
                        this._receiveTimeMSec = httpTimings.ReceiveTimeMSecNormalized;
                    }
                    if (httpTimings.ContentBytes != 0)
                    {
                        // Content bytes are copied straight into the field, without the
                        // positive-only check of the ContentBytes property.
                        this._contentBytes = httpTimings.ContentBytes;
                    }
                    if (0 != httpTimings.RedirectTimeMSec)
                    {
                        this._redirectTimeMSec = httpTimings.RedirectTimeMSecNormalized;
                    }
                }
                // Bandwidth and dropped frames are taken only when the source reports at least one
                // progress detail. Otherwise they keep their earlier values.
                if (0 < streamingData.CountProgressDetails)
                {
                    this._bandwidth = streamingData.Bandwidth;
                    this._droppedFrames = streamingData.DroppedFrames;
                }
            }
        }
        /// <summary>
        /// Integer, byte and float fields widen to double. A null field gives a null result, while
        /// the two image flags become 1 or 0. Metric types not listed here go to the base class.
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.ConnectTimeMSec: result = this._connectTimeMSec; break;
                case AvailablePartitionTestReportMetricType.DnsTimeMSec: result = this._dnsTimeMSec; break;
                case AvailablePartitionTestReportMetricType.FilmStripImagesCount: result = this._countFilmStripImages; break;
                // Gives 1 when any film-strip image exists and 0 otherwise. Averaged over runs,
                // this becomes the share of runs with images.
                case AvailablePartitionTestReportMetricType.FilmStripImagesCountNonZero: result = ((0 < this._countFilmStripImages) ? 1 : 0); break;
                case AvailablePartitionTestReportMetricType.CapturedImageFinalCountAverage: result = ((this.HasCapturedImageFinal) ? 1 : 0); break;
                case AvailablePartitionTestReportMetricType.ReceiveTimeMSec: result = this._receiveTimeMSec; break;
                case AvailablePartitionTestReportMetricType.RedirectTimeMSec: result = this._redirectTimeMSec; break;
                case AvailablePartitionTestReportMetricType.ContentBytes: result = this._contentBytes; break;
                case AvailablePartitionTestReportMetricType.sendTimeMSec: result = this._sendTimeMSec; break;
                case AvailablePartitionTestReportMetricType.ServerResponseTimeMSec: result = this.ServerResponseTimeMSec; break;
                case AvailablePartitionTestReportMetricType.SslTimeMSec: result = this._sslTimeMSec; break;
                case AvailablePartitionTestReportMetricType.BandwidthMbps: result = this._bandwidth; break;
                case AvailablePartitionTestReportMetricType.VideoBufferingCounter: result = this._bufferingCounter; break;
                case AvailablePartitionTestReportMetricType.VideoBufferingInitialTimeMSec: result = this._bufferingInitialTimeMSec; break;
                case AvailablePartitionTestReportMetricType.VideoBufferingTotalTimeMSec: result = this._bufferingTotalTimeMSec; break;
                case AvailablePartitionTestReportMetricType.DroppedFrames: result = this._droppedFrames; break;
                case AvailablePartitionTestReportMetricType.VideoPlayTimeMSec: result = this._streamingPlayTimeMSec; break;
                case AvailablePartitionTestReportMetricType.VideoWaitTimeMSec: result = this._streamingWaitTimeMSec; break;
                case AvailablePartitionTestReportMetricType.Throughput: result = this.Throughput; break;
                case AvailablePartitionTestReportMetricType.FirstByteTimeMSec: result = this.FirstByteTimeMSec; break;
                case AvailablePartitionTestReportMetricType.LoadTimeMSec: result = this.LoadTimeMSec; break;
                case AvailablePartitionTestReportMetricType.WaitReceiveTimeMSec: result = this.WaitReceiveTimeMSec; break;
                case AvailablePartitionTestReportMetricType.WaitTimeMSec: result = this._waitTimeMSec; break;
                default: result = base.GetMetricValue(metricType, helperData); break;
            }
            return result;
        }

        /// <summary>
        /// Nullable values go through the AggregateMeasurement helper, whose result reports whether
        /// anything was added. The two byte counters are always added, even when zero, and always
        /// return true. Booleans go through IncrementMeasurement.
        /// </summary>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool result = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.ConnectTimeMSec: result = AggregateMeasurement(measurement, this._connectTimeMSec); break;
                case AvailablePartitionTestReportMetricType.DnsTimeMSec: result = AggregateMeasurement(measurement, this._dnsTimeMSec); break;
                case AvailablePartitionTestReportMetricType.FilmStripImagesCount: measurement.Aggregate((long)this._countFilmStripImages); result = true; break;
                case AvailablePartitionTestReportMetricType.FilmStripImagesCountNonZero: result = IncrementMeasurement(measurement, (0 < this._countFilmStripImages)); break;
                case AvailablePartitionTestReportMetricType.CapturedImageFinalCountAverage: result = IncrementMeasurement(measurement, this.HasCapturedImageFinal); break;
                case AvailablePartitionTestReportMetricType.ReceiveTimeMSec: result = AggregateMeasurement(measurement, this._receiveTimeMSec); break;
                case AvailablePartitionTestReportMetricType.RedirectTimeMSec: result = AggregateMeasurement(measurement, this._redirectTimeMSec); break;
                case AvailablePartitionTestReportMetricType.ContentBytes: result = AggregateMeasurement(measurement, this._contentBytes); break;
                case AvailablePartitionTestReportMetricType.sendTimeMSec: result = AggregateMeasurement(measurement, this._sendTimeMSec); break;
                case AvailablePartitionTestReportMetricType.ServerResponseTimeMSec: result = AggregateMeasurement(measurement, this.ServerResponseTimeMSec); break;
                case AvailablePartitionTestReportMetricType.SslTimeMSec: result = AggregateMeasurement(measurement, this._sslTimeMSec); break;
                case AvailablePartitionTestReportMetricType.BandwidthMbps: result = AggregateMeasurement(measurement, this._bandwidth); break;
                case AvailablePartitionTestReportMetricType.VideoBufferingCounter: measurement.Aggregate((long)this._bufferingCounter); result = true; break;
                case AvailablePartitionTestReportMetricType.VideoBufferingInitialTimeMSec: result = AggregateMeasurement(measurement, this._bufferingInitialTimeMSec); break;
                case AvailablePartitionTestReportMetricType.VideoBufferingTotalTimeMSec: result = AggregateMeasurement(measurement, this._bufferingTotalTimeMSec); break;
                case AvailablePartitionTestReportMetricType.DroppedFrames: result = AggregateMeasurement(measurement, this._droppedFrames); break;
                case AvailablePartitionTestReportMetricType.VideoPlayTimeMSec: result = AggregateMeasurement(measurement, this._streamingPlayTimeMSec); break;
                case AvailablePartitionTestReportMetricType.VideoWaitTimeMSec: result = AggregateMeasurement(measurement, this._streamingWaitTimeMSec); break;
                case AvailablePartitionTestReportMetricType.Throughput: result = AggregateMeasurement(measurement, this.Throughput); break;
                case AvailablePartitionTestReportMetricType.FirstByteTimeMSec: result = AggregateMeasurement(measurement, this.FirstByteTimeMSec); break;
                case AvailablePartitionTestReportMetricType.LoadTimeMSec: result = AggregateMeasurement(measurement, this.LoadTimeMSec); break;
                case AvailablePartitionTestReportMetricType.WaitReceiveTimeMSec: result = AggregateMeasurement(measurement, this.WaitReceiveTimeMSec); break;
                case AvailablePartitionTestReportMetricType.WaitTimeMSec: result = AggregateMeasurement(measurement, this._waitTimeMSec); break;
                default: result = base.AggregateMeasurement(measurement, metricType, helperData); break;
            }
            return result;
        }

        /// <summary>
        /// The keyword is matched in lower case. A known keyword with no value yields an empty
        /// string, and the method still returns true. Numbers use the current culture's ToString,
        /// unlike the invariant format in the monitor cells.
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "bytecontent": result = ((this._contentBytes != null) ? this._contentBytes.Value.ToString() : String.Empty); break;
                case "counterbandwith": result = ((this._bandwidth != null) ? this._bandwidth.Value.ToString() : String.Empty); break;
                case "counterbuffering": result = this._bufferingCounter.ToString(); break;
                case "counterdroppedframes": result = ((this._droppedFrames != null) ? this._droppedFrames.Value.ToString() : String.Empty); break;
                case "counterfilmstripimages": result = this._countFilmStripImages.ToString(); break;
                case "timingbufferinginit": result = ((this._bufferingInitialTimeMSec != null) ? this._bufferingInitialTimeMSec.Value.ToString() : String.Empty); break;
                case "timingbufferingtotal": result = ((this._bufferingTotalTimeMSec != null) ? this._bufferingTotalTimeMSec.Value.ToString() : String.Empty); break;
                case "timingconnect": result = ((this._connectTimeMSec != null) ? this._connectTimeMSec.Value.ToString() : String.Empty); break;
                case "timingdns": result = ((this._dnsTimeMSec != null) ? this._dnsTimeMSec.Value.ToString() : String.Empty); break;
                // The timingload macro returns the receive time, matching the Load key used in
                // JSON and XML.
                case "timingload": result = ((this._receiveTimeMSec != null) ? this._receiveTimeMSec.Value.ToString() : String.Empty); break;
                case "timingplay": result = ((this._streamingPlayTimeMSec != null) ? this._streamingPlayTimeMSec.Value.ToString() : String.Empty); break;
                case "timingredirect": result = ((this._redirectTimeMSec != null) ? this._redirectTimeMSec.Value.ToString() : String.Empty); break;
                case "timingsend": result = ((this._sendTimeMSec != null) ? this._sendTimeMSec.Value.ToString() : String.Empty); break;
                case "timingssl": result = ((this._sslTimeMSec != null) ? this._sslTimeMSec.Value.ToString() : String.Empty); break;
                case "timingstreamingwait": result = ((this._streamingWaitTimeMSec != null) ? this._streamingWaitTimeMSec.Value.ToString() : String.Empty); break;
                case "timingwait": result = ((this._waitTimeMSec != null) ? this._waitTimeMSec.Value.ToString() : String.Empty); break;
                // The base class receives the already lowercased keyword. The method returns true
                // only if the base class set a non-null result.
                default: base.HandleMacros(keyword, parameters, out result); break;
            }
            return (result != null);
        }

        /// <summary>
        /// Adds 14 header cells after the base header cells. Their order must match the 14 cells in
        /// GetMonitorContentAdditional, or values appear under the wrong headings. Bandwidth and
        /// dropped frames have no column.
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Append(base.GetMonitorHeaderAdditional(format));
            writer.Th("DNS<br/>Time");
            writer.Th("Streaming<br/>Wait<br/>Time");
            writer.Th("Buffering<br/>Counter");
            writer.Th("Buffering<br/>Initial<br/>Time");
            writer.Th("Buffering<br/>Total<br/>Time");
            writer.Th("Streaming<br/>Play<br/>Time");
            writer.Th("Count<br/>Film-Strip<br/>Images");
            writer.Th("Connect<br/>Time");
            writer.Th("Ssl<br/>Time");
            writer.Th("Send<br/>Time");
            writer.Th("Wait<br/>Time");
            writer.Th("Receive<br/>Time");
            writer.Th("Content<br/>Bytes");
            writer.Th("Redirect<br/>Time");
            return writer.ToString();
        }
        /// <summary>
        /// Numbers use the n0 format with the invariant culture, so 12345 shows as 12,345. Missing
        /// values and zero counters show as a non-breaking space, which keeps the column layout
        /// intact.
        /// </summary>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Append(base.GetMonitorContentAdditional(format));
            writer.Td((this._dnsTimeMSec != null) ? this._dnsTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            writer.Td((this._streamingWaitTimeMSec != null) ? this._streamingWaitTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            writer.Td((0 < this._bufferingCounter) ? this._bufferingCounter.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            writer.Td((this._bufferingInitialTimeMSec != null) ? this._bufferingInitialTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            writer.Td((this._bufferingTotalTimeMSec != null) ? this._bufferingTotalTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            writer.Td((this._streamingPlayTimeMSec != null) ? this._streamingPlayTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            writer.Td((0 < this._countFilmStripImages) ? this._countFilmStripImages.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            writer.Td((this._connectTimeMSec != null) ? this._connectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            writer.Td((this._sslTimeMSec != null) ? this._sslTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            writer.Td((this._sendTimeMSec != null) ? this._sendTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            writer.Td((this._waitTimeMSec != null) ? this._waitTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            writer.Td((this._receiveTimeMSec != null) ? this._receiveTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            writer.Td((this._contentBytes != null) ? this._contentBytes.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            writer.Td((this._redirectTimeMSec != null) ? this._redirectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            return writer.ToString();
        }
    }
}
