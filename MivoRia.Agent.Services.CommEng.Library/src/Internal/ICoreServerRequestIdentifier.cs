namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using System;
    using System.Collections.Generic;

    using MivoRia.Agent.Services.Messages;

    /// <summary>
    /// Identifies and builds a CoreServerRequestContext prefixed by ICoreServerRequestIdentifier.BaseContextPrefix
    /// for a core-server "tests" request.
    /// </summary>
    internal interface ICoreServerRequestIdentifier
    {
        /// <summary>
        /// Identifies a core-server "tests" request and builds and returns a new CoreServerRequestContext 
        /// instance that (eventually) provides downstream tracing for the SYSV client. 
        /// Returns null if the request cannot be identified.
        /// </summary>
        /// <param name="endpoints">Collection of endpoint URIs from the request.</param>
        /// <param name="requestId">Unique id of the request.</param>
        /// <param name="replyAddress">Reply address for the request.</param>
        /// <returns>New instance of CoreServerRequestContext. Null if the request cannot be identified.</returns>
        CoreServerRequestContext Identify(
            IEnumerable<Uri> endpoints,
            UniqueMessageId requestId,
            MicroserviceAddress replyAddress);
    }
}
