/*
 * Wifi state of an adapter: a status flag, the ssid and the adapter name.
 */
namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface IWifiProperties
    {
        bool status { get; set; }
        string ssid { get; set; }
        string adapterName { get; set; }
    }
}
