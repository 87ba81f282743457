namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using System.Collections.Generic;

    using MivoRia.Agent.Services.Messages;

    /// <summary>
    /// Defines a type of worker that performs a request via HTTPS to a microservice host and handles the associated response reply to its caller. The worker
    /// also provides support for aggregate reply messages based on an outstanding total count reply messages expected from the worker's caller. This allows the
    /// caller to initiate multiple sequential or parallel requests via HTTPS/HTTP using a single call to a worker's Start method, while receiving a single aggregated
    /// reply message. There are a variety of worker methods supporting different scenarios and use cases.
    /// </summary>
    internal interface IRequestContentWorker
    {
        /// <summary>
        /// Directly executes the request-content worker using the specified parameters. This method is to be used in synchronized programming scenarios only. In other words,
        /// the client will call the Start method directly on the object and not queue work on a different thread. This method by-passes the message-processing worker handling deadlines, cancellations, and timeouts.
        /// Upon completion, the worker object enters the Completed state. The necessary reply messages to the caller follow the standard pattern using UniqueMessageIdAggregator object. 
        /// The total count of reply messages will be (1 + totalAttempts) * endpoints.Count, where totalAttempts is the RequestRetryCount value plus one, used to track all possible reply messages to the caller. 
        /// It is possible to have fewer reply messages than this amount depending on the outcome of each request. 
        /// </summary>
        /// <param name="replyAddress">The reply address to which result messages will be sent.</param>
        /// <param name="senderId">The unique id of the sender (caller).</param>
        /// <param name="endpoints">The collection of endpoints used to perform the requests.</param>
        /// <param name="endpointHeaders">The collection of request string headers to use with each request. Specify null or the same total count value of endpoints. Specify a zero-length 2D array of collections for no headers.</param>
        /// <param name="endpointSendData">The collection of buffers containing data to send with each request. Specify null, a zero-length collection or the same total count value of endpoints. Specify collections with zero data length for no data to be sent as part of the request.</param>
        /// <param name="requestContext">The request context for tracing SYSV client requests. Null if not available.</param>
        /// <remarks>
        /// Worker object must be in the NotStarted state when this method is called. Use the state property to inspect the workers' state.
        /// Each element of the endpointHeaders array should be a set of headers to send with each request; i.e., endpointHeaders[3] should be the headers to use with the endpoint in endpoints[3]. 
        /// Null or a zero-length 2D array may be specified for no headers. For null, a default MICROSERVICEWPF_USER_AGENT_HEADER header string will be used. For a 0-length array, no headers will be
        /// used.
        /// Each element of the endpointSendData array should be a set of data to send with each request; i.e., endpointSendData[3] should be the data to send with the endpoint in endpoints[3]. 
        /// Null, a zero-length  array or array with zero-length inner arrays may be specified for no data. Null, a zero-length inner arrays will result in no data to be sent with the respective request.
        /// </remarks>
        /// <exception cref="System.ArgumentNullException">Thrown if the endpoints object is null.</exception>
        /// <exception cref="System.ArgumentException">Thrown if the worker is not in a NotStarted state before this method is called, the sleepTime parameter contains a negative or zero value, 
        /// the endpointHeaders array has a length greater than zero that does not match the total number of endpoints or an element that is not null, the endpointSendData is not null and has a length > 0 not equal to the total
        /// number of endpoints.</exception>
        void Start(MicroserviceAddress replyAddress, UniqueMessageId senderId, IEnumerable<System.Uri> endpoints, KeyValuePair<string, string>[][] endpointHeaders, IReadOnlyList<IReadOnlyList<byte>> endpointSendData, CoreServerRequestContext requestContext = null);
    }
}
