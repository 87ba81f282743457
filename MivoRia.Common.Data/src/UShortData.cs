using System;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Holds a plain ushort in which 0 also stands for "no value". The database, text and nullable
    /// views all treat 0 and missing as the same thing.
    /// </summary>
    public class UShortData : BaseData
    { 
        #region Simple
        public override object ValueNullable
        {
            get
            {
                // Zero is reported as null. This mirrors ReadDBNullable and ReadText, which store
                // 0 for NULL or empty input, so a real 0 cannot be told apart from a missing
                // value.
                if (_value.Equals((ushort) 0))
                    return null;
                return _value;
            }
        }
        /// <summary>
        /// This class with private fields needs constructors to initialize the private members.
        /// </summary>
        public UShortData()
            : this(0)
        { }
        /// <summary>
        /// This class with private fields needs constructors to initialize the private members.
        /// </summary>
        /// <param name="value"></param>
        public UShortData(ushort value)
            : base(value, value.GetType())
        { } 
        #endregion Simple
        #region methods
        /// <summary>
        /// Clone this data
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The value is a ushort, so the copy is independent of this instance.
            return new UShortData((ushort) _value);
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
            // Only a boxed ushort is accepted. An int holding the same number is ignored.
            if (value is ushort)
            {
                var incoming = (ushort) value;
                // The sum and difference are computed as int and then clamped to the ushort range
                // before the cast back. For example, 65000 + 1000 gives 65535, and 5 - 10 gives 0
                // instead of wrapping.
                if (increment)
                    _value = (ushort)Math.Min(ushort.MaxValue, (ushort)_value + incoming);
                else
                    _value = (ushort)Math.Max(ushort.MinValue, (ushort)_value - incoming);
            }
        }
        /// <summary>
        /// Read the next data as binary from the "reader"("reader" is based upon an internal resource) 
        /// and write it to the "writer" object.
        /// The data is read and written into a non-nullable simple type.
        /// </summary>
        /// <param name="reader">
        /// This is a shared object that is used to read data 
        /// without concern for the internal resource that is the source of data
        /// </param>
        public override void ReadBinary(BinaryReader reader)
        {
            // This reads exactly two bytes, matching the plain Write in WriteBinary. No null
            // marker is stored.
            _value = reader.ReadUInt16();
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
            // The column is read as a signed 16-bit integer and reinterpreted as ushort. In an
            // unchecked context a stored -1 becomes 65535.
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
            // A database NULL is stored as 0, which ValueNullable reports back as null.
            _value = reader.IsDBNull(index) ? (ushort)0 : (ushort)reader.GetInt16(index);
        }
        /// <summary>
        /// Read the next value in the input text that is a valid value type or represents a valid string.
        /// If the data is valid, the private data is updated, else the data remains unchanged.
        /// </summary>
        /// <param name="text"></param>
        public override void ReadText(string text)
        {
            // Null or "" become 0. Any other text must parse as an invariant-culture ushort,
            // otherwise Parse throws and the value is kept.
            _value = string.IsNullOrEmpty(text)
                         ? (ushort)0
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
            // The value is written as two bytes with no null flag, because 0 already stands for
            // empty in this class.
            writer.Write((ushort)_value);
        } 
        #endregion methods
    }
}
