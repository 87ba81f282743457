/*
 * Builds an IRequestContentMessage from parallel endpoint, header and send-data collections.
 */
using System;
using System.Collections.Generic;


namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    public interface IRequestContentMessageFactory
    {
        IRequestContentMessage Create(Uri[] providerEndpoints, KeyValuePair<string, string>[][] providerEndpointHeaders, IReadOnlyList<IReadOnlyList<byte>> providerEndpointSendData);
    }
}
