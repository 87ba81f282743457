/*
 * Exception raised by ConfigParameterContainer when one of its settings is changed after the first
 * GetValues call, or when required parameters have no value and the command line is not in use.
 */
namespace MivoRia.Api.Insight.Core
{
	[global::System.Serializable]
	public class ConfigParameterContainerException : global::System.Exception
	{
		public ConfigParameterContainerException() { }
		public ConfigParameterContainerException(string msg) : base(msg) { }
		public ConfigParameterContainerException(string msg, global::System.Exception innerEx) : base(msg, innerEx) { }
		protected ConfigParameterContainerException(
			global::System.Runtime.Serialization.SerializationInfo info,
			global::System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}
}
