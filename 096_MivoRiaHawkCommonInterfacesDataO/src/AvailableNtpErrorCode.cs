/*
 * NTP error codes stored in a byte. Unknown is 255, the largest byte value.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableNtpErrorCode : byte {
        None = 0,
        Timeout = 1,
        DnsFailure = 2,
        ConnectionFailure = 3,
        OtherAddressFailure = 58,
        Unknown = 255,
    }
}
