using System;
using System.Data.Common;
using System.IO;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// This object holds a bool value.
    /// </summary>
    public class BoolData : BaseData
    {
        public override Object ValueNullable
        {
            get
            {
                // False is reported as null, so callers of ValueNullable cannot tell a false value
                // from a missing one.
                if (_value.Equals(false)) return null;

                return _value;
            }
        }

        /// <summary>
        /// This default constructor creates a default bool object.
        /// </summary>
        public BoolData()
            : this(false)
        {
        }

        /// <summary>
        /// This constructor sets the bool with param <param name="value"/>.
        /// </summary>
        /// <param name="value"></param>
        public BoolData(Boolean value)
            : base(value, value.GetType())
        {
        }

        /// <summary>
        /// This method clones this bool object.
        /// </summary>
        /// <returns></returns>
        public override Object Clone()
        {
            return new BoolData((Boolean)_value);
        }

        /// <summary>
        /// This method reads the bool value from a binary reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadBinary(BinaryReader reader)
        {
            // Reads one byte per value, matching what WriteBinary writes.
            _value = reader.ReadBoolean();
        }

        /// <summary>
        /// This method reads the bool value from a DB reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="index"></param>
        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetBoolean(index);
        }

        /// <summary>
        /// This method reads the bool value from a DB reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="index"></param>
        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            // A database null reads as false.
            _value = !reader.IsDBNull(index) && reader.GetBoolean(index);
        }

        /// <summary>
        /// This method reads the bool value from a string, and sets it in the value-property.
        /// </summary>
        /// <param name="text"></param>
        public override void ReadText(String text)
        {
            // Only "true" in any case, or "1", gives true. "yes", "0", " true", null and empty all
            // give false.
            _value = !String.IsNullOrEmpty(text) && (text.Equals("true", StringComparison.InvariantCultureIgnoreCase) || text.Equals("1"));
        }

        /// <summary>
        /// This method writes the bool value to a binary reader.
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteBinary(BinaryWriter writer)
        {
            writer.Write((Boolean)_value);
        }

        /// <summary>
        /// This method converts the bool value to a string.
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Boolean.ToString gives "True" or "False". Lowering gives "true" or "false", which
            // ReadText accepts back.
            return _value.ToString().ToLowerInvariant();
        }
    }
}
