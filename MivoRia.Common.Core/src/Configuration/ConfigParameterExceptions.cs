using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Core.Configuration
{
    /// <summary>Exception that is thrown when an invalid range specified for the config parameter.
    /// <para>Revision 1</para></summary> 
    /// <typeparam name="T">Corresponding type of the config parameter. Supported values are
    /// <list type="bullet">
    /// <item><description><see langword="bool"/></description></item>
    /// <item><description><see langword="short"/></description></item>
    /// <item><description><see langword="long"/></description></item>
    /// <item><description><see langword="DateTime"/></description></item>
    /// </list>
    /// </typeparam>
    [Serializable]
    public class ConfigParameterInvalidRangeException<T> : ConfigParameterException where T : struct, IComparable
    {
        #region Properties
        /// <summary>Gets the error code for a value that is out of the valid range</summary>
        public ConfigParameterInvalidRangeExceptionErrorCode ErrorCode { get; private set; }
        /// <summary>Gets the value that represents max range limit of a value in the exception occured</summary>
        public T MaxLength { get; private set; }
        /// <summary>Gets the value that represents min range limit of a value in the exception occured</summary>
        public T MinLength { get; private set; }
        #endregion

        #region Constructor
        /// <summary>Initializes the exception by associating the exception with a config parameter
        /// whose value is set out of the valid range</summary>
        /// <param name="parameterName">The name of the parameter</param>
        /// <param name="code">The reason the exception occured</param>
        /// <param name="maxLength">The maximum range of the value</param>
        /// <param name="minLength">The minimum range of the value</param>
        /// <param name="msg">The message describing the exception</param>
        public ConfigParameterInvalidRangeException(string parameterName, ConfigParameterInvalidRangeExceptionErrorCode code, T maxLength, T minLength, string msg)
            : this(parameterName, code, maxLength, msg)
        {
            // The chained constructor runs first and sets ErrorCode and MaxLength; MinLength is
            // assigned only here. When the four-argument constructor is used, MinLength stays
            // default(T): 0 for short and long, false for bool, DateTime.MinValue for DateTime.
            MinLength = minLength;
        }

        /// <summary>Initializes the exception by associating the exception with a config parameter
        /// whose value is set out of the valid range</summary>
        /// <param name="parameterName">The name of the parameter</param>
        /// <param name="code">The reason the exception occured</param>
        /// <param name="maxLength">The maximum range of the value</param>
        /// <param name="msg">The message describing the exception</param>
        public ConfigParameterInvalidRangeException(string parameterName, ConfigParameterInvalidRangeExceptionErrorCode code, T maxLength, string msg)
            : base(parameterName, ConfigParameterExceptionErrorCode.InvalidRange, msg)
        {
            // This ErrorCode hides the base ErrorCode, which the base constructor always sets to
            // InvalidRange. Read through a ConfigParameterException reference the code is the
            // general InvalidRange category; read through this type it is the detailed range code
            // passed in.
            ErrorCode = code;
            // MaxLength and MinLength have private setters, so only these constructors assign
            // them. Note that the maximum comes before the minimum in both signatures.
            MaxLength = maxLength;
        }
        #endregion
    }

    /// <summary>Exception that is thrown when an invalid condition flag is specified for the
    /// config parameter
    /// <para>Revision 1</para></summary>
    [Serializable]
    public class ConfigParameterInvalidConditionFlagException : ConfigParameterException
    {
        #region Properties
        /// <summary>Gets the extra condition flag that was specified</summary>
        public ConfigParameter.ExtraConditions ExtraConditionFlag { get; private set; }
        #endregion

        #region Constructor
        /// <summary>Initializes the exception by associating the exception with a config parameter
        /// whose condition flag is set revealing an extra condition</summary>
        /// <param name="parameterName">The name of the parameter</param>
        /// <param name="extraConditionFlag">The extra condition flag that was specified</param>
        /// <param name="msg">The message describing the exception</param>
        public ConfigParameterInvalidConditionFlagException(string parameterName, ConfigParameter.ExtraConditions extraConditionFlag, string msg)
            : base(parameterName, ConfigParameterExceptionErrorCode.InvalidConditionFlag, msg)
        {
            // The base error code is always InvalidConditionFlag here; the specific flag that
            // caused it is kept separately so handlers can tell which condition was given.
            ExtraConditionFlag = extraConditionFlag;
        }
        #endregion
    }

    /// <summary>Represents errors that occure in <see cref="ConfigParameter"/> class.
    /// <para>Revision 1</para></summary>
    [Serializable]
    public class ConfigParameterException : Exception
    {
        #region Properties
        /// <summary>Gets the error code for the exception</summary>
        public ConfigParameterExceptionErrorCode ErrorCode { get; private set; }

        /// <summary>Gets the name of the parameter that set this exception</summary>
        public string ParameterName { get; private set; }
        #endregion

        #region Constructors
        /// <summary>Initializes the exception
        /// <para>Revision 2</para></summary>
        public ConfigParameterException()
        { }

        /// <summary>Initializes the exception by associating the custom message
        /// <para>Revision 3</para></summary>
        /// <param name="parameterName">The name of the parameter</param>
        /// <param name="code">The <see cref="ConfigParameterExceptionErrorCode"/> value</param>
        /// <param name="msg">The message containing the reason the exception thrown in detail</param>
        public ConfigParameterException(string parameterName, ConfigParameterExceptionErrorCode code, string msg)
            : this(msg)
        {
            // this(msg) runs first and sets Message; the name and code are assigned afterwards.
            // Both setters are private, so only constructors set them. The parameterless
            // constructor leaves ParameterName null and ErrorCode at the enum's default value.
            ParameterName = parameterName;
            ErrorCode = code;
        }

        /// <summary>Initializes the exception by associating the custom message with
        /// another exception that has been thrown
        /// <para>Revision 4</para></summary>
        /// <param name="parameterName">The name of the parameter</param>
        /// <param name="code">The <see cref="ConfigParameterExceptionErrorCode"/> value</param>
        /// <param name="msg">The message containing the reason the exception thrown in detail</param>
        /// <param name="innerEx">The root exception that reveals the actual reason this exception thrown</param>
        public ConfigParameterException(string parameterName, ConfigParameterExceptionErrorCode code, string msg, Exception innerEx)
            : this(msg, innerEx)
        {
            // The inner exception is passed to the base through this(msg, innerEx), so
            // InnerException carries the root cause while ParameterName and ErrorCode describe the
            // parameter.
            ParameterName = parameterName;
            ErrorCode = code;
        }

        /// <summary>Deserializes the object containing the exception
        /// <para>Revision 4</para></summary>
        /// <param name="parameterName">The name of the parameter</param>
        /// <param name="code">The <see cref="ConfigParameterExceptionErrorCode"/> value</param>
        /// <param name="info">Deserialized object information</param>
        /// <param name="context">Serialization context</param>
        protected ConfigParameterException(string parameterName, ConfigParameterExceptionErrorCode code, SerializationInfo info, StreamingContext context)
            : this(info, context)
        {
            // ParameterName and ErrorCode are taken from the arguments, not read from info, so a
            // deserialized instance holds whatever the caller supplies here.
            ParameterName = parameterName;
            ErrorCode = code;
        }

        /// <summary>Initializes the exception by associating the custom message
        /// <para>Revision 3</para></summary>
        /// <param name="msg">The message containing the reason the exception thrown in detail</param>
        public ConfigParameterException(string msg)
            : base(msg)
        { }

        /// <summary>Initializes the exception by associating the custom message with
        /// another exception that has been thrown
        /// <para>Revision 4</para></summary>
        /// <param name="msg">The message containing the reason the exception thrown in detail</param>
        /// <param name="innerEx">The root exception that reveals the actual reason this exception thrown</param>
        public ConfigParameterException(string msg, Exception innerEx)
            : base(msg, innerEx)
        { }

        /// <summary>Deserializes the object containing the exception
        /// <para>Revision 4</para></summary>
        /// <param name="info">Deserialized object information</param>
        /// <param name="context">Serialization context</param>
        protected ConfigParameterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion
    }
}
