using System.Data.Common;
using System.Globalization;
using MivoRia.Common.Core.IO;
using System.IO;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// This is a data transform class for use with variable of type ulong? (Nullable&lt;ulong&gt;)
    /// </summary>
    public class ULongNullableData : BaseData
    { 
        #region Simple
        /// <summary>
        /// This class with private fields needs constructors to initialize the private members.
        /// Default to be null
        /// </summary>
        public ULongNullableData()
            :this(null)
        {
        }
        /// <summary>
        /// This class with private fields needs constructors to initialize the private members.
        /// </summary>
        /// <param name="value"></param>
        public ULongNullableData(ulong? value)
            : base(value, typeof(ulong?))
        {
        } 
        #endregion
        #region methods
        /// <summary>
        /// Clone this data
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The stored value is cast back to ulong? so the copy keeps an empty value empty
            // rather than turning it into zero.
            return new ULongNullableData((ulong?)_value);
        }
        /// <summary>
        /// If the incoming value is of correct type then 
        /// depending upon the "increment"
        /// the incoming value is added/subtracted from the existing value
        /// else no action is taken
        /// </summary>
        /// <param name="value"></param>
        /// <param name="increment"></param>
        public override void Condense(object value, bool increment)
        {
            // Only a boxed ulong is accepted. Any other type, including a boxed long, int or
            // ulong?, is ignored and the value stays as it was.
            if (value is ulong)
            {
                var incoming = (ulong) value;
                // This ulong arithmetic is not clamped the way the ushort classes are. In an
                // unchecked context, subtracting 5 from 3 wraps around to 18446744073709551614.
                if (increment)
                    _value = ((ulong?) _value ?? 0UL) + incoming;
                else
                    _value = ((ulong?) _value ?? 0UL) - incoming;
            }
        }
        /// <summary>
        /// Read the next data as binary from the "reader"("reader" is based upon an internal resource) 
        /// and write it to the "writer" object.
        /// The data is read and written into a Nullable form of this type.
        /// </summary>
        /// <param name="reader">
        /// This is a shared object that is used to read data 
        /// without concern for the internal resource that is the source of data
        /// </param>
        public override void ReadBinary(BinaryReader reader)
        {
            // This pairs with WriteNullable in WriteBinary, so the stream layout must match the
            // one that method writes.
            _value = reader.ReadNullableULong();
        }
        /// <summary>
        /// This is a pointer to a location in the database.
        /// Read the data and store it based upon it data type.
        /// If the next data in the database is valid, it is given priority over the existing value.
        /// else the existing value of this object is maintained.
        /// </summary>
        /// <param name="reader">
        /// The Ado.NET object that manages the communication between the database and the program.
        /// </param>
        public override void ReadDB(DbDataReader reader, int index)
        {
            // The column is read as a signed 64-bit integer and reinterpreted as ulong. In an
            // unchecked context a stored -1 becomes 18446744073709551615, so values above
            // long.MaxValue round-trip through their negative form. This method does not check for
            // DBNull, so use ReadDBNullable for nullable columns.
            _value = (ulong)reader.GetInt64(index);
        }
        /// <summary>
        /// This is a pointer to a location in the database.
        /// Read the data in a nullable form and store it if it is valid.        /// 
        /// </summary>
        /// <param name="reader">
        /// The Ado.NET object that manages the communication between the database and the program.
        /// </param>
        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            // A database NULL becomes an empty value rather than zero, which keeps "missing"
            // distinct from 0.
            _value = reader.IsDBNull(index) ? (ulong?) null : (ulong)reader.GetInt64(index);
        }
        /// <summary>
        /// Read the next value in the input text that is a valid value type or represents a valid string.
        /// If the data is valid, the private data is updated, else the data remains unchanged.
        /// </summary>
        /// <param name="text"></param>
        public override void ReadText(string text)
        {
            // Both null and "" map to an empty value. Any other text must parse as an
            // invariant-culture ulong, otherwise Parse throws and the value is not changed.
            _value = string.IsNullOrEmpty(text)
                            ?  (ulong?) null
                            :  ulong.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Write the private member to the incoming "writer"(based upon some data source outside the current program).
        /// This is written as nullable data type.
        /// </summary>
        /// <param name="writer">
        /// This is a handle to an unknown file-type/channel of memory/network source that writes binary.
        /// </param>
        public override void WriteBinary(BinaryWriter writer)
        {
            // The value is written in nullable form so that ReadBinary can restore an empty value.
            // The two methods must stay symmetric.
            writer.WriteNullable((ulong?)_value);
        } 
        #endregion methods
    }
}
