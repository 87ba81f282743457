/*
 * Exception for a configuration parameter problem that carries the parameter's name and an error
 * code besides the message; the two richer constructors chain to the message constructors, then
 * set both properties.
 */
using System;

namespace MivoRia.Common.Core.Configuration {
    [Serializable]
    public class ConfigParameterException : Exception {

        /// <summary>
        /// Set only by constructors; the parameterless and message-only constructors leave this at
        /// the enum's zero value and ParameterName null.
        /// </summary>
        public ConfigParameterExceptionErrorCode ErrorCode { get; private set; }
        public string ParameterName { get; private set; }

        public ConfigParameterException() { }

        public ConfigParameterException(string parameterName, ConfigParameterExceptionErrorCode code, string msg) : this(msg) { ParameterName = parameterName; ErrorCode = code; }
        public ConfigParameterException(string parameterName, ConfigParameterExceptionErrorCode code, string msg, Exception innerEx) : this(msg, innerEx) { ParameterName = parameterName; ErrorCode = code; }

        public ConfigParameterException(string msg) : base(msg) { }

        public ConfigParameterException(string msg, Exception innerEx) : base(msg, innerEx) { }

    }
}
