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
    /// Contains the HyperLogLogDataElementValue class
    /// </summary>
    [Serializable, DataContract]
    public class HyperLogLogDataElementValue : BaseDataElementValue, IEquatable<HyperLogLogDataElementValue>
    {
        #region constants
        /// <summary>
        /// Gets the current version for this class
        /// </summary>
        public const byte CurrentVersionValue = 0x01;

        /// <summary>
        /// The class name for serialization
        /// </summary>
        public const string ClassName = "HyperLogLogDataElementValue";

        /// <summary>
        /// The version randomization key
        /// </summary>
        public const string RandomizeVersionKey = "HyperLogLogDataElementValue.Version";

        /// <summary>
        /// The is null randomization key
        /// </summary>
        public const string RandomizeIsNullKey = "HyperLogLogDataElementValue.IsNull";

        /// <summary>
        /// The initial size for the ArrayObject
        /// </summary>
        private const Int32 JsonSizeV1 = 2;
        #endregion

        #region JsonKeys
        /// <summary>
        /// The json key for the hyper log log value
        /// </summary>
        private const string JsonKeyHyperLogLogValue = "h";
        #endregion

        #region private members
        /// <summary>
        /// The randomize
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, new Int64[] {CurrentVersionValue});

        /// <summary>
        /// The randomize isnull
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);
        #endregion

        #region public properties
        #region HyperLogLogValue
        /// <summary>
        /// Gets or sets the hyper log log value.
        /// </summary>
        /// <value>
        /// The hyper log log value.
        /// </value>
        public HyperLogLogMeasurement HyperLogLogValue { get; set; }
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
                return HyperLogLogValue == null;
            }
        }
        #endregion
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="HyperLogLogDataElementValue" /> class.
        /// </summary>
        public HyperLogLogDataElementValue()
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="HyperLogLogDataElementValue" /> class.
        /// </summary>
        /// <param name="value">The value to initialize with</param>
        [SuppressMessage("Microsoft.Usage", "CA2214")]
        public HyperLogLogDataElementValue(Object value)
        {
            SetValue(value);
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copyFrom">Object to copy from</param>
        public HyperLogLogDataElementValue(HyperLogLogDataElementValue copyFrom)
            : base(copyFrom)
        {
            // The measurement reference is shared, not copied, so changes made through a clone
            // also show in the original.
            HyperLogLogValue = copyFrom.HyperLogLogValue;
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
            return new HyperLogLogDataElementValue(this);
        }

        /// <summary>
        /// Write the object state to the specified writer
        /// </summary>
        /// <param name="writer">Writer to write to</param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteObject(writer, HyperLogLogValue);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Write this object in Json format
        /// </summary>
        /// <param name="w">Where to write to.</param>
        public override void Write(out JsonObject w)
        {
            var values = new Dictionary<string, JsonObject>();
            Write(values);
            w = new JsonObject(values);
        }

        /// <summary>
        /// Write the object state to the specified writer
        /// </summary>
        /// <param name="w">Writer to write to</param>
        public override void Write(IDictionary<string, JsonObject> w)
        {
            // Keys are written without case conversion. The "h" key must match the one used in the
            // dictionary Read.
            WriteWithKeyCasing(w, false);
            w[JsonKeyHyperLogLogValue] = JsonObject.ConvertObjectToJsonObject(HyperLogLogValue);
        }

        /// <summary>
        /// Read the object state from the specified reader
        /// </summary>
        /// <param name="reader">Reader to read from</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // ReSharper disable AssignNullToNotNullAttribute
            HyperLogLogMeasurement value = HyperLogLogValue;
            // The local copy is needed because a property cannot be passed by ref. The result is
            // then assigned back to the property.
            BinaryFileUtility.ReadObject(reader, ref value, true);
            HyperLogLogValue = value;
            // ReSharper restore AssignNullToNotNullAttribute
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Read in json format
        /// </summary>
        /// <param name="r">Object to read from.</param>
        public override void Read([NotNull] JsonObject r)
        {
            // The value is cleared first, so input that is null or not a dictionary leaves the
            // object null instead of keeping stale data.
            HyperLogLogValue = null;
            if (r?.IsDictionary == true)
            {
                Read(r.DictionaryObject);
            }
        }

        /// <summary>
        /// Read the object state from the specified reader
        /// </summary>
        /// <param name="r">Reader to read from</param>
        public override void Read(IDictionary<string, JsonObject> r)
        {
            ReadWithKeyCasing(r, false);
            JsonObject jo;
            // A missing "h" key leaves the value null, which makes IsNull true.
            if (r.TryGetValue(JsonKeyHyperLogLogValue, out jo))
            {
                HyperLogLogMeasurement value = null;
                JsonObject.ConvertJsonObjectToObject(jo, ref value, true);
                HyperLogLogValue = value;
            }
        }

        /// <summary>
        /// Test this object for equality against other
        /// </summary>
        /// <param name="other">Other object to test against</param>
        /// <returns>True if equals</returns>
        public bool Equals(HyperLogLogDataElementValue other)
        {
            Boolean result = base.Equals(other)
                && ObjectUtility.Equals(HyperLogLogValue, other.HyperLogLogValue);
            return result;
        }

        /// <summary>
        /// Randomize all the fields in this object
        /// </summary>
        /// <param name="parameters">Parameters to help the randomization operation</param>
        public override void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            Boolean isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (!isNull)
            {
                HyperLogLogValue = RandomizeUtility.RandomizeObject<HyperLogLogMeasurement>(parameters);
            }
            else
            {
                HyperLogLogValue = null;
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
            // A null value still produces an empty table cell, so the row keeps the same number of
            // columns.
            return HtmlUtility.Td(HyperLogLogValue != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, HyperLogLogValue): string.Empty);
        }

        /// <summary>
        /// Get the value for this data element
        /// </summary>
        /// <returns>The value</returns>
        public override Object GetValue()
        {
            return HyperLogLogValue;
        }

        /// <summary>
        /// Set the value for this data element
        /// </summary>
        /// <param name="value">Value to set it to</param>
        public override void SetValue(object value)
        {
            // A raw HyperLogLog is wrapped in a new HyperLogLogMeasurement. Any other type,
            // including null, leaves the current value unchanged rather than clearing it.
            HyperLogLogMeasurement val = value as HyperLogLogMeasurement;
            if (val != null)
            {
                HyperLogLogValue = val;
            }
            else
            {
                HyperLogLog v = value as HyperLogLog;
                if (v != null)
                {
                    HyperLogLogValue = new HyperLogLogMeasurement(v);
                }
            }
        }
        #endregion
    }
}
