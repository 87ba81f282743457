using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    /// <summary>
    /// Specifies the policy for the dynamic configuration worker that is used to obtain and process dynamic_config"s.
    /// </summary>
    internal interface IDynamicConfigWorkerPolicy
    {
        /// <summary>
        /// Gets the polling interval in milliseconds that worker will make requests to Core servers.
        /// As of this writing (9/3/19), the polling interval is locked to 1.5 minutes and should be left at that. NOTE: Changing this value will result in also changing the reporting frequency of the test-results statistics. Change this setting IF AND ONLY IF you *ABSOLUTELY KNOW* what you are doing and understand the impact of the change to Core and FE!
        /// </summary>
        [PolicyDescriptionAttribute("The polling interval in milliseconds that worker will make requests to Core servers. As of this writing (9/3/19), the polling interval is locked to 1.5 minutes and should be left at that. NOTE: Changing this value will result in also changing the reporting frequency of the test-results statistics. Change this setting IF AND ONLY IF you *ABSOLUTELY KNOW* what you are doing and understand the impact of the change to Core and FE!")]
        Milliseconds PollingInterval { get; }

        /// <summary>
        /// Gets the name of the query parameter to use to request the format of the dynamic_config.
        /// </summary>
        string QueryParameterFormat { get; }

        /// <summary>
        /// Gets the format of the dynamic_config to request.
        /// </summary>
        CoreDataFormat QueryParameterFormatValue { get; }

        /// <summary>
        /// Gets the Content-Type that should be in the response headers of a valid dynamic config response.
        /// </summary>
        string VersionInfoContentType { get; }

        /// <summary>
        /// Gets the Synthetic Edition of Agent to request.
        /// </summary>
        SyntheticEdition QueryParameterSyntheticEdition { get; }
    }
}
