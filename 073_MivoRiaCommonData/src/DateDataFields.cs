/*
 * Wraps date-time values in two BaseData types that read and write them as binary, database
 * columns and text. DateTimeData always stores a DateTime and uses DateTime.MinValue to mean
 * empty: NULL database values and empty text both become MinValue. DateTimeNullableData stores a
 * real null for the same cases. Both types parse text through DateTimeUtility as UTC and use
 * BinaryFileUtility for the binary form.
 */
using System;
using System.Data.Common;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Data
{
    public class DateTimeData : BaseData
    {
        #region Properties
        /// <summary>
        /// Reports MinValue as null and returns any other value unchanged, so callers see the empty
        /// marker as a missing value.
        /// </summary>
        public override object ValueNullable => !((DateTime)_value).Equals(DateTime.MinValue) ? _value : null;
        #endregion

        #region Constructors
        public DateTimeData() : this(DateTime.MinValue)
        {
        }

        public DateTimeData(DateTime value) : base(value, value.GetType())
        {
        }
        #endregion

        #region Public Methods
        public override object Clone()
        {
            DateTimeData item = new DateTimeData();
            // Copies only the tick count and always labels the copy as Utc, so a Local or
            // Unspecified source keeps its ticks but not its Kind.
            item.Value = new DateTime(((DateTime)_value).Ticks, DateTimeKind.Utc);
            return item;
        }

        public override void ReadBinary(BinaryReader reader)
        {
            // Starts from MinValue because the value is passed by ref and has to be assigned
            // before the call.
            DateTime v = DateTime.MinValue;
            BinaryFileUtility.ReadDateTime(reader, ref v);
            _value = v;
        }

        /// <summary>
        /// Reads the column without a null check; ReadDBNullable covers NULL columns by storing
        /// MinValue.
        /// </summary>
        public override void ReadDB(DbDataReader reader, int index) => _value = reader.GetDateTime(index);
        public override void ReadDBNullable(DbDataReader reader, int index) => _value = !reader.IsDBNull(index) ?  reader.GetDateTime(index) :  DateTime.MinValue;
        /// <summary>
        /// Null or empty text stores MinValue; any other text is parsed as a UTC date-time.
        /// </summary>
        public override void ReadText(string text) => _value =  !string.IsNullOrEmpty(text) ? DateTimeUtility.ConvertStringToDateTimeUtc(text, false) :  DateTime.MinValue;
        public override string ToString() => DateTimeUtility.GetString((DateTime)_value);

        public override void WriteBinary(BinaryWriter writer)
        {
            BinaryFileUtility.WriteDateTime(writer, (DateTime)_value);
        }
        #endregion
    }

    public class DateTimeNullableData : BaseData
    {
        #region Constructors
        public DateTimeNullableData() : this(null)
        {
        }

        public DateTimeNullableData(DateTime? value) : base(value, typeof(DateTime?))
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Passes the boxed value back as DateTime?, so a null value clones to null.
        /// </summary>
        public override object Clone() => new DateTimeNullableData((DateTime?)_value);

        public override void ReadBinary(BinaryReader reader)
        {
            // Reads the nullable binary form, which pairs with WriteNullable in WriteBinary.
            _value = BinaryFileUtility.ReadNullableDateTime(reader);
        }

        public override void ReadDB(DbDataReader reader, int index) => _value =  reader.GetDateTime(index);
        public override void ReadDBNullable(DbDataReader reader, int index) => _value = reader.IsDBNull(index) ? (DateTime?) null : reader.GetDateTime(index);
        public override void ReadText(string text) => _value = string.IsNullOrEmpty(text) ? (DateTime?) null : DateTimeUtility.ConvertStringToDateTimeUtc(text, false);
        /// <summary>
        /// Returns null rather than an empty string when no value is set.
        /// </summary>
        public override string ToString() => _value != null ? DateTimeUtility.GetString((DateTime)_value) : null;

        public override void WriteBinary(BinaryWriter writer)
        {
            BinaryFileUtility.WriteNullable(writer, (DateTime?)_value);
        }
        #endregion
    }
}
