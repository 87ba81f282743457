using System;
using System.Data.Common;
using System.Data;
using System.IO;
using System.Globalization;

using Microsoft.Data.SqlClient;
using System.Xml.Serialization;
using MivoRia.Common.Core;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Provides a data model for data objects used by Data.DataObject.
    /// </summary>
    public class IntData : BaseData
    {
        /// <summary>
        /// Provides an empty constructor used to create this object.
        /// </summary>
        public IntData() : this(0) { }
        /// <summary>
        /// Provides a constructor utilized by the database manager.
        /// </summary>
        /// <param name="value">Property value to parse.</param>
        public IntData(int value) : base(value, value.GetType()) { }
        /// <summary>
        /// Provides access to the nullable value of the contained data.
        /// </summary>
        public override object ValueNullable
        {
            // A stored 0 is reported as null.
            get
            {
                bool b;
                if (b = _value.Equals(0))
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
            return new IntData((int)_value);
        }
        /// <summary>
        /// Provides a mechanism for the object to discover its size context.
        /// </summary>
        /// <param name="value">Value of the size increment.</param>
        /// <param name="increment">Direction of the size discovery.</param>
        public override void Condense(object value, bool increment)
        {
            // Only a boxed int is applied; a long or a short leaves the value unchanged.
            int incrementor = default;
            bool isValueIncrementor;
            
            if(isValueIncrementor = value is int)
                incrementor = (int)value;

            if (isValueIncrementor)
            {
                // The sum is widened to long and clamped, e.g. int.MaxValue + 1 stays at
                // int.MaxValue instead of wrapping to a negative number.
                if (increment)
                    _value = (int)Math.Min((long)Int32.MaxValue, ((int)_value) + (long)incrementor);
                else
                    _value = (int)Math.Max((long)Int32.MinValue, ((int)_value) - (long)incrementor);
            }
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be read from a stream.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public override void ReadBinary(BinaryReader reader)
        {
            // Four bytes are read in little-endian order, matching WriteBinary.
            _value = reader.ReadInt32();
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDB(DbDataReader reader, int index)
        {
            // GetInt32 throws on DBNull; use ReadDBNullable for columns that allow null.
            _value = reader.GetInt32(index);
        }

        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a nullable DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            // A database null becomes 0, which ValueNullable reports as null.
            _value = reader.IsDBNull(index) == true ?
                        0 : reader.GetInt32(index);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from text.
        /// </summary>
        /// <param name="text">Text to read from.</param>
        public override void ReadText(string text)
        {
            // Parsing uses the invariant culture; empty text gives 0, and text out of the int
            // range throws OverflowException.
            if (!string.IsNullOrEmpty(text))
                _value = Int32.Parse(text, CultureInfo.InvariantCulture);
            else
                _value = 0;
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be written to a stream.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public override void WriteBinary(BinaryWriter writer)
        {
            writer.Write((int)_value);
        }
    }
}
