namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the bgp peer registry options that can be attributed to a bgp peer.
/// </summary>
public enum AvailableBgpPeerRegistry : byte
{
/// <summary>
/// African Network Information Centre
/// </summary>
AFRINIC = 1,

/// <summary>
/// Asia-Pacific Network Information Centre
/// </summary>
APNIC,

/// <summary>
/// American Registry for Internet Numbers
/// </summary>
ARIN,

/// <summary>
/// Latin America and Caribbean Network Information Centre
/// </summary>
LACNIC,

/// <summary>
/// Réseaux IP Européens Network Coordination Centre
/// </summary>
RIPE_NCC
}
}
