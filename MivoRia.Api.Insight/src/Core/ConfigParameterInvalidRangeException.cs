/*
 * Parameter exception for out-of-range values. Its base code is always InvalidRange, and it adds a
 * finer range-specific code together with the maximum and optional minimum bounds, typed as T.
 */
namespace MivoRia.Api.Insight.Core
{
	[global::System.Serializable]
	public class ConfigParameterInvalidRangeException<T> : ConfigParameterException where T : struct, global::System.IComparable
	{
		/// <summary>
		/// This property hides the inherited ErrorCode, so code that holds the exception as
		/// ConfigParameterException still reads InvalidRange.
		/// </summary>
		public ConfigParameterInvalidRangeExceptionErrorCode ErrorCode { get; private set; }
		public T MaxLength { get; private set; }
		public T MinLength { get; private set; }

		/// <summary>
		/// Chains to the maximum-only constructor and then adds the minimum.
		/// </summary>
		public ConfigParameterInvalidRangeException(
			string parameterName, ConfigParameterInvalidRangeExceptionErrorCode code,
			T maxLength, T minLength,
			string msg) : this(parameterName, code, maxLength, msg)
		{
			this.MinLength = minLength;
		}

		public ConfigParameterInvalidRangeException(
			string parameterName, ConfigParameterInvalidRangeExceptionErrorCode code,
			T maxLength, string msg) : base(parameterName, ConfigParameterExceptionErrorCode.InvalidRange, msg)
		{
			this.ErrorCode = code;
			this.MaxLength = maxLength;
		}
	}
}
