using System;
using System.Data.Common;
using System.IO;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// This object holds a nullable bool.
    /// </summary>
    public class BoolNullableData : BaseData
    {
        public BoolNullableData()
            : this(null)
        {
        }

        /// <summary>
        /// This constructor sets the nullable value with param <param name="value"/>.
        /// </summary>
        /// <param name="value"></param>
        public BoolNullableData(Boolean? value)
            : base(value, typeof(Boolean?))
        {
        }

        /// <summary>
        /// This method clones this nullable value.
        /// </summary>
        /// <returns></returns>
        public override Object Clone()
        {
            return new BoolNullableData((Boolean?)_value);
        }

        /// <summary>
        /// This method reads the nullable value from a binary reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadBinary(BinaryReader reader)
        {
            // The layout must match BinaryFileUtility.WriteNullable in WriteBinary, since the two
            // are read and written as a pair.
            _value = BinaryFileUtility.ReadNullableBool(reader);
        }

        /// <summary>
        /// This method reads the nullable value from a DB reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="index"></param>
        public override void ReadDB(DbDataReader reader, int index)
        {
            // There is no database-null check here; use ReadDBNullable when the column can hold
            // null.
            _value = reader.GetBoolean(index);
        }

        /// <summary>
        /// This method reads the nullable value from a DB reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="index"></param>
        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            _value = reader.IsDBNull(index) ? null : (Boolean?)reader.GetBoolean(index);
        }

        /// <summary>
        /// This method reads the nullable value from a string, and sets it in the value-property.
        /// </summary>
        /// <param name="text"></param>
        public override void ReadText(String text)
        {
            // Null or empty text becomes null, not false. Any other text except "true" in any
            // case, or "1", becomes false.
            _value = String.IsNullOrEmpty(text) ? (Boolean?)null
                : text.Equals("true", StringComparison.InvariantCultureIgnoreCase) || text.Equals("1");
        }

        /// <summary>
        /// This method writes the nullable value to a binary reader.
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteBinary(BinaryWriter writer)
        {
            BinaryFileUtility.WriteNullable(writer, (Boolean?)_value);
        }

        /// <summary>
        /// This method converts the nullable value to a string.
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // A null value gives a null string, not an empty one.
            return _value?.ToString()?.ToLowerInvariant();
        }
    }
}
