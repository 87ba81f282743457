/*
 * Error categories; NotSpecified is zero, so it is also the default value.
 */
namespace MivoRia.Common.Core.Configuration
{
    public enum ConfigParameterExceptionErrorCode
    {
        NotSpecified,
        InvalidRange,
        InvalidType,
        InvalidConditionFlag
    };
}
