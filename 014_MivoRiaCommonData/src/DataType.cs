using System;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Member order sets the numeric values, so inserting or reordering members changes any value
    /// already stored or transmitted as a number.
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// None is zero, the default of an unset field.
        /// </summary>
        None = 0,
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
        StringContainer
    }
}
