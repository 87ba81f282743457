/*
 * Exception type whose message carries a short error code for a rejected or malformed
 * configuration request, optionally wrapping the underlying failure.
 */
using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public class GlimpseSonarConfigurationException : Exception
    {
        public GlimpseSonarConfigurationException(string message) : base(message)
        {
        }
        public GlimpseSonarConfigurationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
