/*
 * Wraps a HistogramData as a data element value that can be written to and read from binary or
 * JSON, cloned, compared, randomized for tests and rendered as a monitor table cell. The histogram
 * is the only payload that is serialized, copied, compared or randomized. A separate median
 * measurement is held beside it and only feeds the IsNull check. Each Read must consume fields in
 * the same order that the matching Write produced them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

[Serializable]
[DataContract]
public class HistogramDataElementValue : BaseDataElementValue, IEquatable<HistogramDataElementValue>
{
    public const byte CurrentVersionValue = 1;
    public const string ClassName = "HistogramDataElementValue";
    public const string RandomizeVersionKey = "HistogramDataElementValue.Version";
    public const string RandomizeIsNullKey = "HistogramDataElementValue.IsNull";
    /// <summary>
    /// Number of entries in the JSON array: the version and then the histogram.
    /// </summary>
    private const int JsonSizeV1 = 2;
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1L);
    private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);
    private HistogramData _value;
    private IThinMedianMeasurement _medianMeasurement;

    [DataMember]
    public HistogramData ValueHistogram
    {
        get => _value;
        set => _value = value;
    }

    public IThinMedianMeasurement MedianMeasurement
    {
        get => _medianMeasurement;
        set => _medianMeasurement = value;
    }

    public override byte CurrentVersion => CurrentVersionValue;

    /// <summary>
    /// An absent object counts as a zero counter, so a value with no histogram and no median
    /// measurement is null, and so is one whose histogram has counter 0 and no median.
    /// </summary>
    public override bool IsNull => (_value?.Counter ?? 0L) == 0L
                                  && (_medianMeasurement?.Counter ?? 0L) == 0L;

    public HistogramDataElementValue()
    {
    }

    public HistogramDataElementValue(object value)
    {
        SetValue(value);
    }

    public HistogramDataElementValue(HistogramData value)
    {
        _value = value;
    }

    public HistogramDataElementValue(IThinMedianMeasurement value)
    {
        _medianMeasurement = value;
    }

    /// <summary>
    /// Builds a new HistogramData from the source's histogram when there is one. The median
    /// measurement is not carried over.
    /// </summary>
    public HistogramDataElementValue(HistogramDataElementValue copyFrom) : base(copyFrom)
    {
        if (copyFrom._value != null) _value = new HistogramData(copyFrom._value);
    }


    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
        return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    public override object Clone()
    {
        return new HistogramDataElementValue(this);
    }

    /// <summary>
    /// The order is base fields, then the histogram, then an end-of-record marker. The binary Read
    /// consumes them in that same order.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        BinaryFileUtility.WriteObject(writer, _value);
        BinaryFileUtility.WriteEndOfRecord(writer);
    }

    /// <summary>
    /// Produces a two-element array of the form [version, histogram].
    /// </summary>
    public override void Write(out JsonObject writer)
    {
        List<JsonObject> values = new List<JsonObject>(JsonSizeV1)
        {
            new JsonObject(Version),
            JsonObject.ConvertObjectToJsonObject(_value)
        };
        writer = new JsonObject(values);
    }

    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        BinaryFileUtility.ReadObject(reader, ref _value, false);
        BinaryFileUtility.ReadEndOfRecord(reader);
    }

    public override void Read(JsonObject reader)
    {
        // Checks the array against the expected size of 2 before indexing, so the version is taken
        // from index 0 and the histogram from index 1.
        reader.ValidateArray(JsonSizeV1);
        IList<JsonObject> readerArrayObject = reader.ArrayObject;
        int index = 0;
        Version = (byte)readerArrayObject[index++].IntegerObject;
        JsonObject.ConvertJsonObjectToObject(readerArrayObject[index++], ref _value, true);
    }

    public bool Equals(HistogramDataElementValue other)
    {
        // Equality covers the base fields and the histogram only. The median measurement is not
        // compared.
        bool result = base.Equals(other) && ObjectUtility.Equals(_value, other._value);
        return result;
    }

    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
        // Clears the histogram first, so a random "null" outcome leaves no histogram from an
        // earlier call.
        _value = null;
        bool isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
        if (!isNull) _value = RandomizeUtility.RandomizeObject<HistogramData>(parameters);
    }

    public override string GetMonitorContent(MonitorFormat format)
    {
        HtmlWriter content = new HtmlWriter();
        // Always emits exactly one cell; a missing histogram becomes a non-breaking space so the
        // table column stays aligned.
        if (_value != null) content.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
        else content.Td("&nbsp;");
        return content.ToString();
    }

    public override object GetValue() => _value;

    public override void SetValue(object value)
    {
        // Any object that is not a HistogramData, including null, clears the histogram.
        _value = value as HistogramData;
    }
}
