/*
 * Extends the base synthetic-node raw record with custom dimension and metric counters,
 * dictionaries of custom dimensions and custom metric measurements keyed by integer id, and ping
 * loss, round-trip and packet figures. The data is persisted three ways: a versioned binary layout
 * in which one version byte decides which later fields follow, and JSON and XML forms with
 * counters under the base's counters key and dictionaries under an "Insight" key. Every override
 * calls the base implementation first, so this class's fields always follow the base's data.
 * Update fills the record from a test result, and Randomize generates test data shaped by the same
 * version gates. GetMetricValue, AggregateMeasurement, GetDimensionKey, HandleMacros and the
 * monitor HTML methods read the record back for reports. The two stored counters are kept apart
 * from the dictionaries and need not match their sizes.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Abstract layer between the base raw data and concrete custom-test records; subclasses can
    /// override the two aggregation hooks near the end to choose which custom elements Update keeps
    /// in the dictionaries.
    /// </summary>
    public abstract class BaseSyntheticNodeCustomRawData : BaseSyntheticNodeRawData, IEquatable<BaseSyntheticNodeCustomRawData>
    {
        #region Statics

        /// <summary>
        /// Parent key, used as both a JSON key and an XML element name, under which the two
        /// dictionaries are written and read back.
        /// </summary>
        private const string JsonKeyInsight = "Insight";
        /// <summary>
        /// The counter sub-keys use the same strings as the dictionary sub-keys below, but they sit
        /// under a different parent (the base's counters key rather than Insight), so the two never
        /// meet in one dictionary.
        /// </summary>
        private const string JsonSubKeyCountCustomDimensions = "Tracepoints";
        private const string JsonSubKeyCountCustomMetrics = "Indicators";
        private const string JsonSubKeyCustomDimensions = "Tracepoints";
        private const string JsonSubKeyCustomMetrics = "Indicators";
        #endregion Statics

        #region Constants

        /// <summary>
        /// Current binary layout version of this class's block. Fields are gated on it: above 1 the
        /// ping loss and round-trip time follow, above 2 the dimension dictionary, above 3 the
        /// packet counts.
        /// </summary>
        public const byte CurrentVersionValueCustom = 4;
        public const string ClassName = "BaseSyntheticNodeCustomRawData";

        public const string RandomizeVersionCustomKey = "BaseSyntheticNodeCustomRawData.Version";

        /// <summary>
        /// Used by Randomize to pick VersionCustom; built with the current version as its only
        /// value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionCustom = new RandomizeParameter(RandomizeVersionCustomKey,
                                                                                                    CurrentVersionValueCustom);

        public const string RandomizeCustomMetricsCountKey = "BaseSyntheticNodeCustomRawData.CustomMetricsCount";

        /// <summary>
        /// Value list for the random custom metric count; 0 appears three times, so it outnumbers
        /// 1, 2 and 3 in the list.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCustomMetricsCount = new RandomizeParameter(RandomizeCustomMetricsCountKey,
                                                                                                        0,
                                                                                                        0,
                                                                                                        0,
                                                                                                        1,
                                                                                                        2,
                                                                                                        3);

        public const string RandomizeCustomDimensionsCountKey = "BaseSyntheticNodeCustomRawData.CustomDimensionsCount";

        /// <summary>
        /// Same value list as the metric count, used for the random custom dimension count.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCustomDimensionCount = new RandomizeParameter(RandomizeCustomDimensionsCountKey,
                                                                                                          0,
                                                                                                          0,
                                                                                                          0,
                                                                                                          1,
                                                                                                          2,
                                                                                                          3);

        public const string RandomizeHasPingDataKey = "BaseSyntheticNodeCustomRawData.HasPingData";

        /// <summary>
        /// Fed to RandomBoolean in Randomize to decide whether any ping data is generated; the list
        /// holds four 0 entries and a single 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasPingData = new RandomizeParameter(RandomizeHasPingDataKey,
                                                                                                 0,
                                                                                                 0,
                                                                                                 0,
                                                                                                 0,
                                                                                                 1);

        public const string RandomizePingPacketLossPctKey = "BaseSyntheticNodeCustomRawData.PingPacketLossPct";

        /// <summary>
        /// Bounds for the random loss percentage; Randomize rounds the drawn value to one decimal,
        /// and when it comes out at 100 no round-trip time is drawn.
        /// </summary>
        private static readonly RandomizeParameter RandomizePingPacketLossPct = new RandomizeParameter(RandomizePingPacketLossPctKey,
                                                                                                       0,
                                                                                                       100);

        public const string RandomizePingPacketsSentKey = "BaseSyntheticNodeCustomRawData.PingPacketsSent";

        /// <summary>
        /// Candidate packet counts for PingPacketsSent; only used when the custom version is above
        /// 3.
        /// </summary>
        private static readonly RandomizeParameter RandomizePingPacketsSent = new RandomizeParameter(RandomizePingPacketsSentKey,
                                                                                                     3,
                                                                                                     5,
                                                                                                     10);

        public const string RandomizePingPacketsSuccessKey = "BaseSyntheticNodeCustomRawData.PingPacketsSuccess";

        /// <summary>
        /// Drawn success count, later clamped to the sent count with Math.Min, so sent 5 and a
        /// drawn 8 give 5.
        /// </summary>
        private static readonly RandomizeParameter RandomizePingPacketsSuccess = new RandomizeParameter(RandomizePingPacketsSuccessKey,
                                                                                                        0,
                                                                                                        10);

        public const string RandomizePingRoundTripTimeMSecAvgKey = "BaseSyntheticNodeCustomRawData.PingRoundTripTimeMSecAvg";

        /// <summary>
        /// Bounds for the random average round-trip time in milliseconds.
        /// </summary>
        private static readonly RandomizeParameter RandomizePingRoundTripTimeMSecAvg = new RandomizeParameter(RandomizePingRoundTripTimeMSecAvgKey, 1, 500);

        #endregion Constants

        #region Attributes

        /// <summary>
        /// Stored counter, separate from the dictionary size; Update adds to it and caps the sum at
        /// 255, and Clear resets it to 0.
        /// </summary>
        private byte _countCustomMetrics;
        private byte _countCustomDimensions;
        /// <summary>
        /// Both dictionaries may be null; JSON and XML Read, Update and Randomize create them on
        /// demand, and Clear empties them without setting them back to null.
        /// </summary>
        private SyntheticNodeCustomTestDataElementDimensionDictionaryRaw _customDimensionDictionary;
        private SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw _customMetricDictionary;
        /// <summary>
        /// Starts at the current version so a new instance writes the newest layout;
        /// ReadNoEndOfRecord overwrites it with the stored byte, so an older record keeps its old
        /// layout.
        /// </summary>
        private byte _versionCustom = CurrentVersionValueCustom;
        /// <summary>
        /// Null means no ping loss is known; Equals treats null like 0 and the monitor shows an
        /// empty cell.
        /// </summary>
        private float? _pingPacketLossPct;
        private int? _pingRoundTripTimeMSecAvg;

        #endregion Attributes

        #region Public Properties

        public byte CountCustomDimensions
        {
            get
            {
                return _countCustomDimensions;
            }
            set
            {
                _countCustomDimensions = value;
            }
        }

        /// <summary>
        /// Gives 0 when the dictionary is null; the Write methods use this to decide whether an
        /// Insight section is emitted at all.
        /// </summary>
        public byte CountCustomDimensionsFromDictionary
        {
            get
            {
                // A positive value here implies the dictionary is non-null, which is what lets the
                // Write methods call into it without their own null check.
                return (byte)(_customDimensionDictionary?.Count ?? 0);
            }
        }

        public byte CountCustomMetrics
        {
            get
            {
                return _countCustomMetrics;
            }
            set
            {
                _countCustomMetrics = value;
            }
        }

        public byte CountCustomMetricsFromDictionary
        {
            get
            {
                return (byte)(_customMetricDictionary?.Count ?? 0);
            }
        }

        /// <summary>
        /// Returns the field itself, not a copy, and may be null when no metrics were read, updated
        /// or randomized.
        /// </summary>
        public SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw InsightDictionary
        {
            get
            {
                return _customMetricDictionary;
            }
        }

        public override float? PingPacketLossPct
        {
            get
            {
                return _pingPacketLossPct;
            }
            set
            {
                _pingPacketLossPct = value;
            }
        }

        /// <summary>
        /// Persisted in the binary layout only from custom version 4; the JSON and XML paths in
        /// this class neither write nor read it.
        /// </summary>
        public override ushort PingPacketsSent
        {
            get;
            set;
        }

        public override ushort PingPacketsSuccess
        {
            get;
            set;
        }

        /// <summary>
        /// Backed by its own field so the binary, JSON and XML paths can pass it by ref or out.
        /// </summary>
        public override int? PingRoundTripMSecAvg
        {
            get
            {
                return _pingRoundTripTimeMSecAvg;
            }
            set
            {
                _pingRoundTripTimeMSecAvg = value;
            }
        }

        /// <summary>
        /// The private setter runs the value through ValidateVersionForReading and is only used by
        /// Randomize; ReadNoEndOfRecord assigns the field directly and so skips it.
        /// </summary>
        public byte VersionCustom
        {
            get { return _versionCustom; }
            private set { _versionCustom = ValidateVersionForReading(value, CurrentVersionValueCustom); }
        }

        /// <summary>
        /// Builds a new list on each call, with TracepointAll placed ahead of the base's
        /// dimensions.
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> registeredDimensions = new List<AvailableLightCustomReportNonDateKey>();
                registeredDimensions.Add(AvailableLightCustomReportNonDateKey.TracepointAll);
                registeredDimensions.AddRange(base.RegisteredDimensions);
                return registeredDimensions;
            }
        }

        /// <summary>
        /// Adds the two custom counters and the five ping metrics ahead of the base's metrics.
        /// GetMetricValue and AggregateMeasurement here handle the two counters and the indicator
        /// average and pass every other type, including the ping ones, to the base.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> registeredMetrics = new List<AvailablePartitionTestReportMetricType>();
                registeredMetrics.Add(AvailablePartitionTestReportMetricType.MeasurementTracepointCustomCount);
                registeredMetrics.Add(AvailablePartitionTestReportMetricType.MeasurementIndicatorCustomCount);

                registeredMetrics.Add(AvailablePartitionTestReportMetricType.MeasurementPingPacketLossPct);
                registeredMetrics.Add(AvailablePartitionTestReportMetricType.MeasurementPingPacketLossCount);
                registeredMetrics.Add(AvailablePartitionTestReportMetricType.MeasurementPingPacketSent);
                registeredMetrics.Add(AvailablePartitionTestReportMetricType.MeasurementPingPacketSuccess);
                registeredMetrics.Add(AvailablePartitionTestReportMetricType.MeasurementPingRoundTripTimeMSecAvg);

                registeredMetrics.AddRange(base.RegisteredMetrics);
                return registeredMetrics;
            }
        }

        /// <summary>
        /// Returns the field itself and may be null; GetDimensionKey and HandleMacros read the same
        /// field.
        /// </summary>
        public override SyntheticNodeCustomTestDataElementDimensionDictionaryRaw TracepointDictionary
        {
            get
            {
                return _customDimensionDictionary;
            }
        }

        #endregion Public Properties

        #region Construction

        protected BaseSyntheticNodeCustomRawData()
            : base()
        {
        }

        /// <summary>
        /// Copies the base first, then the counters and ping values; each dictionary is rebuilt
        /// through its own copy constructor, and a null dictionary stays null.
        /// </summary>
        protected BaseSyntheticNodeCustomRawData(BaseSyntheticNodeCustomRawData copyFrom)
            : base(copyFrom)
        {
            _countCustomDimensions = copyFrom._countCustomDimensions;
            _countCustomMetrics = copyFrom._countCustomMetrics;

            if (null != copyFrom._customMetricDictionary)
            {
                _customMetricDictionary = new SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw(copyFrom._customMetricDictionary);
            }

            _pingPacketLossPct = copyFrom._pingPacketLossPct;
            _pingRoundTripTimeMSecAvg = copyFrom._pingRoundTripTimeMSecAvg;
            PingPacketsSent = copyFrom.PingPacketsSent;
            PingPacketsSuccess = copyFrom.PingPacketsSuccess;

            if (null != copyFrom._customDimensionDictionary)
            {
                _customDimensionDictionary = new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw(copyFrom._customDimensionDictionary);
            }
        }

        /// <summary>
        /// Builds the base's parameters first, always requesting base version 16 whatever version
        /// is passed here, then lets RandomizeUtility add this class's version entry under
        /// RandomizeVersionCustomKey.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> retval = BaseSyntheticNodeRawData.GetVersionParameters(16, parameters);
            return RandomizeUtility.GetVersionParameters(version,
                                                         retval,
                                                         CurrentVersionValueCustom,
                                                         RandomizeVersionCustomKey);
        }

        #endregion Construction

        #region Public Indexers

        /// <summary>
        /// Looks up a custom metric measurement by its element id; gives null when no metric
        /// dictionary exists.
        /// </summary>
        public ThinFloatMedianMeasurement this[int customTestDataElementId]
        {
            get
            {
                ThinFloatMedianMeasurement retval = null;
                if (null != _customMetricDictionary)
                {
                    retval = _customMetricDictionary[customTestDataElementId];
                }
                return retval;
            }
        }

        #endregion Public Indexers

        #region Methods - Public - IO - Read/Write - BasePersistentDataWithCrc

        /// <summary>
        /// Layout after the base: version byte, dimension count, metric count, metric dictionary,
        /// then the version-gated fields. ReadNoEndOfRecord reads in exactly this order, so any new
        /// field must be added at the end behind a new version check on both sides.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // This classes data
            writer.Write(ValidateVersionForWriting(ref _versionCustom, CurrentVersionValueCustom));
            writer.Write(_countCustomDimensions);
            writer.Write(_countCustomMetrics);

            // The metric dictionary is written in every version, while the dimension dictionary
            // below only appears from version 3.
            BinaryFileUtility.WriteObject(writer, _customMetricDictionary);

            // For example version 3 writes the ping loss and round-trip time and the dimension
            // dictionary but stops before the packet counts.
            if (1 < _versionCustom)
            {
                BinaryFileUtility.WriteNullable(writer, _pingPacketLossPct);
                BinaryFileUtility.WriteNullable(writer, _pingRoundTripTimeMSecAvg);

                if (2 < _versionCustom)
                {
                    BinaryFileUtility.WriteObject(writer, _customDimensionDictionary);

                    if (3 < _versionCustom)
                    {
                        writer.Write(PingPacketsSent);
                        writer.Write(PingPacketsSuccess);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors WriteNoEndOfRecord field by field; reading out of order would shift every later
        /// byte, including those of subclasses.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // The raw byte is stored without going through the VersionCustom setter, so the gates
            // below follow the version the record was written with.
            _versionCustom = reader.ReadByte();

            _countCustomDimensions = reader.ReadByte();
            _countCustomMetrics = reader.ReadByte();

            // The metric dictionary exists in every version, so it is read before any gate.
            BinaryFileUtility.ReadObject(reader, ref _customMetricDictionary, false);

            // Clears the optional fields before the gates so that reading an older record into a
            // reused instance leaves no values from an earlier read; a version 1 record, for
            // example, ends right after the metric dictionary.
            _pingPacketLossPct = default(float?);
            _pingRoundTripTimeMSecAvg = default(int?);
            PingPacketsSent = 0;
            PingPacketsSuccess = 0;
            _customDimensionDictionary = null;

            // The nesting matches the write side: each higher version carries all fields of the
            // lower ones plus its own.
            if (1 < _versionCustom)
            {
                BinaryFileUtility.ReadNullable(reader, out _pingPacketLossPct);
                BinaryFileUtility.ReadNullable(reader, out _pingRoundTripTimeMSecAvg);

                if (2 < _versionCustom)
                {
                    BinaryFileUtility.ReadObject(reader, ref _customDimensionDictionary, false);

                    if (3 < _versionCustom)
                    {
                        PingPacketsSent = reader.ReadUInt16();
                        PingPacketsSuccess = reader.ReadUInt16();
                    }
                }
            }
        }

        #endregion Methods - Public - IO - Read/Write - BasePersistentDataWithCrc

        #region Methods - Public - IO

        /// <summary>
        /// Counters are written only when non-zero, and the Insight section only when a dictionary
        /// has entries, so an empty record adds nothing but what WritePing writes; packet counts
        /// are not part of the JSON form.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);

            if (0 < _countCustomDimensions
                || 0 < _countCustomMetrics)
            {
                // Gets the sub-dictionary under the base's counters key, where the two counts are
                // added as Tracepoints and Indicators.
                IDictionary<string, JsonObject> jsonDictionaryCounters = JsonObject.GetJsonDictionaryForWriting(dictionary,
                                                                                                                JsonKeyCounters);
                if (0 < _countCustomDimensions)
                {
                    // Stored as a long, the integer form the JSON reader checks for with
                    // IsInteger.
                    jsonDictionaryCounters[JsonSubKeyCountCustomDimensions] = new JsonObject((long)_countCustomDimensions);
                }

                if (0 < _countCustomMetrics)
                {
                    jsonDictionaryCounters[JsonSubKeyCountCustomMetrics] = new JsonObject((long)_countCustomMetrics);
                }
            }

            if (0 < CountCustomDimensionsFromDictionary
                || 0 < CountCustomMetricsFromDictionary)
            {
                IDictionary<string, JsonObject> jsonDictionaryInsight = JsonObject.GetJsonDictionaryForWriting(dictionary,
                                                                                                               JsonKeyInsight);
                JsonObject jsonObject;

                if (0 < CountCustomDimensionsFromDictionary)
                {
                    // Safe to dereference: a positive count from the dictionary property implies
                    // the dictionary is not null.
                    _customDimensionDictionary.Write(out jsonObject);

                    // A dictionary that gives back no JSON object adds no sub-key.
                    if (null != jsonObject)
                    {
                        jsonDictionaryInsight[JsonSubKeyCustomDimensions] = jsonObject;
                    }
                }

                if (0 < CountCustomMetricsFromDictionary)
                {
                    _customMetricDictionary.Write(out jsonObject);

                    if (null != jsonObject)
                    {
                        jsonDictionaryInsight[JsonSubKeyCustomMetrics] = jsonObject;
                    }
                }
            }

            // Ping loss and round-trip time are written through the shared helper in
            // SyntheticNodePingRawData, with the same layout as plain ping records.
            SyntheticNodePingRawData.WritePing(dictionary,
                                               _pingPacketLossPct,
                                               _pingRoundTripTimeMSecAvg);
        }

        /// <summary>
        /// Unlike the binary reader, a missing key leaves the matching field as it was; an existing
        /// dictionary is reused and read into rather than replaced.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);

            JsonObject jsonObject;
            IDictionary<string, JsonObject> jsonDictionary = JsonObject.GetJsonDictionaryForReading(dictionary,
                                                                                                    JsonKeyCounters);

            if (null != jsonDictionary)
            {
                // A non-integer value is skipped and the counter keeps its current value.
                if (jsonDictionary.TryGetValue(JsonSubKeyCountCustomDimensions, out jsonObject)
                    && jsonObject.IsInteger)
                {
                    // The integer goes through MathUtility.ValidateByte with 255 and 0 before it
                    // is stored in the byte field.
                    _countCustomDimensions = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, 0);
                }

                if (jsonDictionary.TryGetValue(JsonSubKeyCountCustomMetrics, out jsonObject)
                    && jsonObject.IsInteger)
                {
                    _countCustomMetrics = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, 0);
                }
            }

            jsonDictionary = JsonObject.GetJsonDictionaryForReading(dictionary,
                                                                    JsonKeyInsight);
            if (null != jsonDictionary)
            {
                if (jsonDictionary.TryGetValue(JsonSubKeyCustomDimensions,
                                               out jsonObject))
                {
                    // The dictionary is only created when its key is present, so a record with no
                    // Insight data keeps a null dictionary.
                    if (null == _customDimensionDictionary)
                    {
                        _customDimensionDictionary = new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw();
                    }
                    _customDimensionDictionary.Read(jsonObject);
                }

                if (jsonDictionary.TryGetValue(JsonSubKeyCustomMetrics,
                                               out jsonObject))
                {
                    if (null == _customMetricDictionary)
                    {
                        _customMetricDictionary = new SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw();
                    }
                    _customMetricDictionary.Read(jsonObject);
                }
            }

            // Because these are out arguments, the helper must assign both ping fields, so they
            // are overwritten even when the JSON holds no ping data.
            SyntheticNodePingRawData.ReadPing(dictionary,
                                              out _pingPacketLossPct,
                                              out _pingRoundTripTimeMSecAvg);
        }

        /// <summary>
        /// Same structure as the JSON writer, with the key strings used as element names and the
        /// same conditions for the counters and Insight nodes.
        /// </summary>
        public override void Write(XmlNode parent,
                                   XmlDocument document)
        {
            base.Write(parent, document);

            if (0 < _countCustomDimensions
                || 0 < _countCustomMetrics)
            {
                XmlNode xmlNode = XmlUtility.GetXmlNodeForWriting(parent,
                                                                  document,
                                                                  JsonKeyCounters);

                if (0 < _countCustomDimensions)
                {
                    // Writes the count as the value of a child element named after the counter
                    // sub-key.
                    XmlUtility.GetXmlNodeForWritingValue(xmlNode,
                                                         document,
                                                         JsonSubKeyCountCustomDimensions,
                                                         _countCustomDimensions);
                }

                if (0 < _countCustomMetrics)
                {
                    XmlUtility.GetXmlNodeForWritingValue(xmlNode,
                                                         document,
                                                         JsonSubKeyCountCustomMetrics,
                                                         _countCustomMetrics);
                }
            }

            if (0 < CountCustomDimensionsFromDictionary
                || 0 < CountCustomMetricsFromDictionary)
            {
                XmlNode xmlNodeInsight = XmlUtility.GetXmlNodeForWriting(parent,
                                                                         document,
                                                                         JsonKeyInsight);

                if (0 < CountCustomDimensionsFromDictionary)
                {
                    XmlNode xmlNodeCustomDimensions = XmlUtility.GetXmlNodeForWriting(xmlNodeInsight,
                                                                                      document,
                                                                                      JsonSubKeyCustomDimensions);
                    // Safe to dereference, since a positive count from the dictionary property
                    // implies a non-null dictionary.
                    _customDimensionDictionary.Write(xmlNodeCustomDimensions, document);
                }

                if (0 < CountCustomMetricsFromDictionary)
                {
                    XmlNode xmlNodeCustomMetrics = XmlUtility.GetXmlNodeForWriting(xmlNodeInsight,
                                                                                   document,
                                                                                   JsonSubKeyCustomMetrics);
                    _customMetricDictionary.Write(xmlNodeCustomMetrics, document);
                }
            }

            SyntheticNodePingRawData.WritePing(parent,
                                               document,
                                               _pingPacketLossPct,
                                               _pingRoundTripTimeMSecAvg);
        }

        /// <summary>
        /// Mirrors the XML writer; absent elements leave the counters and dictionaries unchanged,
        /// as in the JSON reader.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);

            XmlNode xmlNode;
            XmlNode xmlNodeCounters = XmlUtility.GetXmlNodeForReading(parent,
                                                                      JsonKeyCounters);

            if (null != xmlNodeCounters)
            {
                xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeCounters,
                                                          JsonSubKeyCountCustomDimensions);
                if (null != xmlNode)
                {
                    // The element's content is turned into a byte by XmlUtility.GetXmlNodeByte.
                    _countCustomDimensions = XmlUtility.GetXmlNodeByte(xmlNode);
                }

                xmlNode = XmlUtility.GetXmlNodeForReading(xmlNodeCounters,
                                                          JsonSubKeyCountCustomMetrics);
                if (null != xmlNode)
                {
                    _countCustomMetrics = XmlUtility.GetXmlNodeByte(xmlNode);
                }
            }

            XmlNode xmlNodeInsight = XmlUtility.GetXmlNodeForReading(parent,
                                                                     JsonKeyInsight);
            if (null != xmlNodeInsight)
            {
                XmlNode xmlNodeCustomDimensions = XmlUtility.GetXmlNodeForReading(xmlNodeInsight,
                                                                                  JsonSubKeyCustomDimensions);
                if (null != xmlNodeCustomDimensions)
                {
                    // As in the JSON reader, a dictionary is created only when its element exists
                    // and is otherwise reused.
                    if (null == _customDimensionDictionary)
                    {
                        _customDimensionDictionary = new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw();
                    }
                    _customDimensionDictionary.Read(xmlNodeCustomDimensions);
                }

                XmlNode xmlNodeCustomMetrics = XmlUtility.GetXmlNodeForReading(xmlNodeInsight,
                                                                               JsonSubKeyCustomMetrics);
                if (null != xmlNodeCustomMetrics)
                {
                    if (null == _customMetricDictionary)
                    {
                        _customMetricDictionary = new SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw();
                    }
                    _customMetricDictionary.Read(xmlNodeCustomMetrics);
                }
            }

            // Out arguments again, so the ping fields are always reassigned by the helper.
            SyntheticNodePingRawData.ReadPing(parent,
                                              out _pingPacketLossPct,
                                              out _pingRoundTripTimeMSecAvg);
        }

        #endregion Methods - Public - IO

        #region Methods - Public - Equality

        /// <summary>
        /// Records of another derived type fail the cast and compare unequal.
        /// </summary>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            BaseSyntheticNodeCustomRawData bsndrd = other as BaseSyntheticNodeCustomRawData;
            return null != bsndrd && Equals(bsndrd);
        }

        /// <summary>
        /// Nullable ping values are compared through GetValueOrDefault, so a null loss equals a
        /// loss of 0. The dictionaries are compared with ObjectUtility.Equals.
        /// </summary>
        public bool Equals(BaseSyntheticNodeCustomRawData other)
        {
            // The version byte and the packet counts only survive the binary round trip, so they
            // are compared only when either side was read from binary, and the packet counts only
            // from version 4 on.
            bool readFromBinary = IsReadFromBinary || other.IsReadFromBinary;

            return base.Equals(other)
                && (!readFromBinary
                    || _versionCustom.Equals(other._versionCustom))
                && _countCustomDimensions.Equals(other._countCustomDimensions)
                && _countCustomMetrics.Equals(other._countCustomMetrics)

                && _pingPacketLossPct.GetValueOrDefault().Equals(other._pingPacketLossPct.GetValueOrDefault())
                && _pingRoundTripTimeMSecAvg.GetValueOrDefault().Equals(other._pingRoundTripTimeMSecAvg.GetValueOrDefault())
                && ObjectUtility.Equals(_customDimensionDictionary,
                                        other._customDimensionDictionary)
                && ObjectUtility.Equals(_customMetricDictionary,
                                        other._customMetricDictionary)
                && ((!readFromBinary
                     || _versionCustom < 4)
                    || (PingPacketsSent.Equals(other.PingPacketsSent)
                        && PingPacketsSuccess.Equals(other.PingPacketsSuccess)));
        }

        #endregion Methods - Public - Equality

        #region Methods - Public - Data Related

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The base is randomized first so its state is settled before this class's fields are
            // drawn.
            base.Randomize(parameters);

            // Goes through the VersionCustom setter, so the drawn value is validated like a read
            // version; the gates below then use it.
            VersionCustom = RandomizeUtility.RandomByte(parameters,
                                                        RandomizeVersionCustom);
            _countCustomDimensions = RandomizeUtility.RandomByte(parameters,
                                                                 RandomizeCustomDimensionCount);
            _countCustomMetrics = RandomizeUtility.RandomByte(parameters,
                                                              RandomizeCustomMetricsCount);

            // Reset first because the packet counts are only drawn on the version 4 path further
            // down.
            PingPacketsSent = 0;
            PingPacketsSuccess = 0;

            // The dimension dictionary is only generated from version 3, the first version whose
            // binary layout stores it, so randomized records survive a binary round trip.
            if (0 < _countCustomDimensions && _versionCustom > 2)
            {
                // A null parameters argument is replaced here so the count entry can be stored; a
                // non-null caller dictionary is changed in place.
                if (null == parameters)
                {
                    parameters = new Dictionary<string, RandomizeParameter>();
                }
                // Passes the drawn count to the dictionary's Randomize through the shared
                // parameters, replacing any entry the caller put under that key.
                parameters["SyntheticNodeCustomTestDataElementDimensionDictionaryRaw.Count"] = new RandomizeParameter("SyntheticNodeCustomTestDataElementDimensionDictionaryRaw.Count",
                                                                                                                      _countCustomDimensions);
                _customDimensionDictionary = new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw();
                _customDimensionDictionary.Randomize(parameters);
            }

            // The metric dictionary has no version gate because every binary version stores it.
            if (0 < _countCustomMetrics)
            {
                if (null == parameters)
                {
                    parameters = new Dictionary<string, RandomizeParameter>();
                }
                parameters["SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw.Count"] = new RandomizeParameter("SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw.Count",
                                                                                                                              _countCustomMetrics);
                _customMetricDictionary = new SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw();
                _customMetricDictionary.Randomize(parameters);
            }

            // Short-circuit order matters: RandomBoolean is only called for versions above 1, the
            // versions that store ping data.
            if (1 < _versionCustom
                && RandomizeUtility.RandomBoolean(parameters, RandomizeHasPingData))
            {
                // Rounded to one decimal, so a draw of 37.46 becomes 37.5.
                _pingPacketLossPct = (float)Math.Round(RandomizeUtility.RandomFloat(parameters,
                                                                                    RandomizePingPacketLossPct), 1);
                // At 100 percent loss no packet came back, so no round-trip time is drawn and the
                // field keeps its earlier value.
                if (100 > _pingPacketLossPct.Value)
                {
                    _pingRoundTripTimeMSecAvg = RandomizeUtility.RandomInt(parameters,
                                                                           RandomizePingRoundTripTimeMSecAvg);
                }

                if (3 < _versionCustom)
                {
                    // Packet counts exist only from version 4, matching the binary gate.
                    PingPacketsSent = RandomizeUtility.RandomUShort(parameters,
                                                                    RandomizePingPacketsSent);
                    // The clamp keeps success within sent: sent 3 and a drawn 7 give 3.
                    PingPacketsSuccess = Math.Min(PingPacketsSent, RandomizeUtility.RandomUShort(parameters,
                                                                                                 RandomizePingPacketsSuccess));
                }
            }
        }

        /// <summary>
        /// Resets the base, then zeroes counters and ping fields; the dictionaries are emptied but
        /// kept, and the version field is left as it is.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            _countCustomDimensions = 0;
            _countCustomMetrics = 0;

            if (null != _customDimensionDictionary)
            {
                _customDimensionDictionary.Clear();
            }

            if (null != _customMetricDictionary)
            {
                _customMetricDictionary.Clear();
            }

            _pingPacketLossPct = default(float?);
            PingPacketsSent = 0;
            PingPacketsSuccess = 0;
            _pingRoundTripTimeMSecAvg = default(int?);
        }

        /// <summary>
        /// Only results that implement ICustomDebugOnErrorTestResultsData are used, and the early
        /// return comes before base.Update, so other results leave the whole record, base part
        /// included, unchanged.
        /// </summary>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data,
                                    bool useTransactionValue)
        {
            ICustomDebugOnErrorTestResultsData icdoetrd = data as ICustomDebugOnErrorTestResultsData;
            if (null == icdoetrd)
            {
                return;
            }
            base.Update(data, useTransactionValue);

            // Ping values come from the ping or the last traceroute hop; when none are present the
            // ping fields keep their previous values.
            PingData pingData = data.GetPingOrTraceRouteLastHopData();
            if (null != pingData)
            {
                _pingPacketLossPct = (float?)pingData.PacketLossPctNullable;
                _pingRoundTripTimeMSecAvg = pingData.RoundTripTimeMSecAvg;
                PingPacketsSent = pingData.PacketsSent;
                PingPacketsSuccess = pingData.PacketsSentSuccess;
            }

            // Custom elements are added only for results marked loggable, while the ping values
            // above are taken either way.
            if (data.IsLogable)
            {
                SyntheticNodeCustomTestDataElementContainer customDataElementsContainer = icdoetrd.CustomDataElements;
                if (null != customDataElementsContainer)
                {
                    // Counters add up across updates and are capped at 255 before the byte cast:
                    // 250 plus 10 gives 255 rather than wrapping.
                    _countCustomDimensions = (byte)Math.Min(255, _countCustomDimensions + customDataElementsContainer.CountDimensions);
                    _countCustomMetrics = (byte)Math.Min(255, _countCustomMetrics + customDataElementsContainer.CountMetrics);

                    if (0 < customDataElementsContainer.CountDimensions)
                    {
                        if (null == _customDimensionDictionary)
                        {
                            _customDimensionDictionary = new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw();
                        }
                        // The virtual hook is handed over as a delegate, so a subclass override of
                        // AggregateCustomDimensionAsDimension takes part in this aggregation.
                        _customDimensionDictionary.Aggregate(customDataElementsContainer, AggregateCustomDimensionAsDimension);
                    }

                    if (0 < customDataElementsContainer.CountMetrics)
                    {
                        if (null == _customMetricDictionary)
                        {
                            _customMetricDictionary = new SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw();
                        }
                        // Same pattern for metrics, with AggregateCustomMetricAsMetric as the
                        // delegate.
                        _customMetricDictionary.Aggregate(customDataElementsContainer, AggregateCustomMetricAsMetric);
                    }
                }
            }
        }

        #region Public Aggregation

        /// <summary>
        /// Default hook returns false; subclasses override it to change what the dimension
        /// aggregation in Update passes this hook.
        /// </summary>
        public virtual bool AggregateCustomDimensionAsDimension(SyntheticNodeCustomTestDataElementDimension dimension)
        {
            return false;
        }

        /// <summary>
        /// Default hook returns false; the metric counterpart of the hook above.
        /// </summary>
        public virtual bool AggregateCustomMetricAsMetric(SyntheticNodeCustomTestDataElementMetric metric)
        {
            return false;
        }
        /// <summary>
        /// Gives the counters for the two count types and, for the indicator average, the average
        /// of the measurement whose id is helperData.InsightIndicatorId; an id of 0 or a missing
        /// entry gives null, and other types go to the base.
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? retval = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.MeasurementIndicatorCustomCount:
                    retval = _countCustomMetrics;
                    break;

                case AvailablePartitionTestReportMetricType.MeasurementIndicatorCounterAverage:
                    if (null == _customMetricDictionary
                        || 0 == helperData.InsightIndicatorId)
                    {
                        break;
                    }
                    ThinFloatMedianMeasurement floatMedianMeasurement = _customMetricDictionary[helperData.InsightIndicatorId];
                    if (null == floatMedianMeasurement)
                    {
                        break;
                    }
                    retval = floatMedianMeasurement.Average;
                    break;

                case AvailablePartitionTestReportMetricType.MeasurementTracepointCustomCount:
                    retval = _countCustomDimensions;
                    break;

                default:
                    retval = base.GetMetricValue(metricType, helperData);
                    break;
            }
            return retval;
        }
        /// <summary>
        /// Returns true when something was added to the measurement. For the indicator average a
        /// stored measurement counts only if its CounterMedian is positive.
        /// </summary>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool retval = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.MeasurementIndicatorCustomCount:
                    measurement.Aggregate((long)_countCustomMetrics);
                    retval = true;
                    break;

                case AvailablePartitionTestReportMetricType.MeasurementIndicatorCounterAverage:
                    if (0 == helperData.InsightIndicatorId)
                    {
                        break;
                    }
                    if (null != _customMetricDictionary)
                    {
                        ThinFloatMedianMeasurement floatMedianMeasurement = _customMetricDictionary[helperData.InsightIndicatorId];
                        if (null != floatMedianMeasurement)
                        {
                            retval = 0 < floatMedianMeasurement.CounterMedian;
                            if (retval)
                            {
                                measurement.Aggregate(floatMedianMeasurement);
                            }
                        }
                    }
                    // If nothing was added but the indicator is a counter, the page was available
                    // and the target averages, a zero is added so the average includes this
                    // record: a counter with no value on an available page counts as 0.
                    if (retval
                        || !helperData.IsInsightIndicatorCounter
                        || !IsPageAvailable
                        || !(measurement is IAverageMeasurement))
                    {
                        break;
                    }
                    measurement.Aggregate(0L);
                    retval = true;
                    break;

                case AvailablePartitionTestReportMetricType.MeasurementTracepointCustomCount:
                    measurement.Aggregate((long)_countCustomDimensions);
                    retval = true;
                    break;

                default:
                    retval = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }

            return retval;

        }

        /// <summary>
        /// For TracepointCustom the key is the value of the dimension with the filter's associated
        /// id; it stays empty when the filter has no id, and TracepointAll combines all dimensions
        /// into one string.
        /// </summary>
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            if (filter.FilterType == AvailableLightCustomReportNonDateKey.TracepointCustom)
            {
                string retval = string.Empty;
                if (filter.FilterAssociatedObjectId.HasValue)
                {
                    // The null-conditional chain yields null when the dictionary or the entry is
                    // missing, replacing the empty-string default.
                    retval = _customDimensionDictionary?[filter.FilterAssociatedObjectId.Value]?.Value;
                }
                return retval;
            }
            else if (filter.FilterType == AvailableLightCustomReportNonDateKey.TracepointAll)
            {
                // The dictionary of dimensions may be passed as null here when no dimensions were
                // stored.
                return SyntheticNodeCustomTestDataElementContainer.GetAllTracepointString(_customDimensionDictionary?.DictionaryDimensions);
            }

            return base.GetDimensionKey(filter, delGenerateObject);
        }

        #endregion Public Aggregation

        #endregion Methods - Public - Data Related

        #region Methods - Public - Global Variable

        /// <summary>
        /// The keyword is lowercased first, so matching ignores case, and the base also receives
        /// the lowercased form; the return value is true whenever a result string was produced.
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;

            keyword = keyword.ToLowerInvariant();

            switch (keyword)
            {
                // Counters are given as plain numbers, 0 included, so these keywords always return
                // true.
                case "counterindicators":
                    result = _countCustomMetrics.ToString();
                    break;

                case "countertracepoints":
                    result = _countCustomDimensions.ToString();
                    break;

                // With a parameter, the first one is parsed as a positive indicator id and that
                // indicator's average is returned; without one, all indicators are listed as
                // "id:average" joined by commas, for example "3:12.5,7:" when id 7 has no
                // measurement.
                case "insightindicator":
                    if (0 < (parameters?.Length ?? 0))
                    {
                        int index;
                        if (int.TryParse(parameters[0], out index)
                            && 0 < index
                            && null != _customMetricDictionary)
                        {
                            ThinFloatMedianMeasurement floatMedianMeasurement = _customMetricDictionary[index];
                            if (null != floatMedianMeasurement)
                            {
                                result = floatMedianMeasurement.Average.ToString();
                            }
                        }
                    }
                    else if (null != _customMetricDictionary?.DictionaryMeasurements?.Keys)
                    {
                        // The array is sized from Count and filled while iterating the keys, one
                        // slot per key.
                        string[] insigts = new string[_customMetricDictionary.Count];

                        int indexInsight = 0;
                        foreach (int keyId in _customMetricDictionary.DictionaryMeasurements.Keys)
                        {
                            insigts[indexInsight++] = keyId + ":" + (null == _customMetricDictionary[keyId] ? string.Empty : _customMetricDictionary[keyId].Average.ToString());
                        }
                        result = string.Join(",", insigts);
                    }
                    // Turned into an empty string when nothing was found, so this keyword still
                    // counts as handled.
                    result = result ?? string.Empty;
                    break;

                // Same scheme as the indicators, returning dimension values instead of averages;
                // with a parameter the result starts empty so an unknown id still gives an empty
                // string.
                case "insighttracepoint":
                    if (0 < (parameters?.Length ?? 0))
                    {
                        result = string.Empty;
                        int index;
                        if (int.TryParse(parameters[0], out index)
                            && 0 < index
                            && null != _customDimensionDictionary)
                        {
                            SyntheticNodeCustomTestDataElementDimension customDimension = _customDimensionDictionary[index];
                            if (null != customDimension)
                            {
                                result = customDimension.Value;
                            }
                        }
                    }
                    else if (null != _customDimensionDictionary?.DictionaryDimensions?.Keys)
                    {
                        string[] tracepoints = new string[_customDimensionDictionary.Count];

                        int indexTracepoint = 0;
                        foreach (int keyId in _customDimensionDictionary.DictionaryDimensions.Keys)
                        {
                            tracepoints[indexTracepoint++] = keyId + ":" + (null == _customDimensionDictionary[keyId] ? string.Empty : _customDimensionDictionary[keyId].Value);
                        }
                        result = string.Join(",", tracepoints);
                    }
                    result = result ?? string.Empty;
                    break;

                // Formatted with the current culture, unlike the invariant formatting in the
                // monitor output.
                case "pingpacketlosspct":
                    result = _pingPacketLossPct.HasValue ? _pingPacketLossPct.Value.ToString() : string.Empty;
                    break;

                case "pingroundtriptimeavg":
                    // Gives an empty string instead of null when no round-trip time is known, so
                    // the keyword is reported as handled.
                    result = _pingRoundTripTimeMSecAvg.HasValue ? _pingRoundTripTimeMSecAvg.ToString() : string.Empty;
                    break;
                default:
                    // Unknown keywords go to the base, whose result decides the return value.
                    base.HandleMacros(keyword,
                                      parameters,
                                      out result);
                    break;
            }

            return (null != result);
        }

        #endregion Methods - Public - Global Variable

        #region Methods - Public - Monitor

        /// <summary>
        /// Adds five header cells; their order must match the data cells in
        /// GetMonitorContentAdditional.
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter retval = new HtmlWriter();

            retval.Th("Custom<br/>Dimensions")
                  .Th("Custom<br/>Metrics")

                  .Th("Ping-Packet-Loss [%]")
                  .Th("Ping-Round-Trip-Time [msec]")
                  .Th("Ping-Packets<br/>Success/Sent");

            return retval.ToString();
        }

        /// <summary>
        /// One cell per header; missing ping values show as a non-breaking space, and numbers use
        /// invariant culture.
        /// </summary>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter retval = new HtmlWriter();

            retval.Td(_countCustomDimensions)
                  .Td(_countCustomMetrics)

                  .Td(_pingPacketLossPct.HasValue ? _pingPacketLossPct.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                  .Td(_pingRoundTripTimeMSecAvg.HasValue ? _pingRoundTripTimeMSecAvg.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                  .Td(0 < PingPacketsSent
                      ? string.Format("{0}/{1}", PingPacketsSuccess, PingPacketsSent)
                      : "&nbsp;");

            return retval.ToString();
        }

        #endregion Methods - Public - Monitor
    }
}
