/*
 * Describes a Wi-Fi connection with a status flag, SSID and adapter name.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class WifiProperties : IWifiProperties
    {
        public bool status { get; set; }
        public string ssid { get; set; }
        public string adapterName { get; set; }
    }
}
