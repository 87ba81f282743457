/*
 * Wraps a sampled histogram as a data element value, with an optional median measurement held
 * beside it. The histogram is the only payload that is written, read, compared and randomized.
 * Both the binary and the JSON forms put the version first and the histogram after it, and each
 * Read mirrors its Write. The element counts as null only when neither the histogram nor the
 * median measurement has counted anything.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
  [DataContract]
  [Serializable]
  public class HistogramDataSampledElementValue : BaseDataElementValue, IEquatable<HistogramDataSampledElementValue>
  {
    public const byte CurrentVersionValue = 1;
    public const string ClassName = "HistogramDataSampledElementValue";
    public const string RandomizeVersionKey = "HistogramDataSampledElementValue.Version";
    public const string RandomizeIsNullKey = "HistogramDataSampledElementValue.IsNull";
    private const int JsonSizeV1 = 2;
    private HistogramDataSampled _value;
    /// <summary>
    /// The median measurement is kept outside the binary, JSON and equality logic; copying
    /// carries it over and only IsNull reads it.
    /// </summary>
    private IThinMedianMeasurement _medianMeasurement;

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);

    [DataMember]
    public HistogramDataSampled ValueHistogramSampled
    {
      get
      {
        return _value;
      }
      set
      {
        _value = value;
      }
    }

    public IThinMedianMeasurement MedianMeasurement
    {
      get => _medianMeasurement;
      set => _medianMeasurement = value;
    }

    public override byte CurrentVersion => CurrentVersionValue;

    /// <summary>
    /// A missing histogram or median measurement counts as a zero counter, so a new empty instance
    /// is null and either holder with a nonzero counter makes it non-null.
    /// </summary>
    public override bool IsNull => (0L == (_value?.Counter ?? 0L)) && (0L == (_medianMeasurement?.Counter ?? 0L));

    public HistogramDataSampledElementValue()
    {
    }

    [SuppressMessage("Microsoft.Usage", "CA2214")]
    public HistogramDataSampledElementValue(object value)
    {
      // Any object that is not a HistogramDataSampled leaves the histogram null.
      SetValue(value);
    }

    public HistogramDataSampledElementValue(HistogramDataSampled value) 
    {
      _value = value;
    }

    public HistogramDataSampledElementValue(IThinMedianMeasurement value)
    {
      _medianMeasurement = value;
    }

    public HistogramDataSampledElementValue(HistogramDataSampledElementValue copyFrom):base(copyFrom)
    {
      if (null != copyFrom._value)
      {
        // Only the histogram is deep-copied; the copy shares the median measurement.
        _value = new HistogramDataSampled(copyFrom._value);
      }
      _medianMeasurement = copyFrom._medianMeasurement;
    }

    #region Randomization
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }
    #endregion

    public override object Clone()
    {
      return new HistogramDataSampledElementValue(this);
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      // The histogram goes through WriteObject, so a null histogram is written too, and the
      // end-of-record marker closes the entry; Read must consume these in the same order.
      writer.WriteObject(_value);
      writer.WriteEndOfRecord();
    }

    public override void Write(out JsonObject writer)
    {
      // A two-element array, version and then histogram; Read rejects arrays of any other size
      // through ValidateArray.
      var collection = new List<JsonObject>(JsonSizeV1)
      {
        new JsonObject (Version),
        JsonObject.ConvertObjectToJsonObject(_value)
      };

      writer = new JsonObject(collection);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      reader.ReadObject(ref _value, false);
      reader.ReadEndOfRecord();
    }

    public override void Read(JsonObject reader)
    {
      reader.ValidateArray(JsonSizeV1);
      var collection = reader.ArrayObject;

      var i = 0;
      Version = (byte)collection[i++].IntegerObject;
      JsonObject.ConvertJsonObjectToObject(collection[i++], ref _value, true);
    }

    #region IEquatable<HistogramDataSampledElementValue> Interface
    public bool Equals(HistogramDataSampledElementValue other)
    {
      var retVal = base.Equals(other) &&
        ObjectUtility.Equals(_value, other._value);

      return retVal;
    }
    #endregion

    #region IRandomize Interface
    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // The histogram is dropped before the coin flip, so when the flip comes up true the result
      // has no histogram; the median measurement is left as it was.
      Version = parameters.RandomByte(RandomizeVersion);
      _value = null;
      var retVal = parameters.RandomBoolean(RandomizeIsNull);
      if (!retVal)
      {
        _value = RandomizeUtility.RandomizeObject<HistogramDataSampled>(parameters);
      }
    }
    #endregion

    public override string GetMonitorContent(MonitorFormat format)
    {
      var output = new HtmlWriter();

      if (null != _value)
      {
        output.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
      }
      else
      {
        // A non-breaking space keeps the cell present when there is no histogram.
        output.Td("&nbsp;");
      }

      return output.ToString();
    }

    public override object GetValue()
    {
      return _value;
    }

    public override void SetValue(object value)
    {
      // A value of another type sets the histogram to null, not to a converted copy.
      _value = value as HistogramDataSampled;
    }
  }
}
