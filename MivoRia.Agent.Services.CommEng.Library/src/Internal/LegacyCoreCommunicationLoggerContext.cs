namespace MivoRia.Agent.Services.CommEng.Library.Internal;

using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using System.Collections.Generic;
using System.Collections.ObjectModel;

// The logging context of communications with the legacy Core servers, one per server family.
internal sealed class LegacyCoreCommunicationLoggerContext : ILoggerContext
{
	public LegacyCoreCommunicationLoggerContext(CoreServerFamily serverFamily)
	{
		// Only these four families are accepted. Any other value, including one the enum does not
		// define, throws.
		if (serverFamily is not (CoreServerFamily.Scheduler or CoreServerFamily.Logger or CoreServerFamily.Capture or CoreServerFamily.DataCenterCapture))
		{
			throw new ArgumentException("The Core server family must represent a supported Core server.", nameof(serverFamily));
		}

		// A read-only wrapper, so a logger cannot change the context's properties.
		this.Properties = new ReadOnlyDictionary<string, object>(new Dictionary<string, object>
		{
			["ServerFamily"] = serverFamily
		});
	}

	public string Category => "LegacyComms";

	public IReadOnlyDictionary<string, object> Properties { get; }
}
