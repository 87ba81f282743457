using ProtoBuf;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents a list of available application types.
    /// </summary>
    [ProtoContract]
    public enum AvailableApplicationType : byte
    {
        /// <summary>
        /// Represents a null application type.
        /// </summary>
        [ProtoEnum]
        None = 0,

        /// <summary>
        /// Indicates a feeder service.
        /// </summary>
        [ProtoEnum]
        FeederService = 1,

        /// <summary>
        /// Indicates a log server.
        /// </summary>
        [ProtoEnum]
        LogServer = 2,

        /// <summary>
        /// Indicates a schedule server.
        /// </summary>
        [ProtoEnum]
        ScheduleServer = 3,

        /// <summary>
        /// Indicates a log accumulator service.
        /// </summary>
        [ProtoEnum]
        LogAccumulatorService = 4,

        /// <summary>
        /// Indicates a Partition Updater Service.
        /// </summary>
        [ProtoEnum]
        PartitionUpdaterService = 5,

        /// <summary>
        /// Indicates a Partition Report Service.
        /// </summary>
        [ProtoEnum]
        PartitionReportService = 6,

        /// <summary>
        /// Indicates an Alert Notification Service.
        /// </summary>
        [ProtoEnum]
        AlertNotificationService = 7,

        /// <summary>
        /// Indicates a Synthetic Node Manager.
        /// </summary>
        [ProtoEnum]
        SyntheticNodeManager = 8,

        /// <summary>
        /// Indicates a web based UI (browser) application type of application.
        /// </summary>
        [ProtoEnum]
        UI = 9,

        /// <summary>
        /// Indicates a synthetic node application.
        /// </summary>
        [ProtoEnum]
        SyntheticNodeApplication = 10,

        /// <summary>
        /// Indicates a synthetic node service.
        /// </summary>
        [ProtoEnum]
        SyntheticNodeService = 11,

        /// <summary>
        /// Indicates a CleanupService. [This does not need to be in sync with corresponding DataModel
        /// class in M.SNMGR, no two application types are compatible (as of now)]
        /// </summary>
        [ProtoEnum]
        CleanupService = 12,

        /// <summary>
        /// Indicates a Backend 2 UI Connector Service (in reality a Windows IIS service).
        /// </summary>
        [ProtoEnum]
        UIBackgroundService = 13,

        /// <summary>
        /// Indicate a System Monitor.
        /// </summary>
        [ProtoEnum]
        SystemMonitorServer = 14,

        /// <summary>
        /// Indicates a File System Service.
        /// </summary>
        [ProtoEnum]
        FileSystemService = 15,

        /// <summary>
        /// Indicates an Oracle Bulk Service.
        /// </summary>
        [ProtoEnum]
        DbBulkService = 16,

        /// <summary>
        /// Indicates an Auto Install Publishing Server.
        /// </summary>
        [ProtoEnum]
        AutoInstallPublishingServer = 17,

        /// <summary>
        /// Indicates a Capture Server.
        /// </summary>
        [ProtoEnum]
        CaptureServer = 18,

        /// <summary>
        /// Indicates a Back End Connfiguration Tool.
        /// </summary>
        [ProtoEnum]
        BackEndConfigurationTool = 19,

        /// <summary>
        /// Indicates a Synthetic Page Server.
        /// </summary>
        [ProtoEnum]
        SyntheticPageServer = 20,

        /// <summary>
        /// Indicates a Mivoria Chrome.
        /// </summary>
        [ProtoEnum]
        MivoriaChrome = 21,

        /// <summary>
        /// Indicates a agent emulator service.
        /// </summary>
        [ProtoEnum]
        AgentEmulatorService = 22,

        /// <summary>
        /// Indicates an honeycomb endpoint agent.
        /// </summary>
        [ProtoEnum]
        EndpointAgent = 23,
        /// <summary>
        /// Indicates a Capture Server Load Balancer.
        /// </summary>
        CaptureServerLoadBalancer = 24,

        /// <summary>
        /// Indicates a cloud platform based agent capture server.
        /// </summary>
        [ProtoEnum]
        CloudCaptureServer = 25,
        // members the BackEndDataObjects code (022/084) uses
        BackHault = 26,
        Bandwidth = 27,
        Bgp = 28,
        Branch = 29,
        CPServer = 30,
        CaptureAgent = 31,
        CaptureServerSynthetic = 32,
        Collocated = 33,
        Feeder = 34,
        Fundamental = 35,
        GlimpseResults = 36,
        HawkAgentService = 37,
        HawkDataServer = 38,
        HawkDataServerAgent = 39,
        HawkGuiBrowser = 40,
        Host = 41,
        Manager = 42,
        MonitorScheduleServer = 43,
        PromethuesExporter = 44,
        Results = 45,
        SyntheticAgent = 46,
        SyntheticNode = 47,
        SyntheticPreloadServer = 48,
        TraceRouteServer = 49,
        Wpt = 50,
        XMLReport = 51,
        // names used by the Hawk synthetic library (009)
        MivoriaChromeLinux = MivoriaChrome, TypeGoogleChromeCpInternalWebDriver = 52,
        // name used by the Hawk synthetic node service (099)
        HawkSyntheticNode = SyntheticNodeService,
        // the Glimpse Sonar devices' application parameters (BackEndDataObjects FeederGlimpseSonarDeviceJob)
        Sonar = 53
    }
}
