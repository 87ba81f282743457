namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    using MivoRia.Agent.Domain.ValueTypes.General;
    using MivoRia.Agent.Foundation.Policy.Attributes;

    /// <summary>
    /// Policy settings used to control and configure IRequestContentWorker implementations that perform direct requests to servers.
    /// </summary>
    [PolicyDescription("Policy settings used to control and configure IRequestContentWorker implementations that perform direct requests to servers.")]
    internal interface IRequestContentWorkerPolicy
    {
        /// <summary>
        /// Gets the buffer size in bytes used when downloading response content from a server request. This must be non-negative and greater than 0.
        /// </summary>
        [PolicyDescription("Specifies the buffer size in bytes used when downloading response content from a server request. This must be non-negative and greater than 0.")]
        Bytes BufferSize { get; }

        /// <summary>
        /// Gets the application name to set in the standard HTTP User-Agent header. If it is an empty string, no application name will be put into the User-Agent header. This setting
        /// is used in conjunction with the UserAgentHeaderValueFormat policy setting. Note that the default value will vary depending upon the setting of the
        /// ICommEngPolicy.StandaloneGatewayModeEnabled policy setting.
        /// </summary>
        [PolicyDescription("Specifies the application name to set in the standard HTTP User-Agent header. If it is an empty string, no application name will be put into the User-Agent header. This setting is used in conjunction with the UserAgentHeaderValueFormat policy setting. Note that the default value will vary depending upon the setting of the ICommEngPolicy.StandaloneGatewayModeEnabled policy setting.")]
        string PrimaryUserAgentAppName { get; }

        /// <summary>
        /// (Optional) The secondary application name to set in the standard HTTP User-Agent header in addition to the PrimaryUserAgentAppName setting. This setting
        /// is also used in conjunction with the UserAgentHeaderValueFormat policy setting. If this setting is an empty string, no additional
        /// app name is added to the header.
        /// </summary>
        [PolicyDescription("(Optional) Specifies the secondary application name to set in the standard HTTP User-Agent header in addition to the PrimaryUserAgentAppName setting. This setting is also used in conjunction with the UserAgentHeaderValueFormat policy setting. If this setting is an empty string, no additional app name is added to the header.")]
        string SecondaryUserAgentAppName { get; }

        /// <summary>
        /// Gets the complete value of the standard HTTP User-Agent header to use with all requests. If it is an empty string, the User-Agent header will not be added to requests.
        /// This string should contain a standard .NET string format parameter ({0}) that will be replaced with the current value of the PrimaryUserAgentAppName
        /// policy setting (and, if provided, the value of SecondaryUserAgentAppName setting appended to the primary one). (Example: "Mozilla/4.0 (compatible; Mivoria; {0})")
        /// </summary>
        [PolicyDescription("Specifies the complete value of the standard HTTP User-Agent header to use with all requests. If it is an empty string, the User-Agent header will not be added to requests. This string should contain a standard .NET string format parameter ({0}) that will be replaced with the current value of the PrimaryUserAgentAppName policy setting (and, if provided, the value of SecondaryUserAgentAppName setting appended to the primary one). (Example: \"Mozilla/4.0 (compatible; Mivoria; {0})\")")]
        string UserAgentHeaderValueFormat { get; }
    }
}
