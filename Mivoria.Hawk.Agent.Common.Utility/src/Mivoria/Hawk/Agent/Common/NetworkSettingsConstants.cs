namespace Mivoria.Hawk.Agent.Common
{
    /// <summary>
    /// The node's network settings file: one JSON object with a "proxy" section (ProxyConfig) and a
    /// "dns" section (DnsConfiguration), read when CommonProxyUseNetworkSettingsFile is on.
    /// </summary>
    public static class NetworkSettingsConstants
    {
        public const string SettingsFilePath = "/var/meldalor/hawk/syntheticnode/service/network_settings.json";
        public const string ProxySection = "proxy";
        public const string DnsSection = "dns";
    }
}
