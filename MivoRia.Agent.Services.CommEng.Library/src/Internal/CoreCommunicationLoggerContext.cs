/*
 * Builds the logging context for Core server communications: a fixed category plus a read-only
 * property map that holds the server family, and only the four supported families are accepted.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal;

using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using System.Collections.Generic;
using System.Collections.ObjectModel;

// It is used to create a structured context for communication logging.
internal sealed class CoreCommunicationLoggerContext : ILoggerContext
{
	#region Fields

	#endregion

	#region Constructor

	public CoreCommunicationLoggerContext(CoreServerFamily serverFamily)
	{
        // Unknown and any other family value are rejected, so every context carries one of the
        // four named families.
        if (serverFamily is not (CoreServerFamily.Scheduler or CoreServerFamily.Logger or CoreServerFamily.Capture or CoreServerFamily.DataCenterCapture))
        {
			throw new ArgumentException("The Core server family must represent a supported Core server.", nameof(serverFamily));
        }

		var properties = new Dictionary<string, object>
		{
			["ServerFamily"] = serverFamily
		};

		this.Properties = new ReadOnlyDictionary<string, object>(properties);
	}

	#endregion

	#region Interface - ILoggerContext

	public string Category => "Comms";

	public IReadOnlyDictionary<string, object> Properties { get; }

	#endregion
}
