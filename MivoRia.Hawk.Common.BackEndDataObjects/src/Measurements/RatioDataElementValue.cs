/*
 * Wraps a RatioData as a data element value that can be null, written, read, compared, randomized,
 * copied and shown on a monitor page. The binary and JSON forms put the version first and the
 * ratio after it, and each Read mirrors its Write. A missing ratio and a ratio with a zero
 * denominator both count as null.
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
  public class RatioDataElementValue : BaseDataElementValue, IEquatable<RatioDataElementValue>
  {
    public const byte CurrentVersionValue = 1;
    public const string ClassName = "RatioDataElementValue";
    public const string RandomizeVersionKey = "RatioDataElementValue.Version";
    public const string RandomizeIsNullKey = "RatioDataElementValue.IsNull";
    private const int JsonSizeV1 = 2;
    private RatioData _value;

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter (RandomizeIsNullKey);

    [DataMember]
    public RatioData ValueRatio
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

    public override byte CurrentVersion => CurrentVersionValue;

    /// <summary>
    /// A ratio with a zero denominator counts as null even when its numerator is nonzero.
    /// </summary>
    public override bool IsNull => (null == _value) ? true : 0 == _value.Denominator;

    public RatioDataElementValue()
    {
    }

    [SuppressMessage("Microsoft.Usage", "CA2214")]
    public RatioDataElementValue(object value)
    {
      // Any object that is not a RatioData leaves the ratio null.
      SetValue(value);
    }

    public RatioDataElementValue(RatioData value)
    {
      _value = value;
    }

    /// <summary>
    /// The ratio is copied rather than shared, so changing it through the copy leaves the source
    /// alone.
    /// </summary>
    public RatioDataElementValue(RatioDataElementValue copyFrom) : base(copyFrom)
    {
      if (null != copyFrom._value)
      {
        _value = new RatioData(copyFrom._value);
      }
    }

    #region Randomization
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }
    #endregion

    public override object Clone()
    {
      return new RatioDataElementValue(this);
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      // WriteObject also writes a null ratio, and the end-of-record marker follows; Read consumes
      // these in the same order.
      writer.WriteObject(_value);
      writer.WriteEndOfRecord();
    }

    public override void Write(out JsonObject writer)
    {
      // A two-element array, version and then ratio; Read rejects any other size.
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

    #region IEquatable<RatioDataElementValue> Interface
    public bool Equals(RatioDataElementValue other)
    {
      var retVal = base.Equals(other) &&
        ObjectUtility.Equals(_value, other._value);

      return retVal;
    }

    #endregion

    #region IRandomize Interface
    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = parameters.RandomByte(RandomizeVersion);
      // The ratio is cleared first, so a true coin flip leaves it null and IsNull then returns
      // true.
      _value = null;
      var retVal = parameters.RandomBoolean(RandomizeIsNull);
      if (!retVal)
      {
        _value = RandomizeUtility.RandomizeObject<RatioData>(parameters);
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
        // A non-breaking space keeps the table cell present when there is no ratio.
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
      // A value of another type sets the ratio to null.
      _value = value as RatioData;
    }
  }
}
