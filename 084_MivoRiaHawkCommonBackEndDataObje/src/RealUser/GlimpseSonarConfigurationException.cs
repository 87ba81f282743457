/*
 * Defines an exception that adds no data of its own beyond a message and an optional wrapped
 * cause.
 */
using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public class GlimpseSonarConfigurationException : Exception
    {
        public GlimpseSonarConfigurationException(string message) : base(message)
        {
        }
        /// <summary>
        /// The cause stays reachable through InnerException, which keeps its stack trace.
        /// </summary>
        public GlimpseSonarConfigurationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
