/*
 * Defines the error codes for a configuration parameter exception.
 */
namespace MivoRia.Api.Insight.Core
{
	public enum ConfigParameterExceptionErrorCode
	{
		NotSpecified,
		InvalidRange,
		InvalidType,
		InvalidConditionFlag,
	}
}
