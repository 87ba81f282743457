/*
 * Wraps one optional string as a data element value on top of BaseDataElementValue. The string
 * travels in three formats: binary (base record, variable-length string, end-of-record marker), a
 * two-slot JSON array of version and string, and a single HTML table cell. The StringValue setter
 * goes through ConfigParameter.SetMember with 255 and the randomize key. The object constructor,
 * SetValue, both Read methods and Randomize assign the field directly. SetValue and GetValue
 * exchange the string as a plain object.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class StringDataElementValue :
        BaseDataElementValue,
        IEquatable<StringDataElementValue>
    {
        public const byte CurrentVersionValue = 1;

        public const string ClassName = "StringDataElementValue";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeIsNullKey = ClassName + ".IsNull";
        public const string RandomizeValueKey = ClassName + ".Value";

        /// <summary>
        /// Slot count of the version-1 JSON array (version, string); Read passes it to
        /// ValidateArray before indexing.
        /// </summary>
        private const int JsonSizeV1 = 2;

        #region Members

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeIsNull =
            new BooleanRandomizeParameter(RandomizeIsNullKey);
        private static readonly RandomizeParameter RandomizeValue =
            new EnglishStringRandomizeParameter(RandomizeValueKey, 5, 15);

        #endregion Members

        private string _value;

        #region Properties

        [DataMember]
        public string StringValue { get => _value; set => ConfigParameter.SetMember(ref _value, value, 255, RandomizeValueKey); }

        public override byte CurrentVersion => CurrentVersionValue;

        public override bool IsNull => Value == null;
        #endregion Properties

        #region Constructor

        public StringDataElementValue()
            : base()
        {
        }

        public StringDataElementValue(object value)
            : this()
        {
            // Goes through SetValue, so an argument that is not a string, such as 42, leaves the
            // value null.
            SetValue(value);
        }

        /// <summary>Copy constructor.</summary>
        /// <param name="copyFrom">Bean to copy from.</param>
        public StringDataElementValue(StringDataElementValue copyFrom)
            : base(copyFrom)
        {
            _value = copyFrom._value;
        }

        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public override object Clone()
        {
            return new StringDataElementValue(this);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Written after the base record and before the end marker; Read consumes the same
            // sequence.
            BinaryFileUtility.WriteVarString1(writer, _value);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Write the data into Json object.
        /// </summary>
        /// <param name="writer">The JsonObject write to.</param>
        public override void Write(out JsonObject writer)
        {
            var array = new List<JsonObject>(JsonSizeV1);
            var version = Version;
            array.Add(new JsonObject(version));
            // The string goes into the second slot, directly after the version.
            array.Add(new JsonObject(_value));
            writer = new JsonObject(array);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadVarString1(reader, ref _value);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Read the data from Json object.
        /// </summary>
        /// <param name="reader">The JsonObject read from.</param>
        public override void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            var array = reader.ArrayObject;
            var arrayIndex = 0;
            // Restores the version byte from the first slot, then the string from the second, in
            // the order Write produced them.
            Version = (byte)array[arrayIndex++].IntegerObject;
            _value = array[arrayIndex++].StringObject;
        }

        /// <summary>Checks if the current object equals another object.</summary>
        /// <param name="other">The other object to compare to.</param>
        /// <returns>True for the mentioned case.</returns>
        public bool Equals(StringDataElementValue other)
        {
            // string.Equals compares ordinally and treats two nulls as equal.
            return
                base.Equals(other)
                && string.Equals(_value, other._value);
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // A boolean draw decides between null and a random string, so both states can come out
            // of randomizing.
            var isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isNull)
            {
                _value = RandomizeUtility.RandomString(parameters, RandomizeValue);
            }
            else
            {
                _value = null;
            }
        }

        #endregion Constructor

        /// <summary>
        /// Renders StringValue as a single table cell, without a key column.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format) => HtmlUtility.Td(StringValue);

        public override object GetValue()
        {
            return _value;
        }

        public override void SetValue(object value)
        {
            // The "as" cast yields null instead of throwing for other types, so SetValue(5) clears
            // the value.
            _value = value as string;
        }
    }
}
