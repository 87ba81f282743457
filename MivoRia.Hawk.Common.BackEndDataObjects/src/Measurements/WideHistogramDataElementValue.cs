/*
 * Wraps one WideHistogramData, which may be null, as a data element value that supports binary and
 * JSON serialization, randomization, monitor HTML and untyped get and set. The binary form is the
 * base record, then the value through BinaryFileUtility.WriteObject, then an end-of-record marker.
 * The JSON form is a two-element array of the version and the converted value. A null value is
 * what IsNull reports. The copy constructor builds a new WideHistogramData from the source instead
 * of sharing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [DataContract]
    [Serializable]
    public class WideHistogramDataElementValue : BaseDataElementValue, IEquatable<WideHistogramDataElementValue>
    {
        public const byte CurrentVersionValue = 1;

        public const string ClassName = "WideHistogramDataElementValue";

        public const string RandomizeVersionKey = "WideHistogramDataElementValue.Version";
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        public const string RandomizeIsNullKey = "WideHistogramDataElementValue.IsNull";
        private static readonly RandomizeParameter RandomizeIsNull =
            new BooleanRandomizeParameter(RandomizeIsNullKey);

        /// <summary>
        /// The JSON array has two slots, the version and the value, and Read checks for this size.
        /// </summary>
        private const int JsonSizeV1 = 2;

        private WideHistogramData _value;

        // [[[AUTO_GENERATED_PROPERTIES_BEGIN(C4D76AE8-9EA8-478B-8516-DF365B47CBC1)]]]
        [DataMember]
        public WideHistogramData ValueWideHistogram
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
        // [[[AUTO_GENERATED_PROPERTIES_END(C4D76AE8-9EA8-478B-8516-DF365B47CBC1)]]]

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public override bool IsNull
        {
            get
            {
                return (null == _value);
            }
        }

        public WideHistogramDataElementValue() : base() { }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214")]
        public WideHistogramDataElementValue(object value)
        {
            // SetValue is virtual and is called from the constructor, which is why the CA2214
            // warning is suppressed. An argument of any other type leaves the value null.
            SetValue(value);
        }

        public WideHistogramDataElementValue(WideHistogramData value)
        {
            // Keeps the given reference without copying it.
            _value = value;
        }

        public WideHistogramDataElementValue(WideHistogramDataElementValue copyFrom)
            : base(copyFrom)
        {
            // A null source value stays null instead of being copied.
            if (null != copyFrom._value)
            {
                _value = new WideHistogramData(copyFrom._value);
            }
        }

        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Only this class's version key is applied here, without chaining to a base class's
            // parameters.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        public override object Clone()
        {
            return new WideHistogramDataElementValue(this);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteObject(writer, _value);
            // The marker closes the record, and Read expects it right after the value.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Write(out JsonObject writer)
        {
            List<JsonObject> list = new List<JsonObject>(JsonSizeV1);
            // The version comes first and the value second, and Read consumes them at the same
            // indexes.
            list.Add(new JsonObject(this.Version));
            list.Add(JsonObject.ConvertObjectToJsonObject(_value));
            writer = new JsonObject(list);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadObject(reader, ref _value);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override void Read(JsonObject reader)
        {
            // The array size is validated before the indexes below are used.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> list = reader.ArrayObject;
            int index = 0;
            Version = (byte)list[index++].IntegerObject;
            JsonObject.ConvertJsonObjectToObject(list[index++], ref _value);
        }

        public bool Equals(WideHistogramDataElementValue other)
        {
            // Base equality must hold as well as value equality through ObjectUtility.Equals.
            bool isEqual = base.Equals(other) && ObjectUtility.Equals(_value, other._value);
            return isEqual;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Resetting to null means a null draw leaves no earlier value behind.
            _value = null;
            bool isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isNull)
            {
                _value = RandomizeUtility.RandomizeObject<WideHistogramData>(parameters);
            }
        }

        /// <summary>
        /// HtmlTemplateMonitor
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            if (null != _value)
            {
                // The cell holds the monitor header, content and footer for the value in the
                // requested format.
                htmlWriter.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
            }
            else
            {
                // A non-breaking space keeps an empty cell in place of the missing value.
                htmlWriter.Td("&nbsp;");
            }
            return htmlWriter.ToString();
        }

        /// <summary>
        /// Needed by the upper layer. For example,
        /// Filter or projection may need the native datatype.
        /// </summary>
        public override object GetValue()
        {
            return _value;
        }

        public override void SetValue(object value)
        {
            // Using "as" turns null or any non-WideHistogramData argument into a null value
            // without throwing.
            _value = value as WideHistogramData;
        }
    }
}
