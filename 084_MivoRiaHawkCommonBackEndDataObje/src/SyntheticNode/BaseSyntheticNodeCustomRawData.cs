/*
 * Holds the custom dimension ("tracepoint") and custom metric ("indicator") data and the ping
 * results that a synthetic node record carries on top of BaseSyntheticNodeRawData. Every
 * serializer (binary, JSON dictionary, XML) and every reset or randomize step calls the base
 * implementation first and then handles only these fields. The binary layout is versioned through
 * _versionCustom, which decides which trailing fields exist. Update fills the data from test
 * results. HandleMacros, the monitor HTML methods and the report methods (GetMetricValue,
 * AggregateMeasurement, GetDimensionKey) then read the stored counters and dictionaries.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Globalization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    #region BaseSyntheticNodeCustomRawData
    public abstract class BaseSyntheticNodeCustomRawData : BaseSyntheticNodeRawData,
    IEquatable<BaseSyntheticNodeCustomRawData>
    {
        #region Constructors
        protected BaseSyntheticNodeCustomRawData()
        {
        }

        /// <summary>
        /// Non-null dictionaries are copied into new dictionary instances through their copy
        /// constructors, while null ones stay null. _versionCustom is not among the copied fields,
        /// so the copy starts with the field initializer value.
        /// </summary>
        protected BaseSyntheticNodeCustomRawData(
            BaseSyntheticNodeCustomRawData copyFrom)
            : base(copyFrom)
        {
            _countCustomDimensions = copyFrom._countCustomDimensions;
            _countCustomMetrics = copyFrom._countCustomMetrics;
            if (null != copyFrom._customMetricDictionary) _customMetricDictionary = new SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw(copyFrom._customMetricDictionary);
            _pingPacketLossPct = copyFrom._pingPacketLossPct;
            _pingRoundTripTimeMSecAvg = copyFrom._pingRoundTripTimeMSecAvg;
            PingPacketsSent = copyFrom.PingPacketsSent;
            PingPacketsSuccess = copyFrom.PingPacketsSuccess;
            if (null != copyFrom._customDimensionDictionary) _customDimensionDictionary = new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw(copyFrom._customDimensionDictionary);
        }
        #endregion

        #region Public Members

        #region Public Members - CountCustomDimensions
        /// <summary>
        /// Count of Custom dimensions
        /// </summary>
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
        /// Counts the entries actually present in the dimension dictionary, which can differ from
        /// the separately kept CountCustomDimensions counter. The JSON and XML writers use this
        /// count to decide whether to write the Insight section at all.
        /// </summary>
        public byte CountCustomDimensionsFromDictionary
        {
            get
            {
                return (byte)(null != _customDimensionDictionary ? _customDimensionDictionary.Count : 0);
            }
        }
        #endregion

        #region Public Members - CountCustomMetrics
        /// <summary>
        /// Count of Custom metrics
        /// </summary>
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
                return (byte)(null != _customMetricDictionary ? _customMetricDictionary.Count : 0);
            }
        }

        /// <summary>
        /// Custom metrics
        /// </summary>
        public SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw InsightDictionary
        {
            // Returns the live metric dictionary and not a copy. It is null until the copy
            // constructor, Read, Update or Randomize creates one.
            get
            {
                return _customMetricDictionary;
            }
        }
        #endregion

        #region Public Members - PingPacketLossPct
        /// <summary>
        /// Null means no ping data. WritePing and ReadPing carry this value together with the
        /// round-trip time; the packet counts are not passed to them.
        /// </summary>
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
        #endregion

        #region Public Members - PingPacketsSent
        /// <summary>
        /// Stored in the binary format only from custom version 4 on. The JSON and XML paths in
        /// this class do not write it.
        /// </summary>
        public override ushort PingPacketsSent
        {
            get;
            set;
        }
        #endregion

        #region Public Members - PingPacketsSuccess
        public override ushort PingPacketsSuccess
        {
            get;
            set;
        }
        #endregion

        #region Public Members - PingRoundTripMSecAvg
        /// <summary>
        /// Round trip time for ping result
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
        #endregion

        #region Public Members - Version
        /// <summary>
        /// 1 - first version
        /// 2 - SyntheticNodePingRawData support
        /// 3 - Custom Dimensions
        /// 4 - ping packet sent and success count
        /// </summary>
        public const byte CurrentVersionValueCustom = 4;
        public const string ClassName = "BaseSyntheticNodeCustomRawData";
        #endregion

        #region Public Members - VersionCustom
        /// <summary>
        /// Version of the object
        /// begin with 1
        /// </summary>
        public byte VersionCustom
        {
            get
            {
                return _versionCustom;
            }

            // Only Randomize uses this setter. The value goes through ValidateVersionForReading
            // against CurrentVersionValueCustom before it is stored.
            private set
            {
                _versionCustom = ValidateVersionForReading(value, CurrentVersionValueCustom);
            }
        }

        /// <summary>
        /// New objects write the current layout. WriteNoEndOfRecord passes this field by ref to
        /// ValidateVersionForWriting, and ReadNoEndOfRecord overwrites it with the version byte
        /// from the stream.
        /// </summary>
        private byte _versionCustom = CurrentVersionValueCustom;
        #endregion


        /// <summary>
        /// First resolves the base parameters with a fixed base version of 16, then lets
        /// RandomizeUtility apply this class's own version key on top of them, so both layers are
        /// pinned to a matching version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var actualParameters = BaseSyntheticNodeRawData.GetVersionParameters(16, parameters);
            return RandomizeUtility.GetVersionParameters(version, actualParameters, CurrentVersionValueCustom, RandomizeVersionCustomKey);
        }

        private static readonly RandomizeParameter RandomizeVersionCustom = new RandomizeParameter(RandomizeVersionCustomKey, CurrentVersionValueCustom);
        public const string RandomizeVersionCustomKey = "BaseSyntheticNodeCustomRawData.Version";

        public const string RandomizeCustomMetricsCountKey = "BaseSyntheticNodeCustomRawData.CustomMetricsCount";
        public const string RandomizeCustomDimensionsCountKey = "BaseSyntheticNodeCustomRawData.CustomDimensionsCount";

        private static readonly RandomizeParameter RandomizeCustomMetricsCount = new RandomizeParameter(RandomizeCustomMetricsCountKey, 0, 0, 0, 1, 2, 3);
        private static readonly RandomizeParameter RandomizeCustomDimensionCount = new RandomizeParameter(RandomizeCustomDimensionsCountKey, 0, 0, 0, 1, 2, 3);
        public const string RandomizeHasPingDataKey = "BaseSyntheticNodeCustomRawData.HasPingData";
        public const string RandomizePingPacketLossPctKey = "BaseSyntheticNodeCustomRawData.PingPacketLossPct";
        public const string RandomizePingPacketsSentKey = "BaseSyntheticNodeCustomRawData.PingPacketsSent";
        public const string RandomizePingPacketsSuccessKey = "BaseSyntheticNodeCustomRawData.PingPacketsSuccess";
        public const string RandomizePingRoundTripTimeMSecAvgKey = "BaseSyntheticNodeCustomRawData.PingRoundTripTimeMSecAvg";

        private static readonly RandomizeParameter RandomizeHasPingData = new RandomizeParameter(RandomizeHasPingDataKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizePingPacketLossPct = new RandomizeParameter(RandomizePingPacketLossPctKey, 0, 100);
        private static readonly RandomizeParameter RandomizePingPacketsSent = new RandomizeParameter(RandomizePingPacketsSentKey, 3, 5, 10);
        private static readonly RandomizeParameter RandomizePingPacketsSuccess = new RandomizeParameter(RandomizePingPacketsSuccessKey, 0, 10);
        private static readonly RandomizeParameter RandomizePingRoundTripTimeMSecAvg = new RandomizeParameter(RandomizePingRoundTripTimeMSecAvgKey, 1, 500);
        #endregion

        #region Private Members
        /// <summary>
        /// The count keys and the dictionary keys share the names "Tracepoints" and "Indicators"
        /// but never collide. Counts go under the inherited JsonKeyCounters section and
        /// dictionaries under "Insight", and the XML methods reuse the same names as element names.
        /// </summary>
        private const string JsonKeyInsight = "Insight";
        private const string JsonSubKeyCountCustomDimensions = "Tracepoints";
        private const string JsonSubKeyCountCustomMetrics = "Indicators";
        private const string JsonSubKeyCustomDimensions = "Tracepoints";
        private const string JsonSubKeyCustomMetrics = "Indicators";

        /// <summary>
        /// These counters are kept apart from the dictionaries. Update adds to them with saturation
        /// at 255, and they are what the macros, the monitor and the count metrics report.
        /// </summary>
        private byte _countCustomMetrics;
        private byte _countCustomDimensions;
        private SyntheticNodeCustomTestDataElementDimensionDictionaryRaw _customDimensionDictionary;
        private SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw _customMetricDictionary;
        private float? _pingPacketLossPct;
        private int? _pingRoundTripTimeMSecAvg;
        #endregion

        #region IDataObjectBackEnd Members

        #region IDataObjectBackEnd Members - Query
        /// <summary>
        /// Get registered Metric types
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                // Builds a new list on every call, with this class's Insight metric types first
                // and the base types appended after them.
                var list = new List<AvailablePartitionTestReportMetricType>
                {
                    AvailablePartitionTestReportMetricType.InsightTracepointCount,
                    AvailablePartitionTestReportMetricType.InsightIndicatorCount,
                    AvailablePartitionTestReportMetricType.InsightIndicatorValue,
                    AvailablePartitionTestReportMetricType.InsightIndicatorValueAverage,
                    AvailablePartitionTestReportMetricType.InsightIndicatorValueMaximum,
                    AvailablePartitionTestReportMetricType.InsightIndicatorValueMinimum,
                    AvailablePartitionTestReportMetricType.InsightIndicatorValueStandardDeviation
                };
                list.AddRange(base.RegisteredMetrics);
                return list;
            }
        }


        /// <summary>
        /// Get registered Dimension types
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                var list = new List<AvailableLightCustomReportNonDateKey> {AvailableLightCustomReportNonDateKey.InsightTracepoints};
                list.AddRange(base.RegisteredDimensions);
                return list;
            }
        }
        #endregion

        #region IDataObjectBackEnd Members - HandleMarcos
        /// <summary>
        /// Sets result to null first so that a keyword handled nowhere yields false. The return
        /// value depends only on whether result ends non-null, so for the default branch the base's
        /// own return value is ignored.
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            // Lowercasing makes the match case-insensitive. The lowercased keyword is also what
            // reaches base.HandleMacros.
            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "counterindicators":
                    result = _countCustomMetrics.ToString();
                    break;
                case "countertracepoints":
                    result = _countCustomDimensions.ToString();
                    break;
                case "insightindicator":
                    // With a parameter, the first entry must parse as a positive int, and the
                    // result is that indicator's Average formatted with the current culture.
                    // Without parameters, all entries are listed as "id:average" joined by commas,
                    // for example "3:12.5,7:" when entry 7 has no measurement.
                    if (null != parameters && 0 < parameters.Length)
                    {
                        int indicatorId;
                        if (int.TryParse(parameters[0], out indicatorId))
                        {
                            if (0 < indicatorId)
                            {
                                if (null != _customMetricDictionary)
                                {
                                    ThinFloatMedianMeasurement measurement = _customMetricDictionary[indicatorId];
                                    if (null != measurement)
                                    {
                                        double value = measurement.Average;
                                        result = value.ToString();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The array is sized by Count and filled one slot per key, so it relies on
                        // Count matching the number of keys.
                        if (null != _customMetricDictionary?.DictionaryMeasurements?.Keys)
                        {
                            string[] fields = new string[_customMetricDictionary.Count];
                            int i = 0;
                            foreach (int id in _customMetricDictionary.DictionaryMeasurements.Keys)
                            {
                                fields[i++] = id.ToString() + ":" + ((null == _customMetricDictionary[id]) ? String.Empty : _customMetricDictionary[id].Average.ToString());
                            }

                            result = String.Join(",", fields);
                        }
                    }
                    // Any failed lookup above still makes this keyword return true, with an empty
                    // string as the result.
                    result = result ?? string.Empty;
                    break;
                case "insighttracepoint":
                    // Same scheme as the indicator branch, but it reads the dimension's Value
                    // text. The result is preset to empty, so a bad or unknown id still gives "".
                    if (null != parameters && 0 < parameters.Length)
                    {
                        result = String.Empty;
                        int indicatorId;
                        if (int.TryParse(parameters[0], out indicatorId))
                        {
                            if (0 < indicatorId)
                            {
                                if (null != _customDimensionDictionary)
                                {
                                    SyntheticNodeCustomTestDataElementDimension measurement = _customDimensionDictionary[indicatorId];
                                    if (null != measurement)
                                    {
                                        result = measurement.Value;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (null != _customDimensionDictionary?.DictionaryDimensions?.Keys)
                        {
                            string[] fields = new string[_customDimensionDictionary.Count];
                            int i = 0;
                            foreach (int id in _customDimensionDictionary.DictionaryDimensions.Keys)
                            {
                                fields[i++] = id.ToString() + ":" + ((null == _customDimensionDictionary[id]) ? String.Empty : _customDimensionDictionary[id].Value);
                            }

                            result = String.Join(",", fields);
                        }
                    }
                    result = result ?? string.Empty;
                    break;
                case "pingpacketlosspct":
                    // Uses current-culture formatting, unlike the monitor output, which uses the
                    // invariant culture. A missing value gives an empty string, so the macro still
                    // counts as handled.
                    result = _pingPacketLossPct.HasValue ? _pingPacketLossPct.Value.ToString() : String.Empty;
                    break;
                case "pingroundtriptimeavg":
                    result = _pingRoundTripTimeMSecAvg.HasValue ? _pingRoundTripTimeMSecAvg.ToString() : String.Empty;
                    break;
                default:
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }

            return (null != result);
        }
        #endregion

        #region IDataObjectBackEnd Members - Monitor
        #region IDataObjectBackEnd Members - Monitor - GetMonitorHeaderAdditional
        /// <summary>
        /// The five header cells must stay in the same order as the five cells written by
        /// GetMonitorContentAdditional. The format argument is not used.
        /// </summary>
        protected override string GetMonitorHeaderAdditional(
            MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            htmlWriter.
                Th("Custom<br/>Dimensions").
                Th("Custom<br/>Metrics").
                Th("Ping-Packet-Loss [%]").
                Th("Ping-Round-Trip-Time [msec]").
                Th("Ping-Packets<br/>Success/Sent");

            return htmlWriter.ToString();
        }
        #endregion

        #region IDataObjectBackEnd Members - Monitor - GetMonitorContentAdditional
        /// <summary>
        /// "&amp;nbsp;" fills cells without data so the table columns stay aligned. The packet
        /// column shows "success/sent", for example "8/10", only when at least one packet was sent.
        /// </summary>
        protected override string GetMonitorContentAdditional(
            MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
                htmlWriter.
                    Td(_countCustomDimensions).
                    Td(_countCustomMetrics).
                    Td(_pingPacketLossPct.HasValue ? _pingPacketLossPct.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;").
                    Td(_pingRoundTripTimeMSecAvg.HasValue ? _pingRoundTripTimeMSecAvg.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;").
                    Td(PingPacketsSent > 0 ? $"{PingPacketsSuccess}/{PingPacketsSent}" : "&nbsp;");

            return htmlWriter.ToString();
        }
        #endregion
        #endregion
        #endregion

        #region ICustomDataElementContainer Members
        /// <summary>
        /// Returns the live dimension dictionary, which is null until Read, Update, Randomize or
        /// the copy constructor creates one.
        /// </summary>
        public override SyntheticNodeCustomTestDataElementDimensionDictionaryRaw TracepointDictionary
        {
            get
            {
                return _customDimensionDictionary;
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// To Read/Write raw data from/to a binary writer
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // The field order here must mirror ReadNoEndOfRecord exactly. After the base fields
            // come the version byte, both counters and the metric dictionary (always), then loss
            // and round-trip time (version 2 and up), then the dimension dictionary (3 and up),
            // then the two packet counts (4 and up). For example, a version 2 record ends right
            // after the round-trip time.
            base.WriteNoEndOfRecord(writer);

            // The version gates below read _versionCustom after this call, so whatever
            // ValidateVersionForWriting leaves in the field decides which fields follow.
            writer.Write(ValidateVersionForWriting(ref _versionCustom, CurrentVersionValueCustom));
            writer.Write(_countCustomDimensions);
            writer.Write(_countCustomMetrics);
            BinaryFileUtility.WriteObject(writer, _customMetricDictionary);
            if (_versionCustom > 1)
            {
                BinaryFileUtility.WriteNullable(writer, _pingPacketLossPct);
                BinaryFileUtility.WriteNullable(writer, _pingRoundTripTimeMSecAvg);
                if (_versionCustom > 2)
                {
                    BinaryFileUtility.WriteObject(writer, _customDimensionDictionary);
                    if (_versionCustom > 3)
                    {
                        writer.Write(PingPacketsSent);
                        writer.Write(PingPacketsSuccess);
                    }
                }
            }
        }


        /// <summary>
        /// To Read/Write raw data from/to a binary writer
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // This byte decides which of the later fields are present in the stream.
            _versionCustom = reader.ReadByte();
            _countCustomDimensions = reader.ReadByte();
            _countCustomMetrics = reader.ReadByte();
            
            BinaryFileUtility.ReadObject(reader, ref _customMetricDictionary);
            
            // Resets every field that older layouts lack, so values from an earlier use of this
            // object do not survive. A version 2 record, for example, leaves the dimension
            // dictionary null and both packet counts at 0.
            _pingPacketLossPct = null;
            _pingRoundTripTimeMSecAvg = null;
            PingPacketsSent = 0;
            PingPacketsSuccess = 0;
            _customDimensionDictionary = null;
            if (_versionCustom > 1)
            {
                BinaryFileUtility.ReadNullable(reader, out _pingPacketLossPct);
                BinaryFileUtility.ReadNullable(reader, out _pingRoundTripTimeMSecAvg);
                if (_versionCustom > 2)
                {
                    BinaryFileUtility.ReadObject(reader, ref _customDimensionDictionary);
                    if (_versionCustom > 3)
                    {
                        PingPacketsSent = reader.ReadUInt16();
                        PingPacketsSuccess = reader.ReadUInt16();
                    }
                }
            }
        }

        
        /// <summary>
        /// To Write raw data to a dictionary
        /// 
        /// This function will write raw data values
        /// </summary>
        /// <param name="dictionary"></param>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            // Zero counters are left out of the output, and the Insight section is written only
            // when a dictionary actually holds entries. Ping loss and round-trip time go through
            // SyntheticNodePingRawData.WritePing, while the packet counts are not written here.
            base.Write(dictionary);

            if (0 < _countCustomDimensions || 0 < _countCustomMetrics)
            {
                var subDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyCounters);
                if (0 < _countCustomDimensions) subDictionary[JsonSubKeyCountCustomDimensions] = new JsonObject((long)_countCustomDimensions);
                if (0 < _countCustomMetrics) subDictionary[JsonSubKeyCountCustomMetrics] = new JsonObject((long)_countCustomMetrics);
            }

            if (0 < CountCustomDimensionsFromDictionary || 0 < CountCustomMetricsFromDictionary)
            {
                var subDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyInsight);
                if (0 < CountCustomDimensionsFromDictionary)
                {
                    // The dictionary can produce a null JSON object, in which case the key is left
                    // out instead of being written as null.
                    _customDimensionDictionary.Write(out JsonObject jsonObject);
                    if (null != jsonObject) subDictionary[JsonSubKeyCustomDimensions] = jsonObject;
                }
                if (0 < CountCustomMetricsFromDictionary)
                {
                    _customMetricDictionary.Write(out JsonObject jsonObject);
                    if (null != jsonObject) subDictionary[JsonSubKeyCustomMetrics] = jsonObject;
                }
            }

            SyntheticNodePingRawData.WritePing(dictionary, _pingPacketLossPct, _pingRoundTripTimeMSecAvg);
        }

        /// <summary>
        /// To parse raw data from a dictionary
        /// 
        /// This function will read raw data values and property values
        /// 
        /// </summary>
        /// <param name="dictionary"></param>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            // Unlike the binary reader, this method resets nothing. Counters and dictionaries that
            // are absent from the input keep their current values, and dictionaries that already
            // exist are read into in place.
            base.Read(dictionary);

            JsonObject subObject;
            var subDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyCounters);
            if (null != subDictionary)
            {
                // A count is taken only when the value is an integer, and it is passed through
                // MathUtility.ValidateByte with the bounds 255 and 0 before being stored as a
                // byte.
                if (subDictionary.TryGetValue(JsonSubKeyCountCustomDimensions, out subObject) && subObject.IsInteger) _countCustomDimensions = MathUtility.ValidateByte(subObject.IntegerObject, (byte)255, (byte)0);
                if (subDictionary.TryGetValue(JsonSubKeyCountCustomMetrics, out subObject) && subObject.IsInteger) _countCustomMetrics = MathUtility.ValidateByte(subObject.IntegerObject, (byte)255, (byte)0);
            }

            subDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyInsight);
            if (null != subDictionary)
            {
                if (subDictionary.TryGetValue(JsonSubKeyCustomDimensions, out subObject))
                {
                    if (null == _customDimensionDictionary) _customDimensionDictionary = new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw();
                    _customDimensionDictionary.Read(subObject);
                }
                if (subDictionary.TryGetValue(JsonSubKeyCustomMetrics, out subObject))
                {
                    if (null == _customMetricDictionary) _customMetricDictionary = new SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw();
                    _customMetricDictionary.Read(subObject);
                }
            }
            // Both ping fields are out parameters, so they are always assigned here, whatever the
            // input contains.
            SyntheticNodePingRawData.ReadPing(dictionary, out _pingPacketLossPct, out _pingRoundTripTimeMSecAvg);
        }

        /// <summary>
        /// To Write raw data to xml
        /// 
        /// This function will write raw data values
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="document"></param>
        public override void Write(XmlNode parent,
            XmlDocument document)
        {
            // Mirrors the JSON writer using XML elements: counters only when non-zero, the Insight
            // element only when a dictionary has entries, and only loss and round-trip time for
            // ping.
            base.Write(parent, document);

            if (0 < _countCustomDimensions || 0 < _countCustomMetrics)
            {
                XmlNode node = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyCounters);
                if (0 < _countCustomDimensions) XmlUtility.GetXmlNodeForWritingValue(node, document, JsonSubKeyCountCustomDimensions, _countCustomDimensions);
                if (0 < _countCustomMetrics) XmlUtility.GetXmlNodeForWritingValue(node, document, JsonSubKeyCountCustomMetrics, _countCustomMetrics);
            }
            if (0 < CountCustomDimensionsFromDictionary || 0 < CountCustomMetricsFromDictionary)
            {
                XmlNode node = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyInsight);
                if (0 < CountCustomDimensionsFromDictionary)
                {
                    var subNode = XmlUtility.GetXmlNodeForWriting(node, document, JsonSubKeyCustomDimensions);
                    _customDimensionDictionary.Write(subNode, document);

                }
                if (0 < CountCustomMetricsFromDictionary)
                {
                    var subNode = XmlUtility.GetXmlNodeForWriting(node, document, JsonSubKeyCustomMetrics);
                    _customMetricDictionary.Write(subNode, document);
                }
            }

            SyntheticNodePingRawData.WritePing(parent, document, _pingPacketLossPct, _pingRoundTripTimeMSecAvg);
        }

        /// <summary>
        /// To parse raw data from xml data
        /// 
        /// This function will read raw data values
        /// </summary>
        /// <param name="parent"></param>
        public override void Read(XmlNode parent)
        {
            // Like the JSON reader, missing elements leave the current values unchanged. Only the
            // ping fields are always reassigned, through the out parameters of ReadPing.
            base.Read(parent);

            XmlNode node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyCounters);
            if (null != node)
            {
                XmlNode subNode = XmlUtility.GetXmlNodeForReading(node, JsonSubKeyCountCustomDimensions);
                if (null != subNode) _countCustomDimensions = XmlUtility.GetXmlNodeByte(subNode);
                subNode = XmlUtility.GetXmlNodeForReading(node, JsonSubKeyCountCustomMetrics);
                if (null != subNode) _countCustomMetrics = XmlUtility.GetXmlNodeByte(subNode);
            }

            node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyInsight);
            if (null != node)
            {
                var subNode = XmlUtility.GetXmlNodeForReading(node, JsonSubKeyCustomDimensions);
                if (null != subNode)
                {
                    // Each dictionary is created only when needed, then filled through the
                    // Read(XmlNode) method reached via the BaseVersionedData type.
                    if (null == _customDimensionDictionary) _customDimensionDictionary = new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw();
                    ((BaseVersionedData)_customDimensionDictionary).Read(subNode);
                }
                subNode = XmlUtility.GetXmlNodeForReading(node, JsonSubKeyCustomMetrics);
                if (null != subNode)
                {
                    if (null == _customMetricDictionary) _customMetricDictionary = new SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw();
                    ((BaseVersionedData)_customMetricDictionary).Read(subNode);
                }
            }
            SyntheticNodePingRawData.ReadPing(parent, out _pingPacketLossPct, out _pingRoundTripTimeMSecAvg);
        }
        #endregion

        /// <summary>
        /// Get custom metric by testdataelement id
        /// </summary>
        public ThinFloatMedianMeasurement this[int customTestDataElementId]
        {
            // Returns null when no metric dictionary exists. Otherwise it returns whatever the
            // dictionary's indexer gives for the id.
            get
            {
                ThinFloatMedianMeasurement data = null;
                if (null != _customMetricDictionary)
                    data = _customMetricDictionary[customTestDataElementId];
                return data;
            }
        }

        /// <summary>
        /// Returns false for any other kind of BaseSyntheticNodeRawData, and delegates to the typed
        /// comparison otherwise.
        /// </summary>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            return other is BaseSyntheticNodeCustomRawData data && Equals(data);
        }

        public bool Equals(BaseSyntheticNodeCustomRawData other)
        {
            // The version is compared only when either side came from binary data. Packet counts
            // are compared only when, in addition, this object's version is 4 or higher. Nullable
            // ping values are compared through GetValueOrDefault, so a null loss equals a loss of
            // 0. Dictionaries are compared with ObjectUtility.Equals.
            bool readFromBinary = IsReadFromBinary || other.IsReadFromBinary;
            return base.Equals(other) &&
                   (!readFromBinary || _versionCustom.Equals(other._versionCustom)) &&
                   _countCustomDimensions.Equals(other._countCustomDimensions) &&
                   _countCustomMetrics.Equals(other._countCustomMetrics) &&
                   _pingPacketLossPct.GetValueOrDefault().Equals(other._pingPacketLossPct.GetValueOrDefault()) &&
                   _pingRoundTripTimeMSecAvg.GetValueOrDefault().Equals(other._pingRoundTripTimeMSecAvg.GetValueOrDefault()) &&
                    ObjectUtility.Equals(_customDimensionDictionary, other._customDimensionDictionary) &&
                    ObjectUtility.Equals(_customMetricDictionary, other._customMetricDictionary) &&
                    (!(readFromBinary && _versionCustom >= 4) || (
                    PingPacketsSent.Equals(other.PingPacketsSent) && PingPacketsSuccess.Equals(other.PingPacketsSuccess)));
        }

        /// <summary>
        /// The version is drawn first because the later branches depend on it. A null parameters
        /// dictionary is replaced by a new one, and the dictionary is then modified: Count entries
        /// are written into it so that each randomized dictionary gets exactly as many entries as
        /// the counter just drawn.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            VersionCustom = RandomizeUtility.RandomByte(parameters, RandomizeVersionCustom);
            _countCustomDimensions = RandomizeUtility.RandomByte(parameters, RandomizeCustomDimensionCount);
            _countCustomMetrics = RandomizeUtility.RandomByte(parameters, RandomizeCustomMetricsCount);
            PingPacketsSent = 0;
            PingPacketsSuccess = 0;

            // Dimension data exists only in binary version 3 and up, so it is generated only for
            // such versions. The metric dictionary below is present in every version and has no
            // version gate.
            if (0 < _countCustomDimensions && _versionCustom > 2)
            {
                parameters = parameters ?? new Dictionary<string, RandomizeParameter>();
                parameters["SyntheticNodeCustomTestDataElementDimensionDictionaryRaw.Count"] =
                    new RandomizeParameter("SyntheticNodeCustomTestDataElementDimensionDictionaryRaw.Count", _countCustomDimensions);
                _customDimensionDictionary = new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw();
                _customDimensionDictionary.Randomize(parameters);
            }
            if (0 < _countCustomMetrics)
            {
                parameters = parameters ?? new Dictionary<string, RandomizeParameter>();
                parameters["SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw.Count"] =
                    new RandomizeParameter("SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw.Count", _countCustomMetrics);
                _customMetricDictionary = new SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw();
                _customMetricDictionary.Randomize(parameters);
            }
            if (_versionCustom > 1)
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPingData))
                {
                    // Loss is rounded to one decimal place. Round-trip time is drawn only when
                    // loss is below 100, so a draw of exactly 100 leaves it unset.
                    _pingPacketLossPct = (float?)Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizePingPacketLossPct), 1);
                    if (100f > _pingPacketLossPct.Value)
                        _pingRoundTripTimeMSecAvg = RandomizeUtility.RandomInt(parameters, RandomizePingRoundTripTimeMSecAvg);
                    if (_versionCustom > 3)
                    {
                        PingPacketsSent = RandomizeUtility.RandomUShort(parameters, RandomizePingPacketsSent);
                        // Success is capped at the number sent. For example, 5 sent with a random
                        // 8 gives 5.
                        PingPacketsSuccess = Math.Min(PingPacketsSent, RandomizeUtility.RandomUShort(parameters, RandomizePingPacketsSuccess));
                    }
                }
            }
        }


        /// <summary>
        /// Dictionaries are emptied in place rather than set to null, so existing instances are
        /// reused. _versionCustom is not changed.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            _countCustomDimensions = 0;
            _countCustomMetrics = 0;
            if (null != _customDimensionDictionary) _customDimensionDictionary.Clear();
            if (null != _customMetricDictionary) _customMetricDictionary.Clear();
            _pingPacketLossPct = null;
            PingPacketsSent = 0;
            PingPacketsSuccess = 0;
            _pingRoundTripTimeMSecAvg = null;
        }

        /// <summary>
        /// Returns before calling base.Update when data is not ICustomDebugOnErrorTestResultsData,
        /// so in that case nothing is updated at all. Ping values are overwritten from the last
        /// hop, while counters and dictionaries accumulate across calls.
        /// </summary>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            if (!(data is ICustomDebugOnErrorTestResultsData results)) return;
            base.Update(data, useTransactionValue);
            var pingOrTraceRouteLastHopData = data.GetPingOrTraceRouteLastHopData();
            if (null != pingOrTraceRouteLastHopData)
            {
                _pingPacketLossPct = (null == pingOrTraceRouteLastHopData.PacketLossPctNullable) ? (float?)null : (float)pingOrTraceRouteLastHopData.PacketLossPctNullable;
                _pingRoundTripTimeMSecAvg = pingOrTraceRouteLastHopData.RoundTripTimeMSecAvg;
                PingPacketsSent = pingOrTraceRouteLastHopData.PacketsSent;
                PingPacketsSuccess = pingOrTraceRouteLastHopData.PacketsSentSuccess;
            }
            if (data.IsLogable)
            {
                SyntheticNodeCustomTestDataElementContainer container = ((ICustomDataElementContainer)results).CustomDataElements;
                if (null != container)
                {
                    // Accumulating saturates at 255 before the byte cast. For example, 250 plus 10
                    // stores 255.
                    _countCustomDimensions = (byte)Math.Min(255, _countCustomDimensions + container.CountDimensions);
                    _countCustomMetrics = (byte)Math.Min(255, _countCustomMetrics + container.CountMetrics);

                    if (0 < container.CountDimensions)
                    {
                        if (null == _customDimensionDictionary) _customDimensionDictionary = new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw();
                        // The dictionaries are created only when the container has elements of
                        // that kind. The two virtual filters below are passed as callbacks so
                        // derived classes can influence the aggregation.
                        _customDimensionDictionary.Aggregate(container, AggregateCustomDimensionAsDimension);
                    }
                    if (0 < container.CountMetrics)
                    {
                        if (null == _customMetricDictionary) _customMetricDictionary = new SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw();
                        _customMetricDictionary.Aggregate(container, AggregateCustomMetricAsMetric);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for every dimension by default. The result goes back to the dimension
        /// dictionary's Aggregate, which decides how it is used.
        /// </summary>
        public virtual bool AggregateCustomDimensionAsDimension(SyntheticNodeCustomTestDataElementDimension dimension)
        {
            return false;
        }

        /// <summary>
        /// Returns false for every metric by default. The result goes back to the metric
        /// dictionary's Aggregate.
        /// </summary>
        public virtual bool AggregateCustomMetricAsMetric(SyntheticNodeCustomTestDataElementMetric metric)
        {
            return false;
        }

        /// <summary>
        /// Counter metrics return the stored counters as doubles. The other registered Insight
        /// types besides InsightIndicatorValue are not handled here and go to the base.
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? value = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.InsightTracepointCount:
                    value = _countCustomDimensions;
                    break;
                case AvailablePartitionTestReportMetricType.InsightIndicatorCount:
                    value = _countCustomMetrics;
                    break;
                case AvailablePartitionTestReportMetricType.InsightIndicatorValue:
                    // An id of 0 means no indicator was selected, so the value stays null. A
                    // missing entry also leaves it null.
                    if (null != _customMetricDictionary && 0 != helperData.InsightIndicatorId)
                    {
                        ThinFloatMedianMeasurement m = _customMetricDictionary[helperData.InsightIndicatorId];
                        if (null != m) value = m.Average;
                    }
                    break;
                default:
                    value = base.GetMetricValue(metricType, helperData);
                    break;
            }
            return value;
        }

        /// <summary>
        /// Returns true only when something was aggregated into the measurement. Counter metrics
        /// always aggregate, while the indicator value depends on the data found for the selected
        /// id.
        /// </summary>
        public override bool AggregateMeasurement(
            IMeasurement measurement,
            AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            bool result = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.InsightTracepointCount:
                    measurement.Aggregate((long)_countCustomDimensions);
                    result = true;
                    break;
                case AvailablePartitionTestReportMetricType.InsightIndicatorCount:
                    measurement.Aggregate((long)_countCustomMetrics);
                    result = true;
                    break;
                case AvailablePartitionTestReportMetricType.InsightIndicatorValue:
                    if (0 != helperData.InsightIndicatorId)
                    {
                        if (null != _customMetricDictionary)
                        {
                            var insightMeasurement = _customMetricDictionary[helperData.InsightIndicatorId];
                            if (null != insightMeasurement)
                            {
                                // An entry counts only when it holds at least one median sample.
                                // In that case the whole stored measurement is merged, not just
                                // its average.
                                result = 0 < insightMeasurement.CounterMedian;
                                if (result) measurement.Aggregate((IMeasurement)insightMeasurement);
                            }
                        }
                        // When there is no usable entry and the indicator is flagged as a counter,
                        // a 0 is aggregated into an average measurement while the page is
                        // available. A missing count then lowers the average instead of being
                        // skipped.
                        if (!result && helperData.IsInsightIndicatorCounter && IsPageAvailable && measurement is IAverageMeasurement)
                        {
                            measurement.Aggregate((long)0);
                            result = true;
                        }
                    }
                    break;
                default:
                    result = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }
            return result;
        }

        /// <summary>
        /// A single-tracepoint filter gives that dimension's Value. A multi-tracepoint filter gives
        /// one combined string for all dimensions. Any other filter type goes to the base.
        /// </summary>
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            if (filter.FilterType == AvailableLightCustomReportNonDateKey.InsightTracepoint)
            {
                var result = string.Empty;
                var filterAssociatedObjectId = filter.FilterAssociatedObjectId;
                // Without an associated id the key is an empty string. When the dictionary or the
                // entry is missing, the null-conditional chain makes the key null.
                if (filterAssociatedObjectId != null)
                    result = _customDimensionDictionary?[filterAssociatedObjectId.Value]?.Value;
                return result;
            }

            if (filter.FilterType == AvailableLightCustomReportNonDateKey.InsightTracepoints)
            {
                // When no dimension dictionary exists, null is passed to GetAllTracepointString.
                return SyntheticNodeCustomTestDataElementContainer.GetAllTracepointString(_customDimensionDictionary?.DictionaryDimensions);
            }

            return base.GetDimensionKey(filter, delGenerateObject);
        }
    }

    #endregion
}
