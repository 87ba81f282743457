namespace MivoRia.Common.Core.Randomize
{
	/// <summary>
	/// The 'NumericStringRandomizeParameter' class is used to randomize a string containing whole numbers only.
	/// </summary>
	public class NumericStringRandomizeParameter : RandomizeParameter
	{
		/// <summary>
		/// Both ends of the length range equal the fixed length, so every generated string has
		/// exactly that many digits.
		/// </summary>
		public NumericStringRandomizeParameter(string name, int fixedStringLength)
			: this(name, fixedStringLength, fixedStringLength)
		{
		}

		/// <summary>
		/// Characters are drawn only from '0' through '9'; the length range bounds are passed
		/// unchanged to the base.
		/// </summary>
		public NumericStringRandomizeParameter(string name, int stringLengthRangeStart, int stringLengthRangeEnd)
			: base(name, '0', '9', stringLengthRangeStart, stringLengthRangeEnd)
		{
		}
	}
}
