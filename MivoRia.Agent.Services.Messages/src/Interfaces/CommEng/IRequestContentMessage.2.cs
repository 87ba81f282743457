/*
 * Describes an inbound, externally visible request asking the CommEng to fetch content once. The
 * CommEng tries the endpoints in order until one succeeds, and the reply is tied back to this
 * request by its message id. The three properties are parallel collections indexed by endpoint
 * position. A caller building one must keep their lengths aligned with ProviderEndpoints, or
 * supply a single entry that is shared by all endpoints.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Services.Messages.Attribute;


namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    /// <summary>
    /// Only getters are declared, so consumers of this interface read the values supplied through
    /// IRequestContentMessageFactory.Create and cannot change them through it.
    /// </summary>
    [MessageDescription("Sets up a one-time content request operation with automatic failover capability from the CommEng using the specified provider endpoints and optional headers. Upon successful completion of the content request, the CommEng will respond with a IContentAvailableMessage message containing the requested content with its SenderId property set to the MessageId property value of this requesting message.")]
    [MessageStyle(MessageDirection.Inbound, MessageVisibility.External)]
    public interface IRequestContentMessage : IMessage
    {
        [MessageDescription("This contains an array containing one or more Uri objects holding HTTP(S) URLs in priority order from where the content may be downloaded. The first Uri in the list is attempted. If it fails, the second one is attempted and so on until the end of the list is reached. If that occurs, this IRequestContentMessage message will be considered to have failed and a IContentAvailableMessage reply message is sent indicating the failure.")]
        Uri[] ProviderEndpoints { get; }

        /// <summary>
        /// Example: with endpoints [A, B, C], a headers array of length 3 gives entry i to endpoint
        /// i. A length-1 array applies its one entry to A, B and C. A null inner entry means no
        /// overrides for that endpoint.
        /// </summary>
        [MessageDescription("(Optional) This contains an array of arrays of header overrides, each primary array entry corresponding to each entry in the ProviderEndpoints property. If this array is supplied, there must be a header override array for each entry in the ProviderEndpointsproperty and may be null if not required for a particular provider endpoint entry. There may be a single header array entry this collection, which will be applied to ALL provider endpoints in the ProviderEndpoints collection. Note that each set of header overrides are specific to their matching provider endpoint entry's communication protocol. In most cases, the provider endpoint protocol schemes will be 'http' or 'https'. Note that \"meta-header\" entries can be added to these headers that will provide extra settings and configuration for a specific communications protocol. (None are defined at the moment.)")]
        KeyValuePair<string, string>[][] ProviderEndpointHeaders { get; }

        /// <summary>
        /// This is read-only lists rather than arrays, unlike the other two properties, so a
        /// consumer cannot write bytes through it. Any encoding must be done before the message is
        /// built, because the bytes are sent as given.
        /// </summary>
        [MessageDescription("(Optional) This contains an array of byte data buffers of data, each primary array entry corresponding to each entry in the ProviderEndpoints property. If this array is supplied, there must be a byte buffer for each entry in the ProviderEndpoints property and may be null if  not required for a particular provider endpoint entry. There may be a single data buffer entry in this collection, which will be applied to ALL provider endpoints in the ProviderEndpoints collection. Note that the byte data buffers must be in correct final form since the CommEng will not perform any translation or data conversion on the data before it is sent.")]
        IReadOnlyList<IReadOnlyList<byte>> ProviderEndpointSendData { get; }
    }
}
