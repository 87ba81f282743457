/*
 * Editions Standard 1, Light 2, Free 3 and Unknown 255; no member has the value 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableSyntheticLocationEdition
    {
        Standard = 1,
        Light = 2,
        Free = 3,
        Unknown = 255
    }
}
