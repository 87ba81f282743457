/*
 * Finds the services whose IP range contains an address. The dictionary is keyed by a string part
 * of the address supplied by the caller, and each bucket's ranges are then checked against the
 * full address bytes. SetIpAddress must be called before lookups for an address. Its bytes are
 * computed lazily on the first lookup and reused until the next SetIpAddress, so an instance
 * carries per-address state between calls.
 */
using MivoRia.Common.Core.Web;
using IpAddress = MivoRia.Common.Core.Web.IPAddressStruct;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;

public class InternetServiceDetailsIpPrefixLookup : InternetServiceDetailsLookupAbstract<string, InternetServiceIpRangeData, string> {
    private IpAddress _ipAddressToLookup;
    private byte[] _ipAddressBytes;
    internal static readonly InternetServiceDetailsIpPrefixLookup Empty = new();
    private byte[] _ipV4ReuseBuffer;
    private byte[] _ipV6ReuseBuffer;

    public InternetServiceDetailsIpPrefixLookup(InternetServiceDetailsIpPrefixLookup other) : base(other) {
    }

    public InternetServiceDetailsIpPrefixLookup() {
    }

    public void SetIpAddress(IpAddress ipAddress) {
        _ipAddressToLookup = ipAddress;
        // Clearing the cached bytes forces the next lookup to convert the new address.
        _ipAddressBytes = default;
    }


    protected override IEnumerable<(int serviceId, int referenceId)> LookupServices(Dictionary<string, List<(InternetServiceIpRangeData, int referenceId)>> dictionary, string ipAddressPart) {
        List<(InternetServiceIpRangeData, int referenceId)> servicesIpRange = null;
        // A null dictionary or a missing key yields nothing before any byte conversion is done.
        if (!(dictionary?.TryGetValue(ipAddressPart, out servicesIpRange) ?? false))
            yield break;

        if (_ipAddressBytes == null) {
            var isIpV4 = _ipAddressToLookup.IsIPv4;
            if (isIpV4) {
                _ipV4ReuseBuffer ??= new byte[4];
            } else if (_ipV6ReuseBuffer == null)
                _ipV6ReuseBuffer = new byte[16];
            // A 4-byte buffer for IPv4 or a 16-byte buffer for IPv6 is allocated at most once per
            // instance and passed in on every conversion.
            _ipAddressBytes = _ipAddressToLookup.GetAddressBytes(isIpV4 ? _ipV4ReuseBuffer : _ipV6ReuseBuffer);
        }

        foreach (var (serviceIpRange, detailsId) in servicesIpRange) {
            if (serviceIpRange.IsMatch(_ipAddressBytes))
                yield return (serviceIpRange.InternetServiceId, detailsId);
        }
    }
}
