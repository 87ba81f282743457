/*
 * Lists value kinds, nullable variants and a string container, then aliases that reuse earlier
 * members' numbers so several type spellings map to one kind.
 */
using System;

namespace MivoRia.Common.Data
{
    public enum DataType
    {
        None = 0,
        /// <summary>
        /// Values count up from None, so Binary is 1; inserting a member shifts every later number.
        /// </summary>
        Binary,
        Bool,
        Byte,
        Char,
        DateTime,
        Decimal,
        Double,
        Float,
        Int,
        Long,
        SByte,
        Short,
        String,
        UInt,
        ULong,
        UShort,
        BoolNullable,
        ByteNullable,
        DateTimeNullable,
        DecimalNullable,
        DoubleNullable,
        FloatNullable,
        IntNullable,
        LongNullable,
        SByteNullable,
        ShortNullable,
        UIntNullable,
        ULongNullable,
        UShortNullable,
        StringContainer,
        // SQL and CLR type names used by the back-end data objects for the types above
        Boolean = Bool,
        DataTypeDateTime = DateTime, Date = DateTime, SmallDateTime = DateTime,
        DataTypeInt32 = Int, Int32 = Int,
        DataTypeInt64 = Long,
        Int16 = Short, SmallInt = Short,
        NVarChar = String, StringVarChar = String, VarChar = String,
        Single = Float,
        TinyInt = Byte,
    }
}
