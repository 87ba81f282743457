namespace MivoRia.Common.Data
{
	/// <Summary>
	/// The possiable data types that can be contained in a byte payload.
	/// </Summary>
	public enum DataType
	{
		/// <summary>
		/// New members belong at the end, since inserting one shifts the numeric value of every
		/// later member.
		/// </summary>
		None,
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
	}
}
