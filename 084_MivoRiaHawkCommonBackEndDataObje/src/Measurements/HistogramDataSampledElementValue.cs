/*
 * Wraps a sampled histogram, and optionally a thin median measurement, as a versioned data element
 * value that can be written to and read from binary and JSON, compared, randomized and rendered as
 * a monitor table cell. The binary form is the base record, then the histogram, then an
 * end-of-record marker, and Read consumes the same three parts in the same order. The JSON form is
 * a two-entry array holding the version and then the histogram.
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
using MivoRia.Common.Data.Entities.Measurements;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class HistogramDataSampledElementValue : BaseDataElementValue, IEquatable<HistogramDataSampledElementValue>
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "HistogramDataSampledElementValue";
        public const string RandomizeVersionKey = "HistogramDataSampledElementValue.Version";
        public const string RandomizeIsNullKey = "HistogramDataSampledElementValue.IsNull";

        /// <summary>
        /// Its value list holds only CurrentVersionValue, so randomized instances can only get
        /// version 1 from it.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);

        /// <summary>
        /// Entry count of the JSON array: the version and the histogram; Read passes this count to
        /// ValidateArray.
        /// </summary>
        private const int JsonSizeV1 = 2;

        // ReSharper disable once InconsistentNaming
        private HistogramDataSampled _value;
        /// <summary>
        /// Only the constructor that takes an IThinMedianMeasurement sets this; copying and Clone
        /// carry it over, while Equals, both Write and Read forms, Randomize, GetValue and SetValue
        /// touch only _value.
        /// </summary>
        private IThinMedianMeasurement _medianMeasurement = null;

        [DataMember]
        public HistogramDataSampled ValueHistogramSampled
        {
            get { return _value; }
            set { _value = value; }
        }
        public IThinMedianMeasurement MedianMeasurement { get => _medianMeasurement; set => _medianMeasurement = value; }

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// True only when neither source has a nonzero Counter, with an absent object counting as
        /// zero; for example, a null _value with a median Counter of 3 is not null.
        /// </summary>
        public override bool IsNull => (_value?.Counter ?? 0) == 0 && (_medianMeasurement?.Counter ?? 0) == 0;

        public HistogramDataSampledElementValue()
        {
        }

        /// <summary>
        /// Goes through SetValue, so an argument that is not a HistogramDataSampled leaves _value
        /// null.
        /// </summary>
        public HistogramDataSampledElementValue(object value)
        {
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

        public HistogramDataSampledElementValue(HistogramDataSampledElementValue copyFrom)
            : base(copyFrom)
        {
            // The histogram is copied through its copy constructor, while the median measurement
            // reference below is shared with copyFrom.
            if (copyFrom._value != null)
                _value = new HistogramDataSampled(copyFrom._value);
            _medianMeasurement = copyFrom._medianMeasurement;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public override object Clone()
        {
            return new HistogramDataSampledElementValue(this);
        }

        public override void Write(BinaryWriter writer)
        {
            // The base record goes first; Read at the matching step expects the same order and the
            // end-of-record marker.
            base.Write(writer);
            BinaryFileUtility.WriteObject(writer, _value);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Write(out JsonObject writer)
        {
            List<JsonObject> jsonObjects = new List<JsonObject>(JsonSizeV1);
            // Version is stored as a long; Read casts it back to byte.
            jsonObjects.Add(new JsonObject((long)Version));
            jsonObjects.Add(JsonObject.ConvertObjectToJsonObject(_value));
            writer = new JsonObject(jsonObjects);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadObject(reader, ref _value, false);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> jsonArray = reader.ArrayObject;

            int i = 0;
            Version = (byte)jsonArray[i++].IntegerObject;
            JsonObject.ConvertJsonObjectToObject(jsonArray[i++], ref _value, true);
        }

        public bool Equals(HistogramDataSampledElementValue other)
        {
            // Compares only the base state and the histogram, so two values differing only in
            // median measurement are equal.
            bool equals = base.Equals(other) &&
                          ObjectUtility.Equals(_value, other._value);
            return equals;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // Cleared first so that a random true for IsNull leaves the histogram null.
            _value = null;
            var isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isNull)
                _value = RandomizeUtility.RandomizeObject<HistogramDataSampled>(parameters);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // A null histogram still yields one cell, holding a non-breaking space.
            if (_value != null)
                writer.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
            else
                writer.Td("&nbsp;");
            return writer.ToString();
        }

        public override object GetValue()
        {
            return _value;
        }

        public override void SetValue(object value)
        {
            // The as cast yields null for any other type, so a mismatched value clears the
            // histogram instead of throwing.
            _value = value as HistogramDataSampled;
        }
    }
}
