/*
 * Byte-sized regions numbered 1–4, with None at 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableInternetServiceRegion : byte
    {
        None = 0,
        NorthAmerica = 1,
        LatinAmerica,
        EuropeMiddleEastAfrica,
        AsiaPacific,
    }
}
