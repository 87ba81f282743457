using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace MivoRia.Common.Core.Utility {
	/// <summary>
	/// The network utility
	/// </summary>
	public static class NetworkUtility {
		/// <summary>
		/// Gets the DNS ip addresses from NIC.
		/// </summary>
		/// <param name="nic">The NIC.</param>
		/// <returns>IEnumerable&lt;IPAddress&gt;.</returns>
		public static IEnumerable < IPAddress > GetDnsIpAddressesFromNic( NetworkInterface nic = null ) {
			// When no adapter is passed, the one with a default gateway is used; if none has one,
			// the result is null rather than an empty list.
			if ( nic == null )
				nic = GetNicWithDefaultGateway();

			return nic?.GetIPProperties()?.DnsAddresses;
		}

		/// <summary>
		/// Gets the ip from NIC.
		/// </summary>
		/// <param name="nic">The NIC.</param>
		/// <returns>IPAddress.</returns>
		public static System.Net.IPAddress GetIpFromNic( NetworkInterface nic = null ) {
			if ( nic == null )
				nic = GetNicWithDefaultGateway();

			// IPv4 is preferred; the first IPv4 unicast address wins even when the adapter also
			// has IPv6 addresses.
			var ipAddress = nic?.GetIPProperties()?.UnicastAddresses?.FirstOrDefault( d => d.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork )?.Address;

			// IPv6 is only a fallback, so an IPv6-only adapter still yields an address.
			if ( ipAddress == null )
				ipAddress = nic?.GetIPProperties()?.UnicastAddresses?.FirstOrDefault( d => d.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 )?.Address;

			return ipAddress;
		}

		/// <summary>
		/// Gets the mac from NIC.
		/// </summary>
		/// <param name="nic">The NIC.</param>
		/// <returns>System.String.</returns>
		public static string GetMacFromNic( NetworkInterface nic = null ) {
			if ( nic == null )
				nic = GetNicWithDefaultGateway();

			return nic?.GetPhysicalAddress()?.ToString();
		}

		/// <summary>
		/// Gets the NIC from mac.
		/// </summary>
		/// <param name="mac">The mac.</param>
		/// <returns>NetworkInterface.</returns>
		public static NetworkInterface GetNicFromMac( string mac ) {
			if ( string.IsNullOrEmpty( mac ) ) return null;

			// Colons are stripped and case ignored, so "aa:bb:cc:dd:ee:ff" matches "AABBCCDDEEFF";
			// other separators such as dashes are kept and will not match.
			var macSanitized = mac.Replace( ":", "" ).ToUpperInvariant();

			foreach ( var item in NetworkInterface.GetAllNetworkInterfaces() ) {
				// Loopback is skipped so its address is never matched.
				if ( item.NetworkInterfaceType == NetworkInterfaceType.Loopback ) continue;

				if ( macSanitized == ( item?.GetPhysicalAddress()?.ToString()?.ToUpperInvariant().Replace( ":", "" ) ?? string.Empty ) )
					return item;
			}

			return null;
		}

		/// <summary>
		/// Gets the NIC with default gateway.
		/// </summary>
		/// <returns>NetworkInterface.</returns>
		public static NetworkInterface GetNicWithDefaultGateway() {
			// Only adapters that are up and not loopback qualify; the first one in enumeration
			// order with an IPv4 or IPv6 gateway is returned.
			foreach ( var item in NetworkInterface.GetAllNetworkInterfaces() )
				if ( item.OperationalStatus == OperationalStatus.Up &&
					item.NetworkInterfaceType != NetworkInterfaceType.Loopback ) {

					var gateways = item.GetIPProperties()?.GatewayAddresses;

					var gatewayAddress = gateways?.FirstOrDefault( g => g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork );
					if ( gatewayAddress == null )
						gatewayAddress = gateways?.FirstOrDefault( g => g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 );

					if ( gatewayAddress != null )
						return item;
				}

			return null;
		}

		/// <summary>
		/// Gets the first NIC.
		/// </summary>
		/// <returns>NetworkInterface.</returns>
		/// <summary>
		/// True when the adapter has a unicast IPv6 address that is not link-local (fe80::/10).
		/// </summary>
		public static bool HasNonLinkLocalIpv6Address( NetworkInterface nic ) {
			if( null == nic ) return false;
			foreach( UnicastIPAddressInformation info in nic.GetIPProperties().UnicastAddresses ) {
				if( System.Net.Sockets.AddressFamily.InterNetworkV6 == info.Address.AddressFamily && !info.Address.IsIPv6LinkLocal ) return true;
			}
			return false;
		}

		public static NetworkInterface GetFirstNic() {
			// Returns the first non-loopback adapter whatever its status, so it may be down.
			foreach ( var item in NetworkInterface.GetAllNetworkInterfaces() ) {
				if ( item.NetworkInterfaceType == NetworkInterfaceType.Loopback ) continue;
				return item;
			}

			return null;
		}
	}
}
