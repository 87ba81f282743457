using System;
using System.Data.Common;
using System.IO;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Represents boolean base data class.
    /// </summary>
    /// <remarks>
    /// False reference value or <see langword="false"/> value compares equal.
    /// </remarks>
    public class BoolData : BaseData
    {
        /// <inheritdoc/>
        public override object ValueNullable
        {
            // False is reported as null, so to callers of this property a false value and an
            // absent one look the same.
            get => _value.Equals(false) ? null : _value;
        }

        /// <summary>
        /// Creates a new instance of <see cref="BoolData"/> class.
        /// </summary>
        public BoolData()
            : this(false)
        {
        }
        /// <summary>
        /// Creates a new instance of <see cref="BoolData"/> class.
        /// </summary>
        /// <param name="value">Initial value.</param>
        public BoolData(bool value)
            : base(value, value.GetType())
        {
        }

        /// <inheritdoc />
        public override object Clone() => new BoolData((bool)_value);
        /// <inheritdoc/>
        public override void ReadBinary(BinaryReader reader)
        {
            // Reads one byte, matching the single byte written by WriteBinary.
            _value = reader.ReadBoolean();
        }
        /// <inheritdoc />
        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetBoolean(index);
        }
        /// <inheritdoc />
        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            // A database null reads as false. The short-circuit keeps GetBoolean from being called
            // on a null column.
            _value = !reader.IsDBNull(index) && reader.GetBoolean(index);
        }
        /// <inheritdoc />
        public override void ReadText(string text)
        {
            // Equality check against "true" or "1", case independent.
            _value = !string.IsNullOrEmpty(text) && (text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("1"));
        }
        /// <inheritdoc />
        public override void WriteBinary(BinaryWriter writer)
        {
            // The cast relies on the stored value always being a bool. It writes exactly one byte.
            writer.Write((bool)_value);
        }
        /// <inheritdoc/>
        public override string ToString() => _value.ToString().ToLowerInvariant();
    }
}
