/*
 * Holds a single metric value of one of many kinds (plain double, string, apdex, average, box
 * plot, histograms, HyperLogLog, prediction, ratio, sampled data, trace-route graph) as a wrapper
 * object in _value, tagged by _dataElementType. SetValue and the typed constructors choose the
 * wrapper and the tag together, and the typed Value… properties project the wrapper back out,
 * giving null when it holds another kind. The binary and JSON forms write the base data, the tag
 * and a payload whose layout depends on Version. The remaining members compare, clone, randomize,
 * render, summarize and aggregate elements by switching on that same tag.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// This is the metric object containing data of any data element type (see <see cref="AvailablePartitionTestReportMetricDataElementType"/>).
    /// </summary>
    [Serializable, DataContract]
    public class DataElement : BaseVersionedData, ICloneable, IEquatable<DataElement>, IJsonReaderWriter, IRandomize
    {
        #region Randomize
        /// <summary>
        /// Randomize parameter for version.
        /// </summary>
        public const String RandomizeVersionKey = "DataElement.Version";

        /// <summary>
        /// Randomize parameter for DataElementType.
        /// </summary>
        public const String RandomizeDataElementTypeKey = "DataElement.DataElementType";

        /// <summary>
        /// Randomize parameter for IsNull.
        /// </summary>
        public const String RandomizeIsNullKey = "DataElement.IsNull";

        /// <summary>
        /// Randomize parameters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, new Int64[] { CurrentVersionValue });

        /// <summary>
        /// Randomize parameters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDataElementType =
            new RandomizeParameter(RandomizeDataElementTypeKey,
                Enum.GetValues(typeof(AvailablePartitionTestReportMetricDataElementType)).Cast<AvailablePartitionTestReportMetricDataElementType>().Select(x => (Int64)x).ToArray());

        /// <summary>
        /// Randomize parameters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);

        /// <summary>
        /// Get version parameters.
        /// </summary>
        /// <param name="version">Version.</param>
        /// <param name="parameters">Parameters.</param>
        /// <returns>parameters.</returns>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(byte version, IDictionary<String, RandomizeParameter> parameters)
        {
            // Passes this class's CurrentVersionValue (4) and RandomizeVersionKey to
            // RandomizeUtility along with the caller's version and dictionary; what the returned
            // dictionary holds is decided there.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion

        #region Properties & Fields
        /// <summary>
        /// Current version value.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        /// <summary>
        /// Class Name.
        /// </summary>
        public const String ClassName = "DataElement";

        /// <summary>
        /// Version data based json serialization size.
        /// </summary>
        private const int JsonSizeV1 = 3;

        /// <summary>
        /// Version data based json serialization size.
        /// </summary>
        private const int JsonSizeV2 = 3;

        /// <summary>
        /// Data element type. Can be updated on <see cref="SetValue"/> only.
        /// </summary>
        private AvailablePartitionTestReportMetricDataElementType _dataElementType;

        /// <summary>
        /// Data element type or PerfAttribute type. Can be updated on <see cref="SetValue"/> only.
        /// </summary>
        [DataMember]
        public AvailablePartitionTestReportMetricDataElementType DataElementType
        {
            get { return _dataElementType; }
            // The setter only stores the tag and leaves _value as it is. If the assigned tag
            // differs from the wrapper's kind, the typed projections still answer by the wrapper's
            // runtime type, while switch-based members such as Write, Equals and GetSimpleValue
            // follow the tag.
            set { _dataElementType = value; }
        }

        /// <summary>
        /// Json serialization size.
        /// </summary>
        public int JsonSize
        {
            // Both versioned sizes are 3, matching the three-entry JSON array of version, tag and
            // payload, so every version currently yields 3; Read(JsonObject) sets Version before
            // using this for validation.
            get { return this.Version > 1 ? JsonSizeV2 : JsonSizeV1; }
        }

        /// <summary>
        /// Value. Can be updated on <see cref="SetValue"/> only.
        /// </summary>
        private BaseDataElementValue _value;

        /// <summary>
        /// Value. Can be updated on <see cref="SetValue"/> only.
        /// </summary>
        public BaseDataElementValue Value
        {
            // Returns the wrapper object itself; the typed setters never change it in place but
            // build a new wrapper through SetValue.
            get { return _value; }
            // Assigning Value goes through SetValue with the wrapped value, which picks the
            // wrapper and type from its runtime type.
            set { SetValue(value?.Value); }
        }

        /// <summary>
        /// ValueApdex.
        /// </summary>
        [DataMember]
        public ApdexData ValueApdex
        {
            // Like every typed projection below, the getter tests the runtime type of _value
            // rather than the tag, so it returns null both when nothing is stored and when _value
            // wraps a different kind.
            get
            {
                ApdexData result = null;
                var apdexValue = _value as ApdexDataElementValue;
                if (apdexValue != null) result = apdexValue.ValueApdex;
                return result;
            }
            set
            {
                // A null assignment is ignored and keeps the current value; a non-null one goes
                // through SetValue, which replaces both the wrapper and the tag, even if another
                // kind was stored before.
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// ValueAverage.
        /// </summary>
        [DataMember]
        public AverageData ValueAverage
        {
            get
            {
                AverageData result = null;
                var avgValue = _value as AverageDataElementValue;
                if (avgValue != null) result = avgValue.ValueAverage;
                return result;
            }
            set
            {
                // Assigning an AverageData switches the element to ValueAverage through SetValue's
                // AverageData case and discards any histogram, ratio or other payload held before.
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// ValueBoxPlot.
        /// </summary>
        [DataMember]
        public BoxPlotData ValueBoxPlot
        {
            // Returns null for any wrapper other than BoxPlotDataElementValue, including the empty
            // double wrapper that the default constructor creates.
            get
            {
                BoxPlotData result = null;
                var boxValue = _value as BoxPlotDataElementValue;
                if (boxValue != null) result = boxValue.ValueBoxPlot;
                return result;
            }
            set
            {
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// ValueDouble.
        /// </summary>
        [DataMember]
        public Double? ValueDouble
        {
            get
            {
                Double? result = null;
                var doubleValue = _value as DoubleDataElementValue;
                if (doubleValue != null) result = doubleValue.ValueDouble;
                return result;
            }
            set
            {
                // A non-null Double? is boxed as a plain Double, so SetValue takes its first
                // branch and the element becomes a Value-tagged double; assigning null cannot
                // clear the number because null is skipped here.
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// ValueHistogram.
        /// </summary>
        [DataMember]
        public HistogramData ValueHistogram
        {
            // Write's version 1 branch, Equals, GetMonitorContent, GetSimpleValue, GetMeasurement
            // and Aggregate all read the histogram through this projection whenever the tag is
            // ValueHistogram.
            get
            {
                HistogramData result = null;
                var histValue = _value as HistogramDataElementValue;
                if (histValue != null) result = histValue.ValueHistogram;
                return result;
            }
            set
            {
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// ValueHistogramSampled.
        /// </summary>
        [DataMember]
        public HistogramDataSampled ValueHistogramSampled
        {
            get
            {
                HistogramDataSampled result = null;
                var hValue = _value as HistogramDataSampledElementValue;
                if (hValue != null) result = hValue.ValueHistogramSampled;
                return result;
            }
            set
            {
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// ValueHyperLogLog.
        /// </summary>
        [DataMember]
        public HyperLogLogMeasurement ValueHyperLogLog
        {
            get
            {
                var hllValue = _value as HyperLogLogDataElementValue;
                // Uses the null-conditional form of the same test and yields null when _value is
                // not a HyperLogLogDataElementValue.
                return hllValue?.HyperLogLogValue;
            }
            set
            {
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// ValuePrediction.
        /// </summary>
        [DataMember]
        public PredictionData ValuePrediction
        {
            // Equals, GetMonitorContent and Aggregate read prediction data through this
            // projection, while GetSimpleValue and GetMeasurement return null for the prediction
            // kind.
            get
            {
                PredictionData result = null;
                var predValue = _value as PredictionDataElementValue;
                if (predValue != null) result = predValue.ValuePredictionData;
                return result;
            }
            set
            {
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// ValueRateHistogram.
        /// </summary>
        [DataMember]
        public WideHistogramData ValueRateHistogram
        {
            // The rate histogram is stored as WideHistogramData inside a
            // WideHistogramDataElementValue; SetValue maps WideHistogramData to the
            // ValueRateHistogram tag.
            get
            {
                WideHistogramData result = null;
                var wideHistValue = _value as WideHistogramDataElementValue;
                if (wideHistValue != null) result = wideHistValue.ValueWideHistogram;
                return result;
            }
            set
            {
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// ValueRateHistogramSampled.
        /// </summary>
        [DataMember]
        public WideHistogramDataSampled ValueRateHistogramSampled
        {
            get
            {
                WideHistogramDataSampled result = null;
                var wValue = _value as WideHistogramDataSampledElementValue;
                if (wValue != null) result = wValue.ValueWideHistogramSampled;
                return result;
            }
            set
            {
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// ValueRatio.
        /// </summary>
        [DataMember]
        public RatioData ValueRatio
        {
            // Values set as IRatioMeasurement or IRatioMeasurementDouble are converted by SetValue
            // into RatioData in the same wrapper, so they come back here as RatioData.
            get
            {
                RatioData result = null;
                var radioValue = _value as RatioDataElementValue;
                if (radioValue != null) result = radioValue.ValueRatio;
                return result;
            }
            set
            {
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// ValueSampled.
        /// </summary>
        [DataMember]
        public SampledData ValueSampled
        {
            get
            {
                var sampledValue = _value as SampledDataElementValue;
                // Null unless _value is a SampledDataElementValue; GetMeasurement wraps the result
                // in a DoubleAverageSampledMeasurement.
                return sampledValue?.ValueSampled;
            }
            set
            {
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// ValueString.
        /// </summary>
        [DataMember]
        public String ValueString
        {
            get
            {
                var stringValue = _value as StringDataElementValue;
                return stringValue?.StringValue;
            }
            set
            {
                // Any non-null string, even an empty one, reaches SetValue's String branch and
                // tags the element ValueString.
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// ValueTraceRouteGraph.
        /// </summary>
        [DataMember]
        public TraceRouteGraphData ValueTraceRouteGraph
        {
            // Randomize produces this kind only when the drawn version is at least 4.
            get
            {
                var traceRouteGraphValue = _value as TraceRouteGraphDataElementValue;
                return traceRouteGraphValue?.ValueTraceRouteGraph;
            }
            set
            {
                if (value != null) SetValue(value);
            }
        }

        /// <summary>
        /// Returns current version value.
        /// </summary>
        public override byte CurrentVersion
        {
            // Overrides the base's CurrentVersion with CurrentVersionValue (4); the readers,
            // writers and Randomize branch on Version by comparing it with 1, 2, 3 and 4.
            get { return CurrentVersionValue; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public DataElement()
        {
            // SetValue(null) leaves the element tagged Value with an empty DoubleDataElementValue,
            // so _value is non-null from the start and the copy constructor can clone it.
            SetValue(null);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="normalizeAllHistogramIntervals">Flag to indicate that histogram intervals have to be normalized when constructing new version objects.</param>
        public DataElement(Object value, bool normalizeAllHistogramIntervals = false)
        {
            // Routes any object through SetValue, the only path where
            // normalizeAllHistogramIntervals has an effect; an argument whose static type matches
            // a more specific overload binds there instead, so this one receives Object-typed or
            // interface-typed values.
            SetValue(value, normalizeAllHistogramIntervals);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="value">Value.</param>
        public DataElement(Double value)
        {
            // A double argument binds here rather than to the Object overload, and the wrapper is
            // built directly, with the same tag SetValue gives a boxed Double.
            _value = new DoubleDataElementValue(value);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.Value;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="apdex">Apdex.</param>
        public DataElement(ApdexData apdex)
        {
            // The typed constructors bypass SetValue, so a null argument still gets this
            // constructor's tag (here ValueApdex) with a wrapper built around null, whereas
            // SetValue(null) would tag the element Value.
            _value = new ApdexDataElementValue(apdex);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueApdex;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="averageData">Average data.</param>
        public DataElement(AverageData averageData)
        {
            _value = new AverageDataElementValue(averageData);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueAverage;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="boxPlot">BoxPlot.</param>
        public DataElement(BoxPlotData boxPlot)
        {
            _value = new BoxPlotDataElementValue(boxPlot);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="histogram">Histogram.</param>
        public DataElement(HistogramData histogram)
        {
            _value = new HistogramDataElementValue(histogram);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueHistogram;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="histogramSampled">HistogramSampled.</param>
        public DataElement(HistogramDataSampled histogramSampled)
        {
            _value = new HistogramDataSampledElementValue(histogramSampled);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueHistogramSampled;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="hyperLogLog">hyperLogLog.</param>
        public DataElement(HyperLogLogMeasurement hyperLogLog)
        {
            _value = new HyperLogLogDataElementValue(hyperLogLog);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueHyperLogLog;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="predictionData">predictionData.</param>
        public DataElement(PredictionData predictionData)
        {
            _value = new PredictionDataElementValue(predictionData);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValuePrediction;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="wideHistogram">wideHistogram.</param>
        public DataElement(WideHistogramData wideHistogram)
        {
            _value = new WideHistogramDataElementValue(wideHistogram);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="wideHistogramSampled">wideHistogramSampled.</param>
        public DataElement(WideHistogramDataSampled wideHistogramSampled)
        {
            _value = new WideHistogramDataSampledElementValue(wideHistogramSampled);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueRateHistogramSampled;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ratioData">ratioData.</param>
        public DataElement(RatioData ratioData)
        {
            _value = new RatioDataElementValue(ratioData);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueRatio;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sampledData">Sampled Data.</param>
        public DataElement(SampledData sampledData)
        {
            _value = new SampledDataElementValue(sampledData);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueSampled;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="traceRouteGraphData">Trace route graph Data.</param>
        public DataElement(TraceRouteGraphData traceRouteGraphData)
        {
            _value = new TraceRouteGraphDataElementValue(traceRouteGraphData);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueTraceRouteGraph;
        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        /// <param name="copyFrom">Object to copy from.</param>
        public DataElement(DataElement copyFrom) : base(copyFrom)
        {
            // Copies the tag and the wrapper's Clone() result rather than the wrapper reference;
            // copyFrom and its _value are both dereferenced and so must be non-null.
            this._dataElementType = copyFrom._dataElementType;
            this._value = (BaseDataElementValue)copyFrom._value.Clone();
        }
        #endregion

        #region ICloneable implementation
        /// <summary>
        /// Create a copy of the class.
        /// </summary>
        /// <returns>Copy of the class.</returns>
        public object Clone()
        {
            // Delegates to the copy constructor, so base(copyFrom) copies the base state and the
            // wrapper is copied by its own Clone.
            return new DataElement(this);
        }
        #endregion

        #region Binary IO
        /// <summary>
        /// Write binary, oriented for text files if we are the first class to write.
        /// </summary>
        /// <param name="writer">Binary writer to write to.</param>
        public override void Write(BinaryWriter writer)
        {
            // Base fields are written first and the tag byte second; Read consumes them in that
            // same order, so the two methods must change together.
            base.Write(writer);
            // The tag travels as a single byte, which Read casts straight back to the enum.
            writer.Write((byte)_dataElementType);
            var version = this.Version;
            // From version 2 on, the whole wrapper is written through BinaryFileUtility, and Read
            // chooses the wrapper type to read from the tag byte written just above.
            if (version > 1)
            {
                BinaryFileUtility.WriteObject(writer, _value);
            }
            else
            {
                // Version 1 records carry bare payloads: a presence flag plus a double for Value,
                // or the raw data object for the four other legacy kinds.
                switch (_dataElementType)
                {
                    case AvailablePartitionTestReportMetricDataElementType.Value:
                    // Any tag not listed, including the newer kinds, is written as a double;
                    // ValueDouble is null unless _value is a DoubleDataElementValue, so such an
                    // element writes only a false flag.
                    default:
                        Double? d = this.ValueDouble;
                        Boolean hasValue = d != null;
                        // The flag is true when a double follows; the version 1 branch of Read
                        // uses it to decide whether to read one.
                        writer.Write(hasValue);
                        if (hasValue) writer.Write(d.Value);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueHistogram:
                        BinaryFileUtility.WriteObject(writer, this.ValueHistogram);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot:
                        BinaryFileUtility.WriteObject(writer, this.ValueBoxPlot);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram:
                        BinaryFileUtility.WriteObject(writer, this.ValueRateHistogram);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueApdex:
                        BinaryFileUtility.WriteObject(writer, this.ValueApdex);
                        break;
                }
            }
            // An end-of-record marker closes every record regardless of version, and Read consumes
            // it after the payload.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Create JSON serialization for the object.
        /// </summary>
        /// <param name="writer">Writer.</param>
        public void Write(out JsonObject writer)
        {
            // Builds a JSON array of exactly three entries, version, tag as an integer, then
            // payload, presized with JsonSize, which is 3.
            List<JsonObject> array = new List<JsonObject>(this.JsonSize);
            // Version comes first because Read needs it before it can validate the array size and
            // choose a payload layout.
            array.Add(new JsonObject((Int64)this.Version));
            // The tag passes through byte before widening to Int64, the same narrowing the binary
            // form applies.
            array.Add(new JsonObject((Int64)(byte)_dataElementType));
            var version = this.Version;
            if (version > 1)
            {
                // The wrapper is converted through its base type BaseDataElementValue, while
                // Read(JsonObject) converts back into the concrete wrapper chosen by the tag.
                array.Add(JsonObject.ConvertObjectToJsonObject<BaseDataElementValue>(_value));
            }
            else
            {
                switch (_dataElementType)
                {
                    case AvailablePartitionTestReportMetricDataElementType.Value:
                    default:
                        Double? d = this.ValueDouble;
                        // A missing double becomes JSON null; Read turns a null version 1 payload
                        // back into an empty DoubleDataElementValue.
                        if (d == null) array.Add(JsonObject.Null);
                        else array.Add(new JsonObject(d.Value));
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueHistogram:
                        array.Add(JsonObject.ConvertObjectToJsonObject<HistogramData>(this.ValueHistogram));
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot:
                        array.Add(JsonObject.ConvertObjectToJsonObject<BoxPlotData>(this.ValueBoxPlot));
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram:
                        array.Add(JsonObject.ConvertObjectToJsonObject<WideHistogramData>(this.ValueRateHistogram));
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueApdex:
                        array.Add(JsonObject.ConvertObjectToJsonObject<ApdexData>(this.ValueApdex));
                        break;
                }
            }
            writer = new JsonObject(array);
        }

        /// <summary>
        /// Read binary.
        /// </summary>
        /// <param name="reader">Binary reader to read from.</param>
        public override void Read(BinaryReader reader)
        {
            // Version is consulted only after base.Read has run, so any version the base restores
            // governs the layout read below.
            base.Read(reader);
            _dataElementType = (AvailablePartitionTestReportMetricDataElementType)reader.ReadByte();
            var version = this.Version;
            if (version > 1)
            {
                // For version 2 and later the tag alone selects which concrete wrapper type is
                // read back.
                switch (_dataElementType)
                {
                    case AvailablePartitionTestReportMetricDataElementType.Value:
                    // Value and any unrecognised tag read a DoubleDataElementValue through the
                    // shared helper.
                    default:
                        ReadDoubleDataElementValue(reader);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueHistogram:
                        HistogramDataElementValue histogramDataElementValue = null;
                        BinaryFileUtility.ReadObject<HistogramDataElementValue>(reader, ref histogramDataElementValue);
                        _value = histogramDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot:
                        BoxPlotDataElementValue boxPlotDataElementValue = null;
                        BinaryFileUtility.ReadObject<BoxPlotDataElementValue>(reader, ref boxPlotDataElementValue);
                        _value = boxPlotDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram:
                        WideHistogramDataElementValue wideHistogramDataElementValue = null;
                        BinaryFileUtility.ReadObject<WideHistogramDataElementValue>(reader, ref wideHistogramDataElementValue);
                        _value = wideHistogramDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueApdex:
                        ApdexDataElementValue apdexDataElementValue = null;
                        BinaryFileUtility.ReadObject<ApdexDataElementValue>(reader, ref apdexDataElementValue);
                        _value = apdexDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueAverage:
                        // ValueAverage carries an AverageDataElementValue only from version 3; a
                        // version 2 record holds a double wrapper, so the element keeps the
                        // ValueAverage tag while _value is a DoubleDataElementValue, and then
                        // ValueAverage returns null while ValueDouble returns the number.
                        if (version > 2)
                        {
                            AverageDataElementValue avgValue = null;
                            BinaryFileUtility.ReadObject<AverageDataElementValue>(reader, ref avgValue);
                            _value = avgValue;
                        }
                        else
                        {
                            ReadDoubleDataElementValue(reader);
                        }
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueHyperLogLog:
                        HyperLogLogDataElementValue hyperLogLogDataElementValue = null;
                        // The generic argument is inferred from the ref local, so this call reads
                        // exactly like the explicitly typed ones.
                        BinaryFileUtility.ReadObject(reader, ref hyperLogLogDataElementValue);
                        _value = hyperLogLogDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValuePrediction:
                        PredictionDataElementValue predictionDataElementValue = null;
                        BinaryFileUtility.ReadObject(reader, ref predictionDataElementValue);
                        _value = predictionDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogramSampled:
                        WideHistogramDataSampledElementValue widehistogramDataSampledElementValue = null;
                        BinaryFileUtility.ReadObject(reader, ref widehistogramDataSampledElementValue);
                        _value = widehistogramDataSampledElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueRatio:
                        // ValueRatio follows the same rule as ValueAverage: a typed
                        // RatioDataElementValue from version 3, a double wrapper in version 2
                        // records.
                        if (version > 2)
                        {
                            RatioDataElementValue ratioValue = null;
                            BinaryFileUtility.ReadObject<RatioDataElementValue>(reader, ref ratioValue);
                            _value = ratioValue;
                        }
                        else
                        {
                            ReadDoubleDataElementValue(reader);
                        }
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueSampled:
                        SampledDataElementValue sampledValue = null;
                        BinaryFileUtility.ReadObject(reader, ref sampledValue);
                        _value = sampledValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueHistogramSampled:
                        HistogramDataSampledElementValue histogramDataSampledElementValue = null;
                        BinaryFileUtility.ReadObject<HistogramDataSampledElementValue>(reader, ref histogramDataSampledElementValue);
                        _value = histogramDataSampledElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueString:
                        StringDataElementValue stringValue = null;
                        BinaryFileUtility.ReadObject(reader, ref stringValue);
                        _value = stringValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueTraceRouteGraph:
                        TraceRouteGraphDataElementValue traceRouteGraphValue = null;
                        BinaryFileUtility.ReadObject(reader, ref traceRouteGraphValue);
                        _value = traceRouteGraphValue;
                        break;
                }
            }
            else
            {
                // Version 1 records hold bare payloads for the five legacy kinds, each placed in a
                // new wrapper here, mirroring the version 1 branch of Write.
                switch (_dataElementType)
                {
                    case AvailablePartitionTestReportMetricDataElementType.Value:
                    default:
                        // isDoubleNull holds the flag Write stored as hasValue: true then 3.5
                        // gives a wrapper holding 3.5, while false gives an empty wrapper and no
                        // double is read.
                        Boolean isDoubleNull = reader.ReadBoolean();
                        if (isDoubleNull) _value = new DoubleDataElementValue(reader.ReadDouble());
                        else _value = new DoubleDataElementValue();
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueHistogram:
                        HistogramData histData = null;
                        BinaryFileUtility.ReadObject<HistogramData>(reader, ref histData);
                        _value = new HistogramDataElementValue(histData);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot:
                        BoxPlotData b = null;
                        BinaryFileUtility.ReadObject<BoxPlotData>(reader, ref b);
                        _value = new BoxPlotDataElementValue(b);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram:
                        WideHistogramData w = null;
                        BinaryFileUtility.ReadObject<WideHistogramData>(reader, ref w);
                        _value = new WideHistogramDataElementValue(w);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueApdex:
                        ApdexData a = null;
                        BinaryFileUtility.ReadObject<ApdexData>(reader, ref a);
                        _value = new ApdexDataElementValue(a);
                        break;
                }
            }
            // The end-of-record marker is consumed after every layout, so the reader stops exactly
            // at the end of this record.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Read double value.
        /// </summary>
        /// <param name="reader">Binary reader to read from.</param>
        private void ReadDoubleDataElementValue(BinaryReader reader)
        {
            // Shared by the Value and default case and by version 2 ValueAverage and ValueRatio
            // records, all of which store a DoubleDataElementValue.
            DoubleDataElementValue result = null;
            BinaryFileUtility.ReadObject<DoubleDataElementValue>(reader, ref result);
            this._value = result;
        }

        /// <summary>
        /// Initialize from JSON serialization of object.
        /// </summary>
        /// <param name="reader">Reader.</param>
        public void Read(JsonObject reader)
        {
            // The array must have three entries before index 0 can be read to obtain the version.
            reader.ValidateArray(3);
            IList<JsonObject> array = reader.ArrayObject;
            int index = 0;
            // Version is set before JsonSize is consulted, because JsonSize depends on it.
            this.Version = (byte)(array[index++].IntegerObject);
            // Validates again with the size for the version just read; both sizes are 3, so this
            // repeats the first check.
            reader.ValidateArray(this.JsonSize);
            // The tag goes through the DataElementType setter, which stores it without touching
            // _value; the payload cases below then set _value.
            this.DataElementType = (AvailablePartitionTestReportMetricDataElementType)((Int32)(array[index++].IntegerObject));
            JsonObject obj = array[index++];
            var version = this.Version;
            // Unlike the binary reader, every kind is read as its own wrapper for all versions
            // above 1, including version 2 ValueAverage and ValueRatio entries.
            if (version > 1)
            {
                switch (_dataElementType)
                {
                    case AvailablePartitionTestReportMetricDataElementType.Value:
                    default:
                        DoubleDataElementValue doubleDataElementValue = null;
                        JsonObject.ConvertJsonObjectToObject<DoubleDataElementValue>(obj, ref doubleDataElementValue);
                        _value = doubleDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueHistogram:
                        HistogramDataElementValue histogramDataElementValue = null;
                        JsonObject.ConvertJsonObjectToObject<HistogramDataElementValue>(obj, ref histogramDataElementValue);
                        _value = histogramDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot:
                        BoxPlotDataElementValue boxPlotDataElementValue = null;
                        JsonObject.ConvertJsonObjectToObject<BoxPlotDataElementValue>(obj, ref boxPlotDataElementValue);
                        _value = boxPlotDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram:
                        WideHistogramDataElementValue wideHistogramDataElementValue = null;
                        JsonObject.ConvertJsonObjectToObject<WideHistogramDataElementValue>(obj, ref wideHistogramDataElementValue);
                        _value = wideHistogramDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueApdex:
                        ApdexDataElementValue apdexDataElementValue = null;
                        JsonObject.ConvertJsonObjectToObject<ApdexDataElementValue>(obj, ref apdexDataElementValue);
                        _value = apdexDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueAverage:
                        AverageDataElementValue averageDataElementValue = null;
                        JsonObject.ConvertJsonObjectToObject(obj, ref averageDataElementValue);
                        _value = averageDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueHyperLogLog:
                        HyperLogLogDataElementValue hyperLogLogDataElementValue = null;
                        JsonObject.ConvertJsonObjectToObject(obj, ref hyperLogLogDataElementValue);
                        _value = hyperLogLogDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValuePrediction:
                        PredictionDataElementValue predictionDataElementValue = null;
                        JsonObject.ConvertJsonObjectToObject(obj, ref predictionDataElementValue);
                        _value = predictionDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogramSampled:
                        WideHistogramDataSampledElementValue wideHistogramDataSampledElementValue = null;
                        JsonObject.ConvertJsonObjectToObject(obj, ref wideHistogramDataSampledElementValue);
                        _value = wideHistogramDataSampledElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueRatio:
                        RatioDataElementValue ratioDataElementValue = null;
                        JsonObject.ConvertJsonObjectToObject(obj, ref ratioDataElementValue);
                        _value = ratioDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueSampled:
                        SampledDataElementValue sampledDataElementValue = null;
                        JsonObject.ConvertJsonObjectToObject(obj, ref sampledDataElementValue);
                        _value = sampledDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueHistogramSampled:
                        HistogramDataSampledElementValue histogramDataSampledElementValue = null;
                        JsonObject.ConvertJsonObjectToObject<HistogramDataSampledElementValue>(obj, ref histogramDataSampledElementValue);
                        _value = histogramDataSampledElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueString:
                        StringDataElementValue stringDataElementValue = null;
                        JsonObject.ConvertJsonObjectToObject(obj, ref stringDataElementValue);
                        _value = stringDataElementValue;
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueTraceRouteGraph:
                        TraceRouteGraphDataElementValue traceRouteGraphDataElementValue = null;
                        JsonObject.ConvertJsonObjectToObject(obj, ref traceRouteGraphDataElementValue);
                        _value = traceRouteGraphDataElementValue;
                        break;
                }
            }
            else
            {
                // In version 1 JSON a null payload stands for an empty value of any legacy kind.
                if (!obj.IsNull)
                {
                    switch (_dataElementType)
                    {
                        case AvailablePartitionTestReportMetricDataElementType.Value:
                        default:
                            // The number is taken from FloatObject into a new
                            // DoubleDataElementValue.
                            _value = new DoubleDataElementValue(obj.FloatObject);
                            break;
                        case AvailablePartitionTestReportMetricDataElementType.ValueHistogram:
                            HistogramData histData = null;
                            // Legacy JSON payloads are raw data objects that get their wrapper
                            // here, as in the binary version 1 reader.
                            JsonObject.ConvertJsonObjectToObject<HistogramData>(obj, ref histData);
                            _value = new HistogramDataElementValue(histData);
                            break;
                        case AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot:
                            BoxPlotData b = null;
                            JsonObject.ConvertJsonObjectToObject<BoxPlotData>(obj, ref b);
                            _value = new BoxPlotDataElementValue(b);
                            break;
                        case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram:
                            WideHistogramData wh = null;
                            JsonObject.ConvertJsonObjectToObject<WideHistogramData>(obj, ref wh);
                            _value = new WideHistogramDataElementValue(wh);
                            break;
                        case AvailablePartitionTestReportMetricDataElementType.ValueApdex:
                            ApdexData ad = null;
                            JsonObject.ConvertJsonObjectToObject<ApdexData>(obj, ref ad);
                            _value = new ApdexDataElementValue(ad);
                            break;
                    }
                }
                else
                {
                    // A null payload always yields an empty DoubleDataElementValue, even when the
                    // tag read above names another legacy kind, so tag and wrapper kind can differ
                    // after this branch.
                    _value = new DoubleDataElementValue();
                }
            }
        }
        #endregion

        #region IEquatable implementation
        /// <summary>
        /// Checks for actual reference or actual full equality.
        /// </summary>
        public bool Equals(DataElement other)
        {
            // Equality needs matching base data and matching tags; only then is the payload
            // selected by this element's tag compared, through that kind's typed projection.
            Boolean result = base.Equals(other)
                && _dataElementType.Equals(other._dataElementType);
            if (result)
            {
                switch (_dataElementType)
                {
                    case AvailablePartitionTestReportMetricDataElementType.Value:
                    default:
                        // Value and any unrecognised tag are compared as doubles through
                        // ObjectUtility.Equals.
                        result = ObjectUtility.Equals(this.ValueDouble, other.ValueDouble);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueHistogram:
                        result = ObjectUtility.Equals(this.ValueHistogram, other.ValueHistogram);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot:
                        result = ObjectUtility.Equals(this.ValueBoxPlot, other.ValueBoxPlot);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram:
                        result = ObjectUtility.Equals(this.ValueRateHistogram, other.ValueRateHistogram);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueApdex:
                        result = ObjectUtility.Equals(this.ValueApdex, other.ValueApdex);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueAverage:
                        result = ObjectUtility.Equals(this.ValueAverage, other.ValueAverage);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueHistogramSampled:
                        result = ObjectUtility.Equals(this.ValueHistogramSampled, other.ValueHistogramSampled);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueHyperLogLog:
                        result = ObjectUtility.Equals(this.ValueHyperLogLog, other.ValueHyperLogLog);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValuePrediction:
                        result = ObjectUtility.Equals(this.ValuePrediction, other.ValuePrediction);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogramSampled:
                        result = ObjectUtility.Equals(this.ValueRateHistogramSampled, other.ValueRateHistogramSampled);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueRatio:
                        result = ObjectUtility.Equals(this.ValueRatio, other.ValueRatio);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueSampled:
                        result = ObjectUtility.Equals(this.ValueSampled, other.ValueSampled);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueString:
                        // Strings use String.Equals, an ordinal, case-sensitive comparison that
                        // treats two nulls as equal.
                        result = String.Equals(this.ValueString, other.ValueString);
                        break;
                    case AvailablePartitionTestReportMetricDataElementType.ValueTraceRouteGraph:
                        result = ObjectUtility.Equals(this.ValueTraceRouteGraph, other.ValueTraceRouteGraph);
                        break;
                }
            }
            return result;
        }
        #endregion

        #region Randomize
        /// <summary>
        /// Randomize current instance.
        /// Parameters are read but not removed from dictionaries.
        /// Throw exception if not all parameters could be used.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        public void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            // The version is drawn first because the allowed tags depend on it; the static
            // RandomizeVersion parameter lists CurrentVersionValue (4) as its only candidate.
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = this.Version;
            // The tag is drawn from every enum value and then clamped below to the kinds that
            // exist for the drawn version.
            this.DataElementType = (AvailablePartitionTestReportMetricDataElementType)RandomizeUtility.RandomByte(parameters, RandomizeDataElementType);
            // Tags newer than the drawn version fall back to Value. Example: version 2 with
            // ValueRatio hits the default case, 2 < 3, so the element becomes Value; at version 4
            // no clamp applies.
            switch (_dataElementType)
            {
                // The five kinds listed first are valid in every version and stay unchanged;
                // ValuePrediction needs version 2, ValueTraceRouteGraph version 4, and every other
                // kind version 3.
                case AvailablePartitionTestReportMetricDataElementType.Value:
                case AvailablePartitionTestReportMetricDataElementType.ValueHistogram:
                case AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot:
                case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram:
                case AvailablePartitionTestReportMetricDataElementType.ValueApdex:
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValuePrediction:
                    if (version < 2)
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.Value;
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueTraceRouteGraph:
                    if (version < 4)
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.Value;
                    break;
                default:
                    if (version < 3)
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.Value;
                    break;
            }
            // The null flag is drawn for every tag; when set, the element gets an empty wrapper of
            // the chosen kind instead of a randomized one.
            Boolean isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            switch (_dataElementType)
            {
                case AvailablePartitionTestReportMetricDataElementType.Value:
                default:
                    // Non-null values come from RandomizeObject for the wrapper type, which is
                    // handed the same parameter dictionary.
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<DoubleDataElementValue>(parameters);
                    else _value = new DoubleDataElementValue();
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHistogram:
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<HistogramDataElementValue>(parameters);
                    else _value = new HistogramDataElementValue();
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot:
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<BoxPlotDataElementValue>(parameters);
                    else _value = new BoxPlotDataElementValue();
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram:
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<WideHistogramDataElementValue>(parameters);
                    else _value = new WideHistogramDataElementValue();
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueApdex:
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<ApdexDataElementValue>(parameters);
                    else _value = new ApdexDataElementValue();
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueAverage:
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<AverageDataElementValue>(parameters);
                    else _value = new AverageDataElementValue();
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHyperLogLog:
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<HyperLogLogDataElementValue>(parameters);
                    else _value = new HyperLogLogDataElementValue();
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValuePrediction:
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<PredictionDataElementValue>(parameters);
                    else _value = new PredictionDataElementValue();
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogramSampled:
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<WideHistogramDataSampledElementValue>(parameters);
                    else _value = new WideHistogramDataSampledElementValue();
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueRatio:
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<RatioDataElementValue>(parameters);
                    else _value = new RatioDataElementValue();
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueSampled:
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<SampledDataElementValue>(parameters);
                    else _value = new SampledDataElementValue();
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHistogramSampled:
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<HistogramDataSampledElementValue>(parameters);
                    else _value = new HistogramDataSampledElementValue();
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueString:
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<StringDataElementValue>(parameters);
                    else _value = new StringDataElementValue();
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueTraceRouteGraph:
                    if (!isNull) _value = RandomizeUtility.RandomizeObject<TraceRouteGraphDataElementValue>(parameters);
                    else _value = new TraceRouteGraphDataElementValue();
                    break;
            }
        }
        #endregion

        #region IMonitorable implementation
        /// <summary>
        /// Return HTML output for writing to monitoring output.
        /// </summary>
        /// <param name="format">Format of monitoring element.</param>
        /// <returns>String data.</returns>
        public override String GetMonitorContent(MonitorFormat format)
        {
            // Renders one table cell in HTML format; in other formats only double and string
            // values produce text, each between double quotes, and every other kind yields an
            // empty string.
            var sb = new HtmlWriter();
            // Only MonitorFormat.Html produces cells; every other format takes the plain-text
            // branches.
            Boolean isHtml = format == MonitorFormat.Html;
            switch (_dataElementType)
            {
                case AvailablePartitionTestReportMetricDataElementType.Value:
                default:
                    Double? d = this.ValueDouble;
                    if (d != null)
                    {
                        // Uses the invariant n2 format, so 1234.5 becomes 1,234.50 in a
                        // right-aligned cell; the non-HTML branch formats through AppendFormat
                        // without an explicit culture.
                        if (isHtml) sb.Td(d.Value.ToString("n2", CultureInfo.InvariantCulture), "right");
                        else sb.AppendFormat("\"{0:n2}\"", d.Value);
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHistogram:
                    HistogramData hist = this.ValueHistogram;
                    // Structured kinds hand their markup to MonitorQuerySingleton and render only
                    // in HTML.
                    if (isHtml && hist != null) sb.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, hist));
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot:
                    BoxPlotData b = this.ValueBoxPlot;
                    if (isHtml && b != null) sb.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, b));
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram:
                    WideHistogramData w = this.ValueRateHistogram;
                    if (isHtml && w != null) sb.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, w));
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueApdex:
                    ApdexData a = this.ValueApdex;
                    if (isHtml && a != null) sb.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, a));
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueAverage:
                    AverageData g = this.ValueAverage;
                    if (isHtml && g != null) sb.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, g));
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHyperLogLog:
                    HyperLogLogMeasurement hyperLogLogValue = this.ValueHyperLogLog;
                    if (isHtml && hyperLogLogValue != null) sb.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, hyperLogLogValue));
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValuePrediction:
                    PredictionData predictionData = this.ValuePrediction;
                    if (isHtml && predictionData != null) sb.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, predictionData));
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogramSampled:
                    WideHistogramDataSampled wSampledHisto = this.ValueRateHistogramSampled;
                    if (isHtml && wSampledHisto != null) sb.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, wSampledHisto));
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueRatio:
                    RatioData radioValue = this.ValueRatio;
                    if (isHtml && radioValue != null) sb.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, radioValue));
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueSampled:
                    SampledData sampledValue = this.ValueSampled;
                    if (isHtml && sampledValue != null) sb.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, sampledValue));
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHistogramSampled:
                    HistogramDataSampled histValue = this.ValueHistogramSampled;
                    if (isHtml && histValue != null) sb.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, histValue));
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueTraceRouteGraph:
                    TraceRouteGraphData traceRouteGraphData = this.ValueTraceRouteGraph;
                    if (isHtml && traceRouteGraphData != null) sb.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, traceRouteGraphData));
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueString:
                    String stringValue = this.ValueString;
                    if (stringValue != null)
                    {
                        // The string is emitted as it is, inside the cell or between quotes.
                        if (isHtml) sb.Td(stringValue);
                        else sb.Append('"').Append(stringValue).Append('"');
                    }
                    break;
            }
            // An HTML call always returns at least one cell: when nothing was written, for example
            // a Value with no number, a cell holding a non-breaking space is added.
            if (sb.Length == 0 && isHtml) sb.Td("&nbsp;");
            return sb.ToString();
        }

        /// <summary>
        /// Get simple value.
        /// </summary>
        /// <returns>Simple value.</returns>
        public Double? GetSimpleValue()
        {
            // Reduces the payload to one number: score for apdex, average for average, box plot
            // and both histogram kinds, counter for HyperLogLog, ratio for ratio, value for
            // sampled. Prediction, rate histograms, string, trace-route graph and any unlisted tag
            // return null, as does an empty payload.
            Double? result = default(Double?);
            switch (_dataElementType)
            {
                case AvailablePartitionTestReportMetricDataElementType.ValueApdex:
                    // A ValueApdex element without apdex data gives null through the
                    // null-conditional access, not 0.
                    result = this.ValueApdex?.Score;
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueAverage:
                    result = this.ValueAverage?.AverageNullable;
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot:
                    result = this.ValueBoxPlot?.AverageNullable;
                    break;
                case AvailablePartitionTestReportMetricDataElementType.Value:
                    result = this.ValueDouble;
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHistogram:
                    result = this.ValueHistogram?.AverageNullable;
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHistogramSampled:
                    result = this.ValueHistogramSampled?.AverageNullable;
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHyperLogLog:
                    result = this.ValueHyperLogLog?.CounterNullable;
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueRatio:
                    result = this.ValueRatio?.Ratio;
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueSampled:
                    result = this.ValueSampled?.Value;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Get content formatting object.
        /// </summary>
        /// <param name="dataType">Data type.</param>
        /// <returns>Content formatting object typed to proper value.</returns>
        public IMeasurement GetMeasurement(AvailablePartitionTestReportMetricDataType dataType)
        {
            // Maps the payload to an IMeasurement; dataType matters only for box plots and
            // histograms, which are returned as they are when it asks for that shape and are
            // otherwise condensed into a DoubleAverageMeasurement of count, total, min and max. An
            // empty payload gives null.
            IMeasurement result = default(IMeasurement);
            switch (_dataElementType)
            {
                case AvailablePartitionTestReportMetricDataElementType.ValueApdex:
                    var apdex = this.ValueApdex;
                    // The apdex counter and the satisfied and tolerating counts are cast to UInt32
                    // for ApdexMeasurement's constructor.
                    if (apdex != null) result = new ApdexMeasurement((UInt32)apdex.Counter, (UInt32)apdex.CountSatisfied, (UInt32)apdex.CountTolerating);
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueAverage:
                    var avg = this.ValueAverage;
                    if (avg != null) result = new DoubleAverageMeasurement(avg.Counter, avg.Total, avg.Min, avg.Max);
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot:
                    var boxPlotData = this.ValueBoxPlot;
                    if (boxPlotData != null)
                    {
                        // Example: DataBoxPlot returns the box plot itself, while any other
                        // dataType gets its Count, Total, Min and Max as an average measurement.
                        if (dataType == AvailablePartitionTestReportMetricDataType.DataBoxPlot) result = boxPlotData;
                        else result = new DoubleAverageMeasurement(boxPlotData.Count, boxPlotData.Total, boxPlotData.Min, boxPlotData.Max);
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.Value:
                default:
                    Double? value = this.ValueDouble;
                    // A plain double becomes a ThinDoubleMedianMeasurement; this case also covers
                    // any unlisted tag through default.
                    if (value != null) result = new ThinDoubleMedianMeasurement(value.Value);
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHistogram:
                    HistogramData hist = this.ValueHistogram;
                    if (hist != null)
                    {
                        // Same choice as for box plots: DataHistogram returns the histogram,
                        // anything else gets Counter, TotalDouble, Min and Max as an average
                        // measurement.
                        if (dataType == AvailablePartitionTestReportMetricDataType.DataHistogram) result = hist;
                        else result = new DoubleAverageMeasurement(hist.Counter, hist.TotalDouble, hist.Min, hist.Max);
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHistogramSampled:
                    HistogramDataSampled histSampled = this.ValueHistogramSampled;
                    // Sampled histograms are always condensed, whatever dataType asks for.
                    if (histSampled != null) result = new DoubleAverageMeasurement(histSampled.Counter, histSampled.TotalDouble, histSampled.Min, histSampled.Max);
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHyperLogLog:
                    var hllValue = this.ValueHyperLogLog;
                    // HyperLogLog, both rate-histogram kinds and trace-route graphs are themselves
                    // IMeasurement and are returned directly.
                    if (hllValue != null) result = hllValue;
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValuePrediction:
                    // Prediction data never yields a measurement, so the result stays null.
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram:
                    var wVal = this.ValueRateHistogram;
                    if (wVal != null) result = wVal;
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogramSampled:
                    var wSHist = this.ValueRateHistogramSampled;
                    if (wSHist != null) result = wSHist;
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueRatio:
                    var ratioVal = this.ValueRatio;
                    // The ratio is rebuilt from its numerator and denominator.
                    if (ratioVal != null) result = new RatioMeasurementDouble(ratioVal.Numerator, ratioVal.Denominator);
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueSampled:
                    var sampled = this.ValueSampled;
                    // Sampled data is wrapped whole in a DoubleAverageSampledMeasurement.
                    if (sampled != null) result = new DoubleAverageSampledMeasurement(sampled);
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueTraceRouteGraph:
                    var traceRouteGraphData = this.ValueTraceRouteGraph;
                    if (traceRouteGraphData != null) result = traceRouteGraphData;
                    break;
            }
            return result;
        }
        #endregion

        #region IAggregatable implementation
        /// <summary>
        /// Execute an aggregate operation.
        /// </summary>
        /// <param name="other">Aggregate intermediate.</param>
        /// <returns>Is aggregate fully completed.</returns>
        public Boolean Aggregate(DataElement other)
        {
            // Folds other into this element when both carry the same tag. A null other gives a
            // null otherType, which never equals this element's tag, so it is a no-op, as is a
            // mismatched tag.
            AvailablePartitionTestReportMetricDataElementType? thisType = this.DataElementType;
            AvailablePartitionTestReportMetricDataElementType? otherType = other == null ? (AvailablePartitionTestReportMetricDataElementType?)null : other.DataElementType;
            if (thisType != otherType) return false;
            // A tag outside the cases below leaves this element unchanged.
            switch (_dataElementType)
            {
                case AvailablePartitionTestReportMetricDataElementType.Value:
                    Double? doubleValue = other.ValueDouble;
                    if (doubleValue != null)
                    {
                        // Doubles are summed, a missing own number counting as 0: 2.5 plus 4 gives
                        // 6.5, nothing plus 4 gives 4, and a missing number in other leaves this
                        // one as it was. A new wrapper replaces the old one.
                        this._value = new DoubleDataElementValue(doubleValue.Value + (this.ValueDouble == null ? 0 : this.ValueDouble.Value));
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHistogram:
                    var h = other.ValueHistogram;
                    if (h != null)
                    {
                        var vh = this.ValueHistogram;
                        // Without a histogram of its own, this element adopts a new wrapper around
                        // other's histogram; otherwise other is merged into the histogram this
                        // element's projection returns. The sampled, box plot, rate, apdex,
                        // average, HyperLogLog, ratio and trace-route cases follow the same
                        // adopt-or-combine pattern, some with Aggregate in place of Merge.
                        if (vh == null) _value = new HistogramDataElementValue(h);
                        else vh.Merge(h);
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHistogramSampled:
                    var hs = other.ValueHistogramSampled;
                    if (hs != null)
                    {
                        var vhs = this.ValueHistogramSampled;
                        if (vhs == null) _value = new HistogramDataSampledElementValue(hs);
                        else vhs.Merge(hs);
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot:
                    var b = other.ValueBoxPlot;
                    if (b != null)
                    {
                        var vb = this.ValueBoxPlot;
                        if (vb == null) _value = new BoxPlotDataElementValue(b);
                        else vb.Aggregate(b);
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram:
                    var w = other.ValueRateHistogram;
                    if (w != null)
                    {
                        var vw = this.ValueRateHistogram;
                        if (vw == null) _value = new WideHistogramDataElementValue(w);
                        else vw.Merge(w);
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueApdex:
                    var a = other.ValueApdex;
                    if (a != null)
                    {
                        var va = this.ValueApdex;
                        if (va == null) _value = new ApdexDataElementValue(a);
                        else va.Aggregate(a);
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueAverage:
                    var averageValue = other.ValueAverage;
                    if (averageValue != null)
                    {
                        var vaa = this.ValueAverage;
                        if (vaa == null) _value = new AverageDataElementValue(averageValue);
                        else vaa.Aggregate(averageValue);
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueHyperLogLog:
                    var hyperLogLogValue = other.ValueHyperLogLog;
                    if (hyperLogLogValue != null)
                    {
                        var vhll = this.ValueHyperLogLog;
                        if (vhll == null) _value = new HyperLogLogDataElementValue(hyperLogLogValue);
                        else vhll.Aggregate(hyperLogLogValue);
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValuePrediction:
                    var predictionData = other.ValuePrediction;
                    if (predictionData != null)
                    {
                        var vp = this.ValuePrediction;
                        // Prediction data is not combined: other's value is taken only when this
                        // element has none, and an existing prediction is kept.
                        if (vp == null)
                        {
                            _value = new PredictionDataElementValue(predictionData);
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueRateHistogramSampled:
                    var wSampled = other.ValueRateHistogramSampled;
                    if (wSampled != null)
                    {
                        var vws = this.ValueRateHistogramSampled;
                        if (vws == null) _value = new WideHistogramDataSampledElementValue(wSampled);
                        else vws.Merge(wSampled);
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueRatio:
                    var radioValue = other.ValueRatio;
                    if (radioValue != null)
                    {
                        var vr = this.ValueRatio;
                        if (vr == null) _value = new RatioDataElementValue(radioValue);
                        else vr.Aggregate(radioValue);
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueSampled:
                    var sampledVal = other.ValueSampled;
                    if (sampledVal != null)
                    {
                        var vs = this.ValueSampled;
                        // Sampled data follows the same keep-first rule as prediction.
                        if (vs == null)
                        {
                            _value = new SampledDataElementValue(sampledVal);
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueString:
                    var stringVal = other.ValueString;
                    if (stringVal != null)
                    {
                        var vstr = this.ValueString;
                        // Strings are kept first as well: "a" aggregated with "b" stays "a", while
                        // a missing string takes other's.
                        if (vstr == null)
                        {
                            _value = new StringDataElementValue(stringVal);
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricDataElementType.ValueTraceRouteGraph:
                    var traceRouteGraphData = other.ValueTraceRouteGraph;
                    if (traceRouteGraphData != null)
                    {
                        var vtrg = this.ValueTraceRouteGraph;
                        if (vtrg == null) _value = new TraceRouteGraphDataElementValue(traceRouteGraphData);
                        else vtrg.Aggregate(traceRouteGraphData);
                    }
                    break;
            }
            // Every path returns false, including after a merge or sum.
            return false;
        }
        #endregion

        #region Public members
        /// <summary>
        /// Set value.
        /// </summary>
        /// <param name="value">Value or it's container.</param>
        /// <param name="normalizeAllHistogramIntervals">Flag to indicate that histogram intervals have to be normalized.</param>
        public void SetValue(Object value, bool normalizeAllHistogramIntervals = false)
        {
            // Picks tag and wrapper from value's runtime type: null and Double first, then String,
            // then concrete data classes, then measurement interfaces, the first match winning.
            if (value == null || value is Double)
            {
                _dataElementType = AvailablePartitionTestReportMetricDataElementType.Value;
                _value = new DoubleDataElementValue();
                // The empty wrapper is filled through its Value setter only when a Double was
                // given, and null leaves it empty; for example 2.0 becomes a Value-tagged wrapper
                // holding 2.0.
                if (value != null) _value.Value = value;
            }
            else if (value is String)
            {
                // Any string, empty included, becomes ValueString.
                _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueString;
                _value = new StringDataElementValue((string)value);
            }
            else
            {
                // Case order decides the kind when a value matches several patterns, so reordering
                // the cases can change the tag a given object receives.
                switch (value)
                {
                    case ApdexData apdex:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueApdex;
                        _value = new ApdexDataElementValue(apdex);
                        break;
                    case AverageData avg:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueAverage;
                        _value = new AverageDataElementValue(avg);
                        break;
                    case BoxPlotData boxPlotData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueBoxPlot;
                        _value = new BoxPlotDataElementValue(boxPlotData);
                        break;
                    case HistogramData histData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueHistogram;
                        _value = new HistogramDataElementValue(histData);
                        break;
                    case HistogramDataSampled histogramDataSampled:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueHistogramSampled;
                        _value = new HistogramDataSampledElementValue(histogramDataSampled);
                        break;
                    case HyperLogLogMeasurement hyperLogLogMeasurement:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueHyperLogLog;
                        _value = new HyperLogLogDataElementValue(hyperLogLogMeasurement);
                        break;
                    case PredictionData predictionData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValuePrediction;
                        _value = new PredictionDataElementValue(predictionData);
                        break;
                    case WideHistogramData wData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueRateHistogram;
                        _value = new WideHistogramDataElementValue(wData);
                        break;
                    case WideHistogramDataSampled wSampledData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueRateHistogramSampled;
                        _value = new WideHistogramDataSampledElementValue(wSampledData);
                        break;
                    case RatioData radioData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueRatio;
                        _value = new RatioDataElementValue(radioData);
                        break;
                    case SampledData sampledData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueSampled;
                        _value = new SampledDataElementValue(sampledData);
                        break;
                    case TraceRouteGraphData traceRouteGraphData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueTraceRouteGraph;
                        _value = new TraceRouteGraphDataElementValue(traceRouteGraphData);
                        break;
                    default:
                        // Measurement interfaces are turned into data objects: integer and double
                        // ratio measurements both become RatioData built from their numerator and
                        // denominator.
                        if (value is IRatioMeasurement ratio)
                        {
                            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueRatio;
                            _value = new RatioDataElementValue(new RatioData(ratio.Numerator, ratio.Denominator));
                        }
                        else if (value is IRatioMeasurementDouble ratioDouble)
                        {
                            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueRatio;
                            _value = new RatioDataElementValue(new RatioData(ratioDouble.Numerator, ratioDouble.Denominator));
                        }
                        else if (value is IAverageMeasurement avg)
                        {
                            IThinMedianMeasurement histItem;
                            // The normalize flag acts only here: with it set, an
                            // IAverageMeasurement that is also an IThinMedianMeasurement becomes a
                            // histogram; without it such values go on to the apdex or average
                            // branch.
                            if (normalizeAllHistogramIntervals && null != (histItem = avg as IThinMedianMeasurement))
                            {
                                _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueHistogram;
                                _value = new HistogramDataElementValue(histItem);
                            }
                            else if (avg is ApdexMeasurement apdex)
                            {
                                // ApdexMeasurement values are converted into ApdexData before
                                // wrapping.
                                _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueApdex;
                                _value = new ApdexDataElementValue(new ApdexData(apdex));
                            }
                            else
                            {
                                _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueAverage;
                                // Other averages keep counter and total, and a missing min or max
                                // is stored as 0 by GetValueOrDefault; for example Counter 0 with
                                // Min and Max null gives an AverageData whose min and max are 0.
                                _value = new AverageDataElementValue(new AverageData(avg.Counter, avg.TotalDouble, avg.MinNullable.GetValueOrDefault(), avg.MaxNullable.GetValueOrDefault()));
                            }
                        }
                        else if (value is MostRecentValueMeasurement recent)
                        {
                            // A non-empty string from the most recent value wins over its double;
                            // a null or empty string falls back to DoubleValue.
                            string str = recent.StringValue;
                            if (!String.IsNullOrEmpty(str))
                            {
                                _dataElementType = AvailablePartitionTestReportMetricDataElementType.ValueString;
                                _value = new StringDataElementValue(str);
                            }
                            else
                            {
                                _dataElementType = AvailablePartitionTestReportMetricDataElementType.Value;
                                _value = new DoubleDataElementValue(recent.DoubleValue);
                            }
                        }
                        else
                        {
                            // Everything else becomes a Value: an IMeasurement contributes its
                            // Counter as the number, anything else an empty wrapper. A boxed Int32
                            // or Single is not Double, so SetValue(5) lands here and yields a
                            // Value with no number.
                            _dataElementType = AvailablePartitionTestReportMetricDataElementType.Value;
                            IMeasurement measurement = value as IMeasurement;
                            if (measurement != null) _value = new DoubleDataElementValue(measurement.Counter);
                            else _value = new DoubleDataElementValue();
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
