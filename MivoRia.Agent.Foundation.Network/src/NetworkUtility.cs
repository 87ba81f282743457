using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace MivoRia.Agent.Foundation.Network;

/// <summary>
/// Provides utility methods for network-related operations, including IP address resolution, MAC address retrieval,
/// and network interface management.
/// </summary>
/// <remarks>This class offers static methods to assist with common networking tasks, such as obtaining IP
/// addresses, MAC addresses, and DNS configurations from network interfaces. It also includes methods for identifying
/// network interfaces based on criteria such as the presence of a default gateway or MAC
/// addresses. These utilities are particularly useful for applications requiring low-level network diagnostics or
/// configuration.</remarks>
public static class NetworkUtility
{
     /// <summary>
     /// Gets collection of DNS IP addresses from the specified network interface; if not specified, autofocus on the interface with default gateway.
     /// </summary>
     /// <param name="nic">Network interface object</param>
     /// <returns>Collection of IP addresses; or null if nothing could be found</returns>
     public static IEnumerable<IPAddress>? GetDnsIpAddressesFromNic(NetworkInterface? nic = null)
     {
          // With no argument, every caller of this class resolves to the same adapter, so DNS, IP
          // and MAC values stay consistent with one another.
          nic ??= GetNicWithDefaultGateway();
          return nic?.GetIPProperties()?.DnsAddresses;
     }

     /// <summary>
     /// Gets an IP address from the specified network interface; if not specified, autofocus on the interface with default gateway.
     /// </summary>
     /// <param name="nic">Network interface object</param>
     /// <returns>IP address; or null if nothing could be found</returns>
     public static IPAddress? GetIpFromNic(NetworkInterface? nic = null)
     {
          nic ??= GetNicWithDefaultGateway();
          // IPv4 is preferred; an IPv6 address is returned only when the adapter has no IPv4
          // unicast address at all. The first match in the list order wins.
          return nic?.GetIPProperties()?.UnicastAddresses?.FirstOrDefault(address => address.Address.AddressFamily == AddressFamily.InterNetwork)?.Address
                 ?? nic?.GetIPProperties()?.UnicastAddresses?.FirstOrDefault(address => address.Address.AddressFamily == AddressFamily.InterNetworkV6)?.Address;
     }

     /// <summary>
     /// Gets a MAC address from the specified network interface; if not specified, autofocus on the interface with default gateway.
     /// </summary>
     /// <param name="nic">Network interface object</param>
     /// <returns>MAC address; or null if nothing could be found</returns>
     public static string? GetMacFromNic(NetworkInterface? nic = null)
     {
          nic ??= GetNicWithDefaultGateway();
          // PhysicalAddress.ToString yields uppercase hex without separators, e.g. "001A2B3C4D5E",
          // which is the form GetNicFromMac compares against.
          return nic?.GetPhysicalAddress()?.ToString();
     }

     /// <summary>
     /// Finds a NIC (Network Interface Controller) based on the MAC address.
     /// </summary>
     /// <param name="mac">MAC address</param>
     /// <returns>The NIC that matches the MAC address; or null if nothing could be found</returns>
     public static NetworkInterface? GetNicFromMac(string mac)
     {
          // Null or empty input returns null instead of matching an adapter whose physical address
          // is empty.
          if (string.IsNullOrEmpty(mac))
          {
               return null;
          }

          // Remove optional colon separators.
          var nicMac = mac.Replace(":", "").ToUpperInvariant();

          // Loop through the network adapters.
          foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
          {
               // Loopback is skipped even though its address is empty, so it can never be matched
               // here.
               if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
               {
                    continue;
               }

               // Normalized the same way as the input, so "00:1a:2b:3c:4d:5e" and "001A2B3C4D5E"
               // both match an adapter reporting 001A2B3C4D5E.
               var physicalAddress = nic?.GetPhysicalAddress()?.ToString()?.ToUpperInvariant().Replace(":", "") ?? string.Empty;
               if (nicMac == physicalAddress)
               {
                    return nic;
               }
          }

          return null;
     }

     /// <summary>
     /// Gets the first NIC that has a default gateway.
     /// </summary>
     /// <returns>Network interface object; or null if nothing could be found</returns>
     public static NetworkInterface? GetNicWithDefaultGateway()
     {
          // Enumeration order comes from the operating system, so with several gateway adapters
          // the choice depends on that order.
          foreach (var iNetworkInterface in NetworkInterface.GetAllNetworkInterfaces())
          {
               // Adapters that are down are skipped here, unlike GetFirstNic and GetNicFromMac,
               // which also return adapters that are down.
               if (iNetworkInterface.OperationalStatus != OperationalStatus.Up || iNetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
               {
                    continue;
               }

               var gateways = iNetworkInterface.GetIPProperties()?.GatewayAddresses;
               // Despite the name, this holds an IPv6 gateway when no IPv4 one exists; any gateway
               // of either family qualifies the adapter.
               var v4InterfaceGateway = gateways?.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork)
                                        ?? gateways?.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetworkV6);
               if (v4InterfaceGateway != null)
               {
                    return iNetworkInterface;
               }
          }

          // If no adapter with gateway found, return null.
          return null;
     }

     /// <summary>
     /// Gets the first NIC (excluding Loopback).
     /// </summary>
     /// <returns>Network interface object; or null if nothing could be found</returns>
     public static NetworkInterface? GetFirstNic()
     {
          // Loop through network interfaces.
          foreach (var iNetworkInterface in NetworkInterface.GetAllNetworkInterfaces())
          {
               // No operational status check: the result may be an adapter that is down.
               if (iNetworkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
               {
                    // Return the first one found (excluding Loopback).
                    return iNetworkInterface;
               }
          }

          return null;
     }

     /// <summary>
     /// Determines whether the specified network interface has a non-link-local IPv6 address.
     /// </summary>
     /// <param name="networkInterface">network interface object</param>
     /// <returns>Returns <see langword="true"/> if the network interface has a non-link-local IPv6 address; otherwise, <see langword="false"/>.</returns>
     public static bool HasNonLinkLocalIpv6Address(NetworkInterface networkInterface)
     {
          // Only Ethernet adapters that are up count; wireless and other types always yield false.
          if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet &&
              networkInterface.Supports(NetworkInterfaceComponent.IPv6) &&
              networkInterface.OperationalStatus == OperationalStatus.Up)
          {
               var ipProperties = networkInterface.GetIPProperties();

               foreach (var address in ipProperties.UnicastAddresses)
               {
                    // Link-local addresses (fe80::/10) are present whenever IPv6 is on, so they
                    // are ignored to require a routable address.
                    if (address.Address.AddressFamily == AddressFamily.InterNetworkV6 &&
                        !address.Address.IsIPv6LinkLocal)
                    {
                         return true;
                    }
               }
          }

          return false;
     }

     /// <summary>
     /// Determines whether IPv6 is enabled on any of the <b>Ethernet</b> network interfaces.
     /// </summary>
     /// <returns><c>true</c> if IPv6 is enabled on at least one network interface; otherwise, <c>false</c>.</returns>
     public static bool IsIPv6Enabled()
     {
          // Returns on the first qualifying adapter; false when no adapters are enumerated.
          foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
          {
               if (HasNonLinkLocalIpv6Address(networkInterface))
               {
                    return true;
               }
          }

          return false;
     }
}
