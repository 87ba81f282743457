/*
 * Wifi security types as separate values, not flags; WpaWpa2 is its own member, although 5 also
 * equals Wpa2 | Wpa.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableWifiSecurityType
    {
        None                 = 0,
        Wpa2                 = 1,
        Wep                  = 2,
        Wps                  = 3,
        Wpa                  = 4,
        WpaWpa2              = 5,
    }
}
