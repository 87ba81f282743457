/*
 * Defines the error codes for an invalid-range configuration parameter failure.
 */
namespace MivoRia.Api.Insight.Core
{
	public enum ConfigParameterInvalidRangeExceptionErrorCode
	{
		InvalidRange,
		LengthTooLong,
		NullOrZeroLengthString,
	}
}
