/*
 * Declares a settable view of one synthetic node's configuration, covering location identity and
 * coordinates, server URLs, clock fields, application versions and monitor sets, with every member
 * a plain get/set property.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{

	/// <summary>
	/// Auto generated from schema mivoria_hawk_materialized_agent_foundation.E_SYNTHETIC_NODE_CONFIGURATION_DATA
	/// Represents the data initializer for the ISyntheticNodeConfigurationData interface.
	/// </summary>


	// Comment: ExtendedAttributes = <<None>>

	public interface ISyntheticNodeConfigurationDataMutable
	{

		int AsnValue { get; set; }

		string CaptureServerUrl { get; set; }

		/// <summary>
		/// A byte, so at most 255.
		/// </summary>
		byte CoresPerMachine { get; set; }

		System.DateTime CreateDateUtc { get; set; }

		/// <summary>
		/// Keyed by the application type enum, so each type maps to at most one versions entry.
		/// </summary>
		System.Collections.Generic.IDictionary<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData> DictionaryApplicationTypeVersionsConfig { get; set; }

		byte IndexLogServerUrlOverride { get; set; }

		byte IndexScheduleServerUrlOverride { get; set; }

		string IspName { get; set; }

		/// <summary>
		/// A single-precision float, which keeps about seven significant digits.
		/// </summary>
		float Latitude { get; set; }

		System.Collections.Generic.IList<IFeederAssociatedApplicationVersion> ListApplicationVersions { get; set; }

		string LogServerUrl { get; set; }

		float Longitude { get; set; }

		System.Collections.Generic.IList<IFeederSyntheticMonitorSet> MonitorSets { get; set; }

		/// <summary>
		/// A plain long here, while ISyntheticNodeTest types MonitorTypeBitFlags as an enum.
		/// </summary>
		long MonitorTypeBitFlags { get; set; }

		string ScheduleServerUrl { get; set; }

		System.DateTime ServerTimestampUtc { get; set; }

		System.TimeSpan SpanNodeToServerOffset { get; set; }

		MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableSyntheticLocationFlags SyntheticLocationBitFlags { get; set; }

		short SyntheticLocationId { get; set; }

		string SyntheticLocationName { get; set; }

		MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableSyntheticNetworkType SyntheticNetworkType { get; set; }

	}
}
