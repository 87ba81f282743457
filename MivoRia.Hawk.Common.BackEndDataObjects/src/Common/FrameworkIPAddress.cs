using MivoRia.Common.Core.Web;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// Data-contract form of an IP address, in the member layout the .NET Framework used for
    /// System.Net.IPAddress (which .NET no longer serializes): the records' [DataMember] address
    /// properties convert through it.
    /// </summary>
    [DataContract(Name = "IPAddress", Namespace = "http://schemas.datacontract.org/2004/07/System.Net")]
    public class FrameworkIPAddress
    {
        /// <summary>IPv4: the four bytes in network order, little-endian packed (m_Address).</summary>
        [DataMember(Name = "m_Address")]
        public long Address { get; set; }

        [DataMember(Name = "m_Family")]
        public AddressFamily Family { get; set; }

        /// <summary>IPv6: the eight 16-bit groups (m_Numbers).</summary>
        [DataMember(Name = "m_Numbers")]
        public ushort[] Numbers { get; set; }

        [DataMember(Name = "m_ScopeId")]
        public long ScopeId { get; set; }

        public static FrameworkIPAddress FromIPAddress(IPAddress address)
        {
            // A null address gives null, so optional address members round-trip as absent.
            if (address == null) return null;
            var result = new FrameworkIPAddress { Family = address.AddressFamily };
            byte[] bytes = address.GetAddressBytes();
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                result.Numbers = new ushort[8];
                // Each group is two address bytes, high byte first; bytes 0x20, 0x01 give group
                // 0x2001.
                for (int i = 0; i < 8; i++) result.Numbers[i] = (ushort)((bytes[2 * i] << 8) | bytes[2 * i + 1]);
                result.ScopeId = address.ScopeId;
            }
            else
            {
                result.Address = (uint)(bytes[0] | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24));
            }
            return result;
        }

        public static IPAddress ToIPAddress(FrameworkIPAddress value)
        {
            if (value == null) return null;
            // Any family other than IPv6 is rebuilt from Address as IPv4.
            if (value.Family != AddressFamily.InterNetworkV6) return new IPAddress(value.Address);
            var bytes = new byte[16];
            // A null or short Numbers leaves the remaining groups zero, and groups past the eighth
            // are ignored.
            for (int i = 0; i < 8 && i < (value.Numbers?.Length ?? 0); i++)
            {
                bytes[2 * i] = (byte)(value.Numbers[i] >> 8);
                bytes[2 * i + 1] = (byte)value.Numbers[i];
            }
            return new IPAddress(bytes, value.ScopeId);
        }

        /// <summary>
        /// A struct with no value gives null, like a null IPAddress.
        /// </summary>
        public static FrameworkIPAddress FromIPAddressStruct(IPAddressStruct? address) =>
            address.HasValue ? FromIPAddress(address.Value.ToIPAddressObject()) : null;

        public static IPAddressStruct? ToIPAddressStruct(FrameworkIPAddress value) =>
            IPAddressStruct.FromIPAddress(ToIPAddress(value));
    }
}
