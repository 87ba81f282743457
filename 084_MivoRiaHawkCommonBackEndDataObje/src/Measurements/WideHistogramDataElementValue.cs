/*
 * Holds an optional WideHistogramData as a versioned data element value. It supports binary and
 * JSON round trips, deep copying, equality, random generation driven by parameter dictionaries,
 * and HTML table-cell output for monitoring. The binary form writes the base fields, then the
 * histogram, then an end-of-record marker, and Read consumes them in that same order. The JSON
 * form is a two-item array holding the version and then the histogram. A null histogram is what
 * makes IsNull true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class WideHistogramDataElementValue : BaseDataElementValue, IEquatable<WideHistogramDataElementValue>
    {
        public const byte CurrentVersionValue = 1;

        public const string ClassName = "WideHistogramDataElementValue";

        public const string RandomizeVersionKey = ClassName + ".Version";

        public const string RandomizeIsNullKey = ClassName + ".IsNull";

        // Json Constants

        private const int JsonSizeV1 = 2;

        private WideHistogramData _value;

        [DataMember]
        public WideHistogramData ValueWideHistogram
        {
            get { return _value; }
            set { _value = value; }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public WideHistogramDataElementValue()
        {
        }

        public WideHistogramDataElementValue(object value)
        {
            // Goes through SetValue, so any argument that is not a WideHistogramData leaves the
            // value null.
            SetValue(value);
        }

        public WideHistogramDataElementValue(WideHistogramData value)
        {
            _value = value;
        }

        public WideHistogramDataElementValue(WideHistogramDataElementValue copyFrom)
            : base(copyFrom)
        {
            // Copies the histogram through its copy constructor so the clone does not share it
            // with the source; a null source value stays null.
            if (copyFrom._value != null) _value = new WideHistogramData(copyFrom._value);
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public override object Clone()
        {
            return new WideHistogramDataElementValue(this);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Must stay between base.Write and the end marker, because Read expects that exact
            // sequence.
            BinaryFileUtility.WriteObject(writer, _value);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Write(out JsonObject writer)
        {
            // Unlike the binary form, the JSON array holds only the version at index 0 and the
            // histogram at index 1, with no base fields.
            var items = new List<JsonObject>(JsonSizeV1);
            items.Add(new JsonObject((long)Version));
            items.Add(JsonObject.ConvertObjectToJsonObject(_value));
            writer = new JsonObject(items);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadObject(reader, ref _value, false);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override void Read(JsonObject reader)
        {
            // Checks the array against the two-item layout before the items are indexed below.
            reader.ValidateArray(JsonSizeV1);

            var items = reader.ArrayObject;
            var index = 0;

            // The version arrives as an integer and is narrowed to a byte, matching the type of
            // CurrentVersionValue.
            Version = (Byte)items[index++].IntegerObject;
            JsonObject.ConvertJsonObjectToObject(items[index++], ref _value, true);
        }

        public bool Equals(WideHistogramDataElementValue other)
        {
            return base.Equals(other) && ObjectUtility.Equals(_value, other._value);
        }

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // Clears the value first, so a randomized null outcome leaves no earlier histogram
            // behind.
            _value = null;
            var isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isNull) _value = RandomizeUtility.RandomizeObject<WideHistogramData>(parameters);
        }

        public override bool IsNull
        {
            get { return _value == null; }
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            if (_value != null)
                writer.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
            else writer.Td("&nbsp;");
            return writer.ToString();
        }

        public override object GetValue()
        {
            return _value;
        }

        public override void SetValue(object value)
        {
            // The as cast turns an object of any other type into null rather than throwing, and
            // IsNull then reports true.
            _value = value as WideHistogramData;
        }
    }
}
