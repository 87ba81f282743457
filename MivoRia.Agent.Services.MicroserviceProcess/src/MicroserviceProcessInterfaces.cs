using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Storage;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Linux;
using MivoRia.Agent.Services.MicroserviceProcess.ValueTypes;

namespace MivoRia.Agent.Services.MicroserviceProcess
{
    /// <summary>
    /// Flags that are combined; a channel carries a direction (Input, Output or both) together with
    /// a delivery mode.
    /// </summary>
    [Flags]
    public enum ChannelDirectionFlags
    {
        Input = 0x1,
        Output = 0x2,

        PointToPoint = 0x4,
        Broadcast = 0x8
    }

    /// <summary>
    /// Names of the built-in channels; Invalid marks a channel that is not recognised.
    /// </summary>
    public enum StandardChannels
    {
        Control,
        Operations,
        Output,
        Invalid
    }

    /// <summary>
    /// States that a microservice run can end in or report.
    /// </summary>
    public enum MicroserviceStates
    {
        Stopped,
        Running,
        Reset
    }

    /// <summary>
    /// Exposes the token that tells a microservice to begin shutting down.
    /// </summary>
    public interface ICancellationToken
    {
        // 	Receives microservice logical cancellation requests and notifies microservice task to begin shutdown sequence.
        CancellationToken Token { get; }
    }

    // asynchronous channel used to post messages to, and receive messages from, a named endpoint
    public interface IMessageChannel : IDisposable
    {
        string Name { get; }

        ChannelDirectionFlags Flags { get; }

        IMessageReceiver Receiver { get; }

        void PostMessage( IMessage message );
    }

    // provider of asynchronous channels (such as IMessageChannel) used to send and receive messages to/from an individual process or groups of processes
    public interface IMessagingProvider
    {
        /// <summary>
        /// The channels opened through this provider that are still in use.
        /// </summary>
        IReadOnlyList<IMessageChannel> ActiveChannels { get; }

        // open a message channel with endpoint string 'channelName' with direction flags 'channelDirections'; if the data cannot be verified to exist
        // in internal table, open() returns null, otherwise, return a valid object
        IMessageChannel OpenChannel( string channelName, ChannelDirectionFlags channelDirections );
    }

    // atomic message dispatching from IMessageChannel Input channels via provider ProcessLocalDispatcher class
    public interface IMessageDispatcher
    {
        /// <summary>
        /// Passes a message that arrived on an input channel on to its handler.
        /// </summary>
        void DeliverMessage( IMessage message );
    }

    // endpoint interface for dispatching messages coming in via an IMessageChannel input channel
    public interface IMessageReceiver
    {
        void ReceiveMessage( IMessage message );
    }

    // Processing strategy for microservices
    public interface IMicroservice
    {
        /// <summary>
        /// Runs the microservice and returns the state it finished in, which the host can use to
        /// decide whether to stop or reset.
        /// </summary>
        Task<MicroserviceStates> RunAsync( ILifetimeScope globalScope );
    }

