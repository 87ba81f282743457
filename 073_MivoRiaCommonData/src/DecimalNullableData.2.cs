using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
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
    public class DecimalNullableData : BaseData
    {
        /// <summary>
        /// Provides an empty constructor used to create this object.
        /// </summary>
        public DecimalNullableData() : this(null) { }
        /// <summary>
        /// Provides a constructor utilized by the database manager.
        /// </summary>
        /// <param name="value">Property value to parse.</param>
        public DecimalNullableData(decimal? value) : base(value, typeof(decimal?)) { }
        /// <summary>
        /// Provides logic for cloning this containing object.
        /// </summary>
        /// <returns>A clone of this containing object.</returns>
        public override object Clone()
        {
            // A null value is kept as null in the clone, because the nullable cast of a null box
            // is allowed.
            return new DecimalNullableData((decimal?)_value);
        }
        /// <summary>
        /// Provides a mechanism for the object to discover its size context.
        /// </summary>
        /// <param name="value">Value of the size increment.</param>
        /// <param name="increment">Direction of the size discovery.</param>
        public override void Condense(object value, bool increment)
        {
            decimal incrementor = default;
            bool isValueIncrementor;
            
            // Only a boxed decimal is applied; any other type leaves the value unchanged.
            if(isValueIncrementor = value is decimal)
                incrementor = (decimal)value;

            if (isValueIncrementor)
            {
                // A null value counts as 0.
                if (increment)
                    _value = ((decimal?)_value).GetValueOrDefault() + incrementor;
                else
                    _value = ((decimal?)_value).GetValueOrDefault() - incrementor;
            }
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be read from a stream.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public override void ReadBinary(BinaryReader reader)
        {
            // The binary layout comes from BinaryFileUtility, so reads and writes must both go
            // through it to stay in step.
            _value = BinaryFileUtility.ReadNullableDecimal(reader);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDB(DbDataReader reader, int index)
        {
            // This throws on DBNull; use ReadDBNullable to keep the null.
            _value = reader.GetDecimal(index);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a nullable DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            // Unlike DecimalData, a database null is kept as null rather than turned into zero.
            _value = reader.IsDBNull(index) == true ?
                        null : (decimal?)reader.GetDecimal(index);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from text.
        /// </summary>
        /// <param name="text">Text to read from.</param>
        public override void ReadText(string text)
        {
            // Empty or null text gives null; any other text is parsed with the invariant culture
            // and throws if it is not a number.
            _value = string.IsNullOrEmpty(text) ? null : (decimal?)decimal.Parse(text, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be written to a stream.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public override void WriteBinary(BinaryWriter writer)
        {
            BinaryFileUtility.WriteNullable(writer, (decimal?)_value);
        }
    }
}
