namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    using MivoRia.Agent.Services.CommEng.Library.Interfaces;
    using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

    /// <summary>
    /// Registry used to track and manage the operational health status for each of the family of Core servers.
    /// </summary>
    internal interface ICoreServerOperationalStatusRegistry : ICoreServerOperationalStatusReader
    {
        /// <summary>
        /// Records the initial connected endpoint for the specified family.
        /// </summary>
        /// <param name="family">The connected server family.</param>
        /// <param name="servers">The server list associated with the initial connection.</param>
        /// <param name="selectedIndex">The selected server index.</param>
        /// <param name="observedAtUtc">The UTC timestamp for the observation.</param>
        /// <param name="healthCheckFrequency">The configured health-check frequency.</param>
        void InitializeSelection(CoreServerFamily family, IReadOnlyList<string> servers, int selectedIndex, DateTime observedAtUtc, TimeSpan healthCheckFrequency);

        /// <summary>
        /// Records the current selected endpoint for the specified family.
        /// </summary>
        /// <param name="family">The server family.</param>
        /// <param name="servers">The server list associated with the selection.</param>
        /// <param name="selectedIndex">The selected server index.</param>
        /// <param name="observedAtUtc">The UTC timestamp for the observation.</param>
        void RecordSelection(CoreServerFamily family, IReadOnlyList<string> servers, int selectedIndex, DateTime observedAtUtc);

        /// <summary>
        /// Records the outcome of a connected health-check request for the specified family.
        /// </summary>
        /// <param name="family">The server family.</param>
        /// <param name="requestedEndpoint">The connected endpoint that was checked.</param>
        /// <param name="checkedAtUtc">The UTC timestamp for the result.</param>
        /// <param name="httpStatusCode">The HTTP status code returned, if any.</param>
        /// <param name="error">The error message returned, if any.</param>
        /// <param name="healthCheckFrequency">The configured health-check frequency.</param>
        void RecordHealthCheck(
            CoreServerFamily family,
            Uri requestedEndpoint,
            DateTime checkedAtUtc,
            HttpStatusCode? httpStatusCode,
            string error,
            TimeSpan healthCheckFrequency);
    }
}
