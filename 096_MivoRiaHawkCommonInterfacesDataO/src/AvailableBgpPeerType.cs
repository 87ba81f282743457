/*
 * Byte-sized peer address families 1–3, where 3 means both IPv4 and IPv6.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableBgpPeerType : byte
    {
        IPv4 = 1,
        IPv6,
        IPv4And6,
    }
}
