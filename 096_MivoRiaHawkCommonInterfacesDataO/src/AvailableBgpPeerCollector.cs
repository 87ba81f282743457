/*
 * Byte-sized route collector sources numbered 1–3; no member has the value 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableBgpPeerCollector : byte
    {
        Mivoria = 1,
        RIPE_NCC,
        Routeviews,
    }
}
