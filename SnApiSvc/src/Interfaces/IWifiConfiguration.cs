/*
 * Wifi settings: the network ssid, one of three security types, and the secret key.
 */
namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
	public enum WifiSecurityType { WEP, WPA, WPA2 }
 
    public interface IWifiConfiguration
    {
		string ssid { get; set; }
		WifiSecurityType secType { get; set; }
		string secretKey { get; set; }
	}
}
