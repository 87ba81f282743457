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
    public class IntNullableData : BaseData
    {
        /// <summary>
        /// Provides an empty constructor used to create this object.
        /// </summary>
        public IntNullableData() : this(null) { }
        /// <summary>
        /// Provides a constructor utilized by the database manager.
        /// </summary>
        /// <param name="value">Property value to parse.</param>
        public IntNullableData(int? value) : base(value, typeof(int?)) { }
        /// <summary>
        /// Provides logic for cloning this containing object.
        /// </summary>
        /// <returns>A clone of this containing object.</returns>
        public override object Clone()
        {
            // A null value stays null in the clone.
            return new IntNullableData((int?)_value);
        }
        /// <summary>
        /// Provides a mechanism for the object to discover its size context.
        /// </summary>
        /// <param name="value">Value of the size increment.</param>
        /// <param name="increment">Direction of the size discovery.</param>
        public override void Condense(object value, bool increment)
        {
            int incrementor = default;
            bool isValueIncrementor;
            
            // Only a boxed int is applied.
            if(isValueIncrementor = value is int)
                incrementor = (int)value;

            if (isValueIncrementor)
            {
                // This is clamped to the int range via long; a null value counts as 0.
                if (increment)
                    _value = (int)Math.Min((long)Int32.MaxValue, ((int?)_value ?? 0) + (long)incrementor);
                else
                    _value = (int)Math.Max((long)Int32.MinValue, ((int?)_value ?? 0) - (long)incrementor);
            }
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be read from a stream.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public override void ReadBinary(BinaryReader reader)
        {
            // This must stay paired with WriteNullable in WriteBinary.
            _value = BinaryFileUtility.ReadNullableInt(reader);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetInt32(index);
        }

        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a nullable DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            // A database null is kept as null.
            _value = reader.IsDBNull(index) == true ?
                        (int?)null : (int?)reader.GetInt32(index);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from text.
        /// </summary>
        /// <param name="text">Text to read from.</param>
        public override void ReadText(string text)
        {
            // Empty text gives null; out-of-range text throws.
            _value = string.IsNullOrEmpty(text) ? null : (int?)Int32.Parse(text, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be written to a stream.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public override void WriteBinary(BinaryWriter writer)
        {
            BinaryFileUtility.WriteNullable(writer, (int?)_value);
        }
    }
}
