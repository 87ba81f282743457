/*
 * Decides whether an IP address or a domain string is allowed by a list of restricted-IP entries.
 * Localhost forms and IPv6 link-local addresses are always allowed. In each matching method, the
 * result starts as the opposite of onlyAllowRestricted and flips on the first matching entry. The
 * list therefore acts as an allow list when the flag is true and as a deny list when it is false.
 */
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Globalization;

using MivoRia.Common.Core.Utility;


namespace MivoRia.Common.Server.Restricted
{
	public static class RestrictedIPUtility
	{
		private const int IPv6LinkLocalPrefixLength = 4;
		private const int IPv6LinkLocalMin = 0xFE80;
		private const int IPv6LinkLocalMax = 0xFEBF;

		private const string LocalHostIpAddress = "127.0.0.1";
		private const string LocalHostIpAddressV6 = "::1";
		private const string LocalHostDomain = "localhost";

		/// <summary>
		/// With onlyAllowRestricted set to true, a listed address gives true and an unlisted one
		/// gives false; with the flag false, the same cases give false and true. A null address
		/// gives false, and a null or empty list leaves the starting value.
		/// </summary>
		public static bool IsMatch(IPAddress address, IList<RestrictedIPData> listRestricted, bool onlyAllowRestricted)
		{
			// Declare variables
			bool toReturn;

			if(null == address)
			{
				return false;
			}

			toReturn = !onlyAllowRestricted;
			int count = null != listRestricted ? listRestricted.Count : 0;
			RestrictedIPData restricted = null;

			if(!IsLocalhostMatch(address))
			{
				if(0 < count)
				{
					for(int index = 0; index < count; index++)
					{
						restricted = listRestricted[index];
						if(restricted.IsMatch(address))
						{
							toReturn = !toReturn;
							break;
						}
					}
				}
			}
			else
			{
				toReturn = true;
			}

			return toReturn;
		}

		public static bool IsMatch(string domain, IList<RestrictedIPData> listRestricted, bool onlyAllowRestricted)
		{
			// Declare variables
			bool toReturn;

			if(null == domain)
			{
				return false;
			}

			toReturn = !onlyAllowRestricted;
			int count = null != listRestricted ? listRestricted.Count : 0;
			RestrictedIPData restricted = null;

			if(!IsLocalhostMatch(domain))
			{
				if(0 < count)
				{
					for(int index = 0; index < count; index++)
					{
						restricted = listRestricted[index];
						if(restricted.IsMatch(domain))
						{
							toReturn = !toReturn;
							break;
						}
					}
				}
			}
			else
			{
				toReturn = true;
			}

			return toReturn;
		}

		public static bool IsMatchDomainOrIPAddress(string domainOrIPAddress, IList<RestrictedIPData> listRestricted, bool onlyAllowRestricted)
		{
			// Declare variables
			RestrictedIPData data;

			return IsMatchDomainOrIPAddress(domainOrIPAddress, listRestricted, onlyAllowRestricted, out data);
		}

		/// <summary>
		/// data is null on entry and for localhost input. After a loop with no match, it holds the
		/// last entry tested, so only the return value shows whether a match was found.
		/// </summary>
		public static bool IsMatchDomainOrIPAddress(string domainOrIPAddress, IList<RestrictedIPData> listRestricted, bool onlyAllowRestricted, out RestrictedIPData data)
		{
			// Declare variables
			bool toReturn;

			data = null;
			if(null == domainOrIPAddress)
			{
				return false;
			}

			toReturn = !onlyAllowRestricted;
			int count = null != listRestricted ? listRestricted.Count : 0;

			if(!IsLocalhostMatch(domainOrIPAddress))
			{
				if(0 < count)
				{
					for(int index = 0; index < count; index++)
					{
						data = listRestricted[index];
						if(data.IsMatchDomainOrIPAddress(domainOrIPAddress))
						{
							toReturn = !toReturn;
							break;
						}
					}
				}
			}
			else
			{
				toReturn = true;
			}

			return toReturn;
		}

		public static bool IsLocalhostMatch(IPAddress address)
		{
			// Declare variables
			bool toReturn = false;

			if(null != address)
			{
				string string1 = address.ToString();

				toReturn = (string1.Equals(LocalHostIpAddress)) || (string1.Equals(LocalHostIpAddressV6)) || IsIPv6LinkLocal(string1);
			}

			return toReturn;
		}

		/// <summary>
		/// Uses exact, case-sensitive comparisons, so other loopback addresses or a differently
		/// cased host name do not match.
		/// </summary>
		public static bool IsLocalhostMatch(string domainOrIPAddress)
		{
			return
				(null != domainOrIPAddress) &&
				(
					(domainOrIPAddress.Equals(LocalHostIpAddress)) ||
					(domainOrIPAddress.Equals(LocalHostIpAddressV6)) ||
					(domainOrIPAddress.Equals(LocalHostDomain)) ||
					IsIPv6LinkLocal(domainOrIPAddress)
				);
		}

		public static bool IsIPv6LinkLocal(string address)
		{
			// The address is parsed as an IPv6 address, and its leading 16 bits are checked.
			//  http://en.wikipedia.org/wiki/Link-local_address#IPv6
			//  http://tools.ietf.org/html/rfc5156#section-2.6
			//  http://tools.ietf.org/html/rfc5156#appendix-A

			// Declare variables
			bool toReturn = false;
			int prefix;
			IPAddress parsed;

			// Null and strings of four characters or fewer are rejected before parsing. "::1" is
			// too short, but it is matched separately as localhost.
			if ((address?.Length ?? 0) > IPv6LinkLocalPrefixLength)
			{
				if (IPAddress.TryParse(address, out parsed) && parsed.AddressFamily == AddressFamily.InterNetworkV6)
				{
					byte[] bytes = parsed.GetAddressBytes();
					// The range FE80 to FEBF is the fe80::/10 link-local block. For example,
					// fe80::1 gives FE80 and matches, while fec0::1 gives FEC0 and does not.
					prefix = (bytes[0] << 8) | bytes[1];

					// Check!
					toReturn = (prefix >= IPv6LinkLocalMin) && (prefix <= IPv6LinkLocalMax);
				}
			}

			return toReturn;
		}
	}
}
