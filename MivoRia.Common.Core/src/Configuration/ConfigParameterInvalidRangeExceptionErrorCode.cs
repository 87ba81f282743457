/*
 * Lists finer codes for an invalid-range configuration parameter; InvalidRange is zero.
 */
namespace MivoRia.Common.Core.Configuration
{
	public enum ConfigParameterInvalidRangeExceptionErrorCode
	{
		InvalidRange,
		LengthTooLong,
		NullOrZeroLengthString
	}
}
