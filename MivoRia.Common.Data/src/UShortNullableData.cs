using System;
using System.Data.Common;
using System.Globalization;
using MivoRia.Common.Core.IO;
using System.IO;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// This is a data transform class for use with variable of type ushort? (Nullable&lt;ushort&gt;)
    /// </summary>
    public class UShortNullableData : BaseData
    { 
        #region Simple
        /// <summary>
        /// This class with private fields needs constructors to initialize the private members.
        /// Default to be null
        /// </summary>
        public UShortNullableData()
            : this(null)
        {
        }
        /// <summary>
        /// This class with private fields needs constructors to initialize the private members.
        /// </summary>
        /// <param name="value"></param>
        public UShortNullableData(ushort? value)
            : base(value, typeof (ushort?))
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
            // The cast keeps an empty value empty in the copy.
            return new UShortNullableData((ushort?)_value);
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
            // Only a boxed ushort is accepted. Other types, including a boxed int of the same
            // number, leave the value unchanged.
            if (value is ushort)
            {
                var incoming = (ushort) value;
                // The result is computed as int and clamped to 0..65535. For example, 60000 +
                // 10000 gives 65535, and 3 - 7 gives 0.
                if (increment)
                    _value = (ushort)Math.Min(ushort.MaxValue, ((ushort?)_value ?? 0) + incoming);
                else
                    _value = (ushort)Math.Max(ushort.MinValue, ((ushort?)_value ?? 0) - incoming);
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
            // This must read the same nullable layout that WriteNullable produces in WriteBinary.
            _value = reader.ReadNullableUShort();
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
            // The signed 16-bit column is reinterpreted as ushort, so a stored -1 becomes 65535 in
            // an unchecked context. There is no DBNull check here.
            _value = (ushort)reader.GetInt16(index);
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
            // A database NULL becomes an empty value rather than 0, unlike UShortData.
            _value = reader.IsDBNull(index) ? (ushort?) null : (ushort)reader.GetInt16(index);
        }
        /// <summary>
        /// Read the next value in the input text that is a valid value type or represents a valid string.
        /// If the data is valid, the private data is updated, else the data remains unchanged.
        /// </summary>
        /// <param name="text"></param>
        public override void ReadText(string text)
        {
            // Null or "" give an empty value. Other text must parse as an invariant-culture
            // ushort, otherwise Parse throws.
            _value = string.IsNullOrEmpty(text)
                            ? (ushort?) null
                            : ushort.Parse(text, CultureInfo.InvariantCulture);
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
            // The value is written in nullable form so that an empty value survives the round trip
            // through ReadBinary.
            writer.WriteNullable((ushort?)_value);
        } 
        #endregion methods
    }
}
