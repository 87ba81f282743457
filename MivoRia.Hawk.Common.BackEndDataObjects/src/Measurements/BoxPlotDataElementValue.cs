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
    /// BoxPlotDataElementValue, subclass of BaseDataElementValue, used for storing box plot measurements such as mean, median, mode, 
    /// first and third quartile, and lower and upper whisker values, as well as geometric mean and standard deviation.
    /// </summary>
    [Serializable]
    [DataContract]
    public class BoxPlotDataElementValue : BaseDataElementValue, IEquatable<BoxPlotDataElementValue>
    {
        /// <summary>
        /// CurrentVersion defines the latest version of this data that we write out.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        /// <summary>
        /// ClassName defines the unique value that identifies this class for JSON.
        /// </summary>
        public new const string ClassName = "BoxPlotDataElementValue";
        #region VersionNumbers null
        /// <summary>
        /// RandomizeVersion for the version of this class that is Randomized.
        /// </summary>
        public new const string RandomizeVersionKey = "BoxPlotDataElementValue.Version";
        /// <summary>
        /// RandomizeIsNull defines if the object should be Null. Some objects have error in the Randomizer for getting the value to be Null, so we need this.
        /// </summary>
        public new const string RandomizeIsNullKey = "BoxPlotDataElementValue.IsNull";
        /// <summary>
        /// From experiments, JSON array is 2 elements in size, Version and then Measurement object BoxPlotData.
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
        /// Holds the measurement. IsNull treats both a null value and a value whose Counter is zero
        /// as empty.
        /// </summary>
        private BoxPlotData _value;
        /// <summary>
        /// ValueBoxPlot is a simple property that contains the BoxPlotData.
        /// </summary>
        [DataMember]
        public BoxPlotData ValueBoxPlot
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
            // A BoxPlotData that is present but has no samples still counts as null, so an empty
            // box plot is handled like a missing one.
            get { return (_value?.Counter ?? 0L) == 0L; }
        }
        /// <summary>
        /// BoxPlotDataElementValue test
        /// </summary>
        public BoxPlotDataElementValue()
        {

        }
        /// <summary>
        /// BoxPlotDataElementValue test
        /// </summary>
        /// <param name="value">BoxPlotData test</param>
        [SuppressMessage("Microsoft.Usage", "CA2214")]
        public BoxPlotDataElementValue(object value)
        {
            // SetValue uses an "as" cast, so any object that is not a BoxPlotData leaves the value
            // null instead of throwing.
            SetValue(value);
        }
        /// <summary>
        /// BoxPlotDataElementValue test
        /// </summary>
        /// <param name="value">BoxPlotDataElementValue test</param>
        public BoxPlotDataElementValue(BoxPlotData value)
        {
            _value = value;
        }
        /// <summary>
        /// BoxPlotDataElementValue test
        /// </summary>
        /// <param name="copyFrom">BoxPlotDataElementValue test</param>
        public BoxPlotDataElementValue(BoxPlotDataElementValue copyFrom) : base(copyFrom)
        {
            // The copy holds its own BoxPlotData, so a change made through one is not seen
            // through the other.
            if (copyFrom._value != null)
            {
                _value = new BoxPlotData(copyFrom._value);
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
            // This class adds only its own version key; it has no nested measurement versions to
            // merge into the parameters.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        /// <summary>
        /// Clone an instance of this class.
        /// </summary>
        /// <returns>Cloned instance of this object</returns>
        public override object Clone()
        {
            return new BoxPlotDataElementValue(this);
        }
        /// <summary>
        /// Write and FileData in Binary Format
        /// Used for writing our Hawk Database file.
        /// </summary>
        /// <param name="writer">BinaryWriter for writing the binary data.</param>
        public override void Write(BinaryWriter writer)
        {
            // Write order must match Read: base fields first, then the value object, then the
            // end-of-record marker that Read checks.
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
            // The JSON layout is a two-element array with the version first and the BoxPlotData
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
            // Base fields are read first so the stream position lines up with what Write produced
            // before the value object is read.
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
            // indexed by position.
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
        /// <param name="other">BoxPlotDataElementValue test</param>
        /// <returns>Bool, if they are equal.</returns>
        public bool Equals(BoxPlotDataElementValue other)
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
            // Cleared first so that when the null flag comes up true, no value from an earlier
            // state survives.
            _value = null;
            bool isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isNull)
            {
                // The randomized BoxPlotData uses the same parameter dictionary, so its own keys
                // are honoured.
                _value = RandomizeUtility.RandomizeObject<BoxPlotData>(parameters);
            }
        }

        /// <inheritdoc />
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // A missing value still writes one cell containing a non-breaking space, so the table
            // column stays aligned.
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
        /// <returns>object type which must be BoxplotData</returns>
        public override object GetValue()
        {
            return _value;
        }

        /// <summary>
        /// SetValue sets the value
        /// </summary>
        /// <param name="value">object must be BoxplotData</param>
        public override void SetValue(object value)
        {
            // A null or wrongly typed argument clears the value rather than failing.
            _value = value as BoxPlotData;
        }

    }
}
