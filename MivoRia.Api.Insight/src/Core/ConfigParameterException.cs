/*
 * Exception for errors in a single configuration parameter. It carries the parameter's name and a
 * ConfigParameterExceptionErrorCode beside the usual message and inner exception, and serves as
 * the base class for the condition-flag and range exceptions.
 */
namespace MivoRia.Api.Insight.Core
{
	[global::System.Serializable]
	public class ConfigParameterException : global::System.Exception
	{
		public ConfigParameterExceptionErrorCode ErrorCode { get; private set; }
		public string ParameterName { get; private set; }

		public ConfigParameterException() { }
		/// <summary>
		/// The message goes to the base through the message-only constructor, and then the name and
		/// code are stored; constructors that take no name or code leave them at null and the
		/// enum's zero value.
		/// </summary>
		public ConfigParameterException(string parameterName, ConfigParameterExceptionErrorCode code, string msg) : this(msg)
		{
			this.ParameterName = parameterName;
			this.ErrorCode = code;
		}
		public ConfigParameterException(string parameterName, ConfigParameterExceptionErrorCode code, string msg, global::System.Exception innerEx) : this(msg, innerEx)
		{
			this.ParameterName = parameterName;
			this.ErrorCode = code;
		}
		/// <summary>
		/// The serialized state is restored first, and then the given name and code overwrite the
		/// two properties.
		/// </summary>
		protected ConfigParameterException(string parameterName, ConfigParameterExceptionErrorCode code,
			global::System.Runtime.Serialization.SerializationInfo info,
			global::System.Runtime.Serialization.StreamingContext context) : this(info, context)
		{
			this.ParameterName = parameterName;
			this.ErrorCode = code;
		}


		public ConfigParameterException(string msg) : base(msg) { }
		public ConfigParameterException(string msg, global::System.Exception innerEx) : base(msg, innerEx) { }
		protected ConfigParameterException(
			global::System.Runtime.Serialization.SerializationInfo info,
			global::System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}
}
