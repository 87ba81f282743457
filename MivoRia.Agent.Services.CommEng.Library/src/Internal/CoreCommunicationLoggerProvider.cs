/*
 * Creates one communications logger per supported Core server family, once at construction, in
 * each of two maps (standard and legacy), and hands them out by family. Each logger comes from the
 * injected factory and is given a context for its family: standard entries use
 * CoreCommunicationLoggerContext and legacy entries use LegacyCoreCommunicationLoggerContext.
 * After the constructor finishes, GetLogger only reads the maps and takes no lock.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal;

using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using System.Collections.Concurrent;

// This class provides centralized management of loggers
// that are used solely for logging functionality related to communications with Core servers.
// Given the infrequent nature of communications-related logging,
// there is no benefit to create separate loggers per Core server.
// Having one logger per Core server family is sufficient.
internal sealed class CoreCommunicationLoggerProvider : ICoreCommunicationLoggerProvider
{
	#region Fields

	/// <summary>
	/// Keyed by family, filled by the constructor and read by GetLogger.
	/// </summary>
	private readonly ConcurrentDictionary<CoreServerFamily, LoggerEntry> _loggerEntries = new();

	private readonly ConcurrentDictionary<CoreServerFamily, LoggerEntry> _legacyLoggerEntries = new();

	private readonly object _initializationLock = new();

	#endregion

	#region Constructor

	public CoreCommunicationLoggerProvider(IAgentLoggerFactory loggerFactory)
	{
		this.LoggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));

        // Four families in two flavors make eight loggers, and an exception from the factory here
        // is thrown out of the constructor.
        this.InitializeLogger(CoreServerFamily.Scheduler, isLegacy: false);
        this.InitializeLogger(CoreServerFamily.Logger, isLegacy: false);
        this.InitializeLogger(CoreServerFamily.Capture, isLegacy: false);
        this.InitializeLogger(CoreServerFamily.DataCenterCapture, isLegacy: false);

        this.InitializeLogger(CoreServerFamily.Scheduler, isLegacy: true);
        this.InitializeLogger(CoreServerFamily.Logger, isLegacy: true);
        this.InitializeLogger(CoreServerFamily.Capture, isLegacy: true);
        this.InitializeLogger(CoreServerFamily.DataCenterCapture, isLegacy: true);
    }

	#endregion

	#region Properties

	protected IAgentLoggerFactory LoggerFactory { get; }

	#endregion

	#region Interface - ICoreCommunicationLoggerProvider

	public IAgentLogger? GetLogger(CoreServerFamily serverFamily, bool isLegacy)
	{
		// Unknown and other unsupported values throw ArgumentException before any lookup, so the
		// null below is returned only when a map lacks an entry for a valid family.
		this.ValidateServerFamily(serverFamily);

		if (isLegacy)
		{
			if (this._legacyLoggerEntries.TryGetValue(serverFamily, out LoggerEntry? legacyLoggerEntry))
            {
				return legacyLoggerEntry.Logger;
			}
        }
		else
		{
            if (this._loggerEntries.TryGetValue(serverFamily, out LoggerEntry? loggerEntry))
            {
                return loggerEntry.Logger;
            }
        }

        return null;
	}

	#endregion

	#region Private Methods

	private void InitializeLogger(CoreServerFamily serverFamily, bool isLegacy)
	{
		// The lock serializes creation and insertion, and TryAdd keeps the first entry if a family
		// is initialized twice.
		lock (this._initializationLock)
		{
            LoggerEntry loggerEntry = this.CreateLoggerEntry(serverFamily, isLegacy);

            if (isLegacy)
            {
				this._legacyLoggerEntries.TryAdd(serverFamily, loggerEntry);
            }
			else
			{
                this._loggerEntries.TryAdd(serverFamily, loggerEntry);
            }
		}
    }

	private LoggerEntry CreateLoggerEntry(CoreServerFamily serverFamily, bool isLegacy)
	{
		ILoggerContext loggerContext;
		// The flag picks the context type, so the standard and legacy loggers for one family get
		// different contexts.
		if (!isLegacy)
		{
			loggerContext = new CoreCommunicationLoggerContext(serverFamily);
		}
		else
		{
			loggerContext = new LegacyCoreCommunicationLoggerContext(serverFamily);
		}

		IAgentLogger logger = this.LoggerFactory.CreateLogger(loggerContext);

		return new LoggerEntry(logger);
    }

	/// <summary>
	/// This is the same four-family check that the context constructor makes.
	/// </summary>
	private void ValidateServerFamily(CoreServerFamily serverFamily)
	{
		if (serverFamily is not (CoreServerFamily.Scheduler or CoreServerFamily.Logger or CoreServerFamily.Capture or CoreServerFamily.DataCenterCapture))
		{
			throw new ArgumentException("The Core server family must represent a supported Core server.", nameof(serverFamily));
		}
	}

	#endregion

	#region Private LoggerEntry Class

	// For each Core server family, we use a dedicated logger for communications logging.
	// Each logger needs its own dedicated logging context.
	private sealed class LoggerEntry
	{
		internal LoggerEntry(IAgentLogger logger)
		{
			this.Logger = logger;
		}

		internal IAgentLogger Logger { get; }
    }

	#endregion
}
