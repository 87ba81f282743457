using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    /// <summary>
    /// Factory interface for creating IRequestContentMessage instances.
    /// </summary>
    public interface IRequestContentMessageFactory
    {
        /// <summary>
        /// Creates a new IRequestContentMessage instance with the specified member field values.
        /// </summary>
        /// <param name="providerEndpoints">
        /// A vector of content-providing URI to download content from.
        /// </param>
        /// <param name="providerEndpointHeaders">
        /// A parameter vector containing headers to send on behalf of each content endpoint.
        /// The default if not supplied is to send no headers. A single header-set is copied
        /// to all endpoint URIs. Use the Utf8EncodeHeaders method to convert regular string-string
        /// vectors into byte array header vectors this property.
        /// </param>
        /// <param name="providerEndpointSendData">
        /// (TEMPORARY BETA) A parameter vector containing body or request data to send on behalf of each
        /// content endpoint. For HTTP services, this is data carried on an HTTP POST request
        /// to the respective endpoint. Across HTTP services that GET from the endpoint, this
        /// data is processed as a query parameter. Across MP services that GET (download) content
        /// at the endpoint, this is processed as a path appended to the endpoint URI. The default
        /// if not supplied is to send no request data. A single request data is copied to all
        /// endpoint URIs.
        /// </param>
        IRequestContentMessage Create(Uri[] providerEndpoints,
            KeyValuePair<string, string>[][] providerEndpointHeaders,
            IReadOnlyList<IReadOnlyList<byte>> providerEndpointSendData);
    }
}
