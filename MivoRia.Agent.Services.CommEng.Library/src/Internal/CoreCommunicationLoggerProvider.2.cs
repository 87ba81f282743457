/*
 * Creates and caches one logger per supported Core server family, in two separate sets: current
 * and legacy. The constructor builds all eight loggers up front through the injected factory, each
 * bound to a context for its family. GetLogger validates the family and then reads from the map
 * chosen by isLegacy. Creation is serialised by a lock, while the concurrent dictionaries let
 * lookups run without it.
 */
using System;
using System.Collections.Concurrent;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    internal sealed class CoreCommunicationLoggerProvider
        : ICoreCommunicationLoggerProvider
    {
        protected IAgentLoggerFactory LoggerFactory { get; }

        /// <summary>
        /// Holds loggers built with CoreCommunicationLoggerContext, keyed by server family.
        /// </summary>
        private readonly ConcurrentDictionary<CoreServerFamily, LoggerEntry> _loggerEntries =
            new ConcurrentDictionary<CoreServerFamily, LoggerEntry>();

        /// <summary>
        /// Holds loggers built with LegacyCoreCommunicationLoggerContext, keyed by server family.
        /// </summary>
        private readonly ConcurrentDictionary<CoreServerFamily, LoggerEntry> _legacyLoggerEntries =
            new ConcurrentDictionary<CoreServerFamily, LoggerEntry>();

        /// <summary>
        /// Guards entry creation so that only one logger is built at a time.
        /// </summary>
        private readonly object _initializationLock = new object();

        public CoreCommunicationLoggerProvider(IAgentLoggerFactory loggerFactory)
        {
            LoggerFactory = loggerFactory 
                ?? throw new ArgumentNullException(nameof(loggerFactory));

            // Loggers are created eagerly here, so GetLogger only reads and never creates.
            InitializeLogger(CoreServerFamily.SchedulerServer, false);
            InitializeLogger(CoreServerFamily.LoggerServer, false);
            InitializeLogger(CoreServerFamily.CaptureServer, false);
            InitializeLogger(CoreServerFamily.DataCenterCaptureServer, false);

            InitializeLogger(CoreServerFamily.SchedulerServer, true);
            InitializeLogger(CoreServerFamily.LoggerServer, true);
            InitializeLogger(CoreServerFamily.CaptureServer, true);
            InitializeLogger(CoreServerFamily.DataCenterCaptureServer, true);
        }

        public IAgentLogger GetLogger(CoreServerFamily serverFamily, bool isLegacy)
        {
            ValidateServerFamily(serverFamily);

            // isLegacy selects the dictionary; the two sets are never mixed.
            if (isLegacy)
            {
                if (_legacyLoggerEntries.TryGetValue(serverFamily, out LoggerEntry entry))
                {
                    return entry.Logger;
                }
            }
            else
            {
                if (_loggerEntries.TryGetValue(serverFamily, out LoggerEntry entry))
                {
                    return entry.Logger;
                }
            }

            // Reached only when the selected map has no entry for a family that passed validation.
            return null;
        }

        private void InitializeLogger(CoreServerFamily serverFamily, bool isLegacy)
        {
            lock (_initializationLock)
            {
                var entry = CreateLoggerEntry(serverFamily, isLegacy);

                if (isLegacy)
                {
                    // TryAdd keeps any existing entry; if the family is already present, the newly
                    // created logger is discarded.
                    _legacyLoggerEntries.TryAdd(serverFamily, entry);
                }
                else
                {
                    _loggerEntries.TryAdd(serverFamily, entry);
                }
            }
        }

        private LoggerEntry CreateLoggerEntry(CoreServerFamily serverFamily, bool isLegacy)
        {
            // The cast gives both branches of the conditional the common ILoggerContext type.
            var context = isLegacy
                ? new LegacyCoreCommunicationLoggerContext(serverFamily)
                : (ILoggerContext)new CoreCommunicationLoggerContext(serverFamily)
            ;

            var logger = LoggerFactory.CreateLogger(context);

            return new LoggerEntry(logger);
        }

        /// <summary>
        /// Applies the same four-family rule as the context constructor, so an unsupported family
        /// fails with ArgumentException instead of returning null.
        /// </summary>
        private void ValidateServerFamily(CoreServerFamily serverFamily)
        {
            if (serverFamily != CoreServerFamily.SchedulerServer
                && serverFamily != CoreServerFamily.LoggerServer
                && serverFamily != CoreServerFamily.CaptureServer
                && serverFamily != CoreServerFamily.DataCenterCaptureServer)
            {
                throw new ArgumentException(
                    "The Core server family must represent a supported Core server.",
                    nameof(serverFamily));
            };
        }

        /// <summary>
        /// Wraps the created logger in its own entry type, which is what both dictionaries store.
        /// </summary>
        private sealed class LoggerEntry
        {
            internal IAgentLogger Logger { get; }

            internal LoggerEntry(IAgentLogger logger)
            {
                Logger = logger;
            }
        }
    }
}
