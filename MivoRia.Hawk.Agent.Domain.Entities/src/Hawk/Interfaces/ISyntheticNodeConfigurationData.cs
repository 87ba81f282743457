/*
 * Read-only view of a synthetic node's configuration: location, network, ISP and coordinates,
 * server URLs with override indexes, monitor sets and type bits, application versions, and server
 * time data. Unlike each other contract here, it comes with no settable counterpart.
 */
using System;
using System.Collections.Generic;

using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface ISyntheticNodeConfigurationData
    {
        int AsnValue { get; }
        string CaptureServerUrl { get; }
        byte CoresPerMachine { get; }
        DateTime CreateDateUtc { get; }
        IReadOnlyDictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData> DictionaryApplicationTypeVersionsConfig { get; }
        /// <summary>
        /// Override indexes are bytes, so each ranges from 0 to 255.
        /// </summary>
        byte IndexLogServerUrlOverride { get; }
        byte IndexScheduleServerUrlOverride { get; }
        string IspName { get; }
        float Latitude { get; }
        IReadOnlyList<IFeederAssociatedApplicationVersion> ListApplicationVersions { get; }
        string LogServerUrl { get; }
        float Longitude { get; }
        IReadOnlyList<IFeederSyntheticMonitorSet> MonitorSets { get; }
        long MonitorTypeBitFlags { get; }
        string ScheduleServerUrl { get; }
        DateTime ServerTimestampUtc { get; }
        /// <summary>
        /// Kept apart from ServerTimestampUtc; a TimeSpan may be negative, so the offset can run
        /// either way.
        /// </summary>
        TimeSpan SpanNodeToServerOffset { get; }
        AvailableSyntheticLocationFlags SyntheticLocationBitFlags { get; }
        short SyntheticLocationId { get; }
        string SyntheticLocationName { get; }
        AvailableSyntheticNetworkType SyntheticNetworkType { get; }
        
    }
}
