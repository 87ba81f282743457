/*
 * The five regional internet registries as bytes 1–5; no member has the value 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableBgpPeerRegistry : byte
    {
        AFRINIC = 1,
        APNIC,
        ARIN,
        LACNIC,
        RIPE_NCC,
    }
}
