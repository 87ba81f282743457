/*
 * Lists the letter-case and character-set choices for randomized strings.
 */
namespace MivoRia.Api.Insight.Core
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
		LowerHex,
	}
}
