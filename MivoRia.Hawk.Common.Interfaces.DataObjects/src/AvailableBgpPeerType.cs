namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the bgp peer type options that can be attributed to a bgp peer.
/// </summary>
public enum AvailableBgpPeerType : byte
{
/// <summary>
/// Starts at 1, so a zero byte means no type was set; IPv6 and IPv4And6 take 2 and 3 implicitly.
/// </summary>
IPv4 = 1,
IPv6,
IPv4And6,
        // members the BackEndDataObjects code (022/084) uses
        Both = 4,
        V4Only = 5,
        V4v6 = 6,
        V6Only = 7
    }
}
