using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// A nullable double cell written to binary, to JSON as [version, value-or-null] and to HTML as
    /// one table cell.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DoubleDataElementValue : BaseDataElementValue, IEquatable<DoubleDataElementValue>
    {
        #region Constants

        /// <summary>
        /// Version (1 byte) + Is Null/Length of Double (2 bytes) + Value (8 bytes) = 11 bytes
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        ///     Since 3.6.2
        /// </summary>
        public const string ClassName = "DoubleDataElementValue";

        /// <summary>
        ///     The randomize version key for the randomize parameter.
        /// </summary>
        public const string RandomizeVersionKey = "DoubleDataElementValue.Version";

        /// <summary>
        ///     The randomize is null key for the randomize parameter.
        /// </summary>
        public const string RandomizeIsNullKey = "DoubleDataElementValue.IsNull";

        /// <summary>
        ///     The randomize value key for the randomize parameter.
        /// </summary>
        public const string RandomizeValueKey = "DoubleDataElementValue.Value";

        /// <summary>
        /// The JSON form is always a two-element array: the version, then the value or a null.
        /// </summary>
        private const int JsonSizeV1 = 2;

        #endregion

        #region Static members

        /// <summary>
        /// Only used by the Randomize process. There is no guarantee that
        /// this returned list includes all RandomizeParameters of the class
        /// or its inherited class.
        /// This will possibly return a list of null, if the class doesn't
        /// require a instantiated IDictionary
        /// </summary>
        /// <returns>
        /// IDictionary with relative RandomizeParameters for this class
        /// </returns>
        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region Private/ protected members

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, 1);

        private static readonly RandomizeParameter RandomizeIsNull =
            new BooleanRandomizeParameter(RandomizeIsNullKey);

        private static readonly RandomizeParameter RandomizeValue =
            new RandomizeParameter(RandomizeValueKey, 0, 1000000);

        private Nullable<double> _value;

        #endregion

        #region Properties

        /// <summary>
        ///     Since 2.0
        /// </summary>
        /// <value>The Value of the class</value>
        [DataMember]
        public Nullable<double> ValueDouble
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        ///     Since 19.3.0
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        ///     Since 19.3.0
        /// </summary>
        public override bool IsNull
        {
            // A cell holding no double counts as null.
            get { return Value == null; }
        }

        #endregion

        #region Methods : Constructors

        public DoubleDataElementValue() { }

        [SuppressMessage("Microsoft.Usage", "CA2214")]
        public DoubleDataElementValue(Object value)
        {
            // SetValue accepts only a boxed double; any other type, including a boxed int or
            // float, leaves the value null.
            SetValue(value);
        }

        public DoubleDataElementValue(Double value)
        {
            _value = value;
        }

        public DoubleDataElementValue(DoubleDataElementValue copyFrom)
            : base(copyFrom)
        {
            _value = copyFrom._value;
        }

        #endregion

        #region Methods : Overrides

        public override object Clone()
        {
            return new DoubleDataElementValue(this);
        }

        #region Class Versions

        #region Version One: 2005-01-09

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // A null flag is written ahead of the value, so a null cell survives a round trip
            // through Read.
            BinaryFileUtility.WriteNullable(writer, _value);

            // The end-of-record marker is written last, and Read expects it right after the value.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Write(out JsonObject writer)
        {
            var entries = new List<JsonObject>(JsonSizeV1);
            var version = Version;
            entries.Add(new JsonObject(version));

            if (_value != null)
            {
                entries.Add(new JsonObject(_value.Value));
            }
            else
            {
                entries.Add(JsonObject.Null);
            }

            writer = new JsonObject(entries);
        }

        #endregion

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Must read the fields in the same order Write wrote them, ending with the
            // end-of-record marker.
            BinaryFileUtility.ReadNullable(reader, out _value);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override void Read(JsonObject reader)
        {
            // The JSON input must be the two-element array written by Write(out JsonObject).
            reader.ValidateArray(JsonSizeV1);

            var readerArray = reader.ArrayObject;
            var index = 0;

            Version = (byte)readerArray[index++].IntegerObject;

            var val = readerArray[index++];
            if (!val.IsNull)
            {
                // A JSON null leaves _value unchanged rather than clearing it, so reading into a
                // reused object keeps its old value.
                _value = val.FloatObject;
            }
        }

        #endregion

        public bool Equals(DoubleDataElementValue other)
        {
            // Two null values compare equal, as do two identical doubles.
            var value = base.Equals(other) &&
                        ObjectUtility.Equals(_value, other._value);

            return value;
        }

        #region IRandomize Members

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            Boolean isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);

            if (!isNull)
            {
                _value = RandomizeUtility.RandomDouble(parameters, RandomizeValue);
            }
            else
            {
                _value = null;
            }
        }

        #endregion

        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();

            if (_value != null)
            {
                // Formatted with the invariant culture, two decimals and group separators, right
                // aligned; for example 1234.5 gives "1,234.50".
                html.Td(_value.Value.ToString("n2", System.Globalization.CultureInfo.InvariantCulture), "right");
            }
            else
            {
                // A null cell still emits a cell with a non-breaking space, which keeps the table
                // columns aligned.
                html.Td("&nbsp;");
            }

            return html.ToString();
        }

        /// <summary>
        /// Gets the general class.
        /// </summary>
        /// <returns>Returns an Object of the imbued class</returns>
        public override object GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Sets the general class.
        /// </summary>
        /// <param name="value">Setting a General Object</param>
        public override void SetValue(object value)
        {
            _value = value as double?;
        }

        #endregion
    }
}
