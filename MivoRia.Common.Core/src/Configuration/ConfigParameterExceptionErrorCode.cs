/*
 * Lists error codes for configuration parameter exceptions; NotSpecified is zero, the default.
 */
namespace MivoRia.Common.Core.Configuration
{
	public enum ConfigParameterExceptionErrorCode
	{
		NotSpecified,
		InvalidRange,
		InvalidType,
		InvalidConditionFlag
	}
}
