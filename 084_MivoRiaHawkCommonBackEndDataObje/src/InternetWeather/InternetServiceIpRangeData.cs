/*
 * Describes one address range owned by an internet service, built from prefix bytes and a bit
 * count, with start and end addresses computed up front. Ranges order themselves so that a sorted
 * collection can be searched. A second constructor builds a probe holding a single address and no
 * end, and CompareTo places that probe relative to a range instead of ordering it. IsMatch checks
 * membership from the prefix bytes and bit count, not from the start and end addresses.
 */
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;

public class InternetServiceIpRangeData : IComparable<InternetServiceIpRangeData> {
    private byte _cidrBits;
    private byte[] _ipRangeBytes;
    private int _internetServiceId;

    public byte[] IpRangeBytes { get => _ipRangeBytes; }
    public byte CidrBits { get => _cidrBits; }
    public int InternetServiceId { get => _internetServiceId; }
    public byte[] StartingIPAddressBytes { get; internal set; }
    public byte[] EndingIPAddressBytes { get; internal set; }

    public InternetServiceIpRangeData(int internetServiceId, byte[] ipRangeBytes, byte cidrBits) {
        _internetServiceId = internetServiceId;
        _cidrBits = cidrBits;
        _ipRangeBytes = ipRangeBytes;
        IPAddressUtility.GetIpAddressRange(new IPAddressStruct(ipRangeBytes), cidrBits, out var startIp, out var endIp);
        StartingIPAddressBytes = startIp.GetAddressBytes();
        EndingIPAddressBytes = endIp.GetAddressBytes();
    }

    /// <summary>
    /// A probe has no range bytes or end address, so IsMatch on it always returns false and its
    /// CidrBits is 0.
    /// </summary>
    public InternetServiceIpRangeData(byte[] singleIpBytes) {
        StartingIPAddressBytes = singleIpBytes;
    }

    public bool IsMatch(byte[] ipAddressBytesExternal) {
        return ipAddressBytesExternal != null && _ipRangeBytes != null && IPAddressUtility.IsInIpRange(ipAddressBytesExternal, _ipRangeBytes, cidrBits: _cidrBits);
    }

    internal int CompareTo(byte[] addressBytes) {
        var ipEndResult = IPAddressUtility.CompareIPAddresses(this.EndingIPAddressBytes, addressBytes);
        if (ipEndResult < 0)
            return -1;
        if (ipEndResult > 0) {
            ipEndResult = IPAddressUtility.CompareIPAddresses(addressBytes, this.StartingIPAddressBytes);
            if (ipEndResult < 0)
                return 1;
        }

        return 0;
    }

    public int CompareTo(InternetServiceIpRangeData other) {
        // A single-address probe is compared by where its address falls, which lets it find its
        // containing range; full ranges are ordered by start address, then by end address.
        if (other.EndingIPAddressBytes == null)
            return CompareTo(other.StartingIPAddressBytes);
        var startResult = IPAddressUtility.CompareIPAddresses(this.StartingIPAddressBytes, other.StartingIPAddressBytes);
        if (startResult != 0)
            return startResult;
        return IPAddressUtility.CompareIPAddresses(this.EndingIPAddressBytes, other.EndingIPAddressBytes);
    }

    public override string ToString() {
        // For a probe, the end address prints as empty text and Cidr prints as 0.
        return $"Start IP:{new System.Net.IPAddress(this.StartingIPAddressBytes)}, End IP: {(this.EndingIPAddressBytes != null ? new System.Net.IPAddress(this.EndingIPAddressBytes) : null)}, " +
              $"Cidr = {this._cidrBits}";
    }
}
