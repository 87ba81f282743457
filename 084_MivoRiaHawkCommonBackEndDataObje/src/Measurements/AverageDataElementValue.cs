/*
 * Wraps an optional AverageData as a data element value, built on BaseDataElementValue. It adds
 * binary and JSON serialization, deep cloning, equality, random generation and an HTML table cell
 * for monitoring. Binary Write and Read go through the base fields, then the average, then an
 * end-of-record marker. JSON uses a two-entry array of version and average. GetValue and SetValue
 * expose the wrapped average as a plain object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.MonitorUtility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Statistics;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class AverageDataElementValue : BaseDataElementValue, IEquatable<AverageDataElementValue>
    {
        /// <summary>
        /// Returned by CurrentVersion and used as the default for the random Version parameter.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "AverageDataElementValue";
        public const string RandomizeVersionKey = "AverageDataElementValue.Version";
        public const string RandomizeIsNullKey = "AverageDataElementValue.IsNull";

        #region Json Size constant

        /// <summary>
        /// The JSON array holds exactly two entries: the version and the serialized average.
        /// </summary>
        private const int JsonSizeV1 = 2;

        #endregion

        private AverageData _value;
        [DataMember]
        public AverageData ValueAverage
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
                // Counts as null both when no average is held and when the average has a Counter
                // of 0, so an existing AverageData with nothing accumulated is still reported as
                // null.
                return (_value?.Counter ?? 0) == 0;
            }
        }

        public AverageDataElementValue()
        {
        }

        /// <summary>
        /// Goes through SetValue, so an argument that is not an AverageData leaves the element
        /// null.
        /// </summary>
        public AverageDataElementValue(object value)
        {
            SetValue(value);
        }
        public AverageDataElementValue(AverageData value)
        {
            _value = value;
        }
        // Clone constructor
        public AverageDataElementValue(AverageDataElementValue copyFrom)
            : base(copyFrom)
        {
            // Copies the average through its copy constructor instead of sharing the reference; a
            // null source average stays null.
            if (copyFrom._value != null) _value = new AverageData(copyFrom._value);
        }

        #region Randomize parameters
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Passes this class's current version and version key to the shared utility.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion

        public override object Clone()
        {
            return new AverageDataElementValue(this);
        }

        public override void Write(BinaryWriter writer)
        {
            // The base fields come first, matching Read, which reads the base before the average.
            base.Write(writer);

            // Do not modify the order of these write
            BinaryFileUtility.WriteObject(writer, _value);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Write(out JsonObject writer)
        {
            List<JsonObject> jsonList = new List<JsonObject>(JsonSizeV1);

            // Entry 0 is the version and entry 1 the average; Read takes them back by the same
            // positions.
            jsonList.Add(new JsonObject(Version));
            jsonList.Add(JsonObject.ConvertObjectToJsonObject(_value));

            writer = new JsonObject(jsonList);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Do not modify the order of these reads
            BinaryFileUtility.ReadObject(reader, ref _value);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override void Read(JsonObject reader)
        {
            // Checks for a two-entry array before the indexed reads below.
            reader.ValidateArray(JsonSizeV1);

            IList<JsonObject> jsonList = reader.ArrayObject;
            int i = 0;

            Version = (byte)jsonList[i++].IntegerObject;

            JsonObject.ConvertJsonObjectToObject(jsonList[i++], ref _value, true);
        }
        #region IEquatable<AverageDataElementValue> members

        public bool Equals(AverageDataElementValue other)
        {
            // The base comparison runs first; the averages are compared only if it succeeds.
            bool ret = base.Equals(other) && ObjectUtility.Equals<AverageData>(_value, other._value);
            return ret;
        }

        #endregion

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Clears the value first so that when the random flag picks null, no earlier average
            // survives.
            _value = null;
            bool isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isNull) _value = RandomizeUtility.RandomizeObject<AverageData>(parameters);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // A missing average still writes a cell with a non-breaking space, so the row keeps
            // its column count.
            if (_value != null) writer.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter<AverageData>(format, _value));
            else writer.Td("&nbsp;");
            return writer.ToString();
        }

        public override object GetValue()
        {
            return _value;
        }

        public override void SetValue(object value)
        {
            // The `as` cast gives null for any other type, which makes IsNull true.
            _value = value as AverageData;
        }
    }
}
