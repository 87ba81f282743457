/*
 * Holds the settings for joining a Wi-Fi network: SSID, security type and secret key.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class WifiConfiguration : IWifiConfiguration
    {
        public string ssid { get; set; }
        public WifiSecurityType secType { get; set; }
        public string secretKey { get; set; }
    }
}
