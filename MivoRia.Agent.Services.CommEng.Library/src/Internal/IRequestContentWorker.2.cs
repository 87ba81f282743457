using MivoRia.Agent.Services.Messages;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Interface to the internal engine responsible for making the lower-level transport requests.
    /// </summary>
    internal interface IRequestContentWorker
    {
        /// <summary>
        /// Starts the worker which will perform all the necessary HTTP requests from any of the endpoints specified.
        /// </summary>
        void Start(MicroserviceAddress replyAddress, UniqueMessageId senderId, IEnumerable<Uri> endpoints, KeyValuePair<string, string>[][] endpointHeaders, IReadOnlyList<IReadOnlyList<byte>> endpointSendData, CoreServerRequestContext requestContext = null);
    }
}
