/*
 * Service configuration read mostly through getters: host name, server URLs, default gateway and
 * primary DNS server, and two sets of proxy settings, common HTTP and WinHttp, each kept as
 * strings, ports and passwords included. Only HostName and WeShutdownHawkSyntheticNodeService can
 * be set through this contract. The three Dynamic URL methods take an IErrorAccumulator, the same
 * collector whose entries fill the errors list of JSON error responses.
 */
namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface IHawkSyntheticNodeServiceConfig
    {
        string HostName { get; set; }
        string AutoInstallPublishingServerUrl { get; }
        string CaptureServerInstantTestUrl { get; }
        string CaptureServerUploadUrl { get; }
        string LogServerUrl { get; }
        string ScheduleServerUrl { get; }

        string DefaultGateway { get; }
        string PrimaryDnsServer { get; }

        string CommonProxyUseNetworkSettingsFile { get; }
        string CommonHttpProxyServerHost { get; }
        string CommonHttpProxyServerHostPort { get; }
        string CommonHttpProxyServerAuthUserName { get; }
        string CommonHttpProxyServerAuthPassword { get; }

        string WinHttpProxyServerHost { get; }
        string WinHttpProxyServerHostPort { get; }
        string WinHttpProxyServerAuthUserName { get; }
        string WinHttpProxyServerAuthPassword { get; }

        string CaptureServerUploadUrlDynamic(IErrorAccumulator errorAccumulator);
        string LogServerUrlDynamic(IErrorAccumulator errorAccumulator);
        string ScheduleServerUrlDynamic(IErrorAccumulator errorAccumulator);

        bool WeShutdownHawkSyntheticNodeService { get; set; }
    }
}
