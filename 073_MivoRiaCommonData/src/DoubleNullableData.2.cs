using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using System.Data.Common;
using System;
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
    public class DoubleNullableData : BaseData
    {
        /// <summary>
        /// Provides an empty constructor used to create this object.
        /// </summary>
        public DoubleNullableData() : this(null) { }
        /// <summary>
        /// Provides a constructor utilized by the database manager.
        /// </summary>
        /// <param name="value">Property value to parse.</param>
        public DoubleNullableData(double? value) : base(value, typeof(double?)) { }
        /// <summary>
        /// Provides logic for cloning this containing object.
        /// </summary>
        /// <returns>A clone of this containing object.</returns>
        public override object Clone()
        {
            // A null value stays null in the clone.
            return new DoubleNullableData((double?)_value);
        }
        /// <summary>
        /// Provides a mechanism for the object to discover its size context.
        /// </summary>
        /// <param name="value">Value of the size increment.</param>
        /// <param name="increment">Direction of the size discovery.</param>
        public override void Condense(object value, bool increment)
        {
            double incrementor = default;
            bool isValueIncrementor;

            // Only a boxed double is applied.
            if (isValueIncrementor = value is double)
                incrementor = (double)value;

            if (isValueIncrementor)
            {
                // A null value counts as 0.
                if (increment)
                    _value = ((double?)_value ?? 0) + incrementor;
                else
                    _value = ((double?)_value ?? 0) - incrementor;
            }
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be read from a stream.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public override void ReadBinary(BinaryReader reader)
        {
            // The layout must match the one used by BinaryFileUtility.WriteNullable in
            // WriteBinary.
            _value = BinaryFileUtility.ReadNullableDouble(reader);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetDouble(index);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a nullable DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            // A database null is kept as null, not turned into 0.
            _value = reader.IsDBNull(index) == true ?
                        (double?)null : (double?)reader.GetDouble(index);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from text.
        /// </summary>
        /// <param name="text">Text to read from.</param>
        public override void ReadText(string text)
        {
            // Empty text gives null, and other text is parsed with the invariant culture.
            _value = string.IsNullOrEmpty(text) ? null : (double?)double.Parse(text, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be written to a stream.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public override void WriteBinary(BinaryWriter writer)
        {
            BinaryFileUtility.WriteNullable(writer, (double?)_value);
        }
    }
}
