/*
 * Holds one streaming-media probe result: the resolved address, the stream URL, a single error
 * code, DNS, wait, buffering and play timings, optional HTTP timings, a list of progress samples
 * and an optional HAR request and response. It round-trips through three encodings: a versioned
 * binary record (Write/Read with BinaryWriter/BinaryReader), a positional JSON array
 * (Write/ReadArray) and a sparse keyed JSON dictionary (WriteDictionary/ReadDictionary). Version
 * decides which trailing fields appear in the binary and array forms, and only the dictionary form
 * carries metadata and HAR data. Derived properties normalize raw milliseconds through
 * BaseWaterfallMetric and add them into startup, play-experience and span totals. Bandwidth and
 * DroppedFrames are cached averages over the progress list. Randomize builds test instances in
 * stages, and a failure code stops the later stages from being filled.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Text;
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.Har;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using Diagnostics = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableStreamingErrorCode;

    [DataContract]
    [Serializable]
    public class StreamingData : BaseVersionedData, ICloneable, IDiagnosticData, IEquatable<StreamingData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
    {
        /// <summary>
        /// Randomize parameters: each pairs one of the key constants below with default candidates
        /// or bounds, and Randomize hands it to RandomizeUtility together with the caller's
        /// parameter dictionary. The default version of 3 equals CurrentVersionValue, so by default
        /// generated instances use the newest layout, which includes HAR data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(StreamingData.RandomizeVersionKey, (byte)3);
        /// <summary>
        /// Candidate address strings; Randomize turns the chosen one into an IPAddress with
        /// IPAddress.TryParse, and only when the drawn error code is not a DNS failure.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAddress = new RandomizeParameter(StreamingData.RandomizeAddressKey, new string[]
        {
            "192.168.1.1",
            "203.0.113.56",
            "127.0.0.1"
        });

        /// <summary>
        /// Buffering counter bounds of 1 and 10. Zero lies outside them, and a zero counter is what
        /// ReadDictionary turns into Error_BufferCount when the dictionary has no error key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBufferingCounter = new RandomizeParameter(StreamingData.RandomizeBufferingCounterKey, (byte)1, 10);

        /// <summary>
        /// Initial buffering bounds. Randomize fills the counter, the total buffering time and the
        /// play stage only when this draw is nonzero.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBufferingInitialTimeMSec = new RandomizeParameter(StreamingData.RandomizeBufferingInitialTimeMSecKey, 1, 3000);

        /// <summary>
        /// Total buffering bounds start where the initial buffering bounds end, so a generated
        /// total is not below the generated initial time.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBufferingTotalTimeMSec = new RandomizeParameter(StreamingData.RandomizeBufferingTotalTimeMSecKey, 3000, 10000);

        /// <summary>
        /// Number of progress entries to generate. It is drawn only after the HasProgressDetails
        /// coin flip succeeds and the version is above 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountProgressDetails = new RandomizeParameter(StreamingData.RandomizeCountProgressDetailsKey, 1, 30);

        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(StreamingData.RandomizeDnsTimeMSecKey, 1, 1000);

        /// <summary>
        /// Error code candidates; the drawn value is cast to a byte and then to
        /// AvailableStreamingErrorCode. Zero appears four times among the twelve entries.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(StreamingData.RandomizeErrorCodeKey, new long[]
        {
            0,
            0,
            0,
            0,
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            255
        });

        /// <summary>
        /// Flag candidates, cast to AvailableSyntheticNodeStreamingFlags through RandomByte.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter(StreamingData.RandomizeFlagsKey, new long[]
        {
            0,
            1
        });

        /// <summary>
        /// Coin flips for optional parts. Randomize consults them only for versions above 1, and
        /// the HAR flip only for versions above 2.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasHttpTimings = new BooleanRandomizeParameter(StreamingData.RandomizeHasHttpTimingsKey);

        private static readonly RandomizeParameter RandomizeHasHarData = new BooleanRandomizeParameter(StreamingData.RandomizeHasHarDataKey);

        private static readonly RandomizeParameter RandomizeHasProgressDetails = new BooleanRandomizeParameter(StreamingData.RandomizeHasProgressDetailsKey);

        /// <summary>
        /// Metadata is a random-case English string of 32 to 64 characters, drawn only when a
        /// positive play time was generated.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMetaData = new EnglishStringRandomizeParameter(StreamingData.RandomizeMetaDataKey, RandomizeStringCase.AnyRandom, 32, 64);

        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(StreamingData.RandomizeNameKey, RandomizeStringCase.AnyRandom, 5, 12);

        /// <summary>
        /// Play-time bounds. Because the lower bound is positive, a generated play stage normally
        /// also gets metadata.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStreamingPlayTimeMSec = new RandomizeParameter(StreamingData.RandomizeStreamingPlayTimeMSecKey, 5000, 60000);

        private static readonly RandomizeParameter RandomizeStreamingWaitTimeMSec = new RandomizeParameter(StreamingData.RandomizeStreamingWaitTimeMSecKey, 1, 1000);

        /// <summary>
        /// Returned by CurrentVersion and passed to RandomizeUtility.GetVersionParameters as the
        /// newest known version.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        /// <summary>
        /// Keys into the parameter dictionary given to Randomize and GetVersionParameters.
        /// RandomizeNameKey is also the identifier that the Name setter passes to
        /// ConfigParameter.SetMember.
        /// </summary>
        public const string RandomizeVersionKey = "StreamingData.Version";
        public const string RandomizeAddressKey = "StreamingData.Address";
        public const string RandomizeBufferingCounterKey = "StreamingData.BufferingCounter";
        public const string RandomizeBufferingInitialTimeMSecKey = "StreamingData.BufferingInitialTimeMSec";
        public const string RandomizeBufferingTotalTimeMSecKey = "StreamingData.BufferingTotalTimeMSec";
        public const string RandomizeCountProgressDetailsKey = "StreamingData.CountProgressDetails";
        public const string RandomizeDnsTimeMSecKey = "StreamingData.DnsTimeMSec";
        public const string RandomizeErrorCodeKey = "StreamingData.ErrorMessage";
        public const string RandomizeFlagsKey = "StreamingData.Flags";
        public const string RandomizeHasHarDataKey = "StreamingData.HasHarData";
        public const string RandomizeHasHttpTimingsKey = "StreamingData.HasHttpTimings";
        public const string RandomizeHasProgressDetailsKey = "StreamingData.HasProgressDetails";
        public const string RandomizeMetaDataKey = "StreamingData.MetaData";
        public const string RandomizeNameKey = "StreamingData.Name";
        public const string RandomizeStreamingPlayTimeMSecKey = "StreamingData.StreamingPlayTimeMSec";
        public const string RandomizeStreamingWaitTimeMSecKey = "StreamingData.StreamingWaitTimeMSec";

        /// <summary>
        /// Entry counts for the positional JSON array. Version 1 has eleven entries (version,
        /// address, name, error, DNS, wait, buffer counter, initial buffer, total buffer, play,
        /// flags), and version 2 appends HTTP timings and progress details.
        /// </summary>
        private const int JsonSizeV1 = 11;
        private const int JsonSizeV2 = 13;
        private const int JsonSizeV3 = 13;  // Same as 2

        private const int MaxProgressDetails = 255;

        /// <summary>
        /// Error strings used only by the dictionary form. WriteDictionary maps codes to these
        /// strings and ReadDictionary maps them back. ReadDictionary has no case for
        /// ErrorMessageOther, so that string reaches its default branch and becomes Error_Other.
        /// </summary>
        private const string ErrorMessageDns = "dns";
        private const string ErrorMessageOther = "other";
        private const string ErrorMessageConnect = "server not found";
        private const string ErrorMessageFile = "video not found";
        private const string ErrorMessageInit = "init";
        private const string ErrorMessageTimeout = "timeout";
        private const string ErrorMessageLoading = "error loading stream";

        /// <summary>
        /// ReadDictionary compares this case-insensitively against the start of the "code" value in
        /// a dictionary-shaped meta entry.
        /// </summary>
        private const string MetaCodeNetConnection = "netconnection";

        /// <summary>
        /// Keys of the dictionary form. The nested HTTP-timings, progress and HAR entries use
        /// string literals in WriteDictionary and ReadDictionary instead.
        /// </summary>
        private const string JsonKeyAddress = "addr";
        private const string JsonKeyBufferCounter = "buffer_count";
        private const string JsonKeyBufferTimeInitial = "buffer_time_init";
        private const string JsonKeyBufferTimeTotal = "buffer_time_total";
        private const string JsonKeyDnsTime = "dns_time";
        private const string JsonKeyError = "error";
        private const string JsonKeyFlags = "flags";
        private const string JsonKeyMeta = "meta";
        private const string JsonKeyName = "name";
        private const string JsonKeyPlayTime = "play_time";
        private const string JsonKeyWaitTime = "wait_time";

        private const string JsonSubKeyMetaCode = "code";

        /// <summary>
        /// The one error code from which HasError and all the Has...Failure properties are derived.
        /// </summary>
        private AvailableStreamingErrorCode _errorCode;
        private AvailableSyntheticNodeStreamingFlags _flags;
        private byte _bufferingCounter;
        /// <summary>
        /// The HAR request and response exist only in the dictionary form; Write, Read and the JSON
        /// array methods neither write nor read them.
        /// </summary>
        private HarRequest _harRequest;
        private HarResponse _harResponse;
        private int _dnsTimeMSec;
        private int _bufferingInitialTimeMSec;
        private int _streamingPlayTimeMSec;
        private int _bufferingTotalTimeMSec;
        private int _streamingWaitTimeMSec;
        private IPAddress _address;
        private string _name;
        private StreamingDataHttpTimings _httpTimings;
        /// <summary>
        /// May be null; CountProgressDetails reports 0 for null, and the copy paths treat an empty
        /// list like null.
        /// </summary>
        private List<StreamingDataProgressDetails> _listProgressDetails;
        /// <summary>
        /// Set to true by ReadDictionary and to false by Read(BinaryReader) and ReadArray. Equals
        /// compares the HAR objects only when it is true. The copy constructor does not assign it,
        /// so a copy starts with false.
        /// </summary>
        private bool _isJsonDictionaryData;

        /// <summary>
        /// Cached averages for Bandwidth and DroppedFrames. _countProgressDetails is the list count
        /// seen at the last recompute and starts at 0, so while the list is null or empty the cache
        /// counts as current and both averages stay null.
        /// </summary>
        private float? _bandwidth;
        private float? _droppedFrames;
        private int _countProgressDetails;

        /// <summary>
        /// Set only by ReadDictionary; Clear leaves it as it is.
        /// </summary>
        private JsonObject _jsonReader;       // Pointer only, don't copy in copy constructor.

        private string _metaData;

        /// <summary>
        /// Absolute Uri parsed from _name on the first Host read that finds it null.
        /// </summary>
        private Uri _uriName;


        /*
         * StreamingData class members.
         */

        [DataMember]
        public IPAddress Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
            }
        }

        [DataMember]
        public byte[] AddressBytes
        {
            // We allow a setter to deserialize an IP address (as byte array).
            get
            {
                // Yields null when Address is null. The empty setter discards any assigned bytes,
                // so Address is left unchanged.
                return this.Address?.GetAddressBytes();
            }
            set
            {
                // Intentionally left blank: Deserialization pass through.
            }
        }

        [DataMember]
        public float? Bandwidth
        {
            get
            {
                // Recomputes only when the list count differs from the count recorded at the last
                // recompute. A change that keeps the count the same does not refresh the cached
                // value.
                if (_countProgressDetails != this.CountProgressDetails)
                {
                    this.UpdateProgressDetailsMembers();
                }
                return _bandwidth;
            }
            set
            {
                // Intentionally left blank: Deserialization pass through, recalculated on the fly.
            }
        }

        public int BlockedTimeMSec
        {
            get
            {
                // Zero when no HTTP timings are attached; the other pass-through timing properties
                // below follow the same rule.
                return null != _httpTimings ? _httpTimings.BlockedTimeMSec : 0;
            }
        }

        public int BlockedTimeMSecNormalized
        {
            get
            {
                // Each ...Normalized property passes its raw value through
                // BaseWaterfallMetric.GetNormalizedMSec, which the summed totals further down rely
                // on.
                return BaseWaterfallMetric.GetNormalizedMSec(this.BlockedTimeMSec);
            }
        }

        [DataMember]
        public byte BufferingCounter
        {
            get
            {
                return _bufferingCounter;
            }
            set
            {
                _bufferingCounter = value;
            }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702")]
        public int BufferingInitialTimeMSec
        {
            get
            {
                return _bufferingInitialTimeMSec;
            }
            set
            {
                _bufferingInitialTimeMSec = value;
            }
        }

        public int BufferingInitialTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_bufferingInitialTimeMSec);
            }
        }

        public double BufferingPercentage
        {
            get
            {
                // Share of buffering in buffering plus play: a total buffering time of 2000 with a
                // play time of 8000 gives GetPercentage(2000, 10000).
                return MathUtility.GetPercentage(_bufferingTotalTimeMSec, _bufferingTotalTimeMSec + _streamingPlayTimeMSec);
            }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702")]
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public int BufferingTotalTimeMSec
        {
            get
            {
                return _bufferingTotalTimeMSec;
            }
            set
            {
                _bufferingTotalTimeMSec = value;
            }
        }

        public int BufferingTotalTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_bufferingTotalTimeMSec);
            }
        }

        public int ConnectTimeMSec
        {
            get
            {
                return null != _httpTimings ? _httpTimings.ConnectTimeMSec : 0;
            }
        }

        public int ConnectTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(this.ConnectTimeMSec);
            }
        }

        public int CountProgressDetails
        {
            get
            {
                // Null and empty lists both count as 0, which the cache check, the copy
                // constructor and the writers all depend on.
                return (null != _listProgressDetails) ? _listProgressDetails.Count : 0;
            }
        }

        [DataMember]
        public int DnsTimeMSec
        {
            get
            {
                return _dnsTimeMSec;
            }
            set
            {
                _dnsTimeMSec = value;
            }
        }

        public int DnsTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_dnsTimeMSec);
            }
        }

        [DataMember]
        public float? DroppedFrames
        {
            get
            {
                // Uses the same count-based refresh as Bandwidth; either getter refreshes both
                // cached values.
                if (_countProgressDetails != this.CountProgressDetails)
                {
                    this.UpdateProgressDetailsMembers();
                }
                return _droppedFrames;
            }
            set
            {
                // Intentionally left blank: Deserialization pass through, recalculated on the fly.
            }
        }

        [DataMember]
        public AvailableStreamingErrorCode ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                _errorCode = value;
            }
        }

        [DataMember]
        public AvailableSyntheticNodeStreamingFlags Flags
        {
            get
            {
                return _flags;
            }
            set
            {
                _flags = value;
            }
        }

        public int FirstByteTimeMSec
        {
            get
            {
                // Combines DNS time with the HTTP time to first byte, which excludes DNS, through
                // GetDenormalizedSumMSec. Without HTTP timings the result is 0 even when DNS time
                // is set.
                return null != _httpTimings ? BaseWaterfallMetric.GetDenormalizedSumMSec(_dnsTimeMSec, _httpTimings.FirstByteTimeExcludingDnsMSec) : 0;
            }
        }

        public int FirstByteTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(this.FirstByteTimeMSec);
            }
        }

        [IgnoreDataMember]
        public HarRequest HttpHarRequest
        {
            get
            {
                return _harRequest;
            }
            set
            {
                _harRequest = value;
            }
        }

        [IgnoreDataMember]
        public HarResponse HttpHarResponse
        {
            get
            {
                return _harResponse;
            }
            set
            {
                _harResponse = value;
            }
        }

        public bool HasBufferingFailure
        {
            get
            {
                // Each Has...Failure property tests _errorCode through the matching static
                // IsError... method.
                return StreamingData.IsErrorBuffering(_errorCode);
            }
        }

        public bool HasDnsFailure
        {
            get
            {
                return StreamingData.IsErrorDns(_errorCode);
            }
        }

        public bool HasConnectionFailure
        {
            get
            {
                return StreamingData.IsErrorConnection(_errorCode);
            }
        }

        public bool HasFileFailure
        {
            get
            {
                return StreamingData.IsErrorFile(_errorCode);
            }
        }

        public bool HasHttpTimings
        {
            get
            {
                return null != _httpTimings;
            }
        }

        public bool HasInitFailure
        {
            get
            {
                return StreamingData.IsErrorInit(_errorCode);
            }
        }

        public bool HasLoadingFailure
        {
            get
            {
                return StreamingData.IsErrorLoading(_errorCode);
            }
        }

        public bool HasPageContentFailure
        {
            get
            {
                // True for Error_PageContent and also for Error_StreamingTimeout, whereas
                // HasTimeoutFailure only matches Error_TotalTimeTimeout.
                return StreamingData.IsErrorPageContent(_errorCode);
            }
        }

        public bool HasPlayFailure
        {
            get
            {
                return StreamingData.IsErrorPlay(_errorCode);
            }
        }

        public bool HasOtherFailure
        {
            get
            {
                return StreamingData.IsErrorOther(_errorCode);
            }
        }

        public bool HasTimeoutFailure
        {
            get
            {
                return StreamingData.IsErrorTimeout(_errorCode);
            }
        }

        public string Host
        {
            //  Fetch host name portion of URI, so we can group by host name.
            get
            {
                if (null == _uriName && !string.IsNullOrEmpty(_name))
                {
                    Uri.TryCreate(_name, UriKind.Absolute, out _uriName);
                }
                return null != _uriName ? _uriName.Host : null;
            }
        }

        [DataMember]
        public StreamingDataHttpTimings HttpTimings
        {
            set
            {
                _httpTimings = value;
            }
            get
            {
                return _httpTimings;
            }
        }

        public JsonObject JsonReader
        {
            get
            {
                return _jsonReader;
            }
        }

        [DataMember]
        public List<StreamingDataProgressDetails> ListProgressDetails
        {
            get
            {
                return _listProgressDetails;
            }
            set
            {
                _listProgressDetails = value;
            }
        }

        public int LoadTimeMSec
        {
            get
            {
                // DNS time combined with the server response time; 0 when HTTP timings are absent.
                return null != _httpTimings ? BaseWaterfallMetric.GetDenormalizedSumMSec(_dnsTimeMSec, _httpTimings.ServerResponseTimeMSec) : 0;
            }
        }

        public int LoadTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(this.LoadTimeMSec);
            }
        }

        public string MetaData
        {
            get
            {
                return _metaData;
            }
            set
            {
                _metaData = value;
            }
        }

        [DataMember]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Passes the value through ConfigParameter.SetMember with 1024 and
                // RandomizeNameKey. The URL constructor, ReadArray, ReadDictionary and Randomize
                // use this setter, while Read(BinaryReader) and the copy constructor assign _name
                // directly.
                ConfigParameter.SetMember(ref _name, value, 1024, StreamingData.RandomizeNameKey, ConfigParameter.SetMemberOptions.None);
            }
        }

        public int PlayExperienceTimeMSec
        {
            get
            {
                // Wait plus total buffering plus play, each normalized. With 200, 3000 and 20000
                // and no change from normalization, the result is 23200.
                return this.StreamingWaitTimeMSecNormalized + this.BufferingTotalTimeMSecNormalized + this.StreamingPlayTimeMSecNormalized;
            }
        }

        public int ReceiveTimeMSec
        {
            get
            {
                return null != _httpTimings ? _httpTimings.ReceiveTimeMSec : 0;
            }
        }

        public int ReceiveTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(this.ReceiveTimeMSec);
            }
        }

        public int SendTimeMSec
        {
            get
            {
                return null != _httpTimings ? _httpTimings.SendTimeMSec : 0;
            }
        }

        public int SendTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(this.SendTimeMSec);
            }
        }

        public int ServerResponseTimeMSec
        {
            get
            {
                return null != _httpTimings ? _httpTimings.ServerResponseTimeMSec : 0;
            }
        }

        public int ServerResponseTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(this.ServerResponseTimeMSec);
            }
        }

        public int SpanMSec
        {
            get
            {
                // DNS time plus PlayExperienceTimeMSec. The empty setter means assigned values are
                // dropped.
                return this.DnsTimeMSecNormalized + this.PlayExperienceTimeMSec;

            }
            set
            {
                // Intentionally left blank: Deserialization pass through, calculated on the fly.
            }
        }

        public int SslTimeMSec
        {
            get
            {
                // Zero both when there are no HTTP timings and when the timings carry no SSL
                // value.
                return null != _httpTimings ? (_httpTimings.SslTimeMSec ?? 0) : 0;
            }
        }

        public int SslTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(this.SslTimeMSec);
            }
        }

        public int StartupTimeMSec
        {
            get
            {
                // DNS plus wait plus initial buffering, each normalized. Total buffering and play
                // time are left out, so this measures only the time until playback starts.
                return this.DnsTimeMSecNormalized + this.StreamingWaitTimeMSecNormalized + this.BufferingInitialTimeMSecNormalized;
            }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702")]
        public int StreamingPlayTimeMSec
        {
            get
            {
                return _streamingPlayTimeMSec;
            }
            set
            {
                _streamingPlayTimeMSec = value;
            }
        }

        public int StreamingPlayTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_streamingPlayTimeMSec);
            }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702")]
        public int StreamingWaitTimeMSec
        {
            get
            {
                return _streamingWaitTimeMSec;
            }
            set
            {
                _streamingWaitTimeMSec = value;
            }
        }

        public int StreamingWaitTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_streamingWaitTimeMSec);
            }
        }

        public int WaitReceiveTimeMSec
        {
            get
            {
                return null != _httpTimings ? _httpTimings.WaitReceiveTimeMSec : 0;
            }
        }

        public int WaitReceiveTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(this.WaitReceiveTimeMSec);
            }
        }

        public int WaitTimeMSec
        {
            get
            {
                return null != _httpTimings ? _httpTimings.WaitTimeMSec : 0;
            }
        }

        public int WaitTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(this.WaitTimeMSec);
            }
        }


        /*
         * StreamingData base and interface proprerties and members.
         */

        public override byte CurrentVersion
        {
            get
            {
                return StreamingData.CurrentVersionValue;
            }
        }

        public bool HasError
        {
            get
            {
                // Any code other than None counts, including the buffering and play codes that
                // ReadDictionary derives from zero fields.
                return AvailableStreamingErrorCode.None != _errorCode;
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        {
            get
            {
                // Versions 0 and 1 map to the 11-entry layout and version 2 to 13. Every other
                // version, including 3, falls through to JsonSizeV3, which is also 13, because the
                // array form carries no HAR data.
                switch (this.Version)
                {
                    case 0:
                    case 1:
                        return JsonSizeV1;

                    case 2:
                        return JsonSizeV2;
                }
                return JsonSizeV3;
            }
        }


        /*
         * StreamingData construction.
         */

        public StreamingData()
        {
        }

        /// <summary>
        /// Goes through the Name setter, so the value gets the same SetMember handling as every
        /// other assignment of Name.
        /// </summary>
        public StreamingData(string url)
        {
            this.Name = url;
        }

        /// <summary>
        /// Deep-copies the address, the HTTP timings, each progress entry and both HAR objects
        /// after the base class copies its own state. The metadata string, the JSON reader
        /// reference, the dictionary-origin flag and the cached averages are not assigned here, so
        /// a copy starts with their defaults.
        /// </summary>
        public StreamingData(StreamingData copyFrom)
            : base(copyFrom)
        {
            if (null != copyFrom._address)
            {
                // Rebuilding the address from its bytes gives the copy its own IPAddress instance.
                _address = new IPAddress(copyFrom._address.GetAddressBytes());
            }
            _bufferingCounter = copyFrom._bufferingCounter;
            _errorCode = copyFrom._errorCode;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _bufferingInitialTimeMSec = copyFrom._bufferingInitialTimeMSec;
            _streamingPlayTimeMSec = copyFrom._streamingPlayTimeMSec;
            _bufferingTotalTimeMSec = copyFrom._bufferingTotalTimeMSec;
            _name = copyFrom._name;
            _streamingWaitTimeMSec = copyFrom._streamingWaitTimeMSec;
            _flags = copyFrom._flags;
            if (null != copyFrom._httpTimings)
            {
                _httpTimings = new StreamingDataHttpTimings(copyFrom._httpTimings);
            }
            // The list is copied only when it has entries, so an empty source list leaves the
            // copy's list null.
            if (0 < copyFrom.CountProgressDetails)
            {
                _listProgressDetails = new List<StreamingDataProgressDetails>(copyFrom.CountProgressDetails);
                foreach (StreamingDataProgressDetails tum in copyFrom._listProgressDetails)
                {
                    _listProgressDetails.Add(new StreamingDataProgressDetails(tum));
                }
            }
            if (null != copyFrom._harRequest)
            {
                _harRequest = new HarRequest(copyFrom._harRequest);
            }
            if (null != copyFrom._harResponse)
            {
                _harResponse = new HarResponse(copyFrom._harResponse);
            }
        }


        /*
         * StreamingData static methods.
         */

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility with this type's current version and version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, StreamingData.CurrentVersionValue, StreamingData.RandomizeVersionKey);
        }

        public static bool IsErrorDns(int errorCode)
        {
            // The int overloads cast to byte before the enum cast; in an unchecked context 256
            // becomes 0, so only the low eight bits decide the result.
            return IsErrorDns((AvailableStreamingErrorCode)(Byte)errorCode);
        }

        public static bool IsErrorDns(AvailableStreamingErrorCode errorCode)
        {
            return Diagnostics.Error_NameServer == errorCode;
        }

        public static bool IsErrorConnection(int errorCode)
        {
            return IsErrorConnection((AvailableStreamingErrorCode)(Byte)errorCode);
        }

        public static bool IsErrorConnection(AvailableStreamingErrorCode errorCode)
        {
            return Diagnostics.Error_Connection == errorCode;
        }

        public static bool IsErrorFile(int errorCode)
        {
            return IsErrorFile((AvailableStreamingErrorCode)(Byte)errorCode);
        }

        public static bool IsErrorFile(AvailableStreamingErrorCode errorCode)
        {
            return Diagnostics.Error_FileNotFound == errorCode;
        }

        public static bool IsErrorBuffering(int errorCode)
        {
            return IsErrorBuffering((AvailableStreamingErrorCode)(Byte)errorCode);
        }

        public static bool IsErrorBuffering(AvailableStreamingErrorCode errorCode)
        {
            return Diagnostics.Error_BufferCount == errorCode;
        }

        public static bool IsErrorInit(int errorCode)
        {
            return IsErrorInit((AvailableStreamingErrorCode)(Byte)errorCode);
        }

        public static bool IsErrorInit(AvailableStreamingErrorCode errorCode)
        {
            return Diagnostics.Error_Init == errorCode;
        }

        public static bool IsErrorLoading(int errorCode)
        {
            return IsErrorLoading((AvailableStreamingErrorCode)(Byte)errorCode);
        }

        public static bool IsErrorLoading(AvailableStreamingErrorCode errorCode)
        {
            return Diagnostics.Error_Loading == errorCode;
        }

        public static bool IsErrorPageContent(int errorCode)
        {
            return IsErrorPageContent((AvailableStreamingErrorCode)(Byte)errorCode);
        }

        public static bool IsErrorPageContent(AvailableStreamingErrorCode errorCode)
        {
            // Streaming timeouts are counted as page-content failures here, not as timeout
            // failures.
            return Diagnostics.Error_PageContent == errorCode || Diagnostics.Error_StreamingTimeout == errorCode;
        }

        public static bool IsErrorPlay(int errorCode)
        {
            return IsErrorPlay((AvailableStreamingErrorCode)(Byte)errorCode);
        }

        public static bool IsErrorPlay(AvailableStreamingErrorCode errorCode)
        {
            return Diagnostics.Error_PlayTime == errorCode;
        }

        public static bool IsErrorOther(int errorCode)
        {
            return IsErrorOther((AvailableStreamingErrorCode)(Byte)errorCode);
        }

        public static bool IsErrorOther(AvailableStreamingErrorCode errorCode)
        {
            return Diagnostics.Error_Other == errorCode;
        }

        public static bool IsErrorTimeout(int errorCode)
        {
            return IsErrorTimeout((AvailableStreamingErrorCode)(Byte)errorCode);
        }

        public static bool IsErrorTimeout(AvailableStreamingErrorCode errorCode)
        {
            return Diagnostics.Error_TotalTimeTimeout == errorCode;
        }


        /*
         * StreamingData overrides and interface methods.
         */

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Builds a one-line summary in which only set parts appear, and timings are formatted
            // by BaseWaterfallMetric.GetTimingString.
            builder.AppendFormat(CultureInfo.InvariantCulture, "name=\"{0}\"", _name);
            if (this.HasError)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", error={0}", _errorCode);
            }
            if (0 != _dnsTimeMSec)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", dns={0}", BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, true));
            }
            // The buffering and play parts are nested under a nonzero wait time. With wait 0 and
            // play 9000, the play time is not printed.
            if (0 != _streamingWaitTimeMSec)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", wait={0}", BaseWaterfallMetric.GetTimingString(_streamingWaitTimeMSec, true));
                if (0 != _bufferingInitialTimeMSec)
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, ", buf_count={0}, buf_init={1}, buf_total={2}", _bufferingCounter, BaseWaterfallMetric.GetTimingString(_bufferingInitialTimeMSec, true), BaseWaterfallMetric.GetTimingString(_bufferingTotalTimeMSec, true));
                }
                if (0 != _streamingPlayTimeMSec)
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, ", play={0}", BaseWaterfallMetric.GetTimingString(_streamingPlayTimeMSec, true));
                }
            }
            if (null != _metaData)
            {
                builder.AppendFormat(", meta_len={0}", _metaData.Length);  // Length only, the content is not logged.
            }
            if (null != _address)
            {
                builder.AppendFormat(", addr={0}", _address);
            }
            // Tests for equality with ExtractMetaData rather than a set bit, so a value that
            // combines that flag with another prints no cap_meta.
            if (AvailableSyntheticNodeStreamingFlags.ExtractMetaData == _flags)
            {
                builder.AppendFormat(", cap_meta");
            }
            if (0 < this.CountProgressDetails)
            {
                builder.AppendFormat(", progress_details={0}", this.CountProgressDetails);
            }
            if (null != _httpTimings)
            {
                builder.AppendFormat(", http_timings=({0})", _httpTimings);
            }
            return builder.ToString();
        }

        public object Clone()
        {
            return new StreamingData(this);
        }

        public override void Write(BinaryWriter writer)
        {
            // Binary layout: base fields, address as a length-prefixed byte block (null when
            // absent), name, one-byte error code, four ints and a byte for the timings and
            // counter, and one-byte flags. Read must consume exactly this order.
            base.Write(writer);
            BinaryFileUtility.WriteVarBinary1(writer, _address != null ? _address.GetAddressBytes() : null);
            BinaryFileUtility.WriteVarString2(writer, _name);
            writer.Write((Byte)_errorCode);
            writer.Write(_dnsTimeMSec);
            writer.Write(_streamingWaitTimeMSec);
            writer.Write(_bufferingCounter);
            writer.Write(_bufferingInitialTimeMSec);
            writer.Write(_bufferingTotalTimeMSec);
            writer.Write(_streamingPlayTimeMSec);
            writer.Write((Byte)_flags);
            // Versions 2 and up append the HTTP timings object and the progress collection. A
            // version-1 record has neither, even if this instance holds them.
            if (1 < this.Version)
            {
                BinaryFileUtility.WriteObject(writer, _httpTimings);
                BinaryFileUtility.WriteCollection1(writer, _listProgressDetails);
            }
            // Closes the record with the end marker that Read checks through ReadEndOfRecord.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            // Binary records carry no HAR data, so Equals must not compare HAR objects for an
            // instance read this way.
            _isJsonDictionaryData = false;
            base.Read(reader);
            Byte[] addressBytes = null;
            BinaryFileUtility.ReadVarBinary1(reader, ref addressBytes, true);
            // A null byte block from the writer restores a null address instead of keeping the
            // previous one.
            if (addressBytes != null)
            {
                _address = new IPAddress(addressBytes);
            }
            else
            {
                _address = null;
            }
            BinaryFileUtility.ReadVarString2(reader, ref _name);
            _errorCode = (AvailableStreamingErrorCode)reader.ReadByte();
            _dnsTimeMSec = reader.ReadInt32();
            _streamingWaitTimeMSec = reader.ReadInt32();
            _bufferingCounter = reader.ReadByte();
            _bufferingInitialTimeMSec = reader.ReadInt32();
            _bufferingTotalTimeMSec = reader.ReadInt32();
            _streamingPlayTimeMSec = reader.ReadInt32();
            _flags = (AvailableSyntheticNodeStreamingFlags)reader.ReadByte();
            // Both optional members are reset first, so reading a version-1 record into a reused
            // instance does not keep stale timings or progress entries.
            _httpTimings = null;
            _listProgressDetails = null;
            if (1 < this.Version)
            {
                BinaryFileUtility.ReadObject<StreamingDataHttpTimings>(reader, ref _httpTimings, false);
                BinaryFileUtility.ReadList1<StreamingDataProgressDetails>(reader, ref _listProgressDetails);
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public void Write(out JsonObject writer)
        {
            // Writes a positional array whose length matches JsonSize for the current version.
            // JsonObject.Null placeholders keep each later field at a fixed index when the
            // address, timings or progress list are absent.
            List<JsonObject> list = new List<JsonObject>(this.JsonSize);
            list.Add(new JsonObject((Int64)this.Version));
            if (null != _address)
            {
                list.Add(new JsonObject(_address.ToString()));
            }
            else
            {
                list.Add(JsonObject.Null);
            }
            list.Add(new JsonObject(_name));
            list.Add(new JsonObject((Int64)_errorCode));
            list.Add(new JsonObject(_dnsTimeMSec));
            list.Add(new JsonObject(_streamingWaitTimeMSec));
            list.Add(new JsonObject(_bufferingCounter));
            list.Add(new JsonObject(_bufferingInitialTimeMSec));
            list.Add(new JsonObject(_bufferingTotalTimeMSec));
            list.Add(new JsonObject(_streamingPlayTimeMSec));
            list.Add(new JsonObject((Int64)_flags));
            // Only versions above 1 append the two trailing entries, matching the 13-entry layout
            // that ReadArray validates for those versions.
            if (1 < this.Version)
            {
                if (null != _httpTimings)
                {
                    list.Add(JsonObject.ConvertObjectToJsonObject<StreamingDataHttpTimings>(_httpTimings));
                }
                else
                {
                    list.Add(JsonObject.Null);
                }
                if (0 < this.CountProgressDetails)
                {
                    list.Add(JsonObject.ConvertListToJsonObject<StreamingDataProgressDetails>(_listProgressDetails));
                }
                else
                {
                    list.Add(JsonObject.Null);
                }
            }
            writer = new JsonObject(list);
        }

        public void Read(JsonObject reader)
        {
            // Arrays come from Write(out JsonObject) and dictionaries from WriteDictionary, so
            // either form can be passed in.
            if (!reader.IsDictionary)
            {
                this.ReadArray(reader);
            }
            else
            {
                this.ReadDictionary(reader);
            }
        }

        public void ReadArray(JsonObject reader)
        {
            _isJsonDictionaryData = false;
            // First checks the 11-entry minimum so the version can be read at index 0, then checks
            // again against the size that version needs. A version-2 array with only 11 entries is
            // caught by the second check.
            reader.ValidateArray(StreamingData.JsonSizeV1);
            IList<JsonObject> scatteredData = reader.ArrayObject;
            Int32 index = 0;
            this.Version = (Byte)scatteredData[index++].IntegerObject;
            reader.ValidateArray(this.JsonSize);
            string addressString = scatteredData[index++].StringObject;
            if (null != addressString)
            {
                // An unparseable string leaves _address null, because TryParse sets its out value
                // to null on failure.
                IPAddress.TryParse(addressString, out _address);
            }
            else
            {
                _address = null;
            }
            this.Name = scatteredData[index++].StringObject;
            _errorCode = (AvailableStreamingErrorCode)(Byte)scatteredData[index++].IntegerObject;
            _dnsTimeMSec = (Int32)scatteredData[index++].IntegerObject;
            _streamingWaitTimeMSec = (Int32)scatteredData[index++].IntegerObject;
            _bufferingCounter = (Byte)scatteredData[index++].IntegerObject;
            _bufferingInitialTimeMSec = (Int32)scatteredData[index++].IntegerObject;
            _bufferingTotalTimeMSec = (Int32)scatteredData[index++].IntegerObject;
            _streamingPlayTimeMSec = (Int32)scatteredData[index++].IntegerObject;
            _flags = (AvailableSyntheticNodeStreamingFlags)(Int32)scatteredData[index++].IntegerObject;
            // Timings are reset so that a null placeholder, which is not an array, leaves them
            // null instead of keeping an earlier value.
            _httpTimings = null;
            if (1 < this.Version)
            {
                JsonObject accessObject = scatteredData[index++];
                if (accessObject.IsArray)
                {
                    JsonObject.ConvertJsonObjectToObject<StreamingDataHttpTimings>(accessObject, ref _httpTimings);
                }
                accessObject = scatteredData[index++];
                if (accessObject.IsArray)
                {
                    JsonObject.ConvertJsonObjectToList<StreamingDataProgressDetails>(accessObject, ref _listProgressDetails);
                }
            }
        }

        public void WriteDictionary(out JsonObject writer)
        {
            // Writes a sparse dictionary: zero, null and None values are left out, and
            // ReadDictionary's Clear restores them as defaults.
            IDictionary<string, JsonObject> dictionaryData = new Dictionary<string, JsonObject>(23);
            writer = new JsonObject(dictionaryData);
            if (null != _address)
            {
                dictionaryData[JsonKeyAddress] = new JsonObject(_address.ToString());
            }
            dictionaryData[JsonKeyName] = new JsonObject(_name);
            // The wait time gates all the buffering, play and metadata keys, and the initial
            // buffering time gates the counter, the total and the play time. ReadDictionary reads
            // them back under the same nesting.
            if (0 != _streamingWaitTimeMSec)
            {
                dictionaryData[JsonKeyWaitTime] = new JsonObject(_streamingWaitTimeMSec);
                if (0 != _bufferingInitialTimeMSec)
                {
                    dictionaryData[JsonKeyBufferCounter] = new JsonObject(_bufferingCounter);
                    dictionaryData[JsonKeyBufferTimeInitial] = new JsonObject(_bufferingInitialTimeMSec);
                    dictionaryData[JsonKeyBufferTimeTotal] = new JsonObject(_bufferingTotalTimeMSec);
                    if (0 != _streamingPlayTimeMSec)
                    {
                        dictionaryData[JsonKeyPlayTime] = new JsonObject(_streamingPlayTimeMSec);
                    }
                }
                if (!String.IsNullOrEmpty(_metaData))
                {
                    dictionaryData[JsonKeyMeta] = new JsonObject(_metaData);
                }
            }
            // Buffering and play failures are not written as an error string, because
            // ReadDictionary rebuilds them from a zero counter or a zero play time. Codes that
            // match no case here, such as page-content, are written as "other" and read back as
            // Error_Other.
            if (this.HasError && !this.HasBufferingFailure && !this.HasPlayFailure)
            {
                dictionaryData[JsonKeyError] = new JsonObject(this.HasDnsFailure ? ErrorMessageDns :
                                                             (this.HasConnectionFailure ? ErrorMessageConnect :
                                                             (this.HasFileFailure ? ErrorMessageFile :
                                                             (this.HasInitFailure ? ErrorMessageInit :
                                                             (this.HasTimeoutFailure ? ErrorMessageTimeout :
                                                             (this.HasLoadingFailure ? ErrorMessageLoading : ErrorMessageOther))))));  // Happens when HasOtherFailure.
            }
            // Flags are written only when some are set.
            if (AvailableSyntheticNodeStreamingFlags.None != _flags)
            {
                dictionaryData[JsonKeyFlags] = new JsonObject((Int64)_flags);
            }
            JsonObject dictionaryObject = default(JsonObject);
            if (null != _httpTimings)
            {
                // Timings and each progress entry are nested as dictionaries through their own
                // WriteDictionary methods.
                _httpTimings.WriteDictionary(out dictionaryObject);
                dictionaryData["httpTimings"] = dictionaryObject;
            }
            if (0 < this.CountProgressDetails)
            {
                List<JsonObject> progressDetails = new List<JsonObject>(this.CountProgressDetails);
                foreach (StreamingDataProgressDetails item in _listProgressDetails)
                {
                    item.WriteDictionary(out dictionaryObject);
                    progressDetails.Add(dictionaryObject);
                }
                dictionaryData["progressDetails"] = new JsonObject(progressDetails);
            }
            // HAR objects are written through their HarCookieHeadersData Write method under the
            // long keys; the reader also accepts the short keys.
            if (null != _harRequest)
            {
                ((HarCookieHeadersData)_harRequest).Write(out dictionaryObject);  // This is a HarCookieHeaders function 
                dictionaryData["request"] = dictionaryObject;
            }
            if (null != _harResponse)
            {
                ((HarCookieHeadersData)_harResponse).Write(out dictionaryObject);
                dictionaryData["response"] = dictionaryObject;
            }
        }

        public void ReadDictionary(JsonObject reader)
        {
            // The flag is set and all fields are cleared first, so every key that is missing reads
            // as zero or null.
            _isJsonDictionaryData = true;
            this.Clear();
            // The reader object is kept so callers can reach keys this class does not map.
            _jsonReader = reader;  // Save off for outside usage.
            reader.ValidateDictionary();
            IDictionary<string, JsonObject> dictionaryData = reader.DictionaryObject;
            JsonObject accessObject;
            if (dictionaryData.TryGetValue(StreamingData.JsonKeyAddress, out accessObject))
            {
                // A non-address string leaves _address null.
                IPAddress.TryParse(accessObject.StringObject, out _address);
            }
            if (dictionaryData.TryGetValue(StreamingData.JsonKeyName, out accessObject))
            {
                this.Name = accessObject.StringObject;
            }
            // The buffering, play and meta keys are read only when a wait time is present,
            // mirroring WriteDictionary. A buffer key without a wait key is ignored.
            if (dictionaryData.TryGetValue(StreamingData.JsonKeyWaitTime, out accessObject))
            {
                _streamingWaitTimeMSec = (Int32)accessObject.IntegerObject;
                if (dictionaryData.TryGetValue(StreamingData.JsonKeyBufferTimeInitial, out accessObject))
                {
                    _bufferingInitialTimeMSec = (Int32)accessObject.IntegerObject;
                    if (dictionaryData.TryGetValue(StreamingData.JsonKeyBufferTimeTotal, out accessObject))
                    {
                        _bufferingTotalTimeMSec = (Int32)accessObject.IntegerObject;
                    }
                    if (dictionaryData.TryGetValue(StreamingData.JsonKeyBufferCounter, out accessObject))
                    {
                        // Clamps to 255 before the byte cast, so 300 becomes 255 instead of
                        // wrapping to 44.
                        _bufferingCounter = (Byte)Math.Min(255, accessObject.IntegerObject);
                    }
                    if (dictionaryData.TryGetValue(StreamingData.JsonKeyPlayTime, out accessObject))
                    {
                        _streamingPlayTimeMSec = (Int32)accessObject.IntegerObject;
                    }
                }
                if (dictionaryData.TryGetValue(StreamingData.JsonKeyMeta, out accessObject))
                {
                    // Dictionary-shaped metadata is stored in its serialized text form. A "code"
                    // value that begins with the connection prefix, such as
                    // "NetConnection.Failed", sets a connection error, which the error-key step
                    // below then skips.
                    if (accessObject.IsDictionary)
                    {
                        _metaData = accessObject.ToString();
                        IDictionary<string, JsonObject> metaDictionary = accessObject.DictionaryObject;
                        if (metaDictionary.TryGetValue(StreamingData.JsonSubKeyMetaCode, out accessObject))
                        {
                            string metaCode = accessObject.StringObject;
                            if (0 == metaCode.IndexOf(StreamingData.MetaCodeNetConnection, StringComparison.OrdinalIgnoreCase))
                            {
                                _errorCode = Diagnostics.Error_Connection;
                            }
                        }
                    }
                    else if (accessObject.IsString)
                    {
                        // Scalar/classic version.
                        _metaData = accessObject.StringObject;
                    }
                }
            }
            // Decides the error only if the metadata did not already set one. An explicit error
            // key wins. Otherwise a zero counter gives Error_BufferCount, and after that a zero
            // play time gives Error_PlayTime: wait 500, initial 800, counter 2 and no play key
            // give Error_PlayTime. With no wait key at all, the counter stays 0 and the result is
            // Error_BufferCount.
            if (AvailableStreamingErrorCode.None == _errorCode)
            {
                if (dictionaryData.TryGetValue(StreamingData.JsonKeyError, out accessObject))
                {
                    // "other" and any unrecognized string fall to the default branch and become
                    // Error_Other.
                    switch (accessObject.StringObject)
                    {
                        case StreamingData.ErrorMessageInit:
                            _errorCode = Diagnostics.Error_Init;
                            break;

                        case StreamingData.ErrorMessageDns:
                            _errorCode = Diagnostics.Error_NameServer;
                            break;

                        case StreamingData.ErrorMessageConnect:
                            _errorCode = Diagnostics.Error_Connection;
                            break;

                        case StreamingData.ErrorMessageFile:
                            _errorCode = Diagnostics.Error_FileNotFound;
                            break;

                        case StreamingData.ErrorMessageTimeout:
                            _errorCode = Diagnostics.Error_TotalTimeTimeout;
                            break;

                        case StreamingData.ErrorMessageLoading:
                            _errorCode = Diagnostics.Error_Loading;
                            break;

                        default:
                            _errorCode = Diagnostics.Error_Other;
                            break;
                    }
                }
                else if (0 == _bufferingCounter)
                {
                    _errorCode = Diagnostics.Error_BufferCount;
                }
                else if (0 == _streamingPlayTimeMSec)
                {
                    _errorCode = Diagnostics.Error_PlayTime;
                }
            }
            if (dictionaryData.TryGetValue(StreamingData.JsonKeyFlags, out accessObject))
            {
                // Flags absent from the dictionary stay at the None value that Clear set.
                _flags = (AvailableSyntheticNodeStreamingFlags)(Int32)accessObject.IntegerObject;
            }
            if (dictionaryData.TryGetValue("httpTimings", out accessObject))
            {
                _httpTimings = new StreamingDataHttpTimings();
                _httpTimings.ReadDictionary(accessObject);
            }
            if (dictionaryData.TryGetValue("progressDetails", out accessObject))
            {
                IList<JsonObject> progressDetails = accessObject.ArrayObject;
                // At most 255 entries are loaded and any extra entries are ignored. A missing
                // array or an empty array leaves the list null.
                Int32 countDetails = null != progressDetails ? Math.Min(255, progressDetails.Count) : 0;
                if (0 < countDetails)
                {
                    _listProgressDetails = new List<StreamingDataProgressDetails>(countDetails);
                    StreamingDataProgressDetails loaded;
                    for (Int32 index = 0; index < countDetails; index++)
                    {
                        loaded = new StreamingDataProgressDetails();
                        loaded.ReadDictionary(progressDetails[index]);
                        _listProgressDetails.Add(loaded);
                    }
                }
            }
            // The short key is tried first; because of the short-circuit, the long key is
            // consulted only when the short one is absent.
            if (dictionaryData.TryGetValue("rq", out accessObject)
                || dictionaryData.TryGetValue("request", out accessObject))
            {
                _harRequest = new HarRequest();
                ((HarCookieHeadersData)_harRequest).Read(accessObject);    // This is a HarCookieHeaders function
            }
            if (dictionaryData.TryGetValue("rs", out accessObject)
                || dictionaryData.TryGetValue("response", out accessObject))
            {
                _harResponse = new HarResponse();
                ((HarCookieHeadersData)_harResponse).Read(accessObject);
            }
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            // The header columns follow the same order as the cells in GetMonitorContent, one
            // column per field; the format argument is not used here.
            html
                .Table()
                .Tr()
                    .Th("Name")
                    .Th("Address")
                    .Th("Error<br/>Code")
                    .Th("DNS<br/>Time (msec)")
                    .Th("Streaming<br/>Wait<br/>Time (msec)")
                    .Th("Buffer<br/>Counter")
                    .Th("Initial<br/>Buffer<br/>Time (msec)")
                    .Th("Total<br/>Buffer<br/>Time (msec)")
                    .Th("Streaming<br/>Play<br/>Time (msec)")
                    .Th("Flags")
                    .Th("HTTP<br/>Timings")
                    .Th("Progress<br/>Details")
                .TrEnd();
            return html.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            // The &nbsp; fallbacks keep empty cells visible when a value is null or a timing
            // string comes back null. Nested timings and progress entries are rendered as their
            // own tables through MonitorQuerySingleton.
            html
                .Tr()
                    .Td(this.Name ?? "&nbsp;")
                    .Td(null != this.Address ? this.Address.ToString() : "&nbsp;")
                    .Td(this.HasError ? this.ErrorCode.ToString() : "&nbsp;")
                    .Td(BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, false, false) ?? "&nbsp;", "right")
                    .Td(BaseWaterfallMetric.GetTimingString(_streamingWaitTimeMSec, false, false) ?? "&nbsp;", "right")
                    .Td(_bufferingCounter, "right")
                    .Td(BaseWaterfallMetric.GetTimingString(_bufferingInitialTimeMSec, false, false) ?? "&nbsp;", "right")
                    .Td(BaseWaterfallMetric.GetTimingString(_bufferingTotalTimeMSec, false, false) ?? "&nbsp;", "right")
                    .Td(BaseWaterfallMetric.GetTimingString(_streamingPlayTimeMSec, false, false) ?? "&nbsp;", "right")
                    .Td(AvailableSyntheticNodeStreamingFlags.None != _flags ? EnumerationUtility.GetBitFlagsString<AvailableSyntheticNodeStreamingFlags>((Int64)_flags, false) : "&nbsp;")
                    .Td(null != _httpTimings ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _httpTimings) : "&nbsp;")
                    .Td(0 < this.CountProgressDetails ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listProgressDetails) : "&nbsp;")
                .TrEnd();
            return html.ToString();      
        }


        /*
         * StreamingData Equals overrides and interface methods.
         */

        public bool Equals(StreamingData other)
        {
            // Addresses are compared by their string form, with null treated as an empty string.
            // MetaData is not compared. The HAR objects are compared only when this instance, not
            // the other one, came from ReadDictionary, so the result can depend on which side
            // Equals is called on.
            bool isEqual = base.Equals(other)

                        && string.Equals(_address != null ? _address.ToString() : string.Empty, other._address != null ? other._address.ToString() : string.Empty)
                        && string.Equals(_name, other._name)  // Note here we use the raw URL, Host optimizes for grouping by host.
                        && _errorCode.Equals(other._errorCode)
                        && _flags.Equals(other._flags)
                        && _dnsTimeMSec.Equals(other._dnsTimeMSec)
                        && _streamingWaitTimeMSec.Equals(other._streamingWaitTimeMSec)
                        && _bufferingCounter.Equals(other._bufferingCounter)
                        && _bufferingInitialTimeMSec.Equals(other._bufferingInitialTimeMSec)
                        && _bufferingTotalTimeMSec.Equals(other._bufferingTotalTimeMSec)
                        && _streamingPlayTimeMSec.Equals(other._streamingPlayTimeMSec)
                        && ObjectUtility.Equals(_httpTimings, other._httpTimings)
                        && this.CountProgressDetails.Equals(other.CountProgressDetails)
                        && (!_isJsonDictionaryData || ObjectUtility.Equals(_harRequest, other._harRequest))
                        && (!_isJsonDictionaryData || ObjectUtility.Equals(_harResponse, other._harResponse));
            // After the progress counts match, the entries are compared pairwise in list order,
            // and the loop stops at the first difference.
            Int32 countDetails = this.CountProgressDetails;
            if (isEqual && 0 < countDetails)
            {
                for (Int32 index = 0; index < countDetails; index++)
                {
                    isEqual = _listProgressDetails[index].Equals(other._listProgressDetails[index]);
                    if (!isEqual)
                    {
                        break;
                    }
                }
            }
            return isEqual;
        }

        [SuppressMessage("Microsoft.Usage", "CA1806")]
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Starts from a cleared state and fills the stages in order. A DNS failure keeps only
            // version, name and error. An init failure adds the address and DNS time. A buffering
            // failure or a zero wait time stops before the buffering stage, and a play failure
            // stops before play and metadata.
            this.Clear();

            this.Version = RandomizeUtility.RandomByte(parameters, StreamingData.RandomizeVersion);

            // Goes through the Name setter, so generated names get the same SetMember handling as
            // names that are read in.
            this.Name = string.Format(CultureInfo.InvariantCulture, "www.{0}.com", RandomizeUtility.RandomString(parameters, StreamingData.RandomizeName));
            _errorCode = (AvailableStreamingErrorCode)(Byte)RandomizeUtility.RandomInt(parameters, StreamingData.RandomizeErrorCode);
            if (!this.HasDnsFailure)
            {
                IPAddress.TryParse(RandomizeUtility.RandomString(parameters, StreamingData.RandomizeAddress), out _address);
                _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, StreamingData.RandomizeDnsTimeMSec);
                if (!this.HasInitFailure)
                {
                    _streamingWaitTimeMSec = RandomizeUtility.RandomInt(parameters, StreamingData.RandomizeStreamingWaitTimeMSec);
                    _flags = (AvailableSyntheticNodeStreamingFlags)RandomizeUtility.RandomByte(parameters, StreamingData.RandomizeFlags);
                    // Buffering is generated only after a nonzero wait time, matching the nesting
                    // that WriteDictionary and ReadDictionary use.
                    if (0 != _streamingWaitTimeMSec && !this.HasBufferingFailure)
                    {
                        _bufferingInitialTimeMSec = RandomizeUtility.RandomInt(parameters, StreamingData.RandomizeBufferingInitialTimeMSec);
                        if (0 != _bufferingInitialTimeMSec)
                        {
                            _bufferingCounter = RandomizeUtility.RandomByte(parameters, StreamingData.RandomizeBufferingCounter);
                            _bufferingTotalTimeMSec = RandomizeUtility.RandomInt(parameters, StreamingData.RandomizeBufferingTotalTimeMSec);
                            if (!this.HasPlayFailure)
                            {
                                _streamingPlayTimeMSec = RandomizeUtility.RandomInt(parameters, StreamingData.RandomizeStreamingPlayTimeMSec);
                                // Metadata is drawn only when some play time was generated.
                                if (0 < _streamingPlayTimeMSec)
                                {
                                    _metaData = RandomizeUtility.RandomString(parameters, StreamingData.RandomizeMetaData);
                                }
                            }
                        }
                    }

                    // The optional parts are generated only for versions whose encodings can hold
                    // them: HTTP timings and progress details from version 2, and HAR data from
                    // version 3.
                    if (1 < this.Version)
                    {
                        if (RandomizeUtility.RandomBoolean(parameters, StreamingData.RandomizeHasHttpTimings))
                        {
                            _httpTimings = RandomizeUtility.RandomizeObject<StreamingDataHttpTimings>(parameters);
                        }
                        if (RandomizeUtility.RandomBoolean(parameters, StreamingData.RandomizeHasProgressDetails))
                        {
                            RandomizeUtility.RandomizeList(ref _listProgressDetails, RandomizeUtility.RandomInt(parameters, StreamingData.RandomizeCountProgressDetails), true);
                        }
                        if (2 < this.Version && RandomizeUtility.RandomBoolean(parameters, StreamingData.RandomizeHasHarData))
                        {
                            _harRequest = RandomizeUtility.RandomizeObject<HarRequest>(parameters);
                            _harResponse = RandomizeUtility.RandomizeObject<HarResponse>(parameters);

                        }
                    }
                }
            }
        }

        public void Clear()
        {
            // Resets the measured fields and optional parts to their empty values. Version, the
            // saved JSON reader, the cached Uri, the cached averages and the dictionary-origin
            // flag are left as they are.
            _address = null;
            _metaData = null;
            _name = null;
            _flags = 0;
            _errorCode = 0;
            _dnsTimeMSec = 0;
            _streamingWaitTimeMSec = 0;
            _bufferingCounter = 0;
            _bufferingInitialTimeMSec = 0;
            _bufferingTotalTimeMSec = 0;
            _streamingPlayTimeMSec = 0;
            _harRequest = null;
            _harResponse = null;
            _httpTimings = null;
            _listProgressDetails = null;
        }

        public override void ValidateVersion()
        {
            // Validates the base version, then the nested HTTP timings and the progress list, so
            // one nested entry with an unsupported version is detected.
            base.ValidateVersion();
            if (null != _httpTimings)
            {
                _httpTimings.ValidateVersion();
            }
            BinaryFileUtility.ValidateListVersion(_listProgressDetails);
        }

        /// <summary>
        /// Merges another probe's streaming measurements into this one. The address, name, DNS time
        /// and flags stay unchanged. An error already present here is kept, and the source's error
        /// is adopted only when this instance has none.
        /// </summary>
        public void AssignStreamingResults(StreamingData data)
        {
            _bufferingCounter = data._bufferingCounter;
            _bufferingInitialTimeMSec = data._bufferingInitialTimeMSec;
            _bufferingTotalTimeMSec = data._bufferingTotalTimeMSec;
            _metaData = data._metaData;
            if (AvailableStreamingErrorCode.None == _errorCode)
            {
                _errorCode = data._errorCode;
            }
            _streamingPlayTimeMSec = data._streamingPlayTimeMSec;
            _streamingWaitTimeMSec = data._streamingWaitTimeMSec;
            // The timings and progress list are replaced only when the source has them, so
            // existing values survive a source that lacks them. Both are deep-copied.
            if (null != data._httpTimings)
            {
                _httpTimings = new StreamingDataHttpTimings(data._httpTimings);
            }
            Int32 countDetails = data.CountProgressDetails;
            if (0 < countDetails)
            {
                _listProgressDetails = new List<StreamingDataProgressDetails>(countDetails);
                for (Int32 index = 0; index < countDetails; index++)
                {
                    _listProgressDetails.Add(new StreamingDataProgressDetails(data._listProgressDetails[index]));
                }
            }
        }

        public void UpdateProgressDetailsMembers()
        {
            // Averages each metric over only the entries that carry a value, then rounds with
            // Math.Round's default midpoint-to-even rule. Bandwidths 100, none and 153 average
            // 126.5 over two values and give 126. Lists without any values leave the result null.
            _bandwidth = null;
            _droppedFrames = null;
            // Recording the count marks the cache as current for the Bandwidth and DroppedFrames
            // getters.
            _countProgressDetails = this.CountProgressDetails;
            if (0 < _countProgressDetails)
            {
                Int32 countBandwidthValues = 0;
                Single accumulateBandwidth = 0;
                Int32 countDroppedFramesValues = 0;
                Single accumulateDroppedFrames = 0;
                foreach (StreamingDataProgressDetails item in _listProgressDetails)
                {
                    // -- Bandwidth. --
                    if (item.Bandwidth.HasValue)
                    {
                        countBandwidthValues++;
                        accumulateBandwidth += item.Bandwidth.Value;
                    }
                    // -- Dropped Frames. --
                    if (item.DroppedFrames.HasValue)
                    {
                        countDroppedFramesValues++;
                        accumulateDroppedFrames += item.DroppedFrames.Value;
                    }
                }
                if (0 < countBandwidthValues)
                {
                    _bandwidth = (Single)(Math.Round((Double)accumulateBandwidth / countBandwidthValues));
                }
                if (0 < countDroppedFramesValues)
                {
                    _droppedFrames = (Single)(Math.Round((Double)accumulateDroppedFrames / countDroppedFramesValues));
                }
            }
        }
    }
}
