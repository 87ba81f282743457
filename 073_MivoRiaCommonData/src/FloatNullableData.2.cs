using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using System;
using System.Data;
using System.Xml.Serialization;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using System.IO;
using System.Globalization;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Provides a data model for data objects used by Data.DataObject.
    /// </summary>
    public class FloatNullableData : BaseData
    {
        /// <summary>
        /// Provides an empty constructor used to create this object.
        /// </summary>
        public FloatNullableData() : this(null) { }
        /// <summary>
        /// Provides a constructor utilized by the database manager.
        /// </summary>
        /// <param name="value">Property value to parse.</param>
        public FloatNullableData(float? value) : base(value, typeof(float?)) { }
        /// <summary>
        /// Provides access to the nullable value of the contained data.
        /// </summary>
        public override object ValueNullable
        {
            // Both null and 0 are reported as null, so they cannot be told apart through this
            // property.
            get
            {
                bool b;
                // The null check must come first, because calling Equals on a null _value would
                // throw.
                if (b = (_value == null || _value.Equals(0F)))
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
            // A null value stays null in the clone.
            return new FloatNullableData((float?)_value);
        }
        /// <summary>
        /// Provides a mechanism for the object to discover its size context.
        /// </summary>
        /// <param name="value">Value of the size increment.</param>
        /// <param name="increment">Direction of the size discovery.</param>
        public override void Condense(object value, bool increment)
        {
            float incrementor = default;
            bool isValueIncrementor;
            
            // Only a boxed float is applied.
            if(isValueIncrementor = value is float)
                incrementor = (float)value;

            if (isValueIncrementor)
            {
                // This is clamped to the float range as in FloatData; a null value counts as 0.
                if (increment)
                    _value = (float)Math.Min((double)Single.MaxValue, ((float?)_value ?? 0) + (double)incrementor);
                else
                    _value = (float)Math.Max((double)Single.MinValue, ((float?)_value ?? 0) - (double)incrementor);
            }
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be read from a stream.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public override void ReadBinary(BinaryReader reader)
        {
            // This must stay paired with WriteNullable in WriteBinary.
            _value = BinaryFileUtility.ReadNullableFloat(reader);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDB(DbDataReader reader, int index)
        {
           _value = reader.GetFloat(index);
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
                       (float?)null : (float?)reader.GetFloat(index);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from text.
        /// </summary>
        /// <param name="text">Text to read from.</param>
        public override void ReadText(string text)
        {
            // Empty text gives null, and other text is parsed with the invariant culture.
            _value = string.IsNullOrEmpty(text) ? null : (float?)float.Parse(text, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be written to a stream.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public override void WriteBinary(BinaryWriter writer)
        {
            BinaryFileUtility.WriteNullable(writer, (float?)_value);
        }
    }
}
