/*
 * Wifi measurement failure codes in one byte; Unknown is 255, the largest value a byte holds,
 * which leaves 6 to 254 unnamed.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableWifiErrorCode : byte
    {
        None                      = 0,
        UnknownInternalFailure    = 1,
        UnknownHostPlatformError  = 2,
        AdaptorNotPresent         = 3,
        NotConnected              = 4,
        MetricNotFound            = 5,
        Unknown                   = 255
    }
}
