/*
 * Names letter cases, each optionally with spaces, plus upper and lower hex.
 */
namespace MivoRia.Common.Core.Randomize
{
	public enum RandomizeStringCase
	{
		Any,
		Upper,
		Lower,

		AnyWithSpaces,
		UpperWithSpaces,
		LowerWithSpaces,

		UpperHex,
		LowerHex
	}
}
