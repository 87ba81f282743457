namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Agent.Foundation.Policy.Attributes;
    using MivoRia.Agent.Services.CommEng.Library.Interfaces;

    /// <summary>
    /// Policy settings used to control and configure the IDynamicConfigWorker implementation.
    /// </summary>
    internal interface IDynamicConfigWorkerPolicy
    {
        /// <summary>
        /// The version-info verb's HTTP response MIME content type in UTF-8 format with Base64 encoding.
        /// </summary>
        string VersionInfoContentType { get; }


        /// <summary>
        /// Gets the dynamic-config query format parameter name to use when writing the dynamic-config URI.
        /// </summary>
        string QueryParameterFormat { get; }

        /// <summary>
        /// Gets the custom HTTP response settings value to ask for in the dynamic-config request URI.
        /// </summary>
        CoreDataFormat QueryParameterFormatValue { get; }

        /// <summary>
        /// Gets the dynamic-config query SyntheticEdition name to use when writing the dynamic-config URI.
        /// </summary>
        SyntheticEdition QueryParameterSyntheticEdition { get; }

        /// <summary>
        /// The polling interval in milliseconds that worker will make requests to Core servers. As of this writing (9/3/19), the polling interval is locked to 1.5 minutes and should be left at that.
        /// NOTE: Changing this value will result in also changing the reporting frequency of the test-results statistics. Change this setting IF AND ONLY IF you *ABSOLUTELY KNOW* what you are 
        /// doing and understand the impact of the change to Core and FE!
        /// </summary>
        [PolicyDescription("The polling interval in milliseconds that worker will make requests to Core servers. As of this writing (9/3/19), the polling interval is locked to 1.5 minutes and should be left at that. NOTE: Changing this value will result in also changing the reporting frequency of the test-results statistics. Change this setting IF AND ONLY IF you *ABSOLUTELY KNOW* what you are doing and understand the impact of the change to Core and FE!")]
        Milliseconds PollingInterval { get; }
    }
}
