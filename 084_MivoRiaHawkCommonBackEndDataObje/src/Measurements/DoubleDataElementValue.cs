/*
 * Wraps an optional double as a data element value and converts it to and from a binary record, a
 * two-entry JSON array, an HTML table cell and an untyped object. The binary and JSON forms both
 * carry the version alongside the value. The binary form writes the base class's fields first and
 * ends with an end-of-record marker that Read expects. Randomize produces test values from keyed
 * parameters, choosing either null or a number in a fixed range.
 */
using System;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class DoubleDataElementValue : BaseDataElementValue, IEquatable<DoubleDataElementValue>
    {
        #region Data

        public const byte CurrentVersionValue = 1;

        public const string ClassName = "DoubleDataElementValue";

        public const string RandomizeVersionKey = ClassName + ".Version";

        public const string RandomizeIsNullKey = ClassName + ".IsNull";

        public const string RandomizeValueKey = ClassName + ".Value";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 0, 1000000);

        /// <summary>
        /// Serves both as the list capacity used when writing JSON and as the array size that
        /// Read(JsonObject) checks against: version first, then value.
        /// </summary>
        private const int JsonSizeV1 = 2;

        private double? _value;

        /// <summary>
        /// Exposed to data-contract serialization alongside the binary and JSON forms, reading and
        /// writing _value directly.
        /// </summary>
        [DataMember]
        public double? ValueDouble {get { return this._value; } set{this._value=value;}}
        #endregion Data

        #region Public Properties

        public override byte CurrentVersion
        {
            get {return CurrentVersionValue; }
        }

        /// <summary>
        /// {Get}
        /// </summary>
        public override bool IsNull { get { return (null == Value); } }

        #endregion Public Properties

        #region Constructors

        public DoubleDataElementValue()
        {
        }

        /// <summary>
        /// Goes through SetValue, so only a boxed double sets a value.
        /// </summary>
        public DoubleDataElementValue(object value)
        {
            SetValue(value);
        }

        public DoubleDataElementValue(double value)
        {
            _value = value;
        }

        public DoubleDataElementValue(DoubleDataElementValue copyFrom)
            : base(copyFrom)
        {
            _value = copyFrom._value;
        }

        #endregion Constructors

        #region Static Methods

        public static System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> GetVersionParameters(byte version, System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion Static Methods

        #region Public Methods

        public override object Clone()
        {
            return new DoubleDataElementValue(this);
        }

        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);
            // Writes the base fields, then the nullable value, then the end marker;
            // Read(BinaryReader) consumes the same three in this order.
            BinaryFileUtility.WriteNullable(writer, _value);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }
        public override void Write(out JsonObject writer)
        {
            var data = new System.Collections.Generic.List<JsonObject>(JsonSizeV1);
            byte v = Version;
            // The version is stored as an integer entry and a missing value as a JSON null, so the
            // array always has two entries; for example, version 1 with 2.5 gives [1, 2.5].
            data.Add(new JsonObject((long)v));
            if(_value.HasValue)
            data.Add(new JsonObject(_value.Value));
            else
                data.Add(JsonObject.Null);
            writer=new JsonObject(data);
        }

        

        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadNullable(reader, out this._value);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override void Read(JsonObject reader)
        {
            // Checks the array against JsonSizeV1 before its two entries are indexed.
            reader.ValidateArray(JsonSizeV1);
            var data = reader.ArrayObject;
            int i = 0;
            JsonObject v;
            Version = (byte)data[i++].IntegerObject;
            v = data[i++];
            // Only a non-null entry assigns _value; a null entry leaves the field as it was before
            // this call.
            if(!v.IsNull)
             _value = v.FloatObject;

        }
        public bool Equals(DoubleDataElementValue other)
        {
            // Compares the nullable values through ObjectUtility.Equals after the base fields.
            bool rc = base.Equals(other) && ObjectUtility.Equals(this._value, other._value);
            return (rc);
        }

        public override void Randomize(System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // A random flag picks null; otherwise the value is drawn from the 0 to 1,000,000 range
            // keyed by RandomizeValueKey.
            bool isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
            if (false == isNull)
                _value = RandomizeUtility.RandomDouble(parameters, RandomizeValue);
            else
                _value = null;
        }
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            if (_value.HasValue)
            {
                // Formats with two decimals and invariant grouping, so 1234.5 becomes 1,234.50 in
                // a right-aligned cell. A null value still emits a cell holding a non-breaking
                // space, so the row keeps its columns.
                html.Td(_value.Value.ToString("n2", System.Globalization.CultureInfo.InvariantCulture), @"right");
            }
            else
            {
                html.Td("&nbsp;");
            }
            return (html.ToString());
        }
        #endregion Public Methods

        #region Additional Implementation

        public override object GetValue()
        {
            return this._value;
        }

        public override void SetValue(object value)
        {
            // The as-conversion yields a value only for a boxed double; a boxed int, a string or
            // null all leave _value null. For example, SetValue(5) stores null, while
            // SetValue(5.0) stores 5.
            this._value = value as double?;
        }
        #endregion Additional Implementation
    }
}
