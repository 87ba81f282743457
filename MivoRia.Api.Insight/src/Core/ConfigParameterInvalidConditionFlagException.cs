/*
 * Parameter exception whose error code is always InvalidConditionFlag, and which records the
 * ConfigParameter.ExtraConditions flag that was found invalid.
 */
namespace MivoRia.Api.Insight.Core
{
	[global::System.Serializable]
	public class ConfigParameterInvalidConditionFlagException : ConfigParameterException
	{
		public ConfigParameter.ExtraConditions ExtraConditionFlag { get; private set; }

		public ConfigParameterInvalidConditionFlagException(string parameterName, ConfigParameter.ExtraConditions extraConditionFlag, string msg)
			: base(parameterName, ConfigParameterExceptionErrorCode.InvalidConditionFlag, msg)
		{
			this.ExtraConditionFlag = extraConditionFlag;
		}
	}
}
