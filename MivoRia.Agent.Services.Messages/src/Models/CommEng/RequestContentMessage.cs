using System.Diagnostics.CodeAnalysis;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using Newtonsoft.Json;

namespace MivoRia.Agent.Services.Messages.Models.CommEng
{
    /// <summary>
    /// Defines an instruction with a list of URI endpoints to retrieve data (in the form of files) from a designated endpoint.
    /// The files retrieved are intended to be sent via a target <see cref="ITestsAvailableMessage" /> back to the CommEng. This is also
    /// used for transmitting local CommEng-resident cached content (envelopes) to the ResultsEng.
    ///
    /// This type works across file-based HTTP or MP protocol types, allowing for envelopes and configuration data to be carried from
    /// these servers. When a start endpoint is specified, for HTTP, it is treated as a page URI that can be navigated from to get
    /// to an actual download endpoint, such as a web-form-backed RSS envelope download page. For MP, it is treated as a download endpoint
    /// directly. Albeit MP can be used, as a non-HTTP protocol, for user-guided-download cases.
    ///
    /// The CommEng will attempt to retrieve and parse the envelope(s) at the indicated endpoint(s). The underlying format is determined
    /// at runtime based on the outcome of the GET request to the resource. For no RSS, CSV, or XML content, the content is determined
    /// to be a PT v5 packet archive. The CommEng can determine the packet archive's contents, the target field evaluation version,
    /// and retrieve the archive fields by decoding the content from the GET operation, typically.
    ///
    /// The HTTP GET is executed by the common engine's download manager mechanism, which has its own HTTP client-handling stack
    /// (not shared with a test engine's embedded HTTP client engine), policy facilitation, and user agent generator. Like a test
    /// run invoked HTTP GET, this uses proxy settings and standard system root CA certificates for TLS trust chains.
    /// </summary>
    [SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "This type is instantiated through the IOC container.")]
    internal class RequestContentMessage : Message, IRequestContentMessage
    {
        /// <summary>
        /// Gets a vector of content-providing URI to download files from. For cases where
        /// <see cref="ProviderEndpointSendData" /> is not null but empty, for HTTP, this endpoint
        /// is treated like a content provider. There may be multiple endpoints to issue requests to. This
        /// property may not be null or contain null items.
        /// </summary>
        public Uri[] ProviderEndpoints { get; set; }
        
        /// <summary>
        /// Gets a parameter vector containing headers to send on behalf of each content endpoint. The default if
        /// not supplied is to send no headers. This property may be null if the content endpoints URIs requests
        /// neither require headers nor expect any response headers. If a single element is supplied, the same headers
        /// are sent on behalf of all of the endpoint URIs, otherwise the number of headers must equal the number of endpoint
        /// URIs specified.
        ///
        /// The headers are expected to exist in a form consistent with the endpoint protocol URI scheme. For example,
        /// if the endpoint URI's scheme is "http", this value has headers names and values of type string, such as the
        /// the <see cref="Utf8EncodeHeaders" /> method specifies. All strings are converted to C# strings.
        /// </summary>
        public KeyValuePair<string, string>[][] ProviderEndpointHeaders { get; set; }
        
        /// <summary>
        /// (TEMPORARY BETA) Gets or sets a parameter vector containing body or request data to send on behalf of each content
        /// endpoint. For HTTP services, this is data carried on an HTTP POST request to the respective endpoint. Across HTTP
        /// services that GET from the endpoint, this data is processed as a query parameter. Across MP services that GET
        /// (download) content at the endpoint, this is processed as a path appended to the endpoint URI. The default 
        /// if not supplied is to send no request data.
        ///
        /// This is a nullable property. If a single element is supplied, the same data are sent on behalf
        /// of all of the endpoint URIs, otherwise the number of data must equal the number of endpoint URIs
        /// specified. If supplied, this vector must match one or one ProviderEndpoints entries.
        /// </summary>
        // Replace: for deserializing, the container builds this message through the 4-argument constructor, where
        // Autofac's implicit collections put a list of one empty buffer here; Json.NET appended the received ones to it.
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public IReadOnlyList<IReadOnlyList<byte>> ProviderEndpointSendData { get; set; }

        /// <summary>
        /// Initializes an instance of this member with the default member field values.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "This is a constructor for the IOC resolver.")]
        public RequestContentMessage()
        { }

        /// <summary>
        /// This constructor does not repeat the factory's endpoint and count checks, so those rules
        /// hold only for instances built through the factory.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "This is a constructor for the IOC resolver.")]
        public RequestContentMessage(MicroserviceAddress receiverOwner,
            Uri[] providerEndpoints,
            KeyValuePair<string, string>[][] providerEndpointHeaders,
            IReadOnlyList<IReadOnlyList<byte>> providerEndpointSendData)
            : base(typeof(RequestContentMessage), receiverOwner)
        {
            // The arrays and lists are stored as references, so later changes by the caller show
            // through this message.
            ProviderEndpoints = providerEndpoints;
            ProviderEndpointHeaders = providerEndpointHeaders;
            ProviderEndpointSendData = providerEndpointSendData;
        }
    }
}
