/*
 * Wraps an ApdexData instance as a data element value that can be cloned, compared, randomized,
 * rendered for monitoring and written to binary or JSON. Binary Write and Read handle the base
 * record first, then the possibly null ApdexData object, then an end-of-record marker, so the two
 * methods must keep the same order. The JSON form is a two-entry array of version then value, and
 * Read(JsonObject) expects that layout. Randomize picks a version and may leave the value null,
 * which IsNull then reports as empty.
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class ApdexDataElementValue : BaseDataElementValue, IEquatable<ApdexDataElementValue>
    {
        public const byte CurrentVersionValue = 1;


        public const string ClassName = nameof(ApdexDataElementValue);
        public const string RandomizeVersionKey = ClassName + ".Version";
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

        public const string RandomizeIsNullKey = ClassName + ".IsNull";
        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);



        private ApdexData _value;
        [DataMember]
        public ApdexData ValueApdex
        {
            get { return _value; }
            set { _value = value; }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override bool IsNull
        {
            get
            {
                // A missing value and a value whose Counter is zero both count as null; for
                // example, an ApdexData with Counter 0 makes IsNull true.
                return (_value?.Counter ?? 0) == 0;
            }
        }

        public ApdexDataElementValue()
        {
        }
        /// <summary>
        /// Goes through SetValue, so an argument that is not an ApdexData leaves the value null
        /// instead of throwing.
        /// </summary>
        public ApdexDataElementValue(object value)
        {
            SetValue(value);
        }
        public ApdexDataElementValue(ApdexData value)
        {
            // Keeps the caller's reference rather than a copy, so later changes to that ApdexData
            // show through this element.
            _value = value;
        }

        public ApdexDataElementValue(ApdexDataElementValue copyFrom)
            : base(copyFrom)
        {
            // Deep-copies through the ApdexData copy constructor so a clone does not share the
            // instance with its source; a null source value stays null.
            if (copyFrom._value != null)
                _value = new ApdexData(copyFrom._value);
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }


        public override object Clone()
        {
            return new ApdexDataElementValue(this);
        }

        /// <summary>
        /// Write
        /// </summary>
        /// <param name="writer">Writer</param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);


            // Written after the base fields and before the end-of-record marker; the binary Read
            // mirrors this exact order.
            BinaryFileUtility.WriteObject(writer, _value);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }
        /// <summary>
        /// Entry count of the JSON array: one for the version and one for the value.
        /// </summary>
        private const int JsonSizeV1 = 2;
        public override void Write(out JsonObject writer)
        {
            var jsonObjects = new List<JsonObject>(JsonSizeV1);
            jsonObjects.Add(new JsonObject(Version));

            jsonObjects.Add(JsonObject.ConvertObjectToJsonObject(_value));

            writer = new JsonObject(jsonObjects);
        }


        /// <summary>
        /// Read
        /// </summary>
        /// <param name="reader">Reader</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            BinaryFileUtility.ReadObject(reader, ref _value);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override void Read(JsonObject reader)
        {
            // Checks the input against the two-entry layout produced by the JSON Write before
            // indexing into it.
            reader.ValidateArray(JsonSizeV1);

            var jsonObjects = reader.ArrayObject;
            var index = 0;

            // The version is the first entry, stored as an integer and narrowed to a byte.
            Version = (byte)jsonObjects[index++].IntegerObject;

            JsonObject.ConvertJsonObjectToObject(jsonObjects[index++], ref _value);
        }


        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="other">Other Apdex Data Element Value</param>
        /// <returns>Equal</returns>
        public bool Equals(ApdexDataElementValue other)
        {
            var isEqual =
                base.Equals(other) &&
                ObjectUtility.Equals(_value, other._value);

            return isEqual;
        }

        /// <summary>
        /// Randomize
        /// </summary>
        /// <param name="parameters">Parameters</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // Cleared first so that when the random boolean chooses null, the early return leaves
            // no value from an earlier call.
            _value = null;
            var isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (isNull)
                return;

            _value = RandomizeUtility.RandomizeObject<ApdexData>(parameters);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();

            if (_value != null)
                html.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
            else
                html.Td("&nbsp;");

            return html.ToString();
        }


        /// <summary>
        /// Get Value
        /// </summary>
        /// <returns>Value</returns>
        public override object GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Set Value
        /// </summary>
        /// <param name="value">Value</param>
        public override void SetValue(object value)
        {
            // The "as" cast yields null for any other type, so a wrong type clears the value
            // instead of failing.
            _value = value as ApdexData;
        }
    }
}
