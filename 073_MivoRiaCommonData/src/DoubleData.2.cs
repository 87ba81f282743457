using System;
using System.Data.Common;
using System.Data;
using Microsoft.Data.SqlClient;
using System.IO;
using System.Xml.Serialization;
using MivoRia.Common.Core;
using System.Globalization;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Provides a data model for data objects used by Data.DataObject.
    /// </summary>
    public class DoubleData : BaseData
    {
        /// <summary>
        /// Provides an empty constructor used to create this object.
        /// </summary>
        public DoubleData() : this(0) { }
        /// <summary>
        /// Provides a constructor utilized by the database manager.
        /// </summary>
        /// <param name="value">Property value to parse.</param>
        public DoubleData(double value) 
            : base(value, value.GetType()) { }
        /// <summary>
        /// Provides access to the nullable value of the contained data.
        /// </summary>
        public override object ValueNullable
        {
            // A stored 0.0 is reported as null. Negative zero also matches, because Equals
            // compares numeric values.
            get
            {
                bool b;
                // NaN.Equals(NaN) is true in .NET, but NaN is not zero, so NaN is returned as a
                // value.
                if (b = _value.Equals(0D))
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
            return new DoubleData((double)_value);
        }
        /// <summary>
        /// Provides a mechanism for the object to discover its size context.
        /// </summary>
        /// <param name="value">Value of the size increment.</param>
        /// <param name="increment">Direction of the size discovery.</param>
        public override void Condense(object value, bool increment)
        {
            // Only a boxed double is applied; a float or an int leaves the total unchanged.
            double incrementor = default;
            bool isValueIncrementor;
            
            if(isValueIncrementor = value is double)
                incrementor = (double)value;

            if (isValueIncrementor)
            {
                // Double arithmetic does not throw; overflow gives infinity.
                if (increment)
                    _value = ((double)_value) + incrementor;
                else
                    _value = ((double)_value) - incrementor;
            }
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be read from a stream.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public override void ReadBinary(BinaryReader reader)
        {
            _value = reader.ReadDouble();
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDB(DbDataReader reader, int index)
        {
            // This throws on DBNull; use ReadDBNullable for columns that allow null.
            _value = reader.GetDouble(index);
        }

        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a nullable DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            // A database null becomes 0, which ValueNullable turns back into null.
            _value = reader.IsDBNull(index) == true ?
                        0D : reader.GetDouble(index);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from text.
        /// </summary>
        /// <param name="text">Text to read from.</param>
        public override void ReadText(string text)
        {
            // Parsing uses the invariant culture, so the decimal point is always '.'; empty text
            // gives 0.
            if (!string.IsNullOrEmpty(text))
                _value = double.Parse(text, CultureInfo.InvariantCulture);
            else
                _value = 0D;
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be written to a stream.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public override void WriteBinary(BinaryWriter writer)
        {
            writer.Write((double)_value);
        }

    }
}