    // interface for implementing strongly-typed message handlers
    public interface IMessageHandler<TMessage> where TMessage : IMessage
    {
        // handle message; once returned, message object will have it's payload released
        void Execute( TMessage message );
    }
}

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies
{
    /// <summary>
    /// Root and per-service directories for application files and for data.
    /// </summary>
    public interface IApplicationDirectoriesPolicy
    {
        string CommonApplicationRootDirectory { get; }
        string CommonDataRootDirectory { get; }
        string ServiceApplicationDirectory { get; }
        string ServiceDataDirectory { get; }
    }

    [PolicyDescription(
        "System-level policy settings for the master lists of Core servers. " +
        "These are dynamically updated at runtime via the dynamic configuration system. " +
        "The individual entries in each server list may be a hostname, an IP address or a complete URL. " +
        "These lists cannot be empty."
    )]
    [PolicySynchronization( PolicySynchronizationMode.StandaloneOnly )]
    public interface ICoreServersListsPolicy
    {
        /// <summary>
        /// Contains the list of Capture Server hostnames, IP addresses or complete URLs for server-to-server communications.
        /// This policy list is dynamically updated at runtime via periodic configuration updates from Core servers.
        /// For Standalone Agents, this policy list may also be updated by administrators by editing the OS-specific
        /// policy table configuration file.
        /// This policy setting is guaranteed to never be empty.
        /// </summary>
        IReadOnlyList<string> CaptureServersList { get; }

        /// <summary>
        /// Contains the currently active endpoint hostname, IP address or complete URL from the CaptureServersList policy setting.
        /// Whenever the server list is dynamically updated at runtime via periodic configuration updates from Core servers, the
        /// CoreServersPolicy settings will also be dynamically updated to reflect the new endpoint servers and their respective
        /// Core endpoints.
        /// For Standalone Agents, this policy list may also be updated by administrators by editing the OS-specific
        /// policy table configuration file. There are also static, associated policy settings in this and the CoreServersPolicy
        /// category that may be used to bypass dynamic configuration updates entirely.
        /// This policy setting is guaranteed to never be empty.
        /// </summary>
        string CurrentCaptureServer { get; }

        /// <summary>
        /// Contains the currently active endpoint hostname, IP address or complete URL from the LogServersList policy setting.
        /// Whenever the server list is dynamically updated at runtime via periodic configuration updates from Core servers,
        /// the CoreServersPolicy settings will also be dynamically updated to reflect the new endpoint servers and their
        /// respective Core endpoints.
        /// For Standalone Agents, this policy list may also be updated by administrators by editing the OS-specific policy
        /// table configuration file. There are also static, associated policy settings in this and the CoreServersPolicy category
        /// that may be used to bypass dynamic configuration updates entirely.
        /// This policy setting is guaranteed to never be empty.
        /// </summary>
        string CurrentLogServer { get; }

        /// <summary>
        /// Contains the currently active endpoint hostname, IP address or complete URL from the ScheduleServersList policy setting.
        /// Whenever the server list is dynamically updated at runtime via periodic configuration updates from Core servers,
        /// the CoreServersPolicy settings will also be dynamically updated to reflect the new endpoint servers and their
        /// respective Core endpoints.
        /// For Standalone Agents, this policy list may also be updated by administrators by editing the OS-specific policy
        /// table configuration file. There are also static, associated policy settings in this and the CoreServersPolicy category
        /// that may be used to bypass dynamic configuration updates entirely.
        /// This policy setting is guaranteed to never be empty.
        /// </summary>
        string CurrentScheduleServer { get; }

        /// <summary>
        /// Contains the list of Logger Server hostnames, IP addresses or complete URLs for server-to-server communications.
        /// This policy list is dynamically updated at runtime via periodic configuration updates from Core servers.
        /// For Standalone Agents, this policy list may also be updated by administrators by editing the OS-specific
        /// policy table configuration file.
        /// This policy setting is guaranteed to never be empty.
        /// </summary>
        IReadOnlyList<string> LogServersList { get; }

        /// <summary>
        /// Contains the list of Scheduler Server hostnames, IP addresses or complete URLs for server-to-server communications.
        /// This policy list is dynamically updated at runtime via periodic configuration updates from Core servers.
        /// For Standalone Agents, this policy list may also be updated by administrators by editing the OS-specific
        /// policy table configuration file.
        /// This policy setting is guaranteed to never be empty.
        /// </summary>
        IReadOnlyList<string> ScheduleServersList { get; }
    }

    /// <summary>
    /// Adds a switch that keeps the server lists fixed so runtime configuration cannot change them.
    /// </summary>
    public interface ICoreServersListsPolicy2 : ICoreServersListsPolicy
    {
        [PolicyDescription(
            "If true, prevents any dynamic policy updates from changing any properties of this policy object. " +
            "Instead, it will rely solely upon default policies values or static configuration overrides. " +
            "This policy setting is primarily for supporting Agent instances that are configured to forward " +
            "their Core servers traffic through a remote Standalone Agent Gateway box and must be locked to the " +
            "Gateway box."
        )]
        bool DisableDynamicUpdates { get; }
    }

    [PolicyDescription(
        "System-level policy settings for the master lists of Data Center servers. " +
        "These are dynamically updated at runtime via the dynamic configuration system. " +
        "The individual entries in Data Center server list may be a hostname, an IP address or a complete URL. " +
        "These lists cannot be empty."
    )]
    [PolicySynchronization( PolicySynchronizationMode.StandaloneOnly )]
    public interface ICoreServersListsPolicy3 : ICoreServersListsPolicy2
    {
        /// <summary>
        /// Contains the currently active endpoint hostname, IP address or complete URL from the DataCenter policy setting.
        /// Whenever the server list is dynamically updated at runtime via periodic configuration updates from Core servers,
        /// the CoreServersPolicy settings will also be dynamically updated to reflect the new endpoint servers and their
        /// respective Core endpoints.
        /// For Standalone Agents, this policy list may also be updated by administrators by editing the OS-specific policy
        /// table configuration file. There are also static, associated policy settings in this and the CoreServersPolicy category
        /// that may be used to bypass dynamic configuration updates entirely.
        /// This policy setting is guaranteed to never be empty.
        /// </summary>
        string CurrentDataCenterCaptureServer { get; }

        /// <summary>
        /// Contains the list of Data Center Capture Server hostnames, IP addresses or complete URLs for server-to-server communications.
        /// This policy list is dynamically updated at runtime via periodic configuration updates from Core servers.
        /// For Standalone Agents, this policy list may also be updated by administrators by editing the OS-specific
        /// policy table configuration file.
        /// This policy setting is guaranteed to never be empty.
        /// </summary>
        IReadOnlyList<string> DataCenterCaptureServersList { get; }
    }

    /// <summary>
    /// Tells which server list an endpoint's base URL is built from; None means the endpoint
    /// belongs to no family.
    /// </summary>
    public enum CoreServerFamily
    {
        None,
        Capture,
        DataCenterCapture,
        Logger,
        Scheduler,
        // other names the CommEng library (098) uses for the same families
        Missing = None,
        Unknown = None,
        Log = Logger,
        Schedule = Scheduler
    }

    [PolicyDescription(
        "Policy settings providing the current, active endpoint base URLs to the Core servers from where all Agent workloads, " +
        "runtime information and update package information is obtained and to where all test results, capture data and " +
        "ambient Agent state and health information is sent. " +
        "This policy also provides the complete path components for each endpoint URL and the server family to which each " +
        "endpoint URL belongs. The path components are used to construct the endpoint base URLs whenever the servers lists are " +
        "dynamically updated at runtime by configuration updates from Core servers."
    )]
    public interface ICoreServersPolicy
    {
        [PolicyDescription(
            "Provides the base URI to the Core server endpoint to where bulk capture data from tests and diagnostics dump data " +
            "is uploaded."
        )]
        Uri CaptureDataUploadEndpointBaseUrl { get; }

        [PolicyDescription(
            "Provides the complete path components used when assembling the \"CaptureDataUploadEndpointBaseUrl\" policy setting."
        )]
        string CaptureDataUploadEndpointPath { get; }

        [PolicyDescription(
            "Provides the CoreServerFamily identifier to which the CaptureDataUploadEndpointBaseUrl belongs."
        )]
        CoreServerFamily CaptureDataUploadEndpointServerFamily { get; }

        [PolicyDescription(
            "Provides the base URI to the Core server endpoint providing the Agent dynamic configuration data."
        )]
        Uri DynamicConfigEndpointBaseUrl { get; }

        [PolicyDescription(
            "Provides the complete path components used when assembling the \"DynamicConfigEndpointBaseUrl\" policy setting."
        )]
        string DynamicConfigEndpointPath { get; }

        [PolicyDescription(
            "Provides the CoreServerFamily identifier to which the DynamicConfigEndpointBaseUrl belongs."
        )]
        CoreServerFamily DynamicConfigEndpointServerFamily { get; }

        [PolicyDescription(
            "Provides the base URI to the Core server endpoint to where instant test results are uploaded."
        )]
        Uri InstantTestResultsEndpointBaseUrl { get; }

        [PolicyDescription(
            "Provides the complete path components used when assembling the \"InstantTestResultsEndpointBaseUrl\" policy setting."
        )]
        string InstantTestResultsEndpointPath { get; }

        [PolicyDescription(
            "Provides the CoreServerFamily identifier to which the InstantTestResultsEndpointBaseUrl belongs."
        )]
        CoreServerFamily InstantTestResultsEndpointServerFamily { get; }

        [PolicyDescription(
            "Provides the base URI to the Core server endpoint providing Locator scripts."
        )]
        Uri LocatorScriptsEndpointBaseUrl { get; }

        [PolicyDescription(
            "Provides the complete path components used when assembling the \"LocatorScriptsEndpointBaseUrl\" policy setting."
        )]
        string LocatorScriptsEndpointPath { get; }

        [PolicyDescription(
            "Provides the CoreServerFamily identifier to which the LocatorScriptsEndpointBaseUrl belongs."
        )]
        CoreServerFamily LocatorScriptsEndpointServerFamily { get; }

        [PolicyDescription(
            "Provides the base URI to the Core server endpoint to where scheduled test results are uploaded."
        )]
        Uri ScheduledTestResultsEndpointBaseUrl { get; }

        [PolicyDescription(
            "Provides the complete path components used when assembling the \"ScheduledTestResultsEndpointBaseUrl\" policy setting."
        )]
        string ScheduledTestResultsEndpointPath { get; }

        [PolicyDescription(
            "Provides the CoreServerFamily identifier to which the ScheduledTestResultsEndpointBaseUrl belongs."
        )]
        CoreServerFamily ScheduledTestResultsEndpointServerFamily { get; }

        [PolicyDescription(
            "Provides the base uri of endpoint to send test ack"
        )]
        Uri TestsAckEndpointBaseUrl { get; }

        [PolicyDescription(
            "Provides the path of endpoint to send test ack"
        )]
        string TestsAckEndpointPath { get; }

        [PolicyDescription(
            "Provides the CoreServerFamily identifier to which the TestsAckEndpointBaseUrl belongs."
        )]
        CoreServerFamily TestsAckEndpointServerFamily { get; }

        [PolicyDescription(
            "Provides the base URI to the Core server endpoint from which tests to be executed are queried."
        )]
        Uri TestsQueryEndpointBaseUrl { get; }

        [PolicyDescription(
            "Provides the complete path components used when assembling the \"TestsQueryEndpointBaseUrl\" policy setting."
        )]
        string TestsQueryEndpointPath { get; }

        [PolicyDescription(
            "Provides the CoreServerFamily identifier to which the TestsQueryEndpointBaseUrl belongs."
        )]
        CoreServerFamily TestsQueryEndpointServerFamily { get; }
    }

    /// <summary>
    /// Adds Data Center upload endpoints, health-check endpoints for each family, and feeder
    /// endpoints.
    /// </summary>
    public interface ICoreServersPolicy2 : ICoreServersPolicy
    {
        [PolicyDescription(
            "Provides the base URI to the Data Center server endpoint to where bulk capture data from tests and diagnostics dump data " +
            "is uploaded."
        )]
        Uri DataCenterCaptureDataUploadEndpointBaseUrl { get; }

        [PolicyDescription(
            "Provides the complete path components used when assembling the \"DataCenterCaptureDataUploadEndpointBaseUrl\" policy setting."
        )]
        string DataCenterCaptureDataUploadEndpointPath { get; }

        [PolicyDescription(
            "Provides the CoreServerFamily identifier to which the DataCenterCaptureDataUploadEndpointBaseUrl belongs."
        )]
        CoreServerFamily DataCenterCaptureDataUploadEndpointServerFamily { get; }

        string SchedulerHealthCheckEndpointPath { get; }

        Uri SchedulerHealthCheckEndpointBaseUrl { get; }

        CoreServerFamily SchedulerHealthCheckEndpointServerFamily { get; }

        string LoggerHealthCheckEndpointPath { get; }

        Uri LoggerHealthCheckEndpointBaseUrl { get; }

        CoreServerFamily LoggerHealthCheckEndpointServerFamily { get; }

        string CaptureServerHealthCheckEndpointPath { get; }

        Uri CaptureServerHealthCheckEndpointBaseUrl { get; }

        CoreServerFamily CaptureServerHealthCheckEndpointServerFamily { get; }

        string DataCenterCaptureServerHealthCheckEndpointPath { get; }

        Uri DataCenterCaptureServerHealthCheckEndpointBaseUrl { get; }

        CoreServerFamily DataCenterCaptureServerHealthCheckEndpointServerFamily { get; }

        /// <summary>
        /// This path has no matching base URL or server family in this contract.
        /// </summary>
        string FileRefEndpointPath { get; }

        string FeederEndpointPath { get; }

        Uri FeederEndpointBaseUrl { get; }

        CoreServerFamily FeederEndpointServerFamily { get; }
    }

    [PolicyDescription( "Policy settings providing test monitor information" )]
    [PolicySynchronization( PolicySynchronizationMode.StandaloneOnly )]
    public interface ITestMonitorsPolicy
    {
        [PolicyDescription( "Not yet implemented." )]
        IReadOnlyDictionary<string, bool> ActiveMonitorsTable { get; }

        [PolicyDescription( "Dictionary containing the moniter set id as the key and monitors which the Agent is allowed" +
                            " to run as the value." )]
        IReadOnlyDictionary<MonitorSetId, MonitorSet> MonitorSetsObjectTable { get; }
    }
}
