using System;
using System.Collections.Generic;
#if !SILVERLIGHT
#endif
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Base for all data element. Should not be serialized separately.
    ///
    /// Version 1 - Initial version
    /// Version 4 - Supports trace route graphs.
    /// </summary>
    [DataContract, Serializable]
    public class DataElement : BaseVersionedData, ICloneable, IEquatable<DataElement>, IJsonReaderWriter, IRandomize
    {
        /// <summary>
        /// Current version
        /// </summary>
        public const byte CurrentVersionValue = 4;

        /// <summary>
        /// Class serialization name
        /// </summary>
        public const string ClassName = nameof(DataElement);

        /// <summary>
        /// Randomize version key
        /// </summary>
        public const string RandomizeVersionKey = ClassName + "." + nameof(Version);

        /// <summary>
        /// Randomize data element type key
        /// </summary>
        public const string RandomizeDataElementTypeKey = ClassName + "." + nameof(DataElementType);

        /// <summary>
        /// Randomize is null key
        /// </summary>
        public const string RandomizeIsNullKey = ClassName + ".IsNull";

        private const int JsonSizeV1 = 3;

        private const int JsonSizeV2 = 3;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
            CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeDataElementType = new RandomizeParameter(
            RandomizeDataElementTypeKey, Enum.GetValues(typeof(AvailablePartitionTestReportMetricDataElementType))
                .Cast<AvailablePartitionTestReportMetricDataElementType>().Select(x => (long)x).ToArray());

        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);

        private AvailablePartitionTestReportMetricDataElementType _dataElementType;

        private BaseDataElementValue _value;

        /// <summary>
        /// Default constructor
        /// </summary>
        public DataElement()
        {
            SetValue(null);
        }

        /// <summary>
        /// Convenience constructor
        /// </summary>
        /// <param name="value">value, can be any type</param>
        /// <param name="normalizeAllHistogramIntervals">normalize all intervals in histograms to IntervalMax</param>
        public DataElement(object value, bool normalizeAllHistogramIntervals = false)
        {
            SetValue(value, normalizeAllHistogramIntervals);
        }

        /// <summary>
        /// Convenience constructor
        /// </summary>
        /// <param name="value">double measurement</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            MessageId = "System.ArgumentException.#ctor(System.String,System.String)",
            Justification = "Not a constant string to be localized.")]
        public DataElement(double value)
        {
            _value = new DoubleDataElementValue(value);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.Double;
        }

        /// <summary>
        /// Apdex measurement
        /// </summary>
        /// <param name="apdex">apdex</param>
        public DataElement(ApdexData apdex)
        {
            _value = new ApdexDataElementValue(apdex);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.ApdexData;
        }

        /// <summary>
        /// Average data constructor
        /// </summary>
        /// <param name="averageData">average data</param>
        public DataElement(AverageData averageData)
        {
            _value = new AverageDataElementValue(averageData);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.AverageData;
        }

        /// <summary>
        /// Box plot constructor.
        /// </summary>
        /// <param name="boxPlot">Box plot.</param>
        public DataElement(BoxPlotData boxPlot)
        {
            _value = new BoxPlotDataElementValue(boxPlot);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.BoxPlotData;
        }

        /// <summary>
        /// Histogram measurement
        /// </summary>
        /// <param name="histogram">Histogram</param>
        [SuppressMessage("Microsoft.Analyzers.ManagedCodeAnalysis", "CA1502:AvoidExcessiveComplexity",
            Justification = "Many measurements.")]
        public DataElement(HistogramData histogram)
        {
            _value = new HistogramDataElementValue(histogram);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.HistogramData;
        }

        /// <summary>
        /// Sampled Histogram measurement
        /// </summary>
        /// <param name="histogramSampled">Sampled Histogram</param>
        [SuppressMessage("Microsoft.Analyzers.ManagedCodeAnalysis", "CA1502:AvoidExcessiveComplexity",
            Justification = "Many measurements.")]
        public DataElement(HistogramDataSampled histogramSampled)
        {
            _value = new HistogramDataSampledElementValue(histogramSampled);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.HistogramDataSampled;
        }

        /// <summary>
        /// Approximation for HyperLog measurement
        /// </summary>
        /// <param name="hyperLogLog">HyperLogLog</param>
        [SuppressMessage("Microsoft.Analyzers.ManagedCodeAnalysis", "CA1502:AvoidExcessiveComplexity",
            Justification = "Many measurements.")]
        public DataElement(HyperLogLogMeasurement hyperLogLog)
        {
            _value = new HyperLogLogDataElementValue(hyperLogLog);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.HyperLogLogMeasurement;
        }

        /// <summary>
        /// Prediction data element type
        /// </summary>
        /// <param name="predictionData">Prediction data</param>
        [SuppressMessage("Microsoft.Analyzers.ManagedCodeAnalysis", "CA1502:AvoidExcessiveComplexity",
            Justification = "Many measurements.")]
        public DataElement(PredictionData predictionData)
        {
            _value = new PredictionDataElementValue(predictionData);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.PredictionData;
        }

        /// <summary>
        /// Wide Histogram measurement constructor
        /// </summary>
        /// <param name="wideHistogram">Wide Histogram</param>
        [SuppressMessage("Microsoft.Analyzers.ManagedCodeAnalysis", "CA1502:AvoidExcessiveComplexity",
            Justification = "Many measurements.")]
        public DataElement(WideHistogramData wideHistogram)
        {
            _value = new WideHistogramDataElementValue(wideHistogram);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.WideHistogramData;
        }

        /// <summary>
        /// Wide Histogram Sampled measurement constructor
        /// </summary>
        /// <param name="wideHistogramSampled">Wide Histogram Sampled</param>
        [SuppressMessage("Microsoft.Analyzers.ManagedCodeAnalysis", "CA1502:AvoidExcessiveComplexity",
            Justification = "Many measurements.")]
        public DataElement(WideHistogramDataSampled wideHistogramSampled)
        {
            _value = new WideHistogramDataSampledElementValue(wideHistogramSampled);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.WideHistogramDataSampled;
        }

        /// <summary>
        /// Convenience constructor
        /// </summary>
        /// <param name="ratioData">Ratio data</param>
        public DataElement(RatioData ratioData)
        {
            _value = new RatioDataElementValue(ratioData);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.RatioData;
        }

        /// <summary>
        /// Convenience constructor
        /// </summary>
        /// <param name="sampledData">Sampled data</param>
        public DataElement(SampledData sampledData)
        {
            _value = new SampledDataElementValue(sampledData);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.SampledData;
        }

        /// <summary>
        /// trace route graph element
        /// </summary>
        /// <param name="traceRouteGraphData">trace route graph data</param>
        public DataElement(TraceRouteGraphData traceRouteGraphData)
        {
            _value = new TraceRouteGraphDataElementValue(traceRouteGraphData);
            _dataElementType = AvailablePartitionTestReportMetricDataElementType.TraceRouteGraph;
        }

        /// <summary>
        /// Copy from constructor.
        /// </summary>
        /// <param name="copyFrom">copy from.</param>
        public DataElement(DataElement copyFrom) : base(copyFrom)
        {
            _dataElementType = copyFrom._dataElementType;
            _value = (BaseDataElementValue)copyFrom._value.Clone();
        }

        /// <summary>
        /// Data Element type
        /// </summary>
        [DataMember]
        public AvailablePartitionTestReportMetricDataElementType DataElementType
        {
            get => _dataElementType;
            set => _dataElementType = value;
        }

        /// <inheritdoc />
        public int JsonSize => Version <= 1 ? JsonSizeV1 : JsonSizeV2;

        public BaseDataElementValue Value
        {
            get => _value;
            set => SetValue(value?.Value);
        }

        [DataMember]
        public ApdexData ValueApdex
        {
            get => (_value as ApdexDataElementValue)?.ValueApdex;
            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }

        [DataMember]
        public AverageData ValueAverage
        {
            get => (_value as AverageDataElementValue)?.ValueAverage;

            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }

        [DataMember]
        public BoxPlotData ValueBoxPlot
        {
            get => (_value as BoxPlotDataElementValue)?.ValueBoxPlot;
            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }

        [DataMember]
        public double? ValueDouble
        {
            get
            {
                double? ret = null;
                if (_value is DoubleDataElementValue val)
                    ret = val.ValueDouble;

                return ret;
            }

            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }

        [DataMember]
        public HistogramData ValueHistogram
        {
            get => (_value as HistogramDataElementValue)?.ValueHistogram;

            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }

        [DataMember]
        public HistogramDataSampled ValueHistogramSampled
        {
            get => (_value as HistogramDataSampledElementValue)?.ValueHistogramSampled;

            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }

        [DataMember]
        public HyperLogLogMeasurement ValueHyperLogLog
        {
            get => (_value as HyperLogLogDataElementValue)?.HyperLogLogValue;

            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }

        [DataMember]
        public PredictionData ValuePrediction
        {
            get => (_value as PredictionDataElementValue)?.ValuePredictionData;

            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }

        /// <summary>
        /// Wide Histogram data, use to measure rates.
        /// </summary>
        [DataMember]
        public WideHistogramData ValueRateHistogram
        {
            get => (_value as WideHistogramDataElementValue)?.ValueWideHistogram;

            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }
        
        /// <summary>
        /// Wide Histogram data sampled, use to measure rates.
        /// </summary>
        [DataMember]
        public WideHistogramDataSampled ValueRateHistogramSampled
        {
            get => (_value as WideHistogramDataSampledElementValue)?.ValueWideHistogramSampled;

            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }

        /// <summary>
        /// Ratio Data.
        /// </summary>
        [DataMember]
        public RatioData ValueRatio
        {
            get => (_value as RatioDataElementValue)?.ValueRatio;

            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }

        /// <summary>
        /// Sampled Data.
        /// </summary>
        [DataMember]
        public SampledData ValueSampled
        {
            get => (_value as SampledDataElementValue)?.ValueSampled;

            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }

        /// <summary>
        /// string data.
        /// </summary>
        [DataMember]
        public string ValueString
        {
            get => (_value as StringDataElementValue)?.StringValue;

            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }

        /// <summary>
        /// trace route graph
        /// </summary>
        [DataMember]
        public TraceRouteGraphData ValueTraceRouteGraph
        {
            get => (_value as TraceRouteGraphDataElementValue)?.ValueTraceRouteGraph;

            set
            {
                if (value is not null)
                    SetValue(value);
            }
        }

        /// <inheritdoc />
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Get randomize parameters.
        /// </summary>
        /// <param name="version">Version</param>
        /// <param name="parameters">Existing parameters.</param>
        /// <returns>parameters</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                RandomizeVersionKey);
        }

        /// <inheritdoc />
        public object Clone()
        {
            return new DataElement(this);
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write((byte)_dataElementType);
            if (Version > 1)
                BinaryFileUtility.WriteObject(writer, _value);
            else
            {
                // NOTE - Protecting streams serialized in the first version.
                switch (_dataElementType)
                {
                    case AvailablePartitionTestReportMetricDataElementType.Double:
                    default:
                        var val = ValueDouble;
                        var isNull = val.HasValue;
                        writer.Write(isNull);
                        if (isNull)
                            writer.Write(val.Value);

                        break;

                    case AvailablePartitionTestReportMetricDataElementType.HistogramData:
                        BinaryFileUtility.WriteObject(writer, ValueHistogram);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.BoxPlotData:
                        BinaryFileUtility.WriteObject(writer, ValueBoxPlot);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.WideHistogramData:
                        BinaryFileUtility.WriteObject(writer, ValueRateHistogram);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.ApdexData:
                        BinaryFileUtility.WriteObject(writer, ValueApdex);
                        break;
                }
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <inheritdoc />
        public void Write(out JsonObject writer)
        {
            var elemWriter = new List<JsonObject>(JsonSize);
            elemWriter.Add(new JsonObject((long)Version));
            elemWriter.Add(new JsonObject((long)(byte)_dataElementType));

            if (Version > 1)
                elemWriter.Add(JsonObject.ConvertObjectToJsonObject(_value));
            else
                switch (_dataElementType)
                {
                    case AvailablePartitionTestReportMetricDataElementType.Double:
                    default:
                        var val = ValueDouble;
                        if (val is not null)
                            elemWriter.Add(new JsonObject(val.Value));
                        else
                            elemWriter.Add(JsonObject.Null);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.HistogramData:
                        elemWriter.Add(JsonObject.ConvertObjectToJsonObject(ValueHistogram));
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.BoxPlotData:
                        elemWriter.Add(JsonObject.ConvertObjectToJsonObject(ValueBoxPlot));
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.WideHistogramData:
                        elemWriter.Add(JsonObject.ConvertObjectToJsonObject(ValueRateHistogram));
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.ApdexData:
                        elemWriter.Add(JsonObject.ConvertObjectToJsonObject(ValueApdex));
                        break;
                }

            writer = new JsonObject(elemWriter);
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _dataElementType = (AvailablePartitionTestReportMetricDataElementType)reader.ReadByte();
            if (Version > 1)
            {
                switch (_dataElementType)
                {
                    case AvailablePartitionTestReportMetricDataElementType.Double:
                    default:
                        ReadDoubleDataElementValue(reader);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.HistogramData:
                        HistogramDataElementValue histogram = null;
                        BinaryFileUtility.ReadObject(reader, ref histogram, false);
                        _value = histogram;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.BoxPlotData:
                        BoxPlotDataElementValue boxPlot = null;
                        BinaryFileUtility.ReadObject(reader, ref boxPlot, false);
                        _value = boxPlot;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.WideHistogramData:
                        WideHistogramDataElementValue wideHistogram = null;
                        BinaryFileUtility.ReadObject(reader, ref wideHistogram, false);
                        _value = wideHistogram;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.ApdexData:
                        ApdexDataElementValue apdex = null;
                        BinaryFileUtility.ReadObject(reader, ref apdex, false);
                        _value = apdex;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.AverageData:
                        if (Version > 2)
                        {
                            AverageDataElementValue average = null;
                            BinaryFileUtility.ReadObject(reader, ref average, false);
                            _value = average;
                        }
                        else
                            ReadDoubleDataElementValue(reader);

                        break;

                    case AvailablePartitionTestReportMetricDataElementType.PredictionData:
                        PredictionDataElementValue predictionData = null;
                        BinaryFileUtility.ReadObject(reader, ref predictionData, false);
                        _value = predictionData;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.RatioData:
                        if (Version > 2)
                        {
                            RatioDataElementValue ratioData = null;
                            BinaryFileUtility.ReadObject(reader, ref ratioData, false);
                            _value = ratioData;
                        }
                        else
                            ReadDoubleDataElementValue(reader);

                        break;

                    case AvailablePartitionTestReportMetricDataElementType.SampledData:
                        SampledDataElementValue sampledData = null;
                        BinaryFileUtility.ReadObject(reader, ref sampledData, false);
                        _value = sampledData;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.HistogramDataSampled:
                        HistogramDataSampledElementValue histogramSampled = null;
                        BinaryFileUtility.ReadObject(reader, ref histogramSampled, false);
                        _value = histogramSampled;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.WideHistogramDataSampled:
                        WideHistogramDataSampledElementValue wideHistogramSampled = null;
                        BinaryFileUtility.ReadObject(reader, ref wideHistogramSampled, false);
                        _value = wideHistogramSampled;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.String:
                        StringDataElementValue stringValue = null;
                        BinaryFileUtility.ReadObject(reader, ref stringValue, false);
                        _value = stringValue;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.TraceRouteGraph:
                        TraceRouteGraphDataElementValue traceRouteGraph = null;
                        BinaryFileUtility.ReadObject(reader, ref traceRouteGraph, false);
                        _value = traceRouteGraph;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.HyperLogLogMeasurement:
                        HyperLogLogDataElementValue hyperLogLog = null;
                        BinaryFileUtility.ReadObject(reader, ref hyperLogLog, false);
                        _value = hyperLogLog;
                        break;
                }
            }
            else
            {
                switch (_dataElementType)
                {
                    case AvailablePartitionTestReportMetricDataElementType.Double:
                    default:
                        var isNull = reader.ReadBoolean();
                        if (isNull)
                            _value = new DoubleDataElementValue(reader.ReadDouble());
                        else
                            _value = new DoubleDataElementValue();

                        break;

                    case AvailablePartitionTestReportMetricDataElementType.HistogramData:
                        HistogramData histogram = null;
                        BinaryFileUtility.ReadObject(reader, ref histogram, false);
                        _value = new HistogramDataElementValue(histogram);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.BoxPlotData:
                        BoxPlotData boxPlot = null;
                        BinaryFileUtility.ReadObject(reader, ref boxPlot, false);
                        _value = new BoxPlotDataElementValue(boxPlot);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.WideHistogramData:
                        WideHistogramData wideHistogram = null;
                        BinaryFileUtility.ReadObject(reader, ref wideHistogram, false);
                        _value = new WideHistogramDataElementValue(wideHistogram);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.ApdexData:
                        ApdexData apdex = null;
                        BinaryFileUtility.ReadObject(reader, ref apdex, false);
                        _value = new ApdexDataElementValue(apdex);
                        break;
                }
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        private void ReadDoubleDataElementValue(BinaryReader reader)
        {
            DoubleDataElementValue doubleDataElementValue = null;
            BinaryFileUtility.ReadObject(reader, ref doubleDataElementValue, false);
            _value = doubleDataElementValue;
        }

        /// <inheritdoc />
        public void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            var objectsReader = reader.ArrayObject;
            int i = 0;
            Version = (byte)objectsReader[i++].IntegerObject;
            reader.ValidateArray(JsonSize);
            _dataElementType = (AvailablePartitionTestReportMetricDataElementType)objectsReader[i++].IntegerObject;
            var valueReader = objectsReader[i++];
            if (Version > 1)
            {
                switch (_dataElementType)
                {
                    case AvailablePartitionTestReportMetricDataElementType.Double:
                    default:
                        DoubleDataElementValue doubleValue = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref doubleValue);
                        _value = doubleValue;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.ApdexData:
                        ApdexDataElementValue apdexValue = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref apdexValue);
                        _value = apdexValue;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.AverageData:
                        AverageDataElementValue averageValue = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref averageValue);
                        _value = averageValue;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.BoxPlotData:
                        BoxPlotDataElementValue boxPlotValue = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref boxPlotValue);
                        _value = boxPlotValue;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.HistogramData:
                        HistogramDataElementValue histogram = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref histogram);
                        _value = histogram;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.HistogramDataSampled:
                        HistogramDataSampledElementValue histogramSampled = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref histogramSampled);
                        _value = histogramSampled;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.HyperLogLogMeasurement:
                        HyperLogLogDataElementValue hyperLogLog = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref hyperLogLog);
                        _value = hyperLogLog;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.PredictionData:
                        PredictionDataElementValue predictionData = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref predictionData);
                        _value = predictionData;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.WideHistogramData:
                        WideHistogramDataElementValue wideHistogram = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref wideHistogram);
                        _value = wideHistogram;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.WideHistogramDataSampled:
                        WideHistogramDataSampledElementValue wideHistogramSampled = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref wideHistogramSampled);
                        _value = wideHistogramSampled;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.RatioData:
                        RatioDataElementValue ratioData = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref ratioData);
                        _value = ratioData;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.SampledData:
                        SampledDataElementValue sampledData = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref sampledData);
                        _value = sampledData;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.String:
                        StringDataElementValue stringData = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref stringData);
                        _value = stringData;
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.TraceRouteGraph:
                        TraceRouteGraphDataElementValue traceRouteGraph = null;
                        JsonObject.ConvertJsonObjectToObject(valueReader, ref traceRouteGraph);
                        _value = traceRouteGraph;
                        break;
                }
            }
            else
            {
                if (!valueReader.IsNull)
                    switch (_dataElementType)
                    {
                        case AvailablePartitionTestReportMetricDataElementType.Double:
                        default:
                            _value = new DoubleDataElementValue(valueReader.FloatObject);
                            break;

                        case AvailablePartitionTestReportMetricDataElementType.HistogramData:
                            HistogramData histogram = null;
                            JsonObject.ConvertJsonObjectToObject(valueReader, ref histogram);
                            _value = new HistogramDataElementValue(histogram);
                            break;

                        case AvailablePartitionTestReportMetricDataElementType.BoxPlotData:
                            BoxPlotData boxPlot = null;
                            JsonObject.ConvertJsonObjectToObject(valueReader, ref boxPlot);
                            _value = new BoxPlotDataElementValue(boxPlot);
                            break;

                        case AvailablePartitionTestReportMetricDataElementType.WideHistogramData:
                            WideHistogramData wideHistogram = null;
                            JsonObject.ConvertJsonObjectToObject(valueReader, ref wideHistogram);
                            _value = new WideHistogramDataElementValue(wideHistogram);
                            break;

                        case AvailablePartitionTestReportMetricDataElementType.ApdexData:
                            ApdexData apdex = null;
                            JsonObject.ConvertJsonObjectToObject(valueReader, ref apdex);
                            _value = new ApdexDataElementValue(apdex);
                            break;
                    }
                else
                    _value = new DoubleDataElementValue();
            }
        }

        /// <inheritdoc />
        public bool Equals(DataElement? other)
        {
            var ret = base.Equals(other) && _dataElementType.Equals(other._dataElementType);
            if (ret)
                switch (_dataElementType)
                {
                    case AvailablePartitionTestReportMetricDataElementType.Double:
                    default:
                        ret = ObjectUtility.Equals(ValueDouble, other.ValueDouble);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.HistogramData:
                        ret = ObjectUtility.Equals(ValueHistogram, other.ValueHistogram);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.BoxPlotData:
                        ret = ObjectUtility.Equals(ValueBoxPlot, other.ValueBoxPlot);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.WideHistogramData:
                        ret = ObjectUtility.Equals(ValueRateHistogram, other.ValueRateHistogram);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.ApdexData:
                        ret = ObjectUtility.Equals(ValueApdex, other.ValueApdex);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.AverageData:
                        ret = ObjectUtility.Equals(ValueAverage, other.ValueAverage);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.PredictionData:
                        ret = ObjectUtility.Equals(ValuePrediction, other.ValuePrediction);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.RatioData:
                        ret = ObjectUtility.Equals(ValueRatio, other.ValueRatio);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.SampledData:
                        ret = ObjectUtility.Equals(ValueSampled, other.ValueSampled);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.HistogramDataSampled:
                        ret = ObjectUtility.Equals(ValueHistogramSampled, other.ValueHistogramSampled);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.WideHistogramDataSampled:
                        ret = ObjectUtility.Equals(ValueRateHistogramSampled, other.ValueRateHistogramSampled);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.String:
                        ret = string.Equals(ValueString, other.ValueString);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.TraceRouteGraph:
                        ret = ObjectUtility.Equals(ValueTraceRouteGraph, other.ValueTraceRouteGraph);
                        break;

                    case AvailablePartitionTestReportMetricDataElementType.HyperLogLogMeasurement:
                        ret = ObjectUtility.Equals(ValueHyperLogLog, other.ValueHyperLogLog);
                        break;
                }

            return ret;
        }

        /// <inheritdoc />
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;
            _dataElementType =
                (AvailablePartitionTestReportMetricDataElementType)RandomizeUtility.RandomByte(parameters,
                    RandomizeDataElementType);

            if (_dataElementType is AvailablePartitionTestReportMetricDataElementType.PredictionData)
            {
                if (version < 2)
                    _dataElementType = AvailablePartitionTestReportMetricDataElementType.Double;
            }
            else if (_dataElementType is AvailablePartitionTestReportMetricDataElementType.TraceRouteGraph)
            {
                if (version < 4)
                    _dataElementType = AvailablePartitionTestReportMetricDataElementType.Double;
            }
            else if (_dataElementType is not (AvailablePartitionTestReportMetricDataElementType.Double or
                                              AvailablePartitionTestReportMetricDataElementType.HistogramData or
                                              AvailablePartitionTestReportMetricDataElementType.BoxPlotData or
                                              AvailablePartitionTestReportMetricDataElementType.WideHistogramData or
                                              AvailablePartitionTestReportMetricDataElementType.ApdexData))
            {
                if (version < 3)
                    _dataElementType = AvailablePartitionTestReportMetricDataElementType.Double;
            }

            var isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);

            switch (_dataElementType)
            {
                case AvailablePartitionTestReportMetricDataElementType.Double:
                default:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<DoubleDataElementValue>(parameters);
                    else
                        _value = new DoubleDataElementValue();

                    break;

                case AvailablePartitionTestReportMetricDataElementType.HistogramData:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<HistogramDataElementValue>(parameters);
                    else
                        _value = new HistogramDataElementValue();

                    break;

                case AvailablePartitionTestReportMetricDataElementType.BoxPlotData:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<BoxPlotDataElementValue>(parameters);
                    else
                        _value = new BoxPlotDataElementValue();

                    break;

                case AvailablePartitionTestReportMetricDataElementType.WideHistogramData:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<WideHistogramDataElementValue>(parameters);
                    else
                        _value = new WideHistogramDataElementValue();

                    break;

                case AvailablePartitionTestReportMetricDataElementType.ApdexData:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<ApdexDataElementValue>(parameters);
                    else
                        _value = new ApdexDataElementValue();

                    break;

                case AvailablePartitionTestReportMetricDataElementType.AverageData:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<AverageDataElementValue>(parameters);
                    else
                        _value = new AverageDataElementValue();

                    break;

                case AvailablePartitionTestReportMetricDataElementType.PredictionData:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<PredictionDataElementValue>(parameters);
                    else
                        _value = new PredictionDataElementValue();

                    break;

                case AvailablePartitionTestReportMetricDataElementType.RatioData:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<RatioDataElementValue>(parameters);
                    else
                        _value = new RatioDataElementValue();

                    break;

                case AvailablePartitionTestReportMetricDataElementType.SampledData:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<SampledDataElementValue>(parameters);
                    else
                        _value = new SampledDataElementValue();

                    break;

                case AvailablePartitionTestReportMetricDataElementType.HistogramDataSampled:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<HistogramDataSampledElementValue>(parameters);
                    else
                        _value = new HistogramDataSampledElementValue();

                    break;

                case AvailablePartitionTestReportMetricDataElementType.WideHistogramDataSampled:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<WideHistogramDataSampledElementValue>(parameters);
                    else
                        _value = new WideHistogramDataSampledElementValue();

                    break;

                case AvailablePartitionTestReportMetricDataElementType.String:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<StringDataElementValue>(parameters);
                    else
                        _value = new StringDataElementValue();

                    break;

                case AvailablePartitionTestReportMetricDataElementType.TraceRouteGraph:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<TraceRouteGraphDataElementValue>(parameters);
                    else
                        _value = new TraceRouteGraphDataElementValue();

                    break;

                case AvailablePartitionTestReportMetricDataElementType.HyperLogLogMeasurement:
                    if (!isNull)
                        _value = RandomizeUtility.RandomizeObject<HyperLogLogDataElementValue>(parameters);
                    else
                        _value = new HyperLogLogDataElementValue();

                    break;
            }
        }

        /// <inheritdoc />
        public override string GetMonitorContent(MonitorFormat format)
        {
            var ret = new HtmlWriter();
            var comparisonCellFormat = format == MonitorFormat.Html;

            switch (_dataElementType)
            {
                case AvailablePartitionTestReportMetricDataElementType.Double:
                default:
                    var value = ValueDouble;
                    if (value.HasValue)
                    {
                        if (comparisonCellFormat)
                            ret.Td(value.Value.ToString("n2", CultureInfo.InvariantCulture), "right");
                        else
                            ret.AppendFormat("\"{0:n2}\"", value.Value);
                    }

                    break;

                case AvailablePartitionTestReportMetricDataElementType.ApdexData:
                    var apdex = ValueApdex;
                    if (comparisonCellFormat && apdex is not null)
                        ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, apdex));

                    break;

                case AvailablePartitionTestReportMetricDataElementType.AverageData:
                    var average = ValueAverage;
                    if (comparisonCellFormat && average is not null)
                        ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, average));

                    break;

                case AvailablePartitionTestReportMetricDataElementType.BoxPlotData:
                    var boxplot = ValueBoxPlot;
                    if (comparisonCellFormat && boxplot is not null)
                        ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, boxplot));

                    break;

                case AvailablePartitionTestReportMetricDataElementType.HistogramData:
                    var histogram = ValueHistogram;
                    if (comparisonCellFormat && histogram is not null)
                        ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, histogram));

                    break;

                case AvailablePartitionTestReportMetricDataElementType.HistogramDataSampled:
                    var histogramSampled = ValueHistogramSampled;
                    if (comparisonCellFormat && histogramSampled is not null)
                        ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, histogramSampled));

                    break;

                case AvailablePartitionTestReportMetricDataElementType.HyperLogLogMeasurement:
                    var hyperLogLog = ValueHyperLogLog;
                    if (comparisonCellFormat && hyperLogLog is not null)
                        ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, hyperLogLog));

                    break;

                case AvailablePartitionTestReportMetricDataElementType.PredictionData:
                    var prediction = ValuePrediction;
                    if (comparisonCellFormat && prediction is not null)
                        ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, prediction));

                    break;

                case AvailablePartitionTestReportMetricDataElementType.WideHistogramData:
                    var widehistogram = ValueRateHistogram;
                    if (comparisonCellFormat && widehistogram is not null)
                        ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, widehistogram));

                    break;

                case AvailablePartitionTestReportMetricDataElementType.WideHistogramDataSampled:

                    var widehistogramSampled = ValueRateHistogramSampled;
                    if (comparisonCellFormat && widehistogramSampled is not null)
                        ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, widehistogramSampled));

                    break;

                case AvailablePartitionTestReportMetricDataElementType.RatioData:
                    var ratio = ValueRatio;
                    if (comparisonCellFormat && ratio is not null)
                        ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ratio));

                    break;

                case AvailablePartitionTestReportMetricDataElementType.SampledData:
                    var sampledData = ValueSampled;
                    if (comparisonCellFormat && sampledData is not null)
                        ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, sampledData));

                    break;

                case AvailablePartitionTestReportMetricDataElementType.String:
                    var stringValue = ValueString;
                    if (stringValue is not null)
                    {
                        if (comparisonCellFormat)
                            ret.Td(stringValue);
                        else
                            ret.Append('"').Append(stringValue).Append('"');
                    }

                    break;

                case AvailablePartitionTestReportMetricDataElementType.TraceRouteGraph:
                    var traceRouteGraph = ValueTraceRouteGraph;
                    if (comparisonCellFormat && traceRouteGraph is not null)
                        ret.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, traceRouteGraph));

                    break;
            }

            if (ret.Length == 0 & comparisonCellFormat)
                ret.Td("&nbsp;");

            return ret.ToString();
        }

        /// <summary>
        /// Get single value
        /// </summary>
        public double? GetSimpleValue()
        {
            double? ret = null;
            switch (_dataElementType)
            {
                case AvailablePartitionTestReportMetricDataElementType.ApdexData:
                    var apdex = ValueApdex;
                    ret = apdex?.Score;
                    break;

                case AvailablePartitionTestReportMetricDataElementType.AverageData:
                    var average = ValueAverage;
                    ret = average?.AverageNullable;
                    break;

                case AvailablePartitionTestReportMetricDataElementType.BoxPlotData:
                    var boxPlot = ValueBoxPlot;
                    ret = boxPlot?.AverageNullable;
                    break;

                case AvailablePartitionTestReportMetricDataElementType.Double:
                    ret = ValueDouble;
                    break;

                case AvailablePartitionTestReportMetricDataElementType.HistogramData:
                    var histogram = ValueHistogram;
                    ret = histogram?.AverageNullable;
                    break;

                case AvailablePartitionTestReportMetricDataElementType.HistogramDataSampled:
                    var histogramSampled = ValueHistogramSampled;
                    ret = histogramSampled?.AverageNullable;
                    break;

                case AvailablePartitionTestReportMetricDataElementType.HyperLogLogMeasurement:
                    var logLogMeasurement = ValueHyperLogLog;
                    ret = logLogMeasurement?.CounterNullable;
                    break;

                case AvailablePartitionTestReportMetricDataElementType.RatioData:
                    var ratioData = ValueRatio;
                    ret = ratioData?.Ratio;
                    break;

                case AvailablePartitionTestReportMetricDataElementType.SampledData:
                    var sampledData = ValueSampled;
                    ret = sampledData?.Value;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Get Measurement from the data element value
        /// </summary>
        /// <param name="dataType">Original data type AddDouble</param>
        /// <returns>Measurement</returns>
        public IMeasurement? GetMeasurement(AvailablePartitionTestReportMetricDataType dataType)
        {
            IMeasurement? ret = null;

            switch (_dataElementType)
            {
                case AvailablePartitionTestReportMetricDataElementType.ApdexData:
                    if (ValueApdex is { } apdex)
                        ret = new ApdexMeasurement((uint)apdex.Counter, (uint)apdex.CountSatisfied,
                            (uint)apdex.CountTolerating);
                    break;

                case AvailablePartitionTestReportMetricDataElementType.AverageData:
                    if (ValueAverage is { } average)
                        ret = new DoubleAverageMeasurement(average.Counter, average.Total, average.Min, average.Max,
                            false);
                    break;

                case AvailablePartitionTestReportMetricDataElementType.BoxPlotData:
                    if (ValueBoxPlot is { } boxPlot)
                    {
                        if (dataType is AvailablePartitionTestReportMetricDataType.BoxPlot)
                            ret = boxPlot;
                        else
                            ret = new DoubleAverageMeasurement(boxPlot.Count, boxPlot.Total, boxPlot.Min, boxPlot.Max,
                                false);
                    }

                    break;

                case AvailablePartitionTestReportMetricDataElementType.Double:
                default:
                    if (ValueDouble is { } value)
                        ret = new ThinDoubleMedianMeasurement(value);

                    break;

                case AvailablePartitionTestReportMetricDataElementType.HistogramData:
                    if (ValueHistogram is { } histogram)
                    {
                        if (dataType is AvailablePartitionTestReportMetricDataType.HistogramData)
                            ret = histogram;
                        else
                            ret = new DoubleAverageMeasurement(histogram.Counter, histogram.TotalDouble,
                                histogram.Min, histogram.Max);
                    }

                    break;

                case AvailablePartitionTestReportMetricDataElementType.HistogramDataSampled:
                    if (ValueHistogramSampled is { } histogramSampled)
                        ret = new DoubleAverageMeasurement(histogramSampled.Counter, histogramSampled.TotalDouble,
                            histogramSampled.Min, histogramSampled.Max);

                    break;

                case AvailablePartitionTestReportMetricDataElementType.HyperLogLogMeasurement:
                    if (ValueHyperLogLog is not null)
                        ret = ValueHyperLogLog;
                    break;

                case AvailablePartitionTestReportMetricDataElementType.WideHistogramData:
                    ret = ValueRateHistogram;
                    break;

                case AvailablePartitionTestReportMetricDataElementType.WideHistogramDataSampled:
                    ret = ValueRateHistogramSampled;
                    break;

                case AvailablePartitionTestReportMetricDataElementType.RatioData:
                    if (ValueRatio is { } ratio)
                        ret = new RatioMeasurementDouble(ratio.Numerator, ratio.Denominator);
                    break;

                case AvailablePartitionTestReportMetricDataElementType.SampledData:
                    if (ValueSampled is { } sampledData)
                        ret = new DoubleAverageSampledMeasurement(sampledData);
                    break;

                case AvailablePartitionTestReportMetricDataElementType.TraceRouteGraph:
                    ret = ValueTraceRouteGraph;
                    break;

                case AvailablePartitionTestReportMetricDataElementType.PredictionData:
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Aggregate a measurement to the data element.
        /// </summary>
        /// <param name="other">The other measurement to aggregate</param>
        /// <returns>true if additional object is created.</returns>
        [SuppressMessage("Microsoft.Analyzers.ManagedCodeAnalysis", "CA1502:AvoidExcessiveComplexity",
            Justification = "Many measurements.")]
        public bool Aggregate(DataElement? other)
        {
            var ret = false;
            AvailablePartitionTestReportMetricDataElementType? otherType = other is null
                ? null
                : other._dataElementType;

            if (_dataElementType != otherType)
                return ret;

            switch (_dataElementType)
            {
                case AvailablePartitionTestReportMetricDataElementType.ApdexData:
                    if (other.ValueApdex is { } apdex)
                    {
                        var value = ValueApdex;
                        if (value is null)
                            _value = new ApdexDataElementValue(apdex);
                        else
                            value.Aggregate(apdex);
                    }

                    break;

                case AvailablePartitionTestReportMetricDataElementType.AverageData:
                    if (other.ValueAverage is { } average)
                    {
                        var value = ValueAverage;
                        if (value is null)
                            _value = new AverageDataElementValue(average);
                        else
                            value.Aggregate(average);
                    }

                    break;

                case AvailablePartitionTestReportMetricDataElementType.BoxPlotData:
                    if (other.ValueBoxPlot is { } boxPlot)
                    {
                        var value = ValueBoxPlot;
                        if (value is null)
                            _value = new BoxPlotDataElementValue(boxPlot);
                        else
                            value.Aggregate(boxPlot);
                    }

                    break;

                case AvailablePartitionTestReportMetricDataElementType.Double:
                    if (other.ValueDouble is { } d)
                        _value = new DoubleDataElementValue(d + (ValueDouble ?? 0));

                    break;

                case AvailablePartitionTestReportMetricDataElementType.HistogramData:
                    if (other.ValueHistogram is { } histogram)
                    {
                        var value = ValueHistogram;
                        if (value is null)
                            _value = new HistogramDataElementValue(histogram);
                        else
                            value.Merge(histogram);
                    }

                    break;

                case AvailablePartitionTestReportMetricDataElementType.HistogramDataSampled:
                    if (other.ValueHistogramSampled is { } histogramSampled)
                    {
                        var value = ValueHistogramSampled;
                        if (value is null)
                            _value = new HistogramDataSampledElementValue(histogramSampled);
                        else
                            value.Merge(histogramSampled);
                    }

                    break;

                case AvailablePartitionTestReportMetricDataElementType.HyperLogLogMeasurement:
                    if (other.ValueHyperLogLog is { } hyperLogLog)
                    {
                        var value = ValueHyperLogLog;
                        if (value is null)
                            _value = new HyperLogLogDataElementValue(hyperLogLog);
                        else
                            value.Aggregate(hyperLogLog);
                    }

                    break;

                case AvailablePartitionTestReportMetricDataElementType.PredictionData:
                    if (other.ValuePrediction is { } prediction && ValuePrediction is null)
                        _value = new PredictionDataElementValue(prediction);
                    break;

                case AvailablePartitionTestReportMetricDataElementType.WideHistogramData:
                    if (other.ValueRateHistogram is { } wideHistogram)
                    {
                        var value = ValueRateHistogram;
                        if (value is null)
                            _value = new WideHistogramDataElementValue(wideHistogram);
                        else
                            value.Merge(wideHistogram);
                    }

                    break;

                case AvailablePartitionTestReportMetricDataElementType.WideHistogramDataSampled:
                    if (other.ValueRateHistogramSampled is { } wideHistogramSampled)
                    {
                        var value = ValueRateHistogramSampled;
                        if (value is null)
                            _value = new WideHistogramDataSampledElementValue(wideHistogramSampled);
                        else
                            value.Merge(wideHistogramSampled);
                    }

                    break;

                case AvailablePartitionTestReportMetricDataElementType.RatioData:
                    if (other.ValueRatio is { } ratio)
                    {
                        var value = ValueRatio;
                        if (value is null)
                            _value = new RatioDataElementValue(ratio);
                        else
                            value.Aggregate(ratio);
                    }

                    break;

                case AvailablePartitionTestReportMetricDataElementType.SampledData:
                    if (other.ValueSampled is { } sampledData && ValueSampled is null)
                        _value = new SampledDataElementValue(sampledData);
                    break;

                case AvailablePartitionTestReportMetricDataElementType.String:
                    if (other.ValueString is { } stringValue && ValueString is null)
                        _value = new StringDataElementValue(stringValue);
                    break;

                case AvailablePartitionTestReportMetricDataElementType.TraceRouteGraph:
                    if (other.ValueTraceRouteGraph is { } traceRouteGraph)
                    {
                        var value = ValueTraceRouteGraph;
                        if (value is null)
                            _value = new TraceRouteGraphDataElementValue(traceRouteGraph);
                        else
                            value.Aggregate(traceRouteGraph);
                    }

                    break;
            }


            return false;
        }

        /// <summary>
        /// Override the value with restriction to same type.
        /// </summary>
        /// <param name="value">value, can be any type</param>
        /// <param name="normalizeAllHistogramIntervals">normalize all intervals in histograms to IntervalMax</param>
        public void SetValue(object? value, bool normalizeAllHistogramIntervals = false)
        {
            if (value is null || value is double)
            {
                _dataElementType = AvailablePartitionTestReportMetricDataElementType.Double;
                _value = new DoubleDataElementValue();
                if (value is not null)
                    _value.Value = value;
            }
            else if (value is string stringValue)
            {
                _dataElementType = AvailablePartitionTestReportMetricDataElementType.String;
                _value = new StringDataElementValue(stringValue);
            }
            else
            {
                switch (value)
                {
                    case ApdexData apdex:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ApdexData;
                        _value = new ApdexDataElementValue(apdex);
                        break;

                    case AverageData averageData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.AverageData;
                        _value = new AverageDataElementValue(averageData);
                        break;

                    case BoxPlotData boxPlotData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.BoxPlotData;
                        _value = new BoxPlotDataElementValue(boxPlotData);
                        break;

                    case HistogramData histogramData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.HistogramData;
                        _value = new HistogramDataElementValue(histogramData);
                        break;

                    case HistogramDataSampled histogramDataSampled:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.HistogramDataSampled;
                        _value = new HistogramDataSampledElementValue(histogramDataSampled);
                        break;

                    case HyperLogLogMeasurement hyperLogLog:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.HyperLogLogMeasurement;
                        _value = new HyperLogLogDataElementValue(hyperLogLog);
                        break;

                    case PredictionData predictionData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.PredictionData;
                        _value = new PredictionDataElementValue(predictionData);
                        break;

                    case WideHistogramData wideHistogramData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.WideHistogramData;
                        _value = new WideHistogramDataElementValue(wideHistogramData);
                        break;

                    case WideHistogramDataSampled wideHistogramDataSampled:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.WideHistogramDataSampled;
                        _value = new WideHistogramDataSampledElementValue(wideHistogramDataSampled);
                        break;

                    case RatioData ratioData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.RatioData;
                        _value = new RatioDataElementValue(ratioData);
                        break;

                    case SampledData sampledData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.SampledData;
                        _value = new SampledDataElementValue(sampledData);
                        break;

                    case TraceRouteGraphData traceRouteGraphData:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.TraceRouteGraph;
                        _value = new TraceRouteGraphDataElementValue(traceRouteGraphData);
                        break;

                    case IRatioMeasurement ratioMeasurement:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.RatioData;
                        _value = new RatioDataElementValue(new RatioData(ratioMeasurement.Numerator,
                            ratioMeasurement.Denominator));
                        break;

                    case IRatioMeasurementDouble ratioMeasurement:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.RatioData;
                        _value = new RatioDataElementValue(new RatioData(ratioMeasurement.Numerator,
                            ratioMeasurement.Denominator));
                        break;

                    case IAverageMeasurement average
                        when normalizeAllHistogramIntervals && average is IThinMedianMeasurement thinMedianMeasurement:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.HistogramData;
                        _value = new HistogramDataElementValue(thinMedianMeasurement);
                        break;

                    case IAverageMeasurement average when value is ApdexMeasurement apdexMeasurement:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.ApdexData;

                        _value = new ApdexDataElementValue(new ApdexData(apdexMeasurement));
                        break;

                    case IAverageMeasurement average:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.AverageData;

                        _value = new AverageDataElementValue(new AverageData(average.Counter, average.TotalDouble,
                            average.MinNullable ?? 0.0, average.MaxNullable ?? 0.0));
                        break;
                    
                    case MostRecentValueMeasurement measurement:
                        if (!string.IsNullOrEmpty(measurement.StringValue))
                        {
                            var s = measurement.StringValue;
                            _dataElementType = AvailablePartitionTestReportMetricDataElementType.String;
                            _value = new StringDataElementValue(s);
                        }
                        else
                        {
                            var d = measurement.DoubleValue;
                            _dataElementType = AvailablePartitionTestReportMetricDataElementType.Double;
                            _value = new DoubleDataElementValue(d);
                        }

                        break;

                    default:
                        _dataElementType = AvailablePartitionTestReportMetricDataElementType.Double;
                        if (value is IMeasurement m)
                            _value = new DoubleDataElementValue(m.Counter);
                        else
                            _value = new DoubleDataElementValue();
                        break;
                }
            }
        }
    }
}
