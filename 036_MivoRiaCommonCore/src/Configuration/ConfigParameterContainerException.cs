/*
 * Declares a serializable exception type whose constructors pass an optional message and inner
 * exception unchanged to Exception.
 */
using System;

namespace MivoRia.Common.Core.Configuration
{
    [Serializable]
    public class ConfigParameterContainerException : Exception
    {
        public ConfigParameterContainerException()
            : base()
        {
        }

        public ConfigParameterContainerException( string msg )
            : base( msg )
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so callers can still reach the original
        /// failure.
        /// </summary>
        public ConfigParameterContainerException( string msg, Exception innerEx )
            : base( msg, innerEx )
        {
        }
    }
}
