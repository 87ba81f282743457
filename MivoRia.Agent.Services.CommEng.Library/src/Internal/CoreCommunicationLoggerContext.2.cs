/*
 * Supplies the logging context for Core server communication: a fixed "Comms" category plus a
 * read-only property map holding the server family under the key "ServerFamily". The constructor
 * rejects any family outside the four supported Core servers before it builds the map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    internal sealed class CoreCommunicationLoggerContext : ILoggerContext
    {
        public string Category => "Comms";

        public IReadOnlyDictionary<string, object> Properties { get; }

        public CoreCommunicationLoggerContext(CoreServerFamily serverFamily)
        {
            // Only these four families are accepted; any other value throws before Properties is
            // assigned.
            if (serverFamily != CoreServerFamily.SchedulerServer
                && serverFamily != CoreServerFamily.LoggerServer
                && serverFamily != CoreServerFamily.CaptureServer
                && serverFamily != CoreServerFamily.DataCenterCaptureServer)
            {
                throw new ArgumentException(
                    "The Core server family must represent a supported Core server.",
                    nameof(serverFamily));
            };

            var serverFamilyProperty = new Dictionary<string, object>()
            {
                ["ServerFamily"] = serverFamily
            };

            // The map is exposed only through a read-only wrapper, so consumers of the context
            // cannot add or change entries.
            Properties = new ReadOnlyDictionary<string, object>(serverFamilyProperty);
        }
    }
}
