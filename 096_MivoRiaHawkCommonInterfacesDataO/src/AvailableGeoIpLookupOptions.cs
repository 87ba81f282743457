/*
 * Six GeoIP lookup strategies numbered 0–5 in declaration order, with Default at 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGeoIpLookupOptions
    {
        Default,
        AgentGeoIp,
        AgentGeoIpMaxMind,
        GeoIpAlwaysNoFallBack,
        GeoIpAlwaysMaxMind,
        AgentMaxMind
    }
}
