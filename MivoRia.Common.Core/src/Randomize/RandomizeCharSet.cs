/*
 * Names character sets: alphabetic in any, upper or lower case, optionally with spaces, hex,
 * alphanumeric and numeric.
 */
namespace MivoRia.Common.Core.Randomize
{
	public enum RandomizeCharSet
	{
		AnyAlphabetic,
		UpperAlphabetic,
		LowerAlphabetic,
		
		AnyAlphabeticWithSpaces,
		UpperAlphabeticWithSpaces,
		LowerAlphabeticWithSpaces,

		UpperHex,
		LowerHex,
		
		AnyAlphaNumeric,
		UpperAlphaNumeric,
		LowerAlphaNumeric,

		Numeric
	}
}
