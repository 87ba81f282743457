using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>Object that holds an Utf8 value as its value.</summary>
    [Serializable]
    [DataContract]
    public class StringDataElementValue : BaseDataElementValue, IEquatable<StringDataElementValue>
    {
        #region Constants
        /// <summary>1</summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>StringDataElementValue</summary>
        public new const string ClassName = "StringDataElementValue";

        /// <summary>StringDataElementValue.Version</summary>
        public const string RandomizeVersionKey = "StringDataElementValue.Version";

        /// <summary>StringDataElementValue.IsNull</summary>
        public const string RandomizeIsNullKey = "StringDataElementValue.IsNull";

        /// <summary>StringDataElementValue.Value</summary>
        public const string RandomizeValueKey = "StringDataElementValue.Value";
        #endregion

        #region Json Creator sizes
        /// <summary>
        /// The JSON array has exactly two elements, the version first and the value second; Read
        /// checks this size.
        /// </summary>
        private const int JsonSizeV1 = 2;
        #endregion

        #region Static Fields
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);
        /// <summary>
        /// Random strings are 5 to 15 characters long, which stays under the 255-character limit
        /// that StringValue applies.
        /// </summary>
        private static readonly RandomizeParameter RandomizeValue = new EnglishStringRandomizeParameter(RandomizeValueKey, 5, 15);
        #endregion

        #region Fields
        /// <summary>
        /// Null is a real state here and is distinct from an empty string; IsNull and the JSON form
        /// both keep that difference.
        /// </summary>
        private string _value;
        #endregion

        #region Properties
        /// <summary>The Value as a string.</summary>
        [DataMember]
        public string StringValue
        {
            get { return _value; }
            // Setting through the property applies the 255 limit passed to
            // ConfigParameter.SetMember; SetValue, the JSON read and the binary read all write the
            // field directly and bypass it.
            set { ConfigParameter.SetMember(ref _value, value, 255, RandomizeValueKey); }
        }

        /// <summary>Get the current version of this class.</summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <returns>True if the value has a null value.</returns>
        public override bool IsNull
        {
            // IsNull goes through Value rather than reading _value directly.
            get { return (Value == null); }
        }
        #endregion

        #region Constructors
        /// <summary>Default constructor.</summary>
        public StringDataElementValue()
        {
        }

        /// <summary>Constructor with specified type.</summary>
        /// <param name="value">The value to set.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214")]
        public StringDataElementValue(object value)
        {
            // Any argument that is not a string leaves the value null.
            SetValue(value);
        }

        /// <summary>Copy constructor.</summary>
        public StringDataElementValue(StringDataElementValue copyFrom)
            : base(copyFrom)
        {
            // Strings are immutable, so copying the reference still gives an independent copy.
            _value = copyFrom._value;
        }
        #endregion

        #region Static Methods
        /// <summary>Get version parameters.</summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters,
                                                        CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion

        #region Methods
        /// <summary>Clone.</summary>
        /// <returns>A copy of the object.</returns>
        public override object Clone()
        {
            return new StringDataElementValue(this);
        }

        /// <summary>Write the object to a BinaryWriter stream.</summary>
        /// <param name="writer">The BinaryWriter stream to write the data to.</param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // The string comes after the base fields, and the end-of-record marker follows it;
            // Read expects this same order.
            BinaryFileUtility.WriteVarString1(writer, _value);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>Write the data object to a json string.</summary>
        /// <param name="writer">The string to write to.</param>
        /// <context>For efficiency when used with multple chunks each with thousands of measurements.</context>
        public override void Write(out JsonObject writer)
        {
            #region No Previous
            // The list is pre-sized to the exact element count that Read validates.
            var jsonObject = new List<JsonObject>(JsonSizeV1);

            var version = Version;

            jsonObject.Add(new JsonObject(version));
            // A null value is written as a JSON element in its own right, so the array always has
            // two entries.
            jsonObject.Add(new JsonObject(_value));
            
            writer = new JsonObject(jsonObject);
            #endregion
        }


        /// <summary>Read the object from a BinaryReader stream.</summary>
        /// <param name="reader">The BinaryReader stream to read the data from.</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // The read order must match Write: base fields, then the string, then the
            // end-of-record marker.
            BinaryFileUtility.ReadVarString1(reader, ref _value);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>Read the data from a json string.</summary>
        /// <param name="reader">The JsonTextReader to read the data from.</param>
        public override void Read(JsonObject reader)
        {
            // An array of any other size is rejected before indexing, so the index reads below
            // stay within range.
            reader.ValidateArray(JsonSizeV1);
            var list = reader.ArrayObject;
            var i = 0;

            // Setting Version through the property rather than the field lets the base class apply
            // its version handling to the JSON value.
            Version = (byte)list[i++].IntegerObject;

            _value = list[i++].StringObject;
        }

        /// <summary>Equals.</summary>
        /// <returns>True if equal, false if not.</returns>
        public bool Equals(StringDataElementValue other)
        {
            // String.Equals handles nulls, so two null values are equal and a null never equals a
            // non-null string.
            return base.Equals(other) && String.Equals(_value, other._value);
        }

        /// <summary>Populate the object with random values.</summary>
        /// <param name="parameters">The RandomizeParameters cache to use.</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            #region Majority Type
            // The base fields are not randomized here and Clear is not called, so only the version
            // and the value change.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // The null case is chosen at random, so round-trip tests cover both null and non-null
            // values.
            var isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isNull)
            {
                _value = RandomizeUtility.RandomString(parameters, RandomizeValue);
            }
            
            else
            {
                _value = null;
            }
            #endregion
        }

        /// <summary>Returns HTML content for monitor.</summary>
        /// <returns>HTML content.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            // Uses the property, so a null value is passed on to HtmlUtility.Td as null.
            return HtmlUtility.Td(StringValue);
        }

        /// <summary>Get object value.</summary>
        /// <returns>The object value.</returns>
        public override object GetValue()
        {
            return _value;
        }

        /// <summary>Set the object value.</summary>
        /// <param name="value">The new value.</param>
        public override void SetValue(object value)
        {
            // Any argument that is not a string, including a number, is stored as null rather than
            // converted.
            _value = value as string;
        }
        #endregion Methods
    }
}
