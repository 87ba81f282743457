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
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Contains the HistogramDataElementValue class
    /// </summary>
    [Serializable, DataContract]
    public class HistogramDataElementValue : BaseDataElementValue, IEquatable<HistogramDataElementValue>
    {
        #region constants
        /// <summary>
        /// Gets the current version for this class
        /// </summary>
        public const byte CurrentVersionValue = 0x01;

        /// <summary>
        /// The class name for serialization
        /// </summary>
        public const string ClassName = "HistogramDataElementValue";

        /// <summary>
        /// The version randomization key
        /// </summary>
        public const string RandomizeVersionKey = "HistogramDataElementValue.Version";

        /// <summary>
        /// The is null randomization key
        /// </summary>
        public const string RandomizeIsNullKey = "HistogramDataElementValue.IsNull";

        /// <summary>
        /// The initial size for the ArrayObject
        /// </summary>
        private const Int32 JsonSizeV1 = 2;
        #endregion

        #region private members
        /// <summary>
        /// The value for this value
        /// </summary>
        private HistogramData _value;

        /// <summary>
        /// The median measurement
        /// </summary>
        private IThinMedianMeasurement _medianMeasurement;

        /// <summary>
        /// The randomize
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, new[] { (Int64)CurrentVersionValue });

        /// <summary>
        /// The randomize isnull
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);
        #endregion

        #region public properties
        #region Value
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [DataMember]
        public HistogramData ValueHistogram
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion

        #region MedianMeasurement
        /// <summary>
        /// Gets or sets the median measurement.
        /// </summary>
        /// <value>
        /// The median measurement.
        /// </value>
        public IThinMedianMeasurement MedianMeasurement
        {
            get { return _medianMeasurement; }
            set { _medianMeasurement = value; }
        }
        #endregion

        #region CurrentVersion
        /// <summary>
        /// Gets the current version used for this object
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }
        #endregion

        #region IsNull
        /// <summary>
        /// Gets a value indicating whether this instance is null.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is null; otherwise, <c>false</c>.
        /// </value>
        public override bool IsNull
        {
            get
            {
                // The value counts as null only when both the histogram and the median measurement
                // are missing or have a zero counter, so an object holding an empty histogram
                // still reports null.
                return (_value?.Counter ?? 0) == 0
                    && (_medianMeasurement?.Counter ?? 0) == 0;
            }
        }
        #endregion

        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="HistogramDataElementValue" /> class.
        /// </summary>
        public HistogramDataElementValue()
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="HistogramDataElementValue" /> class.
        /// </summary>
        /// <param name="value">The value to initialize with</param>
        [SuppressMessage("Microsoft.Usage", "CA2214")]
        public HistogramDataElementValue(Object value)
        {
            // SetValue is virtual and called from the constructor, so a derived override runs
            // before the derived constructor body. Any input that is not a HistogramData leaves
            // the value null.
            SetValue(value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HistogramDataElementValue" /> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public HistogramDataElementValue(HistogramData value)
        {
            _value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HistogramDataElementValue"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public HistogramDataElementValue(IThinMedianMeasurement value)
        {
            _medianMeasurement = value;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copyFrom">Object to copy from</param>
        public HistogramDataElementValue(HistogramDataElementValue copyFrom)
            : base(copyFrom)
        {
            // Only the histogram is deep copied. The median measurement is not carried over, so a
            // clone always starts with a null median measurement.
            if (copyFrom._value != null)
            {
                _value = new HistogramData(copyFrom._value);
            }
        }
        #endregion

        #region public static methods
        /// <summary>
        ///   Gets the version parameters.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>
        ///   The version parameters
        /// </returns>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version,
                                                                                   IDictionary<String, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                                                         RandomizeVersionKey);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>The new object</returns>
        public override Object Clone()
        {
            return new HistogramDataElementValue(this);
        }

        /// <summary>
        /// Write the object state to the specified writer
        /// </summary>
        /// <param name="writer">Writer to write to</param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The median measurement is not written, so it is lost across a binary save and load.
            // Only the base state and the histogram go into the record.
            BinaryFileUtility.WriteObject(writer, _value);
            // The end of record marker must follow the payload because Read consumes it in the
            // same position. Reordering these calls breaks the stream for every later record.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Write this object in Json format
        /// </summary>
        /// <param name="writer">Where to write to.</param>
        public override void Write(out JsonObject writer)
        {
            // The JSON layout is a fixed two-element array: version first, then the histogram.
            // Read validates this same size and order.
            List<JsonObject> array = new List<JsonObject>(JsonSizeV1);
            array.Add(new JsonObject(Version));
            array.Add(JsonObject.ConvertObjectToJsonObject(_value));

            writer = new JsonObject(array);
        }

        /// <summary>
        /// Read the object state from the specified reader
        /// </summary>
        /// <param name="reader">Reader to read from</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // The field is passed by ref so the reader can replace it, including setting it to
            // null when the stream holds a null object.
            BinaryFileUtility.ReadObject(reader, ref _value);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Read in json format
        /// </summary>
        /// <param name="reader">Object to read from.</param>
        public override void Read([NotNull] JsonObject reader)
        {
            // The array length is checked before indexing, so a shorter array fails here rather
            // than with an index error further down.
            reader.ValidateArray(JsonSizeV1);

            IList<JsonObject> array = reader.ArrayObject;
            int index = 0;
            Version = (Byte)array[index++].IntegerObject;

            JsonObject.ConvertJsonObjectToObject(array[index++], ref _value, true);
        }

        /// <summary>
        /// Test this object for equality against other
        /// </summary>
        /// <param name="other">Other object to test against</param>
        /// <returns>True if equals</returns>
        public bool Equals(HistogramDataElementValue other)
        {
            // The median measurement takes no part in equality. Two values with different median
            // measurements but the same histogram compare equal.
            Boolean result = base.Equals(other)
                && ObjectUtility.Equals(_value, other._value);
            return result;
        }

        /// <summary>
        /// Randomize all the fields in this object
        /// </summary>
        /// <param name="parameters">Parameters to help the randomization operation</param>
        public override void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // The value is cleared first so that a randomized null case never keeps an old
            // histogram from an earlier call.
            _value = null;
            Boolean isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isNull)
            {
                _value = RandomizeUtility.RandomizeObject<HistogramData>(parameters);
            }
        }

        /// <summary>
        /// Write object to html table element
        /// </summary>
        /// <param name="format">The monitoring format.</param>
        /// <returns>
        /// The monitor content html
        /// </returns>
        public override String GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter content = new HtmlWriter();
            if (_value != null)
            {
                content.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _value));
            }
            else
            {
                // A non-breaking space keeps the table cell from collapsing when there is no
                // histogram.
                content.Td("&nbsp;");
            }

            return content.ToString();
        }

        /// <summary>
        /// Get the value for this data element
        /// </summary>
        /// <returns>The value</returns>
        public override Object GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Set the value for this data element
        /// </summary>
        /// <param name="value">Value to set it to</param>
        public override void SetValue(object value)
        {
            // A value of any other type, including null, clears the histogram rather than being
            // rejected.
            _value = value as HistogramData;
        }
        #endregion
    }
}
