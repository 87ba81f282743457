/*
 * Holds WPT test options as bit flags; LightHouse is bit 1, and None means no option is set.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [System.Flags]
    public enum AvailableWptTestOptionBitFlags
    {
        None = 0x00,
        LightHouse = 1,
    }
}
