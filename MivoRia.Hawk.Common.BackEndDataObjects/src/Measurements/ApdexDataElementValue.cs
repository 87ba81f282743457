using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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
    /// <summary>
    /// ApdexDataElementValue, subclass of BaseDataElementValue, used for storing Apdex measurements such as Threshold and FrustrationRatio.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ApdexDataElementValue : BaseDataElementValue, IEquatable<ApdexDataElementValue>
    {
        /// <summary>
        /// CurrentVersion defines the latest version of this data that we write out.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        /// <summary>
        /// ClassName defines the unique value that identifies this class for JSON.
        /// </summary>
        public new const string ClassName = "ApdexDataElementValue";
        #region VersionNumbers null
        /// <summary>
        /// RandomizeVersion for the version of this class that is Randomized.
        /// </summary>
        public new const string RandomizeVersionKey = "ApdexDataElementValue.Version";
        /// <summary>
        /// RandomizeIsNull defines if the object should be Null. Some objects have error in the Randomizer for getting the value to be Null, so we need this.
        /// </summary>
        public new const string RandomizeIsNullKey = "ApdexDataElementValue.IsNull";
        /// <summary>
        /// From experiments, JSON array is 2 elements in size, Version and then Measurement object ApdexData.
        /// </summary>
        private const int JsonSizeV1 = 2;
        /// <summary>
        /// RandomizeVersion for the version of this class that is Randomized.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// RandomizeIsNull defines if the object should be Null. Some objects have error in the Randomizer for getting the value to be Null, so we need this.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);
        #endregion
        /// <summary>
        /// Holds the Apdex data. IsNull treats both null and a zero Counter as empty.
        /// </summary>
        private ApdexData _value;
        /// <summary>
        /// ValueApdex is a simple property that contains the ApdexData.
        /// </summary>
        [DataMember]
        public ApdexData ValueApdex
        {
            get { return _value; }
            set { _value = value; } 
	    }
        /// <summary>
        /// CurrentVersion defines the latest version of this data that we write out.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }
        /// <summary>
        /// IsNull checks if the object is considered Equal to Null.
        /// </summary>
        public override bool IsNull
        {
            // An ApdexData with no counted samples is treated the same as a missing one.
            get { return (_value?.Counter ?? 0) == 0; }
        }
        /// <summary>
        /// ApdexDataElementValue test
        /// </summary>
        public ApdexDataElementValue()
        {

        }
        /// <summary>
        /// ApdexDataElementValue test
        /// </summary>
        /// <param name="value">ApdexData test</param>
        [SuppressMessage("Microsoft.Usage", "CA2214")]
        public ApdexDataElementValue(object value)
        {
            // SetValue uses an "as" cast, so any object that is not ApdexData leaves the value
            // null.
            SetValue(value);
        }
        /// <summary>
        /// ApdexDataElementValue test
        /// </summary>
        /// <param name="value">ApdexDataElementValue test</param>
        public ApdexDataElementValue(ApdexData value)
        {
            _value = value;
        }
        /// <summary>
        /// ApdexDataElementValue test
        /// </summary>
        /// <param name="copyFrom">ApdexDataElementValue test</param>
        public ApdexDataElementValue(ApdexDataElementValue copyFrom) : base(copyFrom)
        {
            // Unlike a plain reference copy, a non-null value is copied into a new ApdexData, so a
            // clone does not share its data with the source.
            if (null != copyFrom._value)
            {
                _value = new ApdexData(copyFrom._value);
            }
        }
        /// <summary>
        /// GetVersionParameters of this class, which is normally contained in a Collection Class of another type.
        /// This function is required so that each class has a specific and a collection version number and both can be serialized properly.
        /// </summary>
        /// <param name="version">Byte Version Number</param>
        /// <param name="parameters">Dictionary of parameters</param>
        /// <returns>Updated Dictionary of parameters</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Only this class's version key is added; no nested versions are merged.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        /// <summary>
        /// Clone an instance of this class.
        /// </summary>
        /// <returns>Cloned instance of this object</returns>
        public override object Clone()
        {
            return new ApdexDataElementValue(this);
        }
        /// <summary>
        /// Write and FileData in Binary Format
        /// Used for writing our Hawk Database file.
        /// </summary>
        /// <param name="writer">BinaryWriter for writing the binary data.</param>
        public override void Write(BinaryWriter writer)
        {
            // Write order must match Read: base fields, then the value object, then the
            // end-of-record marker.
            base.Write(writer);
            writer.WriteObject(_value);
            writer.WriteEndOfRecord();
        }
        /// <summary>
        /// Write and FileData
        /// Used for producing UPI objects for submission to the service and MQ.
        /// </summary>
        /// <param name="writer">JsonWriter for writing the JSON data.</param>
        public override void Write(out JsonObject writer)
        {
            // The JSON layout is a two-element array with the version first and the ApdexData
            // second. Read depends on these positions.
            var list = new List<JsonObject>(JsonSizeV1)
            {
                new JsonObject(Version),
                JsonObject.ConvertObjectToJsonObject(_value)
            };
            writer = new JsonObject(list);
        }
        /// <summary>
        /// Read and FileData in Binary Format
        /// Used for reading our Hawk Database file.
        /// </summary>
        /// <param name="reader">BinaryReader for reading the binary data.</param>
        public override void Read(BinaryReader reader)
        {
            // Base fields are read first so the stream position matches what Write produced.
            base.Read(reader);
            // Reset Value
            reader.ReadObject(ref _value);
            // Check the EndNode, so we know we read in all the data.
            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// Read and FileData
        /// Used for reading back UPI objects for backups and debugging.
        /// </summary>
        /// <param name="reader">JsonReader for reading the JSON data.</param>
        public override void Read(JsonObject reader)
        {
            // An array that is not exactly JsonSizeV1 elements long is rejected before it is
            // indexed.
            reader.ValidateArray(JsonSizeV1);
            var jsonObjects = reader.ArrayObject;
            var index = 0;
            // JSON carries the version as an integer, so it is narrowed to a byte here.
            Version = (byte)jsonObjects[index++].IntegerObject;
            JsonObject.ConvertJsonObjectToObject(jsonObjects[index++], ref _value, true);
        }
        /// <summary>
        /// Equals, used heavily in unit tests.
        /// Also for knowing if the object has been changed or not.
        /// </summary>
        /// <param name="other">ApdexDataElementValue test</param>
        /// <returns>Bool, if they are equal.</returns>
        public bool Equals(ApdexDataElementValue other)
        {
            // Both the base fields and the held value must match for the objects to be equal.
            var equals = base.Equals(other) && ObjectUtility.Equals(_value, other._value);
            return equals;
        }
        /// <summary>
        /// Randomize for Unit Test
        /// </summary>
        /// <param name="parameters">Dictionary of Parameters used for the Randomize</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Cleared first so that a randomized null leaves no earlier value behind.
            _value = null;
            bool isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isNull)
            {
                _value = RandomizeUtility.RandomizeObject<ApdexData>(parameters);
            }
        }

        /// <inheritdoc />
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // A missing value writes a single non-breaking-space cell, so the table column stays
            // aligned.
            if (_value != null)
            {
                writer.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
            }
            else
            {
                writer.Td("&nbsp;");
            }
            return writer.ToString();
        }

        /// <summary>
        /// GetValue returns the value
        /// </summary>
        /// <returns>object type which must be ApdexData</returns>
        public override object GetValue()
        {
            return _value;
        }

        /// <summary>
        /// SetValue sets the value
        /// </summary>
        /// <param name="value">object must be ApdexData</param>
        public override void SetValue(object value)
        {
            // A null or wrongly typed argument clears the value rather than failing.
            _value = value as ApdexData;
        }

    }
}
