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
    public class FloatData : BaseData
    {
        /// <summary>
        /// Provides an empty constructor used to create this object.
        /// </summary>
        public FloatData() : this(0) { }
        /// <summary>
        /// Provides a constructor utilized by the database manager.
        /// </summary>
        /// <param name="value">Property value to parse.</param>
        public FloatData(float value) : base(value, value.GetType()) { }
        /// <summary>
        /// Provides access to the nullable value of the contained data.
        /// </summary>
        public override object ValueNullable
        {
            // A stored 0 is reported as null.
            get
            {
                bool b;
                if (b = _value.Equals(0F))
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
            return new FloatData((float)_value);
        }
        /// <summary>
        /// Provides a mechanism for the object to discover its size context.
        /// </summary>
        /// <param name="value">Value of the size increment.</param>
        /// <param name="increment">Direction of the size discovery.</param>
        public override void Condense(object value, bool increment)
        {
            // Only a boxed float is applied; a double leaves the value unchanged.
            float incrementor = default;
            bool isValueIncrementor;
            
            if(isValueIncrementor = value is float)
                incrementor = (float)value;

            if (isValueIncrementor)
            {
                // The sum is taken in double and clamped to the float range, e.g. MaxValue plus
                // MaxValue stays at MaxValue instead of becoming infinity.
                if (increment)
                    _value = (float)Math.Min((double)Single.MaxValue, ((float)_value) + (double)incrementor);
                else
                    _value = (float)Math.Max((double)Single.MinValue, ((float)_value) - (double)incrementor);
            }
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be read from a stream.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        public override void ReadBinary(BinaryReader reader)
        {
            // Four bytes are read, matching WriteBinary.
            _value = reader.ReadSingle();
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from a DbDataReader.
        /// </summary>
        /// <param name="reader">DbDataReader to read from.</param>
        /// <param name="index">Index of the value to read.</param>
        public override void ReadDB(DbDataReader reader, int index)
        {
           // GetFloat throws on DBNull, and some providers reject a column whose type does not
           // match.
           _value = reader.GetFloat(index);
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
                        0F : reader.GetFloat(index);
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be initially instantiated from text.
        /// </summary>
        /// <param name="text">Text to read from.</param>
        public override void ReadText(string text)
        {
            // Parsing uses the invariant culture; empty text gives 0.
            if (!string.IsNullOrEmpty(text))
                _value = float.Parse(text, CultureInfo.InvariantCulture);
            else
                _value = 0F;
        }
        /// <summary>
        /// Provides a mechanism for the contained data to be written to a stream.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public override void WriteBinary(BinaryWriter writer)
        {
            writer.Write((float)_value);
        }
    }
}
