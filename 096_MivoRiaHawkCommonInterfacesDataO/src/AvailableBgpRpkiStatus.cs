/*
 * Byte-sized RPKI validation outcome; NotFound is 0 and therefore the default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableBgpRpkiStatus : byte
    {
        NotFound,
        Valid,
        Invalid,
    }
}
