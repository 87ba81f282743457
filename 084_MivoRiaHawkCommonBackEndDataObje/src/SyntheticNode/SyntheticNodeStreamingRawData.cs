/*
 * Holds one streaming measurement record on top of the shared synthetic-node raw data: DNS, HTTP
 * and streaming timings, buffering and film-strip counters, content size, bandwidth and dropped
 * frames. The same fields travel through several paths that must stay in step: a versioned binary
 * record, a JSON dictionary, an XML tree and an HTML monitor row. Values enter from test results
 * through Update or from Randomize. They leave as report metrics through GetMetricValue and
 * AggregateMeasurement, which both handle every metric listed in RegisteredMetrics. The
 * _hasHttpTimings flag gates the HTTP fields on output and gates the derived timing sums. The
 * serialization and reset overrides call the base first, so base fields precede these in the
 * binary record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Equality is field by field through the typed Equals. The override taking the base type
    /// forwards here only when the other record is also of this type.
    /// </summary>
    public class SyntheticNodeStreamingRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeStreamingRawData>
    {
        #region Constants

        /// <summary>
        /// Highest streaming format version. Each newer field group in the binary record is gated
        /// on a version above the previous one: version 2 adds the HTTP flag, the HTTP timings and
        /// the progress values, and version 3 adds content bytes and redirect time inside the HTTP
        /// block.
        /// </summary>
        public const byte CurrentVersionValueStreaming = 3;

        /// <summary>
        /// Declared with new, so it hides the base ClassName. Code that names this type gets this
        /// string, while code that names the base type still gets the base value.
        /// </summary>
        public new const string ClassName = "SyntheticNodeStreamingRawData";

        /// <summary>
        /// Each public key below is the key of the matching private RandomizeParameter default.
        /// GetVersionParameters hands the version key to RandomizeUtility together with the current
        /// streaming version.
        /// </summary>
        public const string RandomizeVersionStreamingKey = "SyntheticNodeStreamingRawData.Version";

        public const string RandomizeBandwidthKey = "SyntheticNodeStreamingRawData.Bandwidth";

        public const string RandomizeBufferingInitialTimeMSecKey = "SyntheticNodeStreamingRawData.BufferingInitialTimeMSec";

        public const string RandomizeBufferingTotalTimeMSecKey = "SyntheticNodeStreamingRawData.BufferingTotalTimeMSec";

        public const string RandomizeBufferingCounterKey = "SyntheticNodeStreamingRawData.BufferingCounter";

        public const string RandomizeConnectTimeMSecKey = "SyntheticNodeStreamingRawData.ConnectTimeMSec";

        public const string RandomizeContentBytesKey = "SyntheticNodeStreamingRawData.ContentBytes";

        public const string RandomizeCountFilmStripImagesKey = "SyntheticNodeStreamingRawData.CountFilmStripImages";

        public const string RandomizeDnsTimeMSecKey = "SyntheticNodeStreamingRawData.DnsTimeMSec";

        public const string RandomizeDroppedFramesKey = "SyntheticNodeStreamingRawData.DroppedFrames";

        /// <summary>
        /// The error code drawn under this key decides which other fields Randomize fills. A DNS
        /// error leaves almost everything unset, and any non-None code skips the play time.
        /// </summary>
        public const string RandomizeErrorCodeKey = "SyntheticNodeStreamingRawData.ErrorCode";

        public const string RandomizeHasContentBytesKey = "SyntheticNodeStreamingRawData.HasContentBytes";

        public const string RandomizeHasHttpTimingsKey = "SyntheticNodeStreamingRawData.HasHttpTimings";

        public const string RandomizeHasProgressDetailsKey = "SyntheticNodeStreamingRawData.HasProgressDetails";

        public const string RandomizeHasRedirectTimeKey = "SyntheticNodeStreamingRawData.HasRedirectTime";

        public const string RandomizeIsSslKey = "SyntheticNodeStreamingRawData.IsSsl";

        public const string RandomizeReceiveTimeMSecKey = "SyntheticNodeStreamingRawData.ReceiveTimeMSec";

        public const string RandomizeRedirectTimeMSecKey = "SyntheticNodeStreamingRawData.RedirectTimeMSec";

        public const string RandomizeSendTimeMSecKey = "SyntheticNodeStreamingRawData.SendTimeMSec";

        public const string RandomizeSslTimeMSecKey = "SyntheticNodeStreamingRawData.SslTimeMSec";

        public const string RandomizeStreamingPlayTimeMSecKey = "SyntheticNodeStreamingRawData.StreamingPlayTimeMSec";

        public const string RandomizeStreamingWaitTimeMSecKey = "SyntheticNodeStreamingRawData.StreamingWaitTimeMSec";

        public const string RandomizeWaitTimeMSecKey = "SyntheticNodeStreamingRawData.WaitTimeMSec";
        #endregion

        #region Random Variables
        /// <summary>
        /// Its only value, 3, matches CurrentVersionValueStreaming.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionStreaming = new(RandomizeVersionStreamingKey, 3);

        private static readonly RandomizeParameter RandomizeBandwidth = new(RandomizeBandwidthKey, 100, 10000);

        /// <summary>
        /// Drawn through RandomByte into the byte field _bufferingCounter, so the stored counter
        /// stays within 0 to 255 whatever this range allows.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBufferingCounter = new(RandomizeBufferingCounterKey, 10, 1_000_000);

        private static readonly RandomizeParameter RandomizeBufferingInitialTimeMSec = new(RandomizeBufferingInitialTimeMSecKey, 0, 100);

        private static readonly RandomizeParameter RandomizeBufferingTotalTimeMSec = new(RandomizeBufferingTotalTimeMSecKey, 0, 100);

        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new(RandomizeConnectTimeMSecKey, 0, 5000);

        private static readonly RandomizeParameter RandomizeContentBytes = new(RandomizeContentBytesKey, 10000, 1000000);

        /// <summary>
        /// The listed values include zero. Write, the XML writer and the monitor row all omit a
        /// film-strip count of zero.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountFilmStripImages = new(RandomizeCountFilmStripImagesKey, 0, 0, 0, 0, 0, 5, 10, 15, 20, 25);

        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new(RandomizeDnsTimeMSecKey, 0, 3000);

        private static readonly RandomizeParameter RandomizeDroppedFrames = new(RandomizeDroppedFramesKey, 0, 100);

        /// <summary>
        /// Each drawn value is cast to AvailableStreamingErrorCode and then classified by
        /// StreamingData.IsErrorDns and by a comparison with None.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode = new(RandomizeErrorCodeKey, 0, 0, 0, 0, 0, 2, 3, 4, 7);

        /// <summary>
        /// Read through RandomBoolean even though it is a plain RandomizeParameter with the values
        /// 0, 0 and 1. RandomizeHasRedirectTime is built the same way.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasContentBytes = new(RandomizeHasContentBytesKey, 0, 0, 1);

        private static readonly RandomizeParameter RandomizeHasHttpTimings = new BooleanRandomizeParameter(RandomizeHasHttpTimingsKey);

        private static readonly RandomizeParameter RandomizeHasProgressDetails = new BooleanRandomizeParameter(RandomizeHasProgressDetailsKey);

        private static readonly RandomizeParameter RandomizeHasRedirectTime = new(RandomizeHasRedirectTimeKey, 0, 0, 1);

        private static readonly RandomizeParameter RandomizeIsSsl = new BooleanRandomizeParameter(RandomizeIsSslKey);

        private static readonly RandomizeParameter RandomizeReceiveTimeMSec = new(RandomizeReceiveTimeMSecKey, 0, 10000);

        private static readonly RandomizeParameter RandomizeRedirectTimeMSec = new(RandomizeRedirectTimeMSecKey, 0, 10000);

        private static readonly RandomizeParameter RandomizeSendTimeMSec = new(RandomizeSendTimeMSecKey, 0, 10);

        private static readonly RandomizeParameter RandomizeSslTimeMSec = new(RandomizeSslTimeMSecKey, 0, 5000);

        private static readonly RandomizeParameter RandomizeStreamingPlayTimeMSec = new(RandomizeStreamingPlayTimeMSecKey, 0, 100);

        private static readonly RandomizeParameter RandomizeStreamingWaitTimeMSec = new(RandomizeStreamingWaitTimeMSecKey, 0, 2000);

        private static readonly RandomizeParameter RandomizeWaitTimeMSec = new(RandomizeWaitTimeMSecKey, 0, 2000);

        #endregion

        #region JSON Key
        /// <summary>
        /// These sub-keys are shared by the JSON and XML writers and readers. Other names such as
        /// Dns, Connect, Ssl, Send, Wait, Load, Redirect and FilmstripImages are repeated inline as
        /// literals, so renaming one means changing the writer and the reader of both formats.
        /// </summary>
        private const string JsonSubKeyBandwidth = "Bandwidth";

        private const string JsonSubKeyBufferingCounter = "Buffering";

        private const string JsonSubKeyBufferingInitialTimeMSec = "BufferingInit";

        private const string JsonSubKeyBufferingTotalTimeMSec = "BufferingTotal";

        private const string JsonSubKeyDroppedFrames = "DroppedFrames";

        /// <summary>
        /// Play time is stored under Play inside the Timings group, next to the HTTP keys.
        /// </summary>
        private const string JsonSubKeyStreamingPlayTimeMSec = "Play";

        private const string JsonSubKeyStreamingWaitTimeMSec = "StreamingWait";

        #endregion

        #region Members
        /// <summary>
        /// Byte counters have no null state, so zero stands for nothing recorded. JSON, XML and the
        /// monitor row leave them out at zero, while GetMetricValue and AggregateMeasurement still
        /// report the zero.
        /// </summary>
        private byte _bufferingCounter;

        private int? _bufferingInitialTimeMSec;

        private int? _bufferingTotalTimeMSec;

        private byte _countFilmStripImages;

        /// <summary>
        /// Holds only positive values or null when it is set through the ContentBytes property.
        /// Binary reading, the copy constructor and Update write the field directly.
        /// </summary>
        private int? _contentBytes;

        private int? _dnsTimeMSec;

        private int? _streamingPlayTimeMSec;

        private int? _streamingWaitTimeMSec;

        /// <summary>
        /// When false, none of the HTTP fields is written to binary, JSON or XML, and the derived
        /// sums return null. Binary reading sets the flag from the record, Update only ever sets it
        /// to true, and the JSON and XML readers never touch it.
        /// </summary>
        private bool _hasHttpTimings;

        private int? _connectTimeMSec;

        private int? _sslTimeMSec;

        private int? _sendTimeMSec;

        private int? _waitTimeMSec;

        private int? _receiveTimeMSec;

        private int? _redirectTimeMSec;

        /// <summary>
        /// Randomize stores a zero draw as null. Equals treats null as 0, so the two compare equal
        /// even though the binary and JSON output differ.
        /// </summary>
        private float? _bandwidth;

        private float? _droppedFrames;

        /// <summary>
        /// Starts at the current version, so a new instance writes the full binary layout. The copy
        /// constructor, binary reading and Randomize change it, and ValidateVersionForWriting
        /// receives it by ref. Clear leaves it alone.
        /// </summary>
        private byte _versionStreaming = CurrentVersionValueStreaming;
        #endregion

        #region Properties
        public byte VersionStreaming
        {
            get => _versionStreaming;
            // Only Randomize assigns through this setter, which routes the value through
            // ValidateVersionForReading against the current version. Binary reading assigns the
            // field directly and skips that check.
            private set => _versionStreaming = ValidateVersionForReading(value, CurrentVersionValueStreaming);
        }

        public float? Bandwidth
        {
            get => _bandwidth;

            set => _bandwidth = value;
        }

        public byte BufferingCounter
        {
            get => _bufferingCounter;

            set => _bufferingCounter = value;
        }

        public int? BufferingInitialTimeMSec
        {
            get => _bufferingInitialTimeMSec;

            set => _bufferingInitialTimeMSec = value;
        }

        public int? BufferingTotalTimeMSec
        {
            get => _bufferingTotalTimeMSec;

            set => _bufferingTotalTimeMSec = value;
        }

        public int? ConnectTimeMSec
        {
            get => _connectTimeMSec;

            set => _connectTimeMSec = value;
        }

        public int? ContentBytes
        {
            get => _contentBytes;

            set
            {
                // A null input becomes 0 here, so it falls into the rejected case below.
                var safeValue = value.GetValueOrDefault();

                // Only positive values are kept. Example: 1500 is stored, while null, 0 and -20
                // all store null. JSON reading, XML reading and Randomize go through this filter.
                _contentBytes = safeValue is > 0 and <= int.MaxValue ? safeValue : null;
            }
        }

        public byte CountFilmStripImages
        {
            get => _countFilmStripImages;

            set => _countFilmStripImages = value;
        }

        public int? DnsTimeMSec
        {
            get => _dnsTimeMSec;

            set => _dnsTimeMSec = value;
        }

        public float? DroppedFrames
        {
            get => _droppedFrames;

            set => _droppedFrames = value;
        }

        /// <summary>
        /// Null whenever HTTP timings are absent. Otherwise GetSummedValue receives DNS, connect,
        /// SSL, send and wait. LoadTimeMSec passes the same five plus receive,
        /// ServerResponseTimeMSec drops DNS but keeps receive, and WaitReceiveTimeMSec passes only
        /// wait and receive.
        /// </summary>
        public int? FirstByteTimeMSec => !_hasHttpTimings ? null : GetSummedValue(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec, _sendTimeMSec, _waitTimeMSec);

        public bool HasHttpTimings
        {
            get => _hasHttpTimings;

            set => _hasHttpTimings = value;
        }

        /// <summary>
        /// Also returned as TotalLoadTimePageMSec and used for the TotalLoadTimePageMSec metric.
        /// The LoadTimingMSec metric reports only the receive time instead.
        /// </summary>
        public int? LoadTimeMSec => !_hasHttpTimings ? null : GetSummedValue(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec, _sendTimeMSec, _waitTimeMSec, _receiveTimeMSec);

        public int? ReceiveTimeMSec
        {
            get => _receiveTimeMSec;

            set => _receiveTimeMSec = value;
        }

        public int? RedirectTimeMSec
        {
            get => _redirectTimeMSec;

            set => _redirectTimeMSec = value;
        }

        public int? SendTimeMSec
        {
            get => _sendTimeMSec;

            set => _sendTimeMSec = value;
        }

        public int? ServerResponseTimeMSec => !_hasHttpTimings ? null : GetSummedValue(_connectTimeMSec, _sslTimeMSec, _sendTimeMSec, _waitTimeMSec, _receiveTimeMSec);

        public int? SslTimeMSec
        {
            get => _sslTimeMSec;

            set => _sslTimeMSec = value;
        }

        public int? StreamingPlayTimeMSec
        {
            get => _streamingPlayTimeMSec;

            set => _streamingPlayTimeMSec = value;
        }

        public int? StreamingWaitTimeMSec
        {
            get => _streamingWaitTimeMSec;

            set => _streamingWaitTimeMSec = value;
        }

        /// <summary>
        /// Not gated on the HTTP flag itself. Missing content bytes and a null WaitReceiveTimeMSec
        /// are both passed as 0, so CalculateThroughput decides the result for records without HTTP
        /// timings or content size.
        /// </summary>
        public double? Throughput => SyntheticUtility.CalculateThroughput(_contentBytes.GetValueOrDefault(), WaitReceiveTimeMSec.GetValueOrDefault());

        public int? WaitReceiveTimeMSec => !_hasHttpTimings ? null : GetSummedValue(_waitTimeMSec, _receiveTimeMSec);

        public int? WaitTimeMSec
        {
            get => _waitTimeMSec;

            set => _waitTimeMSec = value;
        }

        /// <summary>
        /// Version of the JSON layout for this record type, exposed through the base contract.
        /// </summary>
        public override byte JsonVersion => 1;

        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                // A fresh list is built on each read, with this class's 23 metrics first and the
                // base metrics after them. Each entry has a case in both GetMetricValue and
                // AggregateMeasurement. A new entry needs a case in each switch, or it falls
                // through to the base implementations.
                List<AvailablePartitionTestReportMetricType> registeredMetrics =
                [
                    AvailablePartitionTestReportMetricType.ConnectTimingMSec,
                    AvailablePartitionTestReportMetricType.DnsTimingMSec,
                    AvailablePartitionTestReportMetricType.CounterFilmstripImages,
                    AvailablePartitionTestReportMetricType.LoadWithFilmstripImagesCount,
                    AvailablePartitionTestReportMetricType.CountCapturedImageFinal,
                    AvailablePartitionTestReportMetricType.LoadTimingMSec,
                    AvailablePartitionTestReportMetricType.RedirectTimingMSec,
                    AvailablePartitionTestReportMetricType.SizeDownloaded,
                    AvailablePartitionTestReportMetricType.SendTimingMSec,
                    AvailablePartitionTestReportMetricType.ServerResponseTime,
                    AvailablePartitionTestReportMetricType.SslNegotiationTimeMSec,
                    AvailablePartitionTestReportMetricType.StreamingCounterBandwidthKbps,
                    AvailablePartitionTestReportMetricType.StreamingCounterBufferingCount,
                    AvailablePartitionTestReportMetricType.StreamingTimingBufferingInitialMSec,
                    AvailablePartitionTestReportMetricType.StreamingTimingBufferingTotalMSec,
                    AvailablePartitionTestReportMetricType.StreamingCounterDroppedFramesPercent,
                    AvailablePartitionTestReportMetricType.StreamingTimingPlayMSec,
                    AvailablePartitionTestReportMetricType.StreamingTimingWaitMSec,
                    AvailablePartitionTestReportMetricType.ThroughputKbps,
                    AvailablePartitionTestReportMetricType.FirstByteTimingMSec,
                    AvailablePartitionTestReportMetricType.TotalLoadTimePageMSec,
                    AvailablePartitionTestReportMetricType.WaitReceiveTimingMSec,
                    AvailablePartitionTestReportMetricType.WaitTimingMSec,
                ];

                // Base metrics are appended after the streaming ones, so callers see the streaming
                // ones first.
                registeredMetrics.AddRange(base.RegisteredMetrics);

                return registeredMetrics;
            }
        }

        /// <summary>
        /// Page load time for this type is the HTTP load sum, so it is null whenever the HTTP flag
        /// is false.
        /// </summary>
        public override int? TotalLoadTimePageMSec => LoadTimeMSec;
        #endregion

        #region Construction
        /// <summary>
        /// Leaves every field at its default, with the streaming version at
        /// CurrentVersionValueStreaming and the HTTP flag false.
        /// </summary>
        public SyntheticNodeStreamingRawData()
        {
        }

        /// <summary>
        /// Copies every field of this class after the base copy. All of them are value types or
        /// nullable value types, so the copy shares no state with the source. A new field needs a
        /// line here, in Clear, in both binary methods and in Equals, or Clone and round trips drop
        /// it.
        /// </summary>
        public SyntheticNodeStreamingRawData(SyntheticNodeStreamingRawData copyFrom)
            : base(copyFrom)
        {
            _versionStreaming = copyFrom._versionStreaming;

            _bandwidth = copyFrom._bandwidth;
            _bufferingCounter = copyFrom._bufferingCounter;
            _bufferingInitialTimeMSec = copyFrom._bufferingInitialTimeMSec;
            _bufferingTotalTimeMSec = copyFrom._bufferingTotalTimeMSec;
            _connectTimeMSec = copyFrom._connectTimeMSec;
            _contentBytes = copyFrom._contentBytes;
            _countFilmStripImages = copyFrom._countFilmStripImages;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _droppedFrames = copyFrom._droppedFrames;
            _hasHttpTimings = copyFrom._hasHttpTimings;
            _receiveTimeMSec = copyFrom._receiveTimeMSec;
            _redirectTimeMSec = copyFrom._redirectTimeMSec;
            _sendTimeMSec = copyFrom._sendTimeMSec;
            _sslTimeMSec = copyFrom._sslTimeMSec;
            _streamingWaitTimeMSec = copyFrom._streamingWaitTimeMSec;
            _streamingPlayTimeMSec = copyFrom._streamingPlayTimeMSec;
            _waitTimeMSec = copyFrom._waitTimeMSec;
        }
        #endregion

        #region IVersionedData Members
        /// <summary>
        /// Resolves the base parameters for base version 4 first, whatever streaming version is
        /// requested. RandomizeUtility then applies the requested version to that result, using the
        /// current streaming version and the streaming version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var versioned = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);

            return RandomizeUtility.GetVersionParameters(version, versioned, CurrentVersionValueStreaming, RandomizeVersionStreamingKey);
        }
        #endregion

        /// <summary>
        /// Delegates to the copy constructor, so the clone carries both the base fields and every
        /// field of this class.
        /// </summary>
        public override object Clone()
        {
            return new SyntheticNodeStreamingRawData(this);
        }

        /// <summary>
        /// The order of writes here is the binary format and must match ReadNoEndOfRecord step for
        /// step. A version 1 record stops after the film-strip count. Version 2 appends the HTTP
        /// flag, the five HTTP timings when the flag is set, and bandwidth plus dropped frames.
        /// Version 3 adds content bytes and redirect time at the end of the HTTP block.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // The field is passed by ref, so ValidateVersionForWriting can adjust it before the
            // version gates below read it. The byte it returns is what the reader will use to pick
            // blocks.
            writer.Write(ValidateVersionForWriting(ref _versionStreaming, CurrentVersionValueStreaming));

            /// time
            writer.WriteNullable(_dnsTimeMSec);
            // DNS time and streaming wait time are written for every version, ahead of the
            // counters.
            writer.WriteNullable(_streamingWaitTimeMSec);

            /// counter
            writer.Write(_bufferingCounter);
            writer.WriteNullable(_bufferingInitialTimeMSec);
            writer.WriteNullable(_bufferingTotalTimeMSec);
            writer.WriteNullable(_streamingPlayTimeMSec);
            writer.Write(_countFilmStripImages);

            // Without this gate a reader of a version 1 record would try to read blocks that were
            // never written.
            if (_versionStreaming > 1)
            {
                writer.Write(_hasHttpTimings);

                // When the flag is false, connect, SSL, send, wait, receive, content bytes and
                // redirect are not written. A binary round trip therefore loses them even if they
                // were set.
                if (_hasHttpTimings)
                {
                    /// http timings
                    writer.WriteNullable(_connectTimeMSec);
                    writer.WriteNullable(_sslTimeMSec);
                    writer.WriteNullable(_sendTimeMSec);
                    writer.WriteNullable(_waitTimeMSec);
                    writer.WriteNullable(_receiveTimeMSec);

                    /// counter
                    if (_versionStreaming > 2)
                    {
                        writer.WriteNullable(_contentBytes);

                        /// time
                        writer.WriteNullable(_redirectTimeMSec);
                    }
                }

                /// progress details
                writer.WriteNullable(_bandwidth);
                // Bandwidth and dropped frames sit outside the HTTP block, so they are written for
                // every version above 1 whatever the flag says.
                writer.WriteNullable(_droppedFrames);
            }
        }

        /// <summary>
        /// Reads the stored version byte directly, without validation, and uses it to decide which
        /// blocks follow, mirroring WriteNoEndOfRecord. The base fields are read first because the
        /// writer put them first.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            _versionStreaming = reader.ReadByte();

            /// time
            reader.ReadNullable(out _dnsTimeMSec);
            reader.ReadNullable(out _streamingWaitTimeMSec);

            /// counter
            _bufferingCounter = reader.ReadByte();
            reader.ReadNullable(out _bufferingInitialTimeMSec);
            reader.ReadNullable(out _bufferingTotalTimeMSec);
            reader.ReadNullable(out _streamingPlayTimeMSec);

            _countFilmStripImages = reader.ReadByte();

            // Fields that appear only in later versions or behind the HTTP flag are reset first.
            // An instance reused for an older or flag-less record therefore keeps nothing from its
            // previous content. Example: after reading a version 1 record, all of these are null
            // or false.
            _bandwidth = null;
            _connectTimeMSec = null;
            _contentBytes = null;
            _droppedFrames = null;
            _hasHttpTimings = false;
            _sslTimeMSec = null;
            _sendTimeMSec = null;
            _waitTimeMSec = null;
            _receiveTimeMSec = null;
            _redirectTimeMSec = null;

            if (_versionStreaming > 1)
            {
                // The flag read here decides whether the five HTTP timings, and for version 3 the
                // content bytes and redirect time, follow in the stream.
                _hasHttpTimings = reader.ReadBoolean();

                if (_hasHttpTimings)
                {
                    /// http timings
                    reader.ReadNullable(out _connectTimeMSec);
                    reader.ReadNullable(out _sslTimeMSec);
                    reader.ReadNullable(out _sendTimeMSec);
                    reader.ReadNullable(out _waitTimeMSec);
                    reader.ReadNullable(out _receiveTimeMSec);

                    /// counter
                    if (_versionStreaming > 2)
                    {
                        reader.ReadNullable(out _contentBytes);

                        /// time
                        reader.ReadNullable(out _redirectTimeMSec);
                    }
                }

                /// progress details
                reader.ReadNullable(out _bandwidth);
                reader.ReadNullable(out _droppedFrames);
            }
        }

        /// <summary>
        /// Adds this class's fields into the Timings, Counters and ByteCounters sub-dictionaries
        /// named by the base key constants, after base.Write, so base and streaming entries can
        /// share those dictionaries. Nullable values are written only when present and byte
        /// counters only above zero. Neither the streaming version nor the HTTP flag is written.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);

            var timings = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);

            if (_dnsTimeMSec.HasValue)
            {
                timings["Dns"] = new JsonObject(_dnsTimeMSec.Value);
            }

            if (_streamingWaitTimeMSec.HasValue)
            {
                timings[JsonSubKeyStreamingWaitTimeMSec] = new JsonObject(_streamingWaitTimeMSec.Value);
            }

            if (_bufferingInitialTimeMSec.HasValue)
            {
                timings[JsonSubKeyBufferingInitialTimeMSec] = new JsonObject(_bufferingInitialTimeMSec.Value);
            }

            if (_bufferingTotalTimeMSec.HasValue)
            {
                timings[JsonSubKeyBufferingTotalTimeMSec] = new JsonObject(_bufferingTotalTimeMSec.Value);
            }

            if (_streamingPlayTimeMSec.HasValue)
            {
                timings[JsonSubKeyStreamingPlayTimeMSec] = new JsonObject(_streamingPlayTimeMSec.Value);
            }

            // Redirect time is written only together with HTTP timings here, although Read accepts
            // a Redirect entry without any flag.
            if (_hasHttpTimings && _redirectTimeMSec.HasValue)
            {
                timings["Redirect"] = new JsonObject(_redirectTimeMSec.Value);
            }

            var counters = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyCounters);

            // Zero counters are left out. Reading such JSON back leaves the counter at whatever
            // value the instance held before.
            if (0 < _bufferingCounter)
            {
                counters[JsonSubKeyBufferingCounter] = new JsonObject(_bufferingCounter);
            }

            if (0 < _countFilmStripImages)
            {
                counters["FilmstripImages"] = new JsonObject(_countFilmStripImages);
            }

            if (_bandwidth.HasValue)
            {
                counters[JsonSubKeyBandwidth] = new JsonObject(_bandwidth.Value);
            }

            if (_droppedFrames.HasValue)
            {
                counters[JsonSubKeyDroppedFrames] = new JsonObject(_droppedFrames.Value);
            }

            // All HTTP-only values sit behind the flag, so a record with the flag false writes
            // none of them, even if they are set.
            if (_hasHttpTimings)
            {
                if (_connectTimeMSec.HasValue)
                {
                    timings["Connect"] = new JsonObject(_connectTimeMSec.Value);
                }

                if (_sslTimeMSec.HasValue)
                {
                    timings["Ssl"] = new JsonObject(_sslTimeMSec.Value);
                }

                if (_sendTimeMSec.HasValue)
                {
                    timings["Send"] = new JsonObject(_sendTimeMSec.Value);
                }

                if (_waitTimeMSec.HasValue)
                {
                    timings["Wait"] = new JsonObject(_waitTimeMSec.Value);
                }

                if (_receiveTimeMSec.HasValue)
                {
                    // Receive time is written under the key Load, and Read maps Load back to
                    // _receiveTimeMSec. The summed LoadTimeMSec is never serialized.
                    timings["Load"] = new JsonObject(_receiveTimeMSec.Value);
                }

                if (_contentBytes.HasValue)
                {
                    // The nested path ByteCounters, Response, Content is requested only here, when
                    // content bytes exist and HTTP timings are on. Read walks the same path.
                    var byteCounters = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
                    var response = JsonObject.GetJsonDictionaryForWriting(byteCounters, "Response");

                    response["Content"] = new JsonObject(_contentBytes.Value);
                }
            }
        }

        /// <summary>
        /// Assigns only fields whose key is present, with integer values required for the timings
        /// and byte counters. Absent or non-integer entries leave the current values untouched. The
        /// streaming version and the HTTP flag are not read, and Equals compares those two only
        /// when one side came from binary.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);

            JsonObject value;

            var timings = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            // A missing Timings group skips all timing fields, not only the streaming ones.
            if (timings is not null)
            {
                if (timings.TryGetValue(JsonSubKeyBufferingInitialTimeMSec, out value) && value.IsInteger)
                {
                    _bufferingInitialTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
                }

                if (timings.TryGetValue(JsonSubKeyBufferingTotalTimeMSec, out value) && value.IsInteger)
                {
                    _bufferingTotalTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
                }

                if (timings.TryGetValue(JsonSubKeyStreamingPlayTimeMSec, out value) && value.IsInteger)
                {
                    _streamingPlayTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
                }

                if (timings.TryGetValue(JsonSubKeyStreamingWaitTimeMSec, out value) && value.IsInteger)
                {
                    _streamingWaitTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
                }

                if (timings.TryGetValue("Dns", out value) && value.IsInteger)
                {
                    _dnsTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
                }

                if (timings.TryGetValue("Connect", out value) && value.IsInteger)
                {
                    _connectTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
                }

                if (timings.TryGetValue("Ssl", out value) && value.IsInteger)
                {
                    _sslTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
                }

                if (timings.TryGetValue("Send", out value) && value.IsInteger)
                {
                    _sendTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
                }

                if (timings.TryGetValue("Wait", out value) && value.IsInteger)
                {
                    _waitTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
                }

                if (timings.TryGetValue("Load", out value) && value.IsInteger)
                {
                    _receiveTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
                }

                // Accepted even though nothing here sets the HTTP flag. Redirect time then still
                // reaches metrics and macros, which read the field directly.
                if (timings.TryGetValue("Redirect", out value) && value.IsInteger)
                {
                    _redirectTimeMSec = MathUtility.ValidateInt(value.IntegerObject);
                }
            }

            var counters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyCounters);
            if (counters is not null)
            {
                if (counters.TryGetValue(JsonSubKeyBufferingCounter, out value) && value.IsInteger)
                {
                    // Counters are narrowed through ValidateByte, because the fields are bytes
                    // while the JSON value is an integer object.
                    _bufferingCounter = MathUtility.ValidateByte(value.IntegerObject);
                }

                if (counters.TryGetValue("FilmstripImages", out value) && value.IsInteger)
                {
                    _countFilmStripImages = MathUtility.ValidateByte(value.IntegerObject);
                }

                // Unlike the integer fields, bandwidth and dropped frames are read without a type
                // check. FloatObject is cast to float and passed through ValidateFloat.
                if (counters.TryGetValue(JsonSubKeyBandwidth, out value))
                {
                    _bandwidth = MathUtility.ValidateFloat((float)value.FloatObject);
                }

                if (counters.TryGetValue(JsonSubKeyDroppedFrames, out value))
                {
                    _droppedFrames = MathUtility.ValidateFloat((float)value.FloatObject);
                }
            }

            var byteCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
            if (byteCounters is not null)
            {
                var response = JsonObject.GetJsonDictionaryForReading(byteCounters, "Response");
                if (response is not null)
                {
                    if (response.TryGetValue("Content", out value) && value.IsInteger)
                    {
                        // Assigned through the property, so a zero or negative content size in the
                        // JSON ends up as null.
                        ContentBytes = MathUtility.ValidateInt(value.IntegerObject);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the same groups and element names as the JSON writer, with the same rules:
        /// present values only, counters above zero only, and HTTP values only with the flag set.
        /// The DNS and streaming-wait elements come in a different order than in JSON, which does
        /// not matter because the readers look elements up by name.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);

            var timings = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);

            if (_streamingWaitTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyStreamingWaitTimeMSec, _streamingWaitTimeMSec.Value);
            }

            if (_dnsTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, "Dns", _dnsTimeMSec.Value);
            }

            if (_bufferingInitialTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyBufferingInitialTimeMSec, _bufferingInitialTimeMSec.Value);
            }

            if (_bufferingTotalTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyBufferingTotalTimeMSec, _bufferingTotalTimeMSec.Value);
            }

            if (_streamingPlayTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyStreamingPlayTimeMSec, _streamingPlayTimeMSec.Value);
            }

            // Gated on the flag exactly as in the JSON writer, so both text formats drop redirect
            // time for records without HTTP timings.
            if (_hasHttpTimings && _redirectTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, "Redirect", _redirectTimeMSec.Value);
            }

            var counters = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyCounters);

            if (0 < _bufferingCounter)
            {
                XmlUtility.GetXmlNodeForWritingValue(counters, document, JsonSubKeyBufferingCounter, _bufferingCounter);
            }

            if (0 < _countFilmStripImages)
            {
                XmlUtility.GetXmlNodeForWritingValue(counters, document, "FilmstripImages", _countFilmStripImages);
            }

            if (_bandwidth.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(counters, document, JsonSubKeyBandwidth, _bandwidth.Value);
            }

            if (_droppedFrames.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(counters, document, JsonSubKeyDroppedFrames, _droppedFrames.Value);
            }

            if (_hasHttpTimings)
            {
                if (_connectTimeMSec.HasValue)
                {
                    XmlUtility.GetXmlNodeForWritingValue(timings, document, "Connect", _connectTimeMSec.Value);
                }

                if (_sslTimeMSec.HasValue)
                {
                    XmlUtility.GetXmlNodeForWritingValue(timings, document, "Ssl", _sslTimeMSec.Value);
                }

                if (_sendTimeMSec.HasValue)
                {
                    XmlUtility.GetXmlNodeForWritingValue(timings, document, "Send", _sendTimeMSec.Value);
                }

                if (_waitTimeMSec.HasValue)
                {
                    XmlUtility.GetXmlNodeForWritingValue(timings, document, "Wait", _waitTimeMSec.Value);
                }

                if (_receiveTimeMSec.HasValue)
                {
                    XmlUtility.GetXmlNodeForWritingValue(timings, document, "Load", _receiveTimeMSec.Value);
                }

                if (_contentBytes.HasValue)
                {
                    // The ByteCounters and Response elements are requested only when content bytes
                    // exist, matching the JSON layout.
                    var byteCounters = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyByteCounters);
                    var response = XmlUtility.GetXmlNodeForWriting(byteCounters, document, "Response");

                    XmlUtility.GetXmlNodeForWritingValue(response, document, "Content", _contentBytes.Value);
                }
            }
        }

        /// <summary>
        /// Mirrors the JSON reader: each element that is present overwrites its field, and absent
        /// elements leave fields unchanged. Unlike the JSON path there is no integer check before
        /// GetXmlNodeInt. The streaming version and the HTTP flag are not read.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);

            XmlNode node;

            var timings = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);

            if (timings is not null)
            {
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyBufferingInitialTimeMSec);
                if (node is not null)
                {
                    _bufferingInitialTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }

                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyBufferingTotalTimeMSec);
                if (node is not null)
                {
                    _bufferingTotalTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }

                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyStreamingWaitTimeMSec);
                if (node is not null)
                {
                    _streamingWaitTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }

                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyStreamingPlayTimeMSec);
                if (node is not null)
                {
                    _streamingPlayTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }

                node = XmlUtility.GetXmlNodeForReading(timings, "Dns");
                if (node is not null)
                {
                    _dnsTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }

                node = XmlUtility.GetXmlNodeForReading(timings, "Connect");
                if (node is not null)
                {
                    _connectTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }

                node = XmlUtility.GetXmlNodeForReading(timings, "Ssl");
                if (node is not null)
                {
                    _sslTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }

                node = XmlUtility.GetXmlNodeForReading(timings, "Send");
                if (node is not null)
                {
                    _sendTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }

                node = XmlUtility.GetXmlNodeForReading(timings, "Wait");
                if (node is not null)
                {
                    _waitTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }

                node = XmlUtility.GetXmlNodeForReading(timings, "Load");
                if (node is not null)
                {
                    _receiveTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }

                node = XmlUtility.GetXmlNodeForReading(timings, "Redirect");
                if (node is not null)
                {
                    _redirectTimeMSec = XmlUtility.GetXmlNodeInt(node);
                }
            }

            var counters = XmlUtility.GetXmlNodeForReading(parent, JsonKeyCounters);
            if (counters is not null)
            {
                node = XmlUtility.GetXmlNodeForReading(counters, JsonSubKeyBufferingCounter);
                if (node is not null)
                {
                    _bufferingCounter = XmlUtility.GetXmlNodeByte(node);
                }

                node = XmlUtility.GetXmlNodeForReading(counters, "FilmstripImages");
                if (node is not null)
                {
                    _countFilmStripImages = XmlUtility.GetXmlNodeByte(node);
                }

                node = XmlUtility.GetXmlNodeForReading(counters, JsonSubKeyBandwidth);
                if (node is not null)
                {
                    _bandwidth = XmlUtility.GetXmlNodeFloat(node);
                }

                node = XmlUtility.GetXmlNodeForReading(counters, JsonSubKeyDroppedFrames);
                if (node is not null)
                {
                    _droppedFrames = XmlUtility.GetXmlNodeFloat(node);
                }
            }

            var byteCounters = XmlUtility.GetXmlNodeForReading(parent, JsonKeyByteCounters);
            if (byteCounters is not null)
            {
                var response = XmlUtility.GetXmlNodeForReading(byteCounters, "Response");
                if (response is not null)
                {
                    node = XmlUtility.GetXmlNodeForReading(response, "Content");
                    if (node is not null)
                    {
                        // Assigned through the ContentBytes property, so non-positive values
                        // become null just as in the JSON reader.
                        ContentBytes = XmlUtility.GetXmlNodeInt(node);
                    }
                }
            }
        }

        /// <summary>
        /// A null argument or a record of any other type fails the pattern match and compares
        /// unequal.
        /// </summary>
        public override bool Equals(BaseSyntheticNodeRawData? other)
        {
            return other is SyntheticNodeStreamingRawData rhs && Equals(rhs);
        }

        public bool Equals(SyntheticNodeStreamingRawData other)
        {
            // The version and the HTTP flag are carried only by the binary format, so they are
            // compared only when at least one side was read from binary. Two records built from
            // JSON or XML can therefore differ in these fields and still be equal.
            var binary = IsReadFromBinary || other.IsReadFromBinary;
            // Nullable fields compare through ObjectUtility.Equals. The two floats are rounded to
            // three decimals and may differ by up to 0.002. Example: 12.3456 rounds to 12.346 and
            // 12.3440 to 12.344, a gap of 0.002, so they are equal. A null float counts as 0, so
            // null and 0.001 are equal too.
            var result = base.Equals(other) &&
                    (!binary || _versionStreaming.Equals(other._versionStreaming)) &&
                    _countFilmStripImages.Equals(other._countFilmStripImages) &&
                    ObjectUtility.Equals(_dnsTimeMSec, other._dnsTimeMSec) &&
                    ObjectUtility.Equals(_streamingWaitTimeMSec, other._streamingWaitTimeMSec) &&
                    ObjectUtility.Equals(_bufferingInitialTimeMSec, other._bufferingInitialTimeMSec) &&
                    ObjectUtility.Equals(_bufferingTotalTimeMSec, other._bufferingTotalTimeMSec) &&
                    ObjectUtility.Equals(_streamingPlayTimeMSec, other._streamingPlayTimeMSec) &&
                    _bufferingCounter.Equals(other._bufferingCounter) &&
                    (!binary || _hasHttpTimings.Equals(other._hasHttpTimings)) &&
                    ObjectUtility.Equals(_connectTimeMSec, other._connectTimeMSec) &&
                    ObjectUtility.Equals(_sslTimeMSec, other._sslTimeMSec) &&
                    ObjectUtility.Equals(_sendTimeMSec, other._sendTimeMSec) &&
                    ObjectUtility.Equals(_waitTimeMSec, other._waitTimeMSec) &&
                    ObjectUtility.Equals(_receiveTimeMSec, other._receiveTimeMSec) &&
                    ObjectUtility.Equals(_contentBytes, other._contentBytes) &&
                    ObjectUtility.Equals(_redirectTimeMSec, other._redirectTimeMSec) &&
                    0.002 >= Math.Abs(Math.Round(_bandwidth.GetValueOrDefault(), 3) - Math.Round(other._bandwidth.GetValueOrDefault(), 3)) &&
                    0.002 >= Math.Abs(Math.Round(_droppedFrames.GetValueOrDefault(), 3) - Math.Round(other._droppedFrames.GetValueOrDefault(), 3));

            return result;
        }

        /// <summary>
        /// Fills the record from the defaults above and the caller's parameter dictionary after the
        /// base fields. The drawn error code shapes the result: a DNS error keeps only the DNS
        /// time, and any other non-None code skips play time. The drawn streaming version gates the
        /// same blocks as the binary format. Fields that no branch assigns keep their earlier
        /// values.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // Drawn first because every version gate further down reads _versionStreaming.
            VersionStreaming = RandomizeUtility.RandomByte(parameters, RandomizeVersionStreaming);

            // Drawn before any field so that it can decide which fields get values. It is stored
            // on the base ErrorCode only at the end.
            var errorCode = (AvailableStreamingErrorCode)RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);

            // DNS time is set for every error code, including DNS errors, so a failed lookup still
            // has a timing.
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);

            if (!StreamingData.IsErrorDns(errorCode))
            {
                _countFilmStripImages = RandomizeUtility.RandomByte(parameters, RandomizeCountFilmStripImages);

                /// time
                _streamingWaitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeStreamingWaitTimeMSec);

                /// counter
                _bufferingCounter = RandomizeUtility.RandomByte(parameters, RandomizeBufferingCounter);

                /// time
                _bufferingInitialTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeBufferingInitialTimeMSec);
                _bufferingTotalTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeBufferingTotalTimeMSec);

                // Play time is drawn only for a successful run. After any error it keeps its
                // previous value.
                if (errorCode == AvailableStreamingErrorCode.None)
                {
                    _streamingPlayTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeStreamingPlayTimeMSec);
                }

                if (_versionStreaming > 1)
                {
                    _hasHttpTimings = RandomizeUtility.RandomBoolean(parameters, RandomizeHasHttpTimings);

                    if (_hasHttpTimings)
                    {
                        /// http timings
                        _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
                        // SSL time is drawn only when the IsSsl draw comes up true. Otherwise
                        // _sslTimeMSec keeps its previous value.
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeIsSsl))
                        {
                            _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                        }
                        _sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
                        _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
                        _receiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeReceiveTimeMSec);

                        /// counter
                        if (_versionStreaming > 2)
                        {
                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasContentBytes))
                            {
                                // Set through the property, so a drawn value of zero or below is
                                // stored as null.
                                ContentBytes = RandomizeUtility.RandomInt(parameters, RandomizeContentBytes);
                            }

                            /// time
                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRedirectTime))
                            {
                                _redirectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeRedirectTimeMSec);
                            }
                        }
                    }

                    // Bandwidth and dropped frames are drawn together or not at all.
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasProgressDetails))
                    {
                        _bandwidth = RandomizeUtility.RandomFloat(parameters, RandomizeBandwidth);
                        // A zero draw becomes null, so it is omitted from JSON, XML and the macro
                        // output rather than shown as 0.
                        if (_bandwidth == 0.0f)
                        {
                            _bandwidth = null;
                        }
                        _droppedFrames = RandomizeUtility.RandomFloat(parameters, RandomizeDroppedFrames);
                        if (_droppedFrames == 0.0f)
                        {
                            _droppedFrames = null;
                        }
                    }
                }
            }

            // The drawn code reaches the base ErrorCode only when the base Version is above 1,
            // although it has already shaped the fields above for every version.
            if (Version > 1)
            {
                ErrorCode = (int)errorCode;
            }
        }

        /// <summary>
        /// Resets every field of this class after the base. It leaves _versionStreaming as it is,
        /// so a cleared instance keeps writing with its last version.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            _bandwidth = null;
            _bufferingCounter = 0;
            _bufferingInitialTimeMSec = null;
            _bufferingTotalTimeMSec = null;
            _connectTimeMSec = null;
            _contentBytes = null;
            _countFilmStripImages = 0;
            _dnsTimeMSec = null;
            _droppedFrames = null;
            _hasHttpTimings = false;
            _receiveTimeMSec = null;
            _redirectTimeMSec = null;
            _sendTimeMSec = null;
            _sslTimeMSec = null;
            _streamingPlayTimeMSec = null;
            _streamingWaitTimeMSec = null;
            _waitTimeMSec = null;
        }

        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            // Data of another results type is ignored entirely, including the base update, so
            // nothing on the record changes.
            if (data is not SyntheticNodeStreamingTestResultsData results)
            {
                return;
            }

            base.Update(data, useTransactionValue);

            // Copied without a check, so a count of zero in the results overwrites an earlier
            // count.
            _countFilmStripImages = results.CountFilmStripImages;

            // Only ever sets the flag to true. A results object without a final image leaves an
            // earlier true in place.
            if (results.HasFinalImage)
            {
                HasCapturedImageFinal = true;
            }

            var progress = results.Streaming;
            // A zero raw DNS time leaves the field unchanged. Otherwise the normalized value from
            // the results is stored, not the raw one.
            if (0 != progress.DnsTimeMSec)
            {
                _dnsTimeMSec = progress.DnsTimeMSecNormalized;
            }

            // On a DNS failure, only the DNS time, the film-strip count and the final-image flag
            // are taken from these results.
            if (!progress.HasDnsFailure)
            {
                _streamingWaitTimeMSec = progress.StreamingWaitTimeMSecNormalized;

                _bufferingCounter = progress.BufferingCounter;
                _bufferingInitialTimeMSec = progress.BufferingInitialTimeMSecNormalized;
                _bufferingTotalTimeMSec = progress.BufferingTotalTimeMSecNormalized;

                if (0 != progress.StreamingPlayTimeMSec)
                {
                    _streamingPlayTimeMSec = progress.StreamingPlayTimeMSecNormalized;
                }

                // The presence of an HTTP timings object turns the flag on. The flag is never
                // turned off here.
                var http = progress.HttpTimings;
                if (http is not null)
                {
                    _hasHttpTimings = true;

                    if (0 != http.ConnectTimeMSec)
                    {
                        _connectTimeMSec = http.ConnectTimeMSecNormalized;
                    }

                    // SSL is checked for null rather than zero, so a zero SSL time is still
                    // copied, while the other timings skip a raw zero.
                    if (http.SslTimeMSec != null)
                    {
                        _sslTimeMSec = http.SslTimeMSecNormalized;
                    }

                    if (0 != http.SendTimeMSec)
                    {
                        _sendTimeMSec = http.SendTimeMSecNormalized;
                    }

                    if (0 != http.WaitTimeMSec)
                    {
                        _waitTimeMSec = http.WaitTimeMSecNormalized;
                    }

                    if (0 != http.ReceiveTimeMSec)
                    {
                        _receiveTimeMSec = http.ReceiveTimeMSecNormalized;
                    }

                    if (0 != http.ContentBytes)
                    {
                        // Raw content bytes are stored directly, not normalized and not through
                        // the ContentBytes property filter.
                        _contentBytes = http.ContentBytes;
                    }

                    if (0 != http.RedirectTimeMSec)
                    {
                        _redirectTimeMSec = http.RedirectTimeMSecNormalized;
                    }
                }

                // Bandwidth and dropped frames are taken only when the results report at least one
                // progress detail.
                if (0 < progress.CountProgressDetails)
                {
                    _bandwidth = progress.Bandwidth;
                    _droppedFrames = progress.DroppedFrames;
                }
            }
        }

        /// <summary>
        /// Maps each metric kind to a field or a derived value, and returns null when that value is
        /// absent. Unknown kinds go to the base. The counters always yield a number. Example: zero
        /// film-strip images gives 0 for CounterFilmstripImages and 0 for
        /// LoadWithFilmstripImagesCount, while 3 images gives 3 and 1.
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result = null;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.ConnectTimingMSec:
                    result = _connectTimeMSec is null ? null : _connectTimeMSec.Value;
                    break;
                case AvailablePartitionTestReportMetricType.DnsTimingMSec:
                    result = _dnsTimeMSec is null ? null : _dnsTimeMSec.Value;
                    break;
                case AvailablePartitionTestReportMetricType.CounterFilmstripImages:
                    result = _countFilmStripImages;
                    break;
                case AvailablePartitionTestReportMetricType.LoadWithFilmstripImagesCount:
                    result = 0 < _countFilmStripImages ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.CountCapturedImageFinal:
                    result = HasCapturedImageFinal ? 1 : 0;
                    break;
                // LoadTimingMSec reports the receive time alone. The summed load time is reported
                // under TotalLoadTimePageMSec further down.
                case AvailablePartitionTestReportMetricType.LoadTimingMSec:
                    result = _receiveTimeMSec is null ? null : _receiveTimeMSec.Value;
                    break;
                case AvailablePartitionTestReportMetricType.RedirectTimingMSec:
                    result = _redirectTimeMSec is null ? null : _redirectTimeMSec.Value;
                    break;
                case AvailablePartitionTestReportMetricType.SizeDownloaded:
                    result = _contentBytes is null ? null : _contentBytes.Value;
                    break;
                case AvailablePartitionTestReportMetricType.SendTimingMSec:
                    result = _sendTimeMSec is null ? null : _sendTimeMSec.Value;
                    break;
                // The derived sums return null without HTTP timings, so these metrics are null
                // even when individual timing fields hold values.
                case AvailablePartitionTestReportMetricType.ServerResponseTime:
                    {
                        var time = ServerResponseTimeMSec;
                        result = time is null ? null : time.Value;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.SslNegotiationTimeMSec:
                    result = _sslTimeMSec is null ? null : _sslTimeMSec.Value;
                    break;
                case AvailablePartitionTestReportMetricType.StreamingCounterBandwidthKbps:
                    result = _bandwidth is null ? null : _bandwidth.Value;
                    break;
                case AvailablePartitionTestReportMetricType.StreamingCounterBufferingCount:
                    result = _bufferingCounter;
                    break;
                case AvailablePartitionTestReportMetricType.StreamingTimingBufferingInitialMSec:
                    result = _bufferingInitialTimeMSec is null ? null : _bufferingInitialTimeMSec.Value;
                    break;
                case AvailablePartitionTestReportMetricType.StreamingTimingBufferingTotalMSec:
                    result = _bufferingTotalTimeMSec is null ? null : _bufferingTotalTimeMSec.Value;
                    break;
                case AvailablePartitionTestReportMetricType.StreamingCounterDroppedFramesPercent:
                    result = _droppedFrames is null ? null : _droppedFrames.Value;
                    break;
                case AvailablePartitionTestReportMetricType.StreamingTimingPlayMSec:
                    result = _streamingPlayTimeMSec is null ? null : _streamingPlayTimeMSec.Value;
                    break;
                case AvailablePartitionTestReportMetricType.StreamingTimingWaitMSec:
                    result = _streamingWaitTimeMSec is null ? null : _streamingWaitTimeMSec.Value;
                    break;
                case AvailablePartitionTestReportMetricType.WaitTimingMSec:
                    result = _waitTimeMSec is null ? null : _waitTimeMSec.Value;
                    break;
                // Throughput is already a nullable double and is passed through unchanged.
                case AvailablePartitionTestReportMetricType.ThroughputKbps:
                    result = Throughput;
                    break;
                case AvailablePartitionTestReportMetricType.FirstByteTimingMSec:
                    {
                        var time = FirstByteTimeMSec;
                        result = time is null ? null : time.Value;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TotalLoadTimePageMSec:
                    {
                        var time = LoadTimeMSec;
                        result = time is null ? null : time.Value;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.WaitReceiveTimingMSec:
                    {
                        var time = WaitReceiveTimeMSec;
                        result = time is null ? null : time.Value;
                    }
                    break;
                default:
                    result = base.GetMetricValue(metricType, helperData);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Feeds the same values as GetMetricValue into the measurement. Nullable values go through
        /// the AggregateMeasurement helper and yes/no metrics through IncrementMeasurement. The two
        /// byte counters are aggregated directly and report true, zero included. Kinds not handled
        /// here are passed to the base.
        /// </summary>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            var result = false;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.ConnectTimingMSec:
                    result = AggregateMeasurement(measurement, _connectTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.DnsTimingMSec:
                    result = AggregateMeasurement(measurement, _dnsTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.CounterFilmstripImages:
                    measurement.Aggregate(_countFilmStripImages);
                    result = true;
                    break;
                case AvailablePartitionTestReportMetricType.LoadWithFilmstripImagesCount:
                    // The film-strip images count as a yes/no metric, so any count above zero
                    // increments once whatever its size.
                    result = IncrementMeasurement(measurement, 0 < _countFilmStripImages);
                    break;
                case AvailablePartitionTestReportMetricType.CountCapturedImageFinal:
                    result = IncrementMeasurement(measurement, HasCapturedImageFinal);
                    break;
                case AvailablePartitionTestReportMetricType.LoadTimingMSec:
                    result = AggregateMeasurement(measurement, _receiveTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RedirectTimingMSec:
                    result = AggregateMeasurement(measurement, _redirectTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.SizeDownloaded:
                    result = AggregateMeasurement(measurement, _contentBytes);
                    break;
                case AvailablePartitionTestReportMetricType.SendTimingMSec:
                    result = AggregateMeasurement(measurement, _sendTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.ServerResponseTime:
                    result = AggregateMeasurement(measurement, ServerResponseTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.SslNegotiationTimeMSec:
                    result = AggregateMeasurement(measurement, _sslTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.StreamingCounterBandwidthKbps:
                    result = AggregateMeasurement(measurement, _bandwidth);
                    break;
                case AvailablePartitionTestReportMetricType.StreamingCounterBufferingCount:
                    // Aggregated even at zero, so records without buffering still pull the
                    // aggregate toward zero.
                    measurement.Aggregate(_bufferingCounter);
                    result = true;
                    break;
                case AvailablePartitionTestReportMetricType.StreamingTimingBufferingInitialMSec:
                    result = AggregateMeasurement(measurement, _bufferingInitialTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.StreamingTimingBufferingTotalMSec:
                    result = AggregateMeasurement(measurement, _bufferingTotalTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.StreamingCounterDroppedFramesPercent:
                    result = AggregateMeasurement(measurement, _droppedFrames);
                    break;
                case AvailablePartitionTestReportMetricType.StreamingTimingPlayMSec:
                    result = AggregateMeasurement(measurement, _streamingPlayTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.StreamingTimingWaitMSec:
                    result = AggregateMeasurement(measurement, _streamingWaitTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.WaitTimingMSec:
                    result = AggregateMeasurement(measurement, _waitTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.ThroughputKbps:
                    result = AggregateMeasurement(measurement, Throughput);
                    break;
                case AvailablePartitionTestReportMetricType.FirstByteTimingMSec:
                    result = AggregateMeasurement(measurement, FirstByteTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.TotalLoadTimePageMSec:
                    result = AggregateMeasurement(measurement, LoadTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.WaitReceiveTimingMSec:
                    result = AggregateMeasurement(measurement, WaitReceiveTimeMSec);
                    break;
                default:
                    result = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }

            return result;
        }

        public override bool HandleMacros(string keyword, string[] parameters, out string? result)
        {
            // Starts as null so that an unknown keyword the base also rejects makes the method
            // return false.
            result = null;

            // Lowercasing makes the keywords case-insensitive. The base implementation receives
            // the lowered keyword as well.
            keyword = keyword.ToLowerInvariant();

            switch (keyword)
            {
                // Known keywords with a missing value return an empty string rather than null, so
                // the method still reports them as handled. These ToString calls use the current
                // culture, unlike the invariant "n0" formatting in the monitor row.
                case "timingconnect": result = _connectTimeMSec is null ? string.Empty : _connectTimeMSec.Value.ToString(); break;
                case "timingdns": result = _dnsTimeMSec is null ? string.Empty : _dnsTimeMSec.Value.ToString(); break;
                case "counterfilmstripimages": result = _countFilmStripImages.ToString(); break;
                case "timingload": result = _receiveTimeMSec is null ? string.Empty : _receiveTimeMSec.Value.ToString(); break;
                case "timingplay": result = _streamingPlayTimeMSec is null ? string.Empty : _streamingPlayTimeMSec.Value.ToString(); break;
                case "timingredirect": result = _redirectTimeMSec is null ? string.Empty : _redirectTimeMSec.Value.ToString(); break;
                case "bytecontent": result = _contentBytes is null ? string.Empty : _contentBytes.Value.ToString(); break;
                case "timingsend": result = _sendTimeMSec is null ? string.Empty : _sendTimeMSec.Value.ToString(); break;
                case "timingssl": result = _sslTimeMSec is null ? string.Empty : _sslTimeMSec.Value.ToString(); break;
                // The keyword is matched exactly as spelled here. Bandwidth is a float, so its
                // text uses the current culture's decimal separator.
                case "counterbandwith": result = _bandwidth is null ? string.Empty : _bandwidth.Value.ToString(); break;
                case "counterbuffering": result = _bufferingCounter.ToString(); break;
                case "counterdroppedframes": result = _droppedFrames is null ? string.Empty : _droppedFrames.Value.ToString(); break;
                case "timingbufferinginit": result = _bufferingInitialTimeMSec is null ? string.Empty : _bufferingInitialTimeMSec.Value.ToString(); break;
                case "timingbufferingtotal": result = _bufferingTotalTimeMSec is null ? string.Empty : _bufferingTotalTimeMSec.Value.ToString(); break;
                case "timingstreamingwait": result = _streamingWaitTimeMSec is null ? string.Empty : _streamingWaitTimeMSec.Value.ToString(); break;
                case "timingwait": result = _waitTimeMSec is null ? string.Empty : _waitTimeMSec.Value.ToString(); break;
                default:
                    // The base writes its answer into result, which the return line then tests.
                    base.HandleMacros(keyword, parameters, out result); break;
            }

            // True exactly when some branch produced a string, the empty string included.
            return result is not null;
        }

        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            // Header cells are appended after the base header. Their order must match the cells in
            // GetMonitorContentAdditional one for one.
            var writer = new HtmlWriter();

            writer.Append(base.GetMonitorHeaderAdditional(format));

            // 14 header cells, in the same order as the 14 data cells, from DNS time through
            // redirect time. HTTP-only columns are always present, so records without HTTP timings
            // show blank cells there.
            _ = writer.Th("DNS<br/>Time")
            .Th("Streaming<br/>Wait<br/>Time")
            .Th("Buffering<br/>Counter")
            .Th("Buffering<br/>Initial<br/>Time")
            .Th("Buffering<br/>Total<br/>Time")
            .Th("Streaming<br/>Play<br/>Time")
            .Th("Count<br/>Film-Strip<br/>Images")
            .Th("Connect<br/>Time")
            .Th("Ssl<br/>Time")
            .Th("Send<br/>Time")
            .Th("Wait<br/>Time")
            .Th("Receive<br/>Time")
            .Th("Content<br/>Bytes")
            .Th("Redirect<br/>Time");

            return writer.ToString();
        }

        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            // The data cells follow the base row content in the same order as the headers above.
            var writer = new HtmlWriter();

            // Numbers use "n0" with the invariant culture, so 12345 renders as 12,345. A null
            // value or a zero counter renders as &nbsp;, which keeps the cell in place so the
            // columns stay aligned with the header.
            _ = writer.Append(base.GetMonitorContentAdditional(format))
            .Td(_dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_streamingWaitTimeMSec.HasValue ? _streamingWaitTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(0 < _bufferingCounter ? _bufferingCounter.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_bufferingInitialTimeMSec.HasValue ? _bufferingInitialTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_bufferingTotalTimeMSec.HasValue ? _bufferingTotalTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_streamingPlayTimeMSec.HasValue ? _streamingPlayTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(0 < _countFilmStripImages ? _countFilmStripImages.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_connectTimeMSec.HasValue ? _connectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_sslTimeMSec.HasValue ? _sslTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_sendTimeMSec.HasValue ? _sendTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_waitTimeMSec.HasValue ? _waitTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_receiveTimeMSec.HasValue ? _receiveTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_contentBytes.HasValue ? _contentBytes.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_redirectTimeMSec.HasValue ? _redirectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");

            return writer.ToString();
        }
    }
}
