using MivoRia.Common.Core;
using System;
using System.Data.Common;
using System.IO;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Xml.Serialization;
using System.Globalization;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Provides a data model for data objects used by Data.DataObject.
    /// </summary>
    public class DecimalData : BaseData
    {
        /// <summary>
        /// Provides an empty constructor used to create this object.
        /// </summary>
        public DecimalData() : this(0) { }
        /// <summary>
        /// Provides a constructor utilized by the database manager.
        /// </summary>
        /// <param name="value">Property value to parse.</param>
        public DecimalData(decimal value) : base(value, value.GetType()) { }
        /// <summary>
        /// Provides access to the nullable value of the contained data.
        /// </summary>
        public override object ValueNullable
        {
            // Zero and null are treated as the same here, so a stored 0 reads back as null through
            // this property.
            get
            {
                bool b;
                if (b = _value.Equals(Decimal.Zero))
                    return null;
                return _value;
            }
        }
        /// <summary>
        /// Provides logic for cloning this containing object.
        /// </summary>
        /// <returns>A clone of this containing object.</returns>
        public override object Clone()
        {
            // The unboxing cast throws if _value holds anything other than a boxed decimal.
            return new DecimalData((decimal)_value);
        }
        /// <summary>
        /// Provides a mechanism for the object to discover its size context.
        /// </summary>
        /// <param name="value">Value of the size increment.</param>
        /// <param name="increment">Direction of the size discovery.</param>
        public override void Condense(object value, bool increment)
        {
            // Only a boxed decimal is applied; any other type, including an int or a double,
            // leaves the total unchanged.
            decimal incrementor = default;
            bool isValueIncrementor;
            
            if(isValueIncrementor = value is decimal)
                incrementor = (decimal)value;

            if (isValueIncrementor)
            {
                // Decimal arithmetic throws OverflowException past decimal.MaxValue or
                // decimal.MinValue instead of clamping.
                if (increment)
                    _value = ((decimal)_value) + incrementor;
                else
                    _value = ((decimal)_value) - incrementor;
            }
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be read from a stream.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public override void ReadBinary(BinaryReader reader)
        {
            _value = reader.ReadDecimal();
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDB(DbDataReader reader, int index)
        {
            // GetDecimal throws on a DBNull column, so ReadDBNullable must be used for columns
            // that allow null.
            _value = reader.GetDecimal(index);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a nullable DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            // A database null becomes zero, which ValueNullable then reports as null again.
            _value = reader.IsDBNull(index) == true ?
                        Decimal.Zero : reader.GetDecimal(index);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from text.
        /// </summary>
        /// <param name="text">Text to read from.</param>
        public override void ReadText(string text)
        {
            // Parsing uses the invariant culture, so "1.5" parses the same on every machine; an
            // empty or null string gives zero, and text that is not a number throws.
            if (!string.IsNullOrEmpty(text))
                _value = decimal.Parse(text, CultureInfo.InvariantCulture);
            else
                _value = Decimal.Zero;
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be written to a stream.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public override void WriteBinary(BinaryWriter writer)
        {
            writer.Write((decimal)_value);
        }
    }
}
