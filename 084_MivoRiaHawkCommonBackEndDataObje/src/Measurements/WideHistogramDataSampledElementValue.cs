/*
 * Wraps a single WideHistogramDataSampled, which may be null, as a data element value that can be
 * copied, compared, randomized, rendered as a monitor table cell, and saved in binary or JSON
 * form. The binary form is the base-class header, then the histogram object, then an end-of-record
 * marker, and the Read methods must consume these in the same order. The JSON form is a two-item
 * array of version then histogram. IsNull reports whether no histogram is held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class WideHistogramDataSampledElementValue : BaseDataElementValue, IEquatable<WideHistogramDataSampledElementValue>
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "WideHistogramDataSampledElementValue";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeIsNullKey = ClassName + ".IsNull";

        /// <summary>
        /// Used as the list capacity in Write(JsonObject) and as the expected array size in
        /// Read(JsonObject), so both JSON methods change together if a field is added.
        /// </summary>
        private const Int32 JsonSizeV1 = 2;  // Version, Value

        private WideHistogramDataSampled _value;

        [DataMember]
        public WideHistogramDataSampled ValueWideHistogramSampled
        {
           get => _value;
           set => _value = value;
        }

       public override byte CurrentVersion => CurrentVersionValue;
       public override bool IsNull => _value == null;

       // Constructors
        public WideHistogramDataSampledElementValue() { }
        /// <summary>
        /// SetValue uses an `as` cast, so passing an object of another type leaves the value null
        /// instead of throwing.
        /// </summary>
        public WideHistogramDataSampledElementValue(Object value) => SetValue(value);
        public WideHistogramDataSampledElementValue(WideHistogramDataSampled value) => _value = value;
        public WideHistogramDataSampledElementValue(WideHistogramDataSampledElementValue copyFrom)
            : base(copyFrom)
        {
            // Copies the histogram through its copy constructor so the clone does not share the
            // source's histogram, and a null source value stays null.
            if (copyFrom._value != null) _value = new WideHistogramDataSampled(copyFrom._value);
        }

       public static IDictionary<String, RandomizeParameter> GetVersionParameters(byte version, IDictionary<String, RandomizeParameter> parameters)
       {
          // Supplies this class's current version and version key, so callers only pass the
          // requested version and their parameters.
          return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
       }

       public override Object Clone()
       {
          return new WideHistogramDataSampledElementValue(this);
       }

       public override void Write(BinaryWriter writer)
       {
          // Data Contract version information
          base.Write(writer);

          // Now store the actual data
          BinaryFileUtility.WriteObject(writer, _value);
          // Read(BinaryReader) calls ReadEndOfRecord at the matching point, so the writer and
          // reader stay aligned record by record.
          BinaryFileUtility.WriteEndOfRecord(writer);
       }

       public override void Write(out JsonObject writer)
       {
          List<JsonObject> jsonObjects = new List<JsonObject>(JsonSizeV1);

          // DataContract version
          jsonObjects.Add(new JsonObject((long)Version));

          jsonObjects.Add(JsonObject.ConvertObjectToJsonObject(_value));

          writer = new JsonObject(jsonObjects);
       }

       public override void Read(BinaryReader reader)
       {
          base.Read(reader);

          // Now load the data
          BinaryFileUtility.ReadObject(reader, ref _value, false);
          BinaryFileUtility.ReadEndOfRecord(reader);
       }

       public override void Read(JsonObject reader)
       {
          reader.ValidateArray(JsonSizeV1);

          IList<JsonObject> jsonObjects = reader.ArrayObject;
          int index = 0;

          // DataContract Fields
          Version = (byte)jsonObjects[index++].IntegerObject;

          JsonObject.ConvertJsonObjectToObject(jsonObjects[index++], ref _value, true);
       }

       public bool Equals(WideHistogramDataSampledElementValue other)
       {
          // Equality requires the base-class fields to match and the two histograms to compare
          // equal through ObjectUtility.Equals.
          bool isEqual = base.Equals(other) && ObjectUtility.Equals(_value, other._value);
          return isEqual;
       }

       public override void Randomize(IDictionary<String, RandomizeParameter> parameters)
       {
          Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

          // Cleared first so that a random choice of null does not leave the histogram from an
          // earlier call.
          _value = null;
          bool isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
          if (!isNull)
             _value = RandomizeUtility.RandomizeObject<WideHistogramDataSampled>(parameters);
       }

       public override String GetMonitorContent(MonitorFormat format)
       {
          HtmlWriter builder = new HtmlWriter();
          // A missing histogram still produces a cell holding a non-breaking space, so the table
          // row keeps its column.
          if (_value != null)
             builder.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
          else
             builder.Td("&nbsp;");

          return builder.ToString();
       }

       public override Object GetValue() { return _value; }

       public override void SetValue(Object value)
       {
          _value = value as WideHistogramDataSampled;
       }

       #region Static Definitions

       /// <summary>
       /// Restricts the random version to the single current version, so randomized objects always
       /// use the current format.
       /// </summary>
       private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
       /// <summary>
       /// Decides in Randomize whether the histogram stays null or is filled with a random object.
       /// </summary>
       private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);

       #endregion Static Definitions
    }
}
