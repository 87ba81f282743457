/*
 * Network speed classes stored in a byte. Unknown is 0, the unset default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableNetworkSpeed : byte {
        Unknown = 0,
        Dialup = 1,
        High = 2,
        Corporate = 3,
        Cellular = 4,
    }
}
