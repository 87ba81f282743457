using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// PredictionDataElementValue is a root measurement for prediction calculations.
    /// </summary>
    /// <remarks>
    /// Creation Date: 9/10/2014.
    /// </remarks>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class PredictionDataElementValue : BaseDataElementValue,
        IEquatable<PredictionDataElementValue>
    {
        #region Data Members

        /// <summary>
        /// The version of this object.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// The class name for this object.
        /// </summary>
        public const string ClassName = "PredictionDataElementValue";

        /// <summary>
        /// The version key for randomization.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// The isNull key for randomization.
        /// </summary>
        public const string RandomizeIsNullKey = ClassName + ".IsNull";

        /// <summary>
        /// The version specific JSON size.
        /// </summary>
        private const int JsonSizeV1 = 2;

        /// <summary>
        /// The PredictionData object.
        /// </summary>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        private PredictionData _value;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public PredictionData ValuePredictionData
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
        #endregion

        #region BaseData<BaseDataElementValue>
        /// <summary>
        /// Gets the current version of this class.
        /// </summary>
        public sealed override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is not set to an actual value.
        /// </summary>
        public override bool IsNull
        {
            get
            {
                return null == _value;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PredictionDataElementValue"/> class.
        /// </summary>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public PredictionDataElementValue()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PredictionDataElementValue"/> class.
        /// </summary>
        /// <param name="value">The value of this object.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public PredictionDataElementValue(object value)
        {
            // This goes through SetValue, so a value that is not a PredictionData leaves the
            // instance null instead of throwing.
            SetValue(value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PredictionDataElementValue"/> class.
        /// </summary>
        /// <param name="value">The value of this object.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public PredictionDataElementValue(PredictionData value)
        {
            // The given object is stored by reference, not copied. Later changes to it show
            // through this wrapper.
            _value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PredictionDataElementValue"/> class.
        /// </summary>
        /// <param name="copyFrom">The PredictionDataElementValue to copy from.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public PredictionDataElementValue(
            PredictionDataElementValue copyFrom)
            : base(copyFrom)
        {
            if (null != copyFrom._value)
            {
                // The copied PredictionData is a new object, so a clone never shares a mutable
                // value with its source.
                _value = new PredictionData(copyFrom._value);
            }
        }

        #endregion

        #region Public Static Methods
        /// <summary>
        /// Fill a dictionary of version specific parameters.
        /// </summary>
        /// <param name="version">The version of this object.</param>
        /// <param name="parameters">A place to put the parameters.</param>
        /// <returns>
        /// Returns a dictionary based on the given version.
        /// </returns>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public static System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> GetVersionParameters(
            byte version,
            System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            return MivoRia.Common.Core.Randomize.RandomizeUtility.GetVersionParameters(
                version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region Cloneable

        /// <summary>
        /// Create a deep copy of this object, not a reference.
        /// </summary>
        /// <returns>
        /// A clone of this object.
        /// </returns>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public override object Clone()
        {
            return new PredictionDataElementValue(this);
        }

        #endregion

        #region IBinaryReaderWriter

        /// <summary>
        /// Writes this object to the given BinaryWriter.
        /// </summary>
        /// <param name="writer">The BinaryWriter to write this object to.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public override void Write(System.IO.BinaryWriter writer)
        {
            // The base fields are written without an end-of-record mark. The one mark below closes
            // this whole record, and Read expects them in the same order.
            base.Write(writer); // Do not write an end-of-field mark

            // WriteObject is given _value even when it is null, so the stream records whether a
            // value is present. Read depends on this through ReadObject.
            MivoRia.Common.Core.IO.BinaryFileUtility.WriteObject(writer, _value);

            MivoRia.Common.Core.IO.BinaryFileUtility.WriteEndOfRecord(writer);
        }

        #endregion

        #region IJsonReaderWriter

        /// <summary>
        /// Write data to the provided JSON object.
        /// </summary>
        /// <param name="writer">The JSON object to write to.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public override void Write(out MivoRia.Common.Core.IO.JsonObject writer)
        {
            System.Collections.Generic.List<MivoRia.Common.Core.IO.JsonObject> elements =
            new System.Collections.Generic.List<MivoRia.Common.Core.IO.JsonObject>(JsonSizeV1);
            // The JSON layout is [version, value]. The value slot is present even when _value is
            // null, so Read can rely on exactly two elements.
            elements.Add(new MivoRia.Common.Core.IO.JsonObject(Version));
            elements.Add(MivoRia.Common.Core.IO.JsonObject.ConvertObjectToJsonObject(_value));

            writer = new MivoRia.Common.Core.IO.JsonObject(elements);
        }

        #endregion

        #region IBinaryReader

        /// <summary>
        /// Reads this object from the given BinaryReader.
        /// </summary>
        /// <param name="reader">The BinaryReader to read in this object from.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader); // Do not read an end-of-field mark.

            // ReadObject is asked for a PredictionData and handles an absent value, which Write
            // emits for a null _value through WriteObject.
            MivoRia.Common.Core.IO.BinaryFileUtility.ReadObject<PredictionData>(reader, ref _value, false);

            MivoRia.Common.Core.IO.BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region IJsonReader

        /// <summary>
        /// Read data from the given JsonObject.
        /// </summary>
        /// <param name="reader">The JSON object to read from.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        /// <exception cref="System.IO.IOException">If there is a problem with the data from the JSON object.</exception>
        public override void Read(MivoRia.Common.Core.IO.JsonObject reader)
        {
            // The array must have exactly two elements before the version or value is indexed.
            // Otherwise Read fails before it changes any field.
            reader.ValidateArray(JsonSizeV1);

            System.Collections.Generic.IList<MivoRia.Common.Core.IO.JsonObject> elements = reader.ArrayObject;
            int elementIndex = 0;

            // Read the version
            Version = (byte)elements[elementIndex++].IntegerObject;

            // The element at index 1 is converted into _value. A JSON null there corresponds to a
            // null _value, which IsNull reports as true.
            MivoRia.Common.Core.IO.JsonObject.ConvertJsonObjectToObject<PredictionData>(elements[elementIndex++], ref _value, true);
        }
        #endregion

        #region System.IEquatable<PredictionDataElementValue>

        /// <summary>
        /// Returns whether the other object is equal to this object.
        /// </summary>
        /// <param name="other">The other PredictionDataElementValue 
        /// to compare with this object to see if they are equal.</param>
        /// <returns>
        /// Returns whether the other object is equal to this object.
        /// True if they are equal, false if they are not equal.
        /// </returns>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public bool Equals(PredictionDataElementValue other)
        {
            // Two null values compare equal here, provided the base fields also match.
            bool result = base.Equals(other) &&
                MivoRia.Common.Core.Utility.ObjectUtility.Equals(_value, other._value);
            return result;
        }

        #endregion

        #region IRandomize

        /// <summary>
        /// Sets this object to be random based on input parameters.  
        /// If the parameter given are empty, default settings will be used 
        /// to make this object random-ish.
        /// </summary>
        /// <param name="parameters">Parameters indicating how to randomize this object.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public override void Randomize(System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            Version = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // The value is cleared first, so a null outcome never leaves the previous value in
            // place.
            _value = null;
            bool isNull = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isNull)
            {
                // Any PredictionData randomization settings are taken from the same parameter
                // dictionary as this wrapper's.
                _value = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomizeObject<PredictionData>(parameters);
            }            
        }
        #endregion

        #region IMonitorContent

        /// <summary>
        /// Gets the monitor display format for the content.
        /// </summary>
        /// <param name="format">The format the monitor should use.</param>
        /// <returns>
        /// The formatted monitor content the any newlines replaced.
        /// </returns>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public override string GetMonitorContent(MivoRia.Common.Interfaces.Core.MonitorFormat format)
        {
            MivoRia.Common.Core.Web.HtmlWriter output = new MivoRia.Common.Core.Web.HtmlWriter();

            if (null != _value)
            {
                // The value renders through the monitor query helper inside a single cell, so
                // nested content stays in one column.
                output.Td(MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
            }
            else
            {
                // "&nbsp;" keeps the cell non-empty, so the column stays in place when there is no
                // value.
                output.Td("&nbsp;");
            }

            return output.ToString();
        }

        #endregion

        #region IDataElementValue

        /// <summary>
        /// Gets the actual value of this class (not the underlying class type).
        /// </summary>
        /// <returns>
        /// The value of this class, not the underlying class type.
        /// </returns>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public override object GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Sets the actual value of this class (not the underlying class type).
        /// </summary>
        /// <param name="value">The value of this class, not the underlying class type.</param>
        /// <remarks>
        /// Creation Date: 9/10/2014.
        /// </remarks>
        public override void SetValue(object value)
        {
            // An object of any other type becomes null, and IsNull then reports true. No exception
            // is thrown.
            _value = value as PredictionData;
        }
        #endregion

        #region Private Static Members

        /// <summary>
        /// Randomization parameter for version.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeVersion = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Randomization parameter for is null.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeIsNull = new MivoRia.Common.Core.Randomize.BooleanRandomizeParameter(RandomizeIsNullKey);

        #endregion
    }
}
