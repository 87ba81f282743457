using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server;
using MivoRia.Common.Server.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.Network.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Glimpse Mobile screen data, recorded once per screen.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GlimpseMobileScreenData : BaseVersionedData, ICloneable, IEquatable<GlimpseMobileScreenData>, IInvalidInput, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered
    {
        /// <summary>
        /// Current version of the serialized data
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>
        /// JSON attribute for client time
        /// </summary>
        public const string ParameterClientTime = "mct";

        /// <summary>
        /// JSON attribute for conversion flag
        /// </summary>
        public const string ParameterIsConversion = "cv";

        /// <summary>
        /// JSON attribute for memory warning flag
        /// </summary>
        public const string ParameterIsMemoryWarning = "mw";

        /// <summary>
        /// JSON attribute for sales items count
        /// </summary>
        public const string ParameterSalesItems = "ri";

        /// <summary>
        /// JSON attribute for sales revenue
        /// </summary>
        public const string ParameterSalesRevenue = "rv";

        /// <summary>
        /// JSON attribute for screen name
        /// </summary>
        public const string ParameterScreenName = "mnm";

        /// <summary>
        /// JSON attribute for screen load timestamp
        /// </summary>
        public const string ParameterTimestamp = "sts";

        /// <summary>
        /// JSON attribute for viewController load time
        /// </summary>
        public const string ParameterViewControllerLoadTime = "ldt";

        /// <summary>
        /// JSON attribute for viewController willAppear time
        /// </summary>
        public const string ParameterViewControllerWillAppearTime = "wat";

        /// <summary>
        /// JSON attribute for viewController didAppear time
        /// </summary>
        public const string ParameterViewControllerAppearTime = "at";

        /// <summary>
        /// JSON attribute for wire time
        /// </summary>
        public const string ParameterWireTime = "mwt";

        /// <summary>
        /// Class name for logging
        /// </summary>
        public const string ClassName = "GlimpseMobileScreenData";

        /// <summary>
        /// Randomize test parameter for version
        /// </summary>
        public const string RandomizeVersionKey = "GlimpseMobileScreenData.Version";

        /// <summary>
        /// Randomize test parameter for flags
        /// </summary>
        public const string RandomizeBitFlagsKey = "GlimpseMobileScreenData.BitFlags";

        /// <summary>
        /// Randomize test parameter for client-time
        /// </summary>
        public const string RandomizeClientTimeMSecKey = "GlimpseMobileScreenData.ClientTimeMSec";

        /// <summary>
        /// Randomize test parameter for HasInsightData flag
        /// </summary>
        public const string RandomizeHasInsightDataKey = "GlimpseMobileScreenData.HasInsightData";

        /// <summary>
        /// Randomize test parameter for sales-items
        /// </summary>
        public const string RandomizeSalesItemsKey = "GlimpseMobileScreenData.SalesItems";

        /// <summary>
        /// Randomize test parameter for sales-revenue
        /// </summary>
        public const string RandomizeSalesRevenueKey = "GlimpseMobileScreenData.SalesRevenue";

        /// <summary>
        /// Randomize test parameter for screen-name
        /// </summary>
        public const string RandomizeScreenNameKey = "GlimpseMobileScreenData.ScreenName";

        /// <summary>
        /// Randomize test parameter for timestamp
        /// </summary>
        public const string RandomizeTimestampKey = "GlimpseMobileScreenData.Timestamp";

        /// <summary>
        /// Randomize test parameter for viewController-load-time
        /// </summary>
        public const string RandomizeViewControllerLoadTimeMSecKey = "GlimpseMobileScreenData.ViewControllerLoadTimeMSec";

        /// <summary>
        /// Randomize test parameter for viewController-willAppear-time
        /// </summary>
        public const string RandomizeViewControllerWillAppearTimeMSecKey = "GlimpseMobileScreenData.ViewControllerWillAppearTimeMSec";

        /// <summary>
        /// Randomize test parameter for viewController-didAppear-time
        /// </summary>
        public const string RandomizeViewControllerAppearTimeMSecKey = "GlimpseMobileScreenData.ViewControllerAppearTimeMSec";

        /// <summary>
        /// Randomize test parameter for wire-time
        /// </summary>
        public const string RandomizeWireTimeMSecKey = "GlimpseMobileScreenData.WireTimeMSec";

        /// <summary>
        /// Optimizes JSON dictionary performance
        /// </summary>
        private const int JsonDictionaryInitialSize = 21;

        /// <summary>
        /// Max length of chars for a screen name. We try to store the screen name as a hash
        /// string outside of the DB, so let's keep it small (in case).
        /// </summary>
        internal const byte MaxScreenNameLength = 64;

        /// <summary>
        /// Randomize parameter for version
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { 2L });

        /// <summary>
        /// Randomize parameter for flags
        /// </summary>
        private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter(RandomizeBitFlagsKey, 0L, 7L);

        /// <summary>
        /// Randomize parameter for client-time
        /// </summary>
        private static readonly RandomizeParameter RandomizeClientTimeMSec = new RandomizeParameter(RandomizeClientTimeMSecKey, 0L, 1000L);

        /// <summary>
        /// Randomize parameter for HasInsightData flag
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasInsightData = new RandomizeParameter(RandomizeHasInsightDataKey, new long[] { 0L, 0L, 0L, 0L, 1L });

        /// <summary>
        /// Randomize parameter for screen-name
        /// </summary>
        private static readonly RandomizeParameter RandomizeScreenName = new EnglishStringRandomizeParameter(RandomizeScreenNameKey, 8, 16);

        /// <summary>
        /// Randomize parameter for sales-items
        /// </summary>
        private static readonly RandomizeParameter RandomizeSalesItems = new RandomizeParameter(RandomizeSalesItemsKey, new long[] { 0L, 0L, 1L, 2L, 3L, 4L, 5L });

        /// <summary>
        /// Randomize parameter for sales-revenue
        /// </summary>
        private static readonly RandomizeParameter RandomizeSalesRevenue = new RandomizeParameter(RandomizeSalesRevenueKey, 100L, 1000L);

        /// <summary>
        /// Randomize parameter for timestamp
        /// </summary>
        private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter(RandomizeTimestampKey, 0L, 100L);

        /// <summary>
        /// Randomize parameter for viewController-load-time
        /// </summary>
        private static readonly RandomizeParameter RandomizeViewControllerLoadTimeMSec = new RandomizeParameter(RandomizeViewControllerLoadTimeMSecKey, 0L, 2000L);

        /// <summary>
        /// Randomize parameter for viewController-willAppear-time
        /// </summary>
        private static readonly RandomizeParameter RandomizeViewControllerWillAppearTimeMSec = new RandomizeParameter(RandomizeViewControllerWillAppearTimeMSecKey, 0L, 2000L);

        /// <summary>
        /// Randomize parameter for viewController-didAppear-time
        /// </summary>
        private static readonly RandomizeParameter RandomizeViewControllerAppearTimeMSec = new RandomizeParameter(RandomizeViewControllerAppearTimeMSecKey, 0L, 2000L);

        /// <summary>
        /// Randomize parameter for wire-time
        /// </summary>
        private static readonly RandomizeParameter RandomizeWireTimeMSec = new RandomizeParameter(RandomizeWireTimeMSecKey, 1000L, 5000L);

        /// <summary>
        /// Bit flags
        /// </summary>
        private byte _bitFlags;

        /// <summary>
        /// How many sales items in the checkout process
        /// </summary>
        private byte _salesItems;

        /// <summary>
        /// Timestamp for when the screen data started
        /// </summary>
        private DateTime _timestamp;

        /// <summary>
        /// Sales revenue from user interaction
        /// </summary>
        private float? _salesRevenue;

        /// <summary>
        /// Custom insight values
        /// </summary>
        private GlimpseInsightData _insightData;

        /// <summary>
        /// Screen name
        /// </summary>
        private string _screenName;

        /// <summary>
        /// Screen name hash, SDBM or DJB2_64, old or new methods, depending on the doc version
        /// </summary>
        private uint _screenNameHashSDBM;

        /// <summary>
        /// Screen name hash, SDBM or DJB2_64, old or new methods, depending on the doc version
        /// </summary>
        private ulong? _screenNameHashDJB2;

        /// <summary>
        /// Client side measurement, from the time we trapped the first get of the screen
        /// </summary>
        private ushort? _clientTimeMSec;

        /// <summary>
        /// Time spent loading the viewController
        /// </summary>
        private ushort? _viewControllerLoadTimeMSec;

        /// <summary>
        /// Time spent in the viewController will appear method
        /// </summary>
        private ushort? _viewControllerWillAppearTimeMSec;

        /// <summary>
        /// Time spent in the viewController did appear method
        /// </summary>
        private ushort? _viewControllerAppearTimeMSec;

        /// <summary>
        /// The amount of time spent sending and receiving this screen back and forth.
        /// </summary>
        private ushort? _wireTimeMSec;

        /// <summary>
        /// True if the read method was called (parse type is above the data)
        /// </summary>
        private bool _readFromJson;

        /// <summary>
        /// Optional mobile record with attributes that matter only for the site
        /// </summary>
        private GlimpseMobileRecord _mobileRecord;

        /// <summary>
        /// Bit flags
        /// </summary>
        [DataMember]
        public byte BitFlags
        {
            get
            {
                return _bitFlags;
            }
            set
            {
                _bitFlags = value;
            }
        }

        /// <summary>
        /// Client side measurement, from the time we trapped the first get of the screen
        /// </summary>
        [DataMember]
        public ushort? ClientTimeMSec
        {
            get
            {
                return _clientTimeMSec;
            }
            set
            {
                _clientTimeMSec = value;
            }
        }

        /// <summary>
        /// True if there is insight data for this screen
        /// </summary>
        public bool HasInsightData
        {
            get
            {
                return _insightData != null;
            }
        }

        /// <summary>
        /// True if there is indicator insight data for this screen
        /// </summary>
        public bool HasInsightIndicatorData
        {
            get
            {
                return _insightData != null && _insightData.HasIndicators;
            }
        }

        /// <summary>
        /// True if there is tracepoint insight data for this screen
        /// </summary>
        public bool HasInsightTracepointData
        {
            get
            {
                return _insightData != null && _insightData.HasTracepoints;
            }
        }

        /// <summary>
        /// True if there is a valid screen-name AND the hash. We must have both to render a screen-name or track the hash.
        /// </summary>
        public bool HasScreenNameData
        {
            get
            {
                // The lifted comparison is false when the DJB2 hash is null. So data holding only
                // an SDBM hash (version 1 and below) reports no screen-name data.
                return _screenNameHashDJB2 > 0 && !string.IsNullOrEmpty(_screenName);
            }
        }

        /// <summary>
        /// Custom insight values
        /// </summary>
        [DataMember]
        public GlimpseInsightData InsightData
        {
            get
            {
                return _insightData;
            }
            set
            {
                _insightData = value;
            }
        }

        /// <summary>
        /// True if this screen is a designated 'conversion' screen
        /// </summary>
        [IgnoreDataMember]
        public bool IsConversion
        {
            get
            {
                return GetFlag(Flags.IsConversion);
            }
            set
            {
                SetFlag(Flags.IsConversion, value);
            }
        }

        /// <summary>
        /// If true, the device (phone, tablet) encountered low memory before or during this screen record.
        /// </summary>
        [DataMember]
        public bool IsMemoryWarning
        {
            get
            {
                return GetFlag(Flags.IsMemoryWarning);
            }
            set
            {
                SetFlag(Flags.IsMemoryWarning, value);
            }
        }

        /// <summary>
        /// True if this data has a valid timestamp
        /// </summary>
        public bool IsValidTimestamp
        {
            get
            {
                return _timestamp != DateTime.MinValue;
            }
        }

        /// <summary>
        /// How many sales items in the checkout process
        /// </summary>
        [DataMember]
        public byte SalesItems
        {
            get
            {
                return _salesItems;
            }
            set
            {
                _salesItems = value;
            }
        }

        /// <summary>
        /// Sales revenue from user interaction
        /// </summary>
        [DataMember]
        public float? SalesRevenue
        {
            get
            {
                return _salesRevenue;
            }
            set
            {
                _salesRevenue = value;
            }
        }

        /// <summary>
        /// Screen name
        /// </summary>
        [DataMember]
        public string ScreenName
        {
            get
            {
                return _screenName;
            }
            // Version 2 and up fills only the nullable DJB2 hash, which is null for an empty name.
            // Older versions fill only the SDBM hash, which is 0 for an empty name. Either branch
            // leaves the other hash with its previous value. The stored name is the trimmed and
            // shortened form, so the getter can return something other than what was set.
            set
            {
                // Check document version to see if we should store the hash using the new method.
                // The document version is set before this attribute.
                if (Version > 1)
                {
                    // New method (DJB2)
                    _screenName = PrepareScreenNameForHashDJB2(value, out _screenNameHashDJB2);
                }
                else
                {
                    // Old method (SDBM)
                    _screenName = PrepareScreenNameForHashSDBM(value, out _screenNameHashSDBM);
                }
            }
        }

        /// <summary>
        /// DJB2 screen name hash
        /// </summary>
        public ulong? ScreenNameHashDJB2
        {
            get
            {
                return _screenNameHashDJB2;
            }
        }

        /// <summary>
        /// SDBM screen name hash
        /// </summary>
        public uint ScreenNameHashSDBM
        {
            get
            {
                return _screenNameHashSDBM;
            }
        }

        /// <summary>
        /// True if this data should always store the screen name.
        /// We optimize for hashing the screen name instead of sending it, but this is for debugging,
        /// or for showing the screen name during aggregation.
        /// </summary>
        [IgnoreDataMember]
        public bool StoreScreenName
        {
            get
            {
                return GetFlag(Flags.StoreScreenName);
            }
            set
            {
                SetFlag(Flags.StoreScreenName, value);
            }
        }

        /// <summary>
        /// Timestamp for when the screen data started
        /// </summary>
        [DataMember]
        public DateTime Timestamp
        {
            get
            {
                return _timestamp;
            }
            set
            {
                _timestamp = value;
            }
        }

        /// <summary>
        /// Time spent loading the viewController
        /// </summary>
        [DataMember]
        public ushort? ViewControllerLoadTimeMSec
        {
            get
            {
                return _viewControllerLoadTimeMSec;
            }
            set
            {
                _viewControllerLoadTimeMSec = value;
            }
        }

        /// <summary>
        /// Time spent in the viewController will appear method
        /// </summary>
        [DataMember]
        public ushort? ViewControllerWillAppearTimeMSec
        {
            get
            {
                return _viewControllerWillAppearTimeMSec;
            }
            set
            {
                _viewControllerWillAppearTimeMSec = value;
            }
        }

        /// <summary>
        /// Time spent in the viewController did appear method
        /// </summary>
        [DataMember]
        public ushort? ViewControllerAppearTimeMSec
        {
            get
            {
                return _viewControllerAppearTimeMSec;
            }
            set
            {
                _viewControllerAppearTimeMSec = value;
            }
        }

        /// <summary>
        /// Used for reporting the response-time metric. This value simplifies it into a single
        /// value. The apple timing for screen and first-get is still split into three.
        /// Also, if the value is too high, we cap it here, but keep it high in the screen record.
        /// </summary>
        public int? ViewControllerResponseTimeMSec
        {
            get
            {
                int? value = null;
                // Without a load time the result is null, even when both appear times are set. A
                // missing appear time simply adds nothing.
                if (_viewControllerLoadTimeMSec.HasValue)
                {
                    value = _viewControllerLoadTimeMSec.Value;
                    if (_viewControllerWillAppearTimeMSec.HasValue)
                    {
                        value += _viewControllerWillAppearTimeMSec.Value;
                    }
                    if (_viewControllerAppearTimeMSec.HasValue)
                    {
                        value += _viewControllerAppearTimeMSec.Value;
                    }

                    // The sum is built as an int, so three ushort values (at most 196605) cannot
                    // overflow. It is then capped to the ushort range for reporting. Example:
                    // 40000 + 20000 + 10000 = 70000 is reported as 65535, while the three fields
                    // keep their own values.
                    if (65535 < value.Value)
                    {
                        value = ushort.MaxValue;
                    }
                }

                return value;
            }
        }

        /// <summary>
        /// The amount of time spent sending and receiving this screen back and forth.
        /// </summary>
        [DataMember]
        public ushort? WireTimeMSec
        {
            get
            {
                return _wireTimeMSec;
            }
            set
            {
                _wireTimeMSec = value;
            }
        }

        /// <summary>
        /// Optional mobile record with attributes that matter only for the site
        /// </summary>
        public GlimpseMobileRecord MobileRecord
        {
            get
            {
                return _mobileRecord;
            }
            set
            {
                _mobileRecord = value;
            }
        }

        /// <summary>
        /// See <see cref="CurrentVersionValue"/>
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        /// <summary>
        /// True if the user provided some invalid input that was caught by one of the Read methods
        /// </summary>
        public bool HasInvalidInput
        {
            get;
            set;
        }

        /// <summary>
        /// Reads from server properties in JSON form that were caught as invalid
        /// </summary>
        public string InvalidDataLabel
        {
            get;
            set;
        }

        /// <summary>
        /// Label prefix for the object type
        /// </summary>
        public string LabelPrefix
        {
            get
            {
                return "mobile-screen";
            }
        }

        /// <summary>
        /// List of registered report dimension AvailableLightCustomReportNonDateKey, which must be unique or else more reports are auto-registered
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> list = new List<AvailableLightCustomReportNonDateKey>();
                // The sequence of these dimension keys must not change or else we get invalid reports that no longer match settings
                list.Add(AvailableLightCustomReportNonDateKey.InsightTracepointValuesAll);
                list.Add(AvailableLightCustomReportNonDateKey.ScreenNameAbsolute);
                list.Add(AvailableLightCustomReportNonDateKey.CustomDataTag);
                list.Add(AvailableLightCustomReportNonDateKey.InsightTracepointValue);
                // The mobile record's dimensions are appended after the fixed ones. This keeps the
                // fixed positions the same whether or not a record is attached.
                if (_mobileRecord != null)
                {
                    list.AddRange(_mobileRecord.RegisteredDimensions);
                }
                return list;
            }
        }

        /// <summary>
        /// List of registered report metric AvailablePartitionTestReportMetricType, which must be unique or else more reports are auto-registered
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> list = new List<AvailablePartitionTestReportMetricType>();
                // The sequence of these metric keys must not change or else we get invalid reports that no longer match settings
                list.Add(AvailablePartitionTestReportMetricType.ClientTime);
                list.Add(AvailablePartitionTestReportMetricType.ConversionsCount);
                list.Add(AvailablePartitionTestReportMetricType.ViewControllerAppearTime);
                list.Add(AvailablePartitionTestReportMetricType.ViewControllerWillAppearTime);
                list.Add(AvailablePartitionTestReportMetricType.MemoryWarningCount);
                list.Add(AvailablePartitionTestReportMetricType.CustomDataTagValue);
                list.Add(AvailablePartitionTestReportMetricType.GlimpseScreenCount); // insight map
                list.Add(AvailablePartitionTestReportMetricType.ViewControllerLoadTime);
                list.Add(AvailablePartitionTestReportMetricType.SalesItems);
                list.Add(AvailablePartitionTestReportMetricType.SalesRevenue);
                list.Add(AvailablePartitionTestReportMetricType.ViewControllerResponseTime);
                list.Add(AvailablePartitionTestReportMetricType.WireTime);
                return list;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GlimpseMobileScreenData()
        {
        }

        /// <summary>
        /// Constructor using copy
        /// </summary>
        /// <param name="copyFrom"></param>
        public GlimpseMobileScreenData(GlimpseMobileScreenData copyFrom)
            : base(copyFrom)
        {
            _bitFlags = copyFrom._bitFlags;
            _clientTimeMSec = copyFrom._clientTimeMSec;
            _screenName = copyFrom._screenName;
            _screenNameHashSDBM = copyFrom._screenNameHashSDBM;
            _screenNameHashDJB2 = copyFrom._screenNameHashDJB2;
            _salesItems = copyFrom._salesItems;
            _salesRevenue = copyFrom._salesRevenue;
            _timestamp = copyFrom._timestamp;
            _viewControllerAppearTimeMSec = copyFrom._viewControllerAppearTimeMSec;
            _viewControllerLoadTimeMSec = copyFrom._viewControllerLoadTimeMSec;
            _viewControllerWillAppearTimeMSec = copyFrom._viewControllerWillAppearTimeMSec;
            _wireTimeMSec = copyFrom._wireTimeMSec;
            // A new GlimpseInsightData is built from the source's rather than sharing the
            // reference. The mobile record, the JSON-read marker and the invalid-input values are
            // not copied, so the copy starts without them.
            if (copyFrom._insightData != null)
            {
                _insightData = new GlimpseInsightData(copyFrom._insightData);
            }
        }

        /// <summary>
        /// Get the legacy version parameters
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Prepare the screen name for text output or hashing
        /// </summary>
        /// <param name="screenName"></param>
        /// <returns></returns>
        public static string PrepareScreenNameForHash(string screenName)
        {
            string output = null;
            // Null, empty and all-whitespace names all give null, so the hashing overloads report
            // no hash for them.
            if (!string.IsNullOrEmpty(screenName))
            {
                output = screenName.Trim();
                if (!string.IsNullOrEmpty(output))
                {
                    // Trim and shorten to keep spaces hurting lookup speed and to lessen hash conflicts
                    if (output.Length > MaxScreenNameLength)
                    {
                        // The name is cut to 64 characters and then trimmed again, so the result
                        // can be shorter than 64. Example: a 70-character name whose 64th
                        // character is a space comes out 63 characters long.
                        output = output.Substring(0, MaxScreenNameLength).Trim();
                    }
                }
                else
                {
                    // Make sure we allow no bits to be set on exclude from hash
                    output = null;
                }
            }
            return output;
        }

        /// <summary>
        /// Prepare the screen name for text output or hashing, using legacy method
        /// </summary>
        /// <param name="screenName"></param>
        /// <param name="hashSDBM"></param>
        /// <returns></returns>
        public static string PrepareScreenNameForHashSDBM(string screenName, out uint hashSDBM)
        {
            string output = PrepareScreenNameForHash(screenName);
            if (output != null)
            {
                hashSDBM = HashUtility.SDBM(output);
            }
            else
            {
                hashSDBM = 0;
            }
            return output;
        }

        /// <summary>
        /// Prepare the screen name for text output or hashing
        /// </summary>
        /// <param name="screenName"></param>
        /// <param name="hashDJB2"></param>
        /// <returns></returns>
        public static string PrepareScreenNameForHashDJB2(string screenName, out ulong hashDJB2)
        {
            string output = PrepareScreenNameForHash(screenName);
            if (output != null)
            {
                hashDJB2 = HashUtility.DJB2_64(output);
            }
            else
            {
                // This overload reports 0 for no name, while the nullable overload below reports
                // null. HasScreenNameData and PrepareForCache treat both as no hash.
                hashDJB2 = 0;
            }
            return output;
        }

        /// <summary>
        /// Prepare the screen name for text output or hashing, using Nullable
        /// </summary>
        /// <param name="screenName"></param>
        /// <param name="hashDJB2"></param>
        /// <returns></returns>
        public static string PrepareScreenNameForHashDJB2(string screenName, out ulong? hashDJB2)
        {
            string output = PrepareScreenNameForHash(screenName);
            if (output != null)
            {
                hashDJB2 = HashUtility.DJB2_64(output);
            }
            else
            {
                hashDJB2 = null;
            }
            return output;
        }

        /// <summary>
        /// Interface method
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new GlimpseMobileScreenData(this);
        }

        /// <summary>
        /// Write to binary file
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(BinaryWriter writer)
        {
            // The field order here must match Read exactly. The base record goes first because it
            // carries the version that decides the hash layout below.
            base.Write(writer);
            byte dataVersion = Version;
            // Version 0+
            BinaryFileUtility.WriteDateTime(writer, _timestamp);
            // Version 2: each bit represents 1 flag
            writer.Write(_bitFlags);
            // The flags byte was written just before this point, so Read knows StoreScreenName
            // before it decides whether a name string follows. Version 2 and up writes the
            // nullable DJB2 hash; older versions write the 4-byte SDBM hash.
            if (dataVersion > 1)
            {
                // Version 2+
                BinaryFileUtility.WriteNullable(writer, _screenNameHashDJB2);
                // The name string is present only when StoreScreenName is set and a hash exists.
                // Read applies the same test, so the two conditions must stay identical.
                if (StoreScreenName && _screenNameHashDJB2 != null)
                {
                    BinaryFileUtility.WriteVarString1(writer, _screenName);
                }
            }
            else
            {
                // Version 0+ legacy
                writer.Write(_screenNameHashSDBM);
                // In the legacy layout an SDBM hash of 0 stands for no name, so no string is
                // written in that case.
                if (StoreScreenName && _screenNameHashSDBM > 0)
                {
                    BinaryFileUtility.WriteVarString1(writer, _screenName);
                }
            }
            // The timings, sales values and insight object follow the hash in the same order Read
            // uses.
            BinaryFileUtility.WriteNullable(writer, _viewControllerLoadTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _viewControllerWillAppearTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _viewControllerAppearTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _clientTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _wireTimeMSec);
            writer.Write(_salesItems);
            BinaryFileUtility.WriteNullable(writer, _salesRevenue);
            BinaryFileUtility.WriteObject(writer, _insightData);
            // End, mobile screen data
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Read from binary file
        /// </summary>
        /// <param name="reader"></param>
        public override void Read(BinaryReader reader)
        {
            // This marks the object as binary-read, so Equals compares flags, base data and hashes
            // in full.
            _readFromJson = false;
            // Version is known only after the base record is read, so base.Read must come before
            // anything that depends on the layout.
            base.Read(reader);
            byte dataVersion = Version;
            // Version 0+
            BinaryFileUtility.ReadDateTime(reader, ref _timestamp);
            // Version 2: each bit represents 1 flag
            _bitFlags = reader.ReadByte();
            // The name string is present only under StoreScreenName. Clearing it first stops a
            // name from an earlier read from surviving into a record that has none.
            _screenName = null;
            if (dataVersion > 1)
            {
                // Version 2+
                BinaryFileUtility.ReadNullable(reader, out _screenNameHashDJB2);
                // This is the same test as in Write. The flags byte has already been read, so
                // StoreScreenName reflects this record.
                if (StoreScreenName && _screenNameHashDJB2 != null)
                {
                    BinaryFileUtility.ReadVarString1(reader, ref _screenName);
                }
            }
            else
            {
                // Version 0+ legacy
                _screenNameHashSDBM = reader.ReadUInt32();
                if (StoreScreenName && _screenNameHashSDBM > 0)
                {
                    BinaryFileUtility.ReadVarString1(reader, ref _screenName);
                }
            }
            BinaryFileUtility.ReadNullable(reader, out _viewControllerLoadTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _viewControllerWillAppearTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _viewControllerAppearTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _clientTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _wireTimeMSec);
            _salesItems = reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out _salesRevenue);
            BinaryFileUtility.ReadObject<GlimpseInsightData>(reader, ref _insightData);
            // Optional end, mobile screen data
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Write to JSON string
        /// </summary>
        /// <param name="writer"></param>
        public void Write(out JsonObject writer)
        {
            var innerDictionary = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);
            Write(innerDictionary);
            writer = new JsonObject(innerDictionary);
        }

        /// <summary>
        /// Write to JSON string
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // Each key is added only when its value is present, so readers must treat a missing
            // key as null, zero or false. Add is used, so the dictionary must not already hold any
            // of these keys.
            if (IsValidTimestamp)
            {
                // The timestamp is written as ISO 8601 local time with offset; Read converts it
                // back to UTC.
                writer.Add(ParameterTimestamp, new JsonObject(DateTimeUtility.GetString(_timestamp, DateTimeUtility.Format.Iso8601LocalWithOffset)));
            }
            if (_clientTimeMSec != null)
            {
                writer.Add(ParameterClientTime, new JsonObject(_clientTimeMSec.Value));
            }
            if (_wireTimeMSec != null)
            {
                writer.Add(ParameterWireTime, new JsonObject(_wireTimeMSec.Value));
            }
            if (!string.IsNullOrEmpty(_screenName))
            {
                writer.Add(ParameterScreenName, new JsonObject(_screenName));
            }
            if (_viewControllerLoadTimeMSec != null)
            {
                writer.Add(ParameterViewControllerLoadTime, new JsonObject(_viewControllerLoadTimeMSec.Value));
            }
            if (_viewControllerWillAppearTimeMSec != null)
            {
                writer.Add(ParameterViewControllerWillAppearTime, new JsonObject(_viewControllerWillAppearTimeMSec.Value));
            }
            if (_viewControllerAppearTimeMSec != null)
            {
                writer.Add(ParameterViewControllerAppearTime, new JsonObject(_viewControllerAppearTimeMSec.Value));
            }
            // Zero sales items are left out, and Read then leaves the field at 0.
            if (_salesItems > 0)
            {
                writer.Add(ParameterSalesItems, new JsonObject(_salesItems));
            }
            if (_salesRevenue != null)
            {
                writer.Add(ParameterSalesRevenue, new JsonObject(_salesRevenue.Value));
            }
            // Flags are written as 1, and only when set. StoreScreenName is never written, so it
            // does not survive a JSON round trip.
            if (this.IsConversion)
            {
                writer.Add(ParameterIsConversion, JsonObject.One);
            }
            if (this.IsMemoryWarning)
            {
                writer.Add(ParameterIsMemoryWarning, JsonObject.One);
            }
            if (_insightData != null)
            {
                // Insight values are written into this same dictionary, alongside the keys above.
                _insightData.Write(writer);
            }
        }

        /// <summary>
        /// Read from JSON string
        /// </summary>
        /// <param name="reader"></param>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();
            IDictionary<string, JsonObject> d = reader.DictionaryObject;
            Read(d, true);
        }

        /// <summary>
        /// Read from JSON string
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="doClear"></param>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            // Setting this makes Equals compare names, and only the conversion flag, against this
            // object.
            _readFromJson = true;
            // With doClear false, values are merged into the current state. Missing keys keep
            // their old values, and flags can only be turned on, never off.
            if (doClear)
            {
                Clear();
            }
            JsonObject jo;
            // A timestamp that is not a string is ignored. After Clear that leaves
            // DateTime.MinValue, which IsValidTimestamp treats as absent.
            if (reader.TryGetValue(ParameterTimestamp, out jo) && jo.IsString)
            {
                _timestamp = DateTimeUtility.ConvertStringToDateTimeUtc(jo.StringObject, false);
            }
            if (reader.TryGetValue(ParameterClientTime, out jo))
            {
                _clientTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jo, "client", this);
            }
            if (reader.TryGetValue(ParameterWireTime, out jo))
            {
                _wireTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jo, "wire", this);
            }
            if (reader.TryGetValue(ParameterViewControllerLoadTime, out jo))
            {
                _viewControllerLoadTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jo, "vc-load", this);
            }
            if (reader.TryGetValue(ParameterViewControllerWillAppearTime, out jo))
            {
                _viewControllerWillAppearTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jo, "vc-will-appear", this);
            }
            if (reader.TryGetValue(ParameterViewControllerAppearTime, out jo))
            {
                _viewControllerAppearTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jo, "vc-did-appear", this);
            }
            if (reader.TryGetValue(ParameterScreenName, out jo))
            {
                // This goes through the ScreenName setter, so the name is hashed according to
                // whatever Version this object already holds. Clear does not reset Version.
                ScreenName = jo.StringObject;
            }
            // Only the integer 1 sets the flag; any other value leaves it unchanged.
            if (reader.TryGetValue(ParameterIsConversion, out jo) && jo.IntegerObject == 1)
            {
                IsConversion = true;
            }
            if (reader.TryGetValue(ParameterIsMemoryWarning, out jo) && jo.IntegerObject == 1)
            {
                this.IsMemoryWarning = true;
            }
            if (reader.TryGetValue(ParameterSalesItems, out jo))
            {
                _salesItems = GlimpseDetailsRecord.ValidateByte(jo, "sales-items", this);
            }
            if (reader.TryGetValue(ParameterSalesRevenue, out jo))
            {
                _salesRevenue = GlimpseDetailsRecord.ValidateFloatNullable(jo, "sales-revenue", this);
            }
            // Indicators and tracepoints share one insight object, created by whichever key is
            // handled first. A non-dictionary value under either key is ignored.
            if (reader.TryGetValue("ind", out jo) && jo.IsDictionary)
            {
                if (_insightData == null)
                {
                    _insightData = new GlimpseInsightData();
                }
                _insightData.ReadInsightIndicators(jo.DictionaryObject);
            }
            if (reader.TryGetValue("tra", out jo) && jo.IsDictionary)
            {
                if (_insightData == null)
                {
                    _insightData = new GlimpseInsightData();
                }
                _insightData.ReadInsightTracepoints(jo.DictionaryObject);
            }
        }

        /// <summary>
        /// Clear values
        /// </summary>
        public void Clear()
        {
            // Version, MobileRecord, InvalidDataLabel and the JSON-read marker are not reset here.
            HasInvalidInput = false;
            _bitFlags = 0;
            _clientTimeMSec = null;
            _insightData = null;
            _salesItems = 0;
            _salesRevenue = null;
            _screenName = null;
            _screenNameHashDJB2 = null;
            _screenNameHashSDBM = 0;
            _timestamp = DateTime.MinValue;
            _viewControllerLoadTimeMSec = null;
            _viewControllerWillAppearTimeMSec = null;
            _viewControllerAppearTimeMSec = null;
            _wireTimeMSec = null;
        }

        /// <summary>
        /// Get monitor content for custom debug output
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            MivoRia.Common.Core.Web.HtmlWriter html = new MivoRia.Common.Core.Web.HtmlWriter();
            if (this.IsValidTimestamp)
            {
                html.TableKeyValueRecord("Timestamp (UTC)", DateTimeUtility.GetString(_timestamp, DateTimeUtility.Format.SortableDateTimeBasic));
            }
            if (!string.IsNullOrEmpty(_screenName))
            {
                html.TableKeyValueRecord("Screen-Name", _screenName);
            }
            // Flags are listed only when at least one is set.
            if (_bitFlags > 0)
            {
                html.TableKeyValueRecord("Bit-Flags", EnumerationUtility.GetBitFlagsString<Flags>(_bitFlags, false, true));
            }
            if (_clientTimeMSec != null)
            {
                html.TableKeyValueRecord("Client-Time", _clientTimeMSec.Value);
            }
            if (_wireTimeMSec != null)
            {
                html.TableKeyValueRecord("Wire-Time", _wireTimeMSec.Value);
            }
            if (_viewControllerLoadTimeMSec != null)
            {
                html.TableKeyValueRecord("VC-Load-Time", _viewControllerLoadTimeMSec.Value);
            }
            if (_viewControllerWillAppearTimeMSec != null)
            {
                html.TableKeyValueRecord("VC-Will-Appear-Time", _viewControllerWillAppearTimeMSec.Value);
            }
            if (_viewControllerAppearTimeMSec != null)
            {
                html.TableKeyValueRecord("VC-Appear-Time", _viewControllerAppearTimeMSec.Value);
            }
            if (_salesItems > 0)
            {
                html.TableKeyValueRecord("Sales-Items", _salesItems);
            }
            if (_salesRevenue != null)
            {
                html.TableKeyValueRecord("Sales-Revenue", _salesRevenue.Value);
            }
            if (this.HasInsightData)
            {
                // HasInsightData was checked above, so _insightData is not null here.
                html.Append(_insightData.GetMonitorContent(format));
            }
            return html.ToString();
        }

        /// <summary>
        /// Interface method
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(GlimpseMobileScreenData other)
        {
            // The JSON written by this class holds no version and only the conversion and
            // memory-warning flags. So when either side was read from JSON, the base data is
            // skipped and IsConversion is the only flag compared. Nullable timings and revenue are
            // compared through GetValueOrDefault, so null and 0 count as equal.
            bool b = _readFromJson || other._readFromJson;
            // The name-or-hash test parses as (b || StoreScreenName) ? names : hashes, because ||
            // binds tighter than ?:. If either side came from JSON or StoreScreenName is set, only
            // the name strings are compared. Otherwise both the DJB2 hash (null counting as 0) and
            // the SDBM hash must match.
            return (b || base.Equals(other))
                && (b ? this.IsConversion.Equals(other.IsConversion) : _bitFlags.Equals(other._bitFlags))
                && _timestamp.Equals(other._timestamp)
                && ObjectUtility.Equals<GlimpseInsightData>(_insightData, other._insightData)
                && (b || StoreScreenName ? string.Equals(_screenName, other._screenName) : (_screenNameHashDJB2.GetValueOrDefault().Equals(other._screenNameHashDJB2.GetValueOrDefault()) && _screenNameHashSDBM.Equals(other._screenNameHashSDBM)))
                && (_clientTimeMSec.GetValueOrDefault().Equals(other._clientTimeMSec.GetValueOrDefault()))
                && (_wireTimeMSec.GetValueOrDefault().Equals(other._wireTimeMSec.GetValueOrDefault()))
                && (_viewControllerLoadTimeMSec.GetValueOrDefault().Equals(other._viewControllerLoadTimeMSec.GetValueOrDefault()))
                && (_viewControllerWillAppearTimeMSec.GetValueOrDefault().Equals(other._viewControllerWillAppearTimeMSec.GetValueOrDefault()))
                && (_viewControllerAppearTimeMSec.GetValueOrDefault().Equals(other._viewControllerAppearTimeMSec.GetValueOrDefault())
                && (_salesItems.Equals(other._salesItems) && _salesRevenue.GetValueOrDefault().Equals(other._salesRevenue.GetValueOrDefault())));
        }

        /// <summary>
        /// Interface method
        /// </summary>
        /// <param name="parameters"></param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Randomizing starts from a cleared state, so no field survives from earlier contents.
            Clear();
            // The default version list holds only 2, so randomized data takes the DJB2 hash path
            // unless the parameters say otherwise.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // The range 0 to 7 covers every combination of the three flags.
            _bitFlags = RandomizeUtility.RandomByte(parameters, RandomizeBitFlags);
            _clientTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeClientTimeMSec);
            // A drawn zero becomes null, so a randomized timing is either absent or at least 1 ms.
            // The same applies to the three view-controller times below.
            if (0 == (int?)_clientTimeMSec)
            {
                _clientTimeMSec = null; // hack
            }
            // This must stay after the Version assignment above, because the ScreenName setter
            // chooses the hash method from Version.
            ScreenName = RandomizeUtility.RandomString(parameters, RandomizeScreenName);
            _timestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
            _salesItems = RandomizeUtility.RandomByte(parameters, RandomizeSalesItems);
            // Revenue is drawn only when there are items, so randomized data never has revenue
            // without items.
            if (_salesItems > 0)
            {
                _salesRevenue = RandomizeUtility.RandomFloat(parameters, RandomizeSalesRevenue);
            }
            _viewControllerLoadTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeViewControllerLoadTimeMSec);
            if (0 == (int?)_viewControllerLoadTimeMSec)
            {
                _viewControllerLoadTimeMSec = null; // hack
            }
            _viewControllerWillAppearTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeViewControllerWillAppearTimeMSec);
            if (0 == (int?)_viewControllerWillAppearTimeMSec)
            {
                _viewControllerWillAppearTimeMSec = null; // hack
            }
            _viewControllerAppearTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeViewControllerAppearTimeMSec);
            if (0 == (int?)_viewControllerAppearTimeMSec)
            {
                _viewControllerAppearTimeMSec = null; // hack
            }
            // The value list for this draw holds a single 1 among five entries.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasInsightData))
            {
                _insightData = RandomizeUtility.RandomizeObject<GlimpseInsightData>(parameters);
                // Empty insight data is dropped, so after randomizing HasInsightData is true only
                // when there is content.
                if (!_insightData.HasData)
                {
                    _insightData = null;
                }
            }
        }

        /// <summary>
        /// Get the value of specific flag
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        public bool GetFlag(Flags flag)
        {
            // Any nonzero overlap counts as set, so a combined value returns true if any one of
            // its bits is set.
            return 0 < (_bitFlags & (byte)flag);
        }

        /// <summary>
        /// Interface method
        /// </summary>
        /// <param name="metricType"></param>
        /// <param name="helperData"></param>
        /// <returns></returns>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? value = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.ClientTime:
                    value = _clientTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.ConversionsCount:
                    // The value is 1 or 0 per screen, so a sum over screens counts conversions.
                    // Memory warnings work the same way.
                    value = this.IsConversion ? 1 : 0;
                    break;

                case AvailablePartitionTestReportMetricType.ViewControllerAppearTime:
                    value = _viewControllerAppearTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.ViewControllerWillAppearTime:
                    value = _viewControllerWillAppearTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.MemoryWarningCount:
                    value = this.IsMemoryWarning ? 1 : 0;
                    break;

                case AvailablePartitionTestReportMetricType.CustomDataTagValue:
                    // Without insight data the value stays null.
                    if (_insightData != null)
                    {
                        value = _insightData.GetIndicatorValue(helperData.InsightIndicatorId);
                    }
                    break;

                case AvailablePartitionTestReportMetricType.GlimpseScreenCount:
                    // Here for insight map, which is aggregated with null majorLabel, so it's a count metric
                    value = 1;
                    break;

                case AvailablePartitionTestReportMetricType.ViewControllerLoadTime:
                    value = _viewControllerLoadTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.SalesItems:
                    // Zero items gives 0 here. AggregateMeasurement, by contrast, adds nothing for
                    // this metric when the count is 0.
                    value = _salesItems;
                    break;

                case AvailablePartitionTestReportMetricType.SalesRevenue:
                    value = _salesRevenue;
                    break;

                case AvailablePartitionTestReportMetricType.ViewControllerResponseTime:
                    value = this.ViewControllerResponseTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.WireTime:
                    value = _wireTimeMSec;
                    break;

            }
            return value;
        }

        /// <summary>
        /// Interface method
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="metricType"></param>
        /// <param name="helperData"></param>
        /// <returns></returns>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool aggregated = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.ClientTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _clientTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ConversionsCount:
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, this.IsConversion, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.ViewControllerAppearTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _viewControllerAppearTimeMSec, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.ViewControllerWillAppearTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _viewControllerWillAppearTimeMSec, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.MemoryWarningCount:
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, this.IsMemoryWarning, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.CustomDataTagValue:
                    // Without insight data nothing is aggregated and the result is false.
                    aggregated = _insightData?.AggregateMeasurement(measurement, helperData) ?? false;
                    break;

                case AvailablePartitionTestReportMetricType.GlimpseScreenCount:
                    // Here for insight map, which is aggregated with null majorLabel, so it's a count metric
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.ViewControllerLoadTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _viewControllerLoadTimeMSec, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.SalesItems:
                    // A screen with no sales items adds no measurement and returns false.
                    if (_salesItems > 0)
                    {
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int)_salesItems, helperData);
                    }
                    break;

                case AvailablePartitionTestReportMetricType.SalesRevenue:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _salesRevenue, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.ViewControllerResponseTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, this.ViewControllerResponseTimeMSec, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.WireTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _wireTimeMSec, helperData);
                    break;

            }
            return aggregated;
        }

        /// <summary>
        /// Interface method
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="delGenerateObject"></param>
        /// <returns></returns>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object output = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.InsightTracepointValuesAll:
                    // Can call this per screen, for tables
                    output = _insightData?.GetAllTracepointValues(true) ?? string.Empty;
                    break;

                case AvailableLightCustomReportNonDateKey.ScreenNameAbsolute:
                case AvailableLightCustomReportNonDateKey.CustomDataTag:
                    output = delGenerateObject(this, filter) ?? string.Empty;
                    break;

                case AvailableLightCustomReportNonDateKey.InsightTracepointValue:
                    // A missing associated object id is looked up as id 0.
                    output = (_insightData != null) ? _insightData.GetTracepointValue(filter.FilterAssociatedObjectId.GetValueOrDefault()) : string.Empty;
                    break;

                default:
                    // Any other dimension is answered by the mobile record. With no record
                    // attached the key is null.
                    if (_mobileRecord != null)
                    {
                        output = _mobileRecord.GetDimensionKey(filter, delGenerateObject);
                    }
                    break;
            }
            return output;
        }

        /// <summary>
        /// The screen name is only hashed on the server, so this is a utility for cleaning that up on a cached object.
        /// </summary>
        public void ResetScreenNameFlag()
        {
            // Only StoreScreenName is cleared; the other flags are untouched.
            SetFlag(Flags.StoreScreenName, false);
        }

        /// <summary>
        /// Set the value of specific flag
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="add"></param>
        public void SetFlag(Flags flag, bool add)
        {
            // Clearing uses the complement of the flag, cut to a byte. Example: for
            // StoreScreenName (4), ~4 as a byte is 251, and 7 & 251 = 3. That leaves only
            // IsConversion and IsMemoryWarning set.
            if (add)
            {
                // Set flag, turn it on
                _bitFlags |= (byte)flag;
            }
            else
            {
                // Reset flag, turn it off
                _bitFlags &= (byte)~flag;
            }
        }

        /// <summary>
        /// Apply contextual data
        /// </summary>
        /// <param name="glimpseSite"></param>
        /// <param name="package"></param>
        public void ApplyInsight(FeederGlimpseSite glimpseSite, FeederGlimpseSitePackage package)
        {
            // This does nothing without a package or without insight data.
            if (package != null && _insightData != null)
            {
                _insightData.ApplyInsight(glimpseSite, package);
            }
        }

        /// <summary>
        /// If successful, insight data exists, and this may bypass overflow checks of max count
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <param name="maxIndicators"></param>
        /// <returns></returns>
        public bool AddInsightIndicator(int id, float value, byte maxIndicators = 30)
        {
            // The insight object is created before the add and kept even if the add fails. So
            // HasInsightData can be true with nothing added. The tracepoint and token variants
            // below behave the same way.
            if (_insightData == null)
            {
                _insightData = new GlimpseInsightData();
            }
            return _insightData.AddIndicator(id, value, maxIndicators);
        }

        /// <summary>
        /// If successful, insight data exists, and this may bypass overflow checks of max count
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool AddInsightIndicatorByToken(string id, float value)
        {
            if (_insightData == null)
            {
                _insightData = new GlimpseInsightData();
            }
            return _insightData.AddIndicatorByToken(id, value);
        }

        /// <summary>
        /// If successful, glimpse insight data exists.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <param name="maxTracepoints"></param>
        /// <returns></returns>
        public bool AddInsightTracepoint(int id, string value, byte maxTracepoints = 30)
        {
            if (_insightData == null)
            {
                _insightData = new GlimpseInsightData();
            }
            return _insightData.AddTracepoint(id, value, maxTracepoints);
        }

        /// <summary>
        /// If successful, glimpse insight data exists.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool AddInsightTracepointByToken(string id, string value)
        {
            if (_insightData == null)
            {
                _insightData = new GlimpseInsightData();
            }
            return _insightData.AddTracepointByToken(id, value);
        }

        /// <summary>
        /// When we cache, if the StoreScreenName flag is clear, then all we really need is the hash.
        /// This will convert the screen name into a hash and clear the string, a little bit manual.
        /// This operation is irreversible unless we cache the original string.
        /// </summary>
        public void PrepareForCache()
        {
            // A null DJB2 hash fails this test, so data with only an SDBM hash keeps its name
            // string. Once the name is cleared it cannot be rebuilt from the hash.
            if (_screenNameHashDJB2 > 0 && !StoreScreenName)
            {
                _screenName = null;
            }
        }

        /// <summary>
        /// Bit flags stored with the screen data
        /// </summary>
        [FlagsAttribute]
        public enum Flags : int
        {
            /// <summary>
            /// No flags
            /// </summary>
            None = 0,

            /// <summary>
            /// Screen is a designated conversion screen
            /// </summary>
            IsConversion = 1,

            /// <summary>
            /// Device encountered low memory
            /// </summary>
            IsMemoryWarning = 2,

            /// <summary>
            /// Screen name is stored along with the hash
            /// </summary>
            StoreScreenName = 4,
        }
    }
}
