namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using System;

    using MivoRia.Agent.Foundation.Logging.Interfaces;

    /// <summary>
    /// Utility to contain different endpoint-url conversion methods.
    /// </summary>
    public interface IEndPointMappingProvider
    {
        /// <summary>
        /// Converts relative URL to mivoria url format.
        /// </summary>
        /// <param name="originalUrl">Raw url received in Message Microservice request.</param>
        /// <param name="requestDisplayUrlStr">the request-url used for logging.</param>
        /// <returns>Mivoria Url.</returns>
        Uri ConvertToMivoriaUrl(Uri originalUrl, string requestDisplayUrlStr);
    }
}
