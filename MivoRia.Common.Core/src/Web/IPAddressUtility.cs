using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Linq;
namespace MivoRia.Common.Core.Web
{
	/// <summary>
	/// Utility for IP Address and IP ranges.
	/// </summary>
	public static class IPAddressUtility
	{
		/// <summary>
		/// IPV4 byte address length
		/// </summary>
		public const int IpAddressv4Length = 4;
		/// <summary>
		/// IPv6 byte addrerss length
		/// </summary>
		public const int IpAddressv6Length = 16;
		/// <summary>
		/// IpV4 max CIDR bits.
		/// </summary>
		public const int MaxCidrBitsIPv4 = 32;
		/// <summary>
		/// IpV6 max CIDR bits.
		/// </summary>
		public const int MaxCidrBitsIPv6 = 128;
		/// <summary>
		/// Separator
		/// </summary>
		public const char SeparatorMachineNameMACAddress = ':';

		/// <summary>
		/// Anonymizes the IP address
		/// </summary>
		/// <param name="addr">The IPAddress to be anonymized</param>
		/// <returns>IPAddress anonymized</returns>
		public static IPAddress Anonymize(IPAddress addr)
		{
			if (addr == null)
			{
				return null;
			}

			byte[] addrBytes = addr.GetAddressBytes();
			int length = addrBytes.Length;
			int index = length - 1;
			int offset = length == IpAddressv6Length ? 8 : index;
			for (int i = offset; i <= index; i++)
			{
				addrBytes[i] = 0;
			}
			return new IPAddress(addrBytes);
		}

		/// <summary>
		/// Anonymizes the IP address
		/// </summary>
		/// <param name="addr">The IPAddress to be anonymized</param>
		/// <returns>IPAddress anonymized</returns>
		public static IPAddressStruct? Anonymize(IPAddressStruct? addr)
		{
			if (!addr.HasValue)
			{
				return null;
			}

			byte[] addrBytes = addr.Value.GetAddressBytes();
			int length = addrBytes.Length;
			int index = length - 1;
			int offset = length == IpAddressv6Length ? 8 : index;
			for (int i = offset; i <= index; i++)
			{
				addrBytes[i] = 0;
			}
			return new IPAddressStruct(addrBytes);
		}

		/// <summary>
		/// Compare two IP addresses
		/// </summary>
		/// <param name="ipAddressBytes1">Array of byte 1 to compare</param>
		/// <param name="ipAddressBytes2">Array of byte 2 to compare</param>
		/// <returns>
		/// 0 - the ip addresses are equals.
		/// 1 - ip2 &gt; ip1
		/// -1 - ip1 &gt; ip2
		/// </returns>
		public static int CompareIPAddresses(byte[] ipAddressBytes1, byte[] ipAddressBytes2)
		{
			// IP addresses must be of the same length.
			int addrBytes1Length = ipAddressBytes1.Length;
			int addrBytes2Length = ipAddressBytes2.Length;
			// A shorter array always sorts first, so a 4-byte array is less than any 16-byte
			// array. Equal lengths compare byte by byte from the most significant. The result is
			// -1 when the first argument is smaller and 1 when it is larger.
			if (addrBytes1Length < addrBytes2Length)
			{
				return -1;
			}
			if (addrBytes1Length > addrBytes2Length)
			{
				return 1;
			}

			// We are sure the 2 IP addresses are the same length, even if they may not be strictly IPV4 or IPV6
			for (int i = 0; i < addrBytes1Length; ++i)
			{
				if (ipAddressBytes1[i] < ipAddressBytes2[i])
				{
					return -1;
				}
				if (ipAddressBytes1[i] > ipAddressBytes2[i])
				{
					return 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Compare the bytes of the addrBytes2 to the IPV6 version of addr.
		/// </summary>
		/// <param name="bytes">byte array of Ip address</param>
		/// <param name="ip2"></param>
		/// <returns>
		/// 0 - the ip addresses are equals.
		/// 1 - ip2 > ip1
		/// -1 - ip1 > ip2
		/// </returns>
		public static int CompareIPAddresses(byte[] bytes, IPAddress ip2)
		{
			// ip2 is always widened to 16 bytes, so a 4-byte array passed as bytes always yields
			// -1.
			return CompareIPAddresses(bytes, ip2.MapToIPv6().GetAddressBytes());
		}

		/// <summary>
		/// Compare the bytes of the addrBytes2 to the IPV6 version of addr.
		/// </summary>
		/// <param name="bytes">byte array of Ip address</param>
		/// <param name="ip2"></param>
		/// <returns>
		/// 0 - the ip addresses are equals.
		/// 1 - ip2 > ip1
		/// -1 - ip1 > ip2
		/// </returns>
		public static int CompareIPAddresses(byte[] bytes, IPAddressStruct ip2)
		{
			return CompareIPAddresses(bytes, ip2.GetIPv6AddressBytes());
		}
		/// <summary>
		/// Compare two IP addresses
		/// </summary>
		/// <param name="ip1">The first IP</param>
		/// <param name="ip2">The second IP</param>
		/// <returns>
		/// 0 - the ip addresses are equals.
		/// 1 - ip2 > ip1
		/// -1 - ip1 > ip2
		/// </returns>
		public static int CompareIPAddresses(IPAddress ip1, IPAddress ip2)
		{
			// Mapping both addresses to IPv6 lets an IPv4 and an IPv6 address be ordered together.
			// An IPv4 address becomes ::ffff:a.b.c.d.
			ip1 = ip1.MapToIPv6();
			ip2 = ip2.MapToIPv6();
			byte[] addrBytes1 = ip1.GetAddressBytes();
			byte[] addrBytes2 = ip2.GetAddressBytes();
			return CompareIPAddresses(addrBytes1, addrBytes2);
		}

		/// <summary>
		/// Compare two IP addresses
		/// </summary>
		/// <param name="ip1">The first IP</param>
		/// <param name="ip2">The second IP</param>
		/// <returns>
		/// 0 - the ip addresses are equals.
		/// 1 - ip2 > ip1
		/// -1 - ip1 > ip2
		/// </returns>
		public static int CompareIPAddresses(IPAddressStruct ip1, IPAddress ip2)
		{
			ip2 = ip2.MapToIPv6();
			byte[] addrBytes1 = ip1.GetIPv6AddressBytes();
			byte[] addrBytes2 = ip2.GetAddressBytes();
			return CompareIPAddresses(addrBytes1, addrBytes2);
		}

		/// <summary>
		/// Compare two IP addresses
		/// </summary>
		/// <param name="ip1">The first IP</param>
		/// <param name="ip2">The second IP</param>
		/// <returns>
		/// 0 - the ip addresses are equals.
		/// 1 - ip2 > ip1
		/// -1 - ip1 > ip2
		/// </returns>
		public static int CompareIPAddresses(IPAddressStruct ip1, IPAddressStruct ip2)
		{
			return ip1.CompareTo(ip2);
		}

		/// <summary>
		/// Gets a number from the byte array of the address.
		/// The offset is the index to start counting from.
		/// </summary>
		/// <param name="addrBytes"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public static uint ConvertIPAddressBytesToInteger(byte[] addrBytes, int offset)
		{
			// Reads four bytes big-endian starting at offset, so offset + 3 must be inside the
			// array. Example: 192,168,1,2 gives 0xC0A80102. The shift by IpAddressv6Length is a
			// shift by 16.
			uint mask = ((uint)addrBytes[offset] << 24)
				+ ((uint)addrBytes[offset + 1] << IPAddressUtility.IpAddressv6Length)
				+ (uint)((uint)addrBytes[offset + 2] << 8)
				+ (uint)addrBytes[offset + 3];
			return mask;
		}

		/// <summary>
		/// Convert an IP address with CIDR bits into 2 IP addresses that represent a range.
		/// </summary>
		/// <param name="input">The input string is of the form: IP separator CIDR.</param>
		/// <param name="separator">Separator between IP and CIDR value.</param>
		/// <param name="start">The starting IP address if 'input' was validated.  Null otherwise. </param>
		/// <param name="end">The ending IP address if 'input' was validated.  Null otherwise.</param>
		/// <param name="cidr">The cidr of input.</param>
		public static void GetIpAddressRange(string input, char separator, out IPAddress start, out IPAddress end, out byte cidr)
		{
			start = null;
			end = null;
			cidr = 0;
			IPAddress ip;
			string[] splitInput = input.Split(separator);
			// The split must give exactly two parts, so the separator cannot occur inside the
			// address text. With ':' as separator, IPv6 input never parses. A cidr of 0, or any
			// failed parse, leaves start and end null and cidr 0.
			if ((splitInput.Length == 2) && IPAddress.TryParse(splitInput[0], out ip) && byte.TryParse(splitInput[1], out cidr) && (cidr > 0))
			{
				GetIpAddressRange(ip, ref cidr, out start, out end);
			}
		}

		/// <summary>
		/// Convert an IP address with CIDR bits into 2 IP addresses that represent a range.
		/// </summary>
		/// <param name="input"> The input string is of the form: IP separator CIDR.</param>
		/// <param name="separator">Separator between IP and CIDR value.</param>
		/// <param name="start"> The starting IP address if 'input' was validated.  Null otherwise.</param>
		/// <param name="end">The ending IP address if 'input' was validated.  Null otherwise.</param>
		/// <param name="cidr"> The cidr of input.</param>
		public static void GetIpAddressRange(string input, char separator, out IPAddressStruct start, out IPAddressStruct end, out byte cidr)
		{
			start = default;
			end = default;
			cidr = 0;
			IPAddressStruct ip;
			string[] splitInput = input.Split(separator);
			// Same rules as the IPAddress overload. On failure, start and end stay default.
			if ((splitInput.Length == 2) && IPAddressStruct.TryParse(splitInput[0], out ip) && byte.TryParse(splitInput[1], out cidr) && (cidr > 0))
			{
				GetIpAddressRange(ip, ref cidr, out start, out end);
			}
		}

		/// <summary>
		/// Convert an IP address with CIDR bits into 2 IP addresses that represent a range.
		/// </summary>
		/// <param name="input">The IPAddress.</param>
		/// <param name="cidr">CIDER bits.</param>
		/// <param name="start">The starting IP address if 'input' was validated.  Null otherwise. </param>
		/// <param name="end">The ending IP address if 'input' was validated.  Null otherwise.</param>
		public static void GetIpAddressRange(IPAddress input, byte cidr, out IPAddress start, out IPAddress end)
		{
			GetIpAddressRange(input, ref cidr, out start, out end);
		}

		/// <summary>
		/// Convert an IP address with CIDR bits into 2 IP addresses that represent a range.
		/// </summary>
		/// <param name="input">The IPAddress.</param>
		/// <param name="cidr">CIDER bits.</param>
		/// <param name="start">The starting IP address if 'input' was validated.  Null otherwise. </param>
		/// <param name="end">The ending IP address if 'input' was validated.  Null otherwise.</param>
		public static void GetIpAddressRange(IPAddressStruct input, byte cidr, out IPAddressStruct start, out IPAddressStruct end)
		{
			GetIpAddressRange(input, ref cidr, out start, out end);
		}
		/// <summary>
		/// Convert an IP address with CIDR bits into 2 IP addresses that represent a range.
		/// </summary>
		/// <param name="input">The IPAddress</param>
		/// <param name="cidr">CIDR bits.</param>
		/// <param name="start">The starting IP address if 'input' was validated.  Null otherwise.</param>
		/// <param name="end">The ending IP address if 'input' was validated.  Null otherwise.</param>
		public static void GetIpAddressRange(IPAddress input, ref byte cidr, out IPAddress start, out IPAddress end)
		{
			byte[] startBytes, endBytes;
			GetIpAddressRange(input.GetAddressBytes(), ref cidr, out startBytes, out endBytes);
			// cidr is passed by ref because a value at or above the family maximum is clamped to
			// that maximum. In that case the helper returns null arrays, and both ends are the
			// input address itself.
			start = (startBytes == null) ? input : new IPAddress(startBytes);
			end = (endBytes == null) ? input : new IPAddress(endBytes);
		}

		/// <summary>
		/// Convert an IP address with CIDR bits into 2 IP addresses that represent a range.
		/// </summary>
		/// <param name="input">The IPAddress</param>
		/// <param name="cidr">CIDR bits.</param>
		/// <param name="start">The starting IP address if 'input' was validated.  Null otherwise.</param>
		/// <param name="end">The ending IP address if 'input' was validated.  Null otherwise.</param>
		public static void GetIpAddressRange(IPAddressStruct input, ref byte cidr, out IPAddressStruct start, out IPAddressStruct end)
		{
			GetIpAddressRange(input.GetAddressBytes(), ref cidr, out byte[] startBytes, out byte[] endBytes);
			start = (startBytes == null) ? input : new IPAddressStruct(startBytes);
			end = (endBytes == null) ? input : new IPAddressStruct(endBytes);
		}

		/// <summary>
		/// Convert to IP address to an integer.
		/// </summary>
		/// <param name="ip">The IPAddress</param>
		/// <returns></returns>
		public static long ConvertIPAddressToLongMachineOrder(IPAddress ip)
		{
			byte[] addrBytes = ip.GetAddressBytes();
			int length = addrBytes.Length;
			if (length > IpAddressv4Length)
				throw new ArgumentOutOfRangeException("The IP address must be a IPV4 address. ");
			long addressValue = (addrBytes[3] << 24) + (addrBytes[2] << IpAddressv6Length)
				+ (addrBytes[1] << 8) + addrBytes[0];
			return (uint)addressValue;
		}

		/// <summary>
		/// Increments the IP address by the increment.
		/// </summary>
		/// <param name="ip"></param>
		/// <returns></returns>
		public static IPAddress Increment(IPAddress ip)
		{
			return new IPAddress(Increment(ip.GetAddressBytes()));
		}

		/// <summary>
		/// Increments the IP address by the increment.
		/// </summary>
		/// <param name="ip"></param>
		/// <returns></returns>
		public static IPAddressStruct Increment(IPAddressStruct ip)
		{
			return new IPAddressStruct(Increment(ip.GetAddressBytes()));
		}

		/// <summary>
		/// Decrements the IP address by the increment.
		/// </summary>
		/// <param name="ip"></param>
		/// <returns></returns>
		public static IPAddress Decrement(IPAddress ip)
		{
			return new IPAddress(Decrement(ip.GetAddressBytes()));
		}

		/// <summary>
		/// Decrements the IP address by the increment.
		/// </summary>
		/// <param name="ip"></param>
		/// <returns></returns>
		public static IPAddressStruct Decrement(IPAddressStruct ip)
		{
			return new IPAddressStruct(Decrement(ip.GetAddressBytes()));
		}


		/// <summary>
		/// Copy the IP object.
		/// </summary>
		/// <param name="ip"></param>
		/// <returns></returns>
		public static IPAddress CopyIPAddress(IPAddress ip)
		{
			IPAddress copy = new IPAddress(ip.GetAddressBytes());
			return copy;
		}

		/// <summary>
		/// Get the maximum number of CIDR bits.
		/// </summary>
		/// <param name="addr"></param>
		/// <returns></returns>
		public static byte GetMaxBits(IPAddressStruct addr)
		{
			return addr.IsIPv4 ? (byte)MaxCidrBitsIPv4 : (byte)MaxCidrBitsIPv6;
		}

		/// <summary>
		/// Return true if array is IPv4, false otherwise.
		/// </summary>
		/// <param name="addrBytes"></param>
		/// <returns></returns>
		public static bool IsIPAddressv4(byte[] addrBytes)
		{
			if (addrBytes == null)
			{
				return false;
			}
			return addrBytes.Length == IpAddressv4Length;
		}

		public static bool IsIPAddressv4(IPAddress ipAddress)
		{
			// Any non-null address whose family is not InterNetworkV6 counts as IPv4.
			return ipAddress != null && ipAddress.AddressFamily != AddressFamily.InterNetworkV6;
		}

		public static bool IsIPAddressv4(IPAddressStruct? ipAddress)
		{
			return ipAddress != null && ipAddress.GetValueOrDefault().IsIPv4;
		}

		/// <summary>
		/// Return true if array is IPv6, false otherwise.
		/// </summary>
		/// <param name="addrBytes"></param>
		/// <returns></returns>
		public static bool IsIPAddressv6(byte[] addrBytes)
		{
			if (addrBytes == null)
				return false;
			return addrBytes.Length == IpAddressv6Length;
		}

		public static bool IsIPAddressv6(IPAddress ipAddress)
		{
			return ipAddress?.AddressFamily == AddressFamily.InterNetworkV6;
		}

		public static bool IsIPAddressv6(IPAddressStruct? ipAddress)
		{
			return ipAddress != null && !ipAddress.GetValueOrDefault().IsIPv4;
		}

		/// <summary>
		/// Returns true if the IP address arrays are the same bits up to the CIDR bits.
		/// </summary>
		/// <param name="addrBytes1">The bytes of the first IP address</param>
		/// <param name="cidrBits">The mask in bits. </param>
		/// <param name="addrBytes2">The bytes of the second IP addresse</param>
		/// <returns></returns>
		public static bool IsMatch(byte[] addrBytes1, int cidrBits, byte[] addrBytes2)
		{
			if ((addrBytes1 == null) || (addrBytes2 == null))
			{
				return false;
			}

			bool isMatch = false;

			const int zero = 0;
			int addressLength = addrBytes1.Length;
			int startIpBytesIndex = zero;
			// Arrays of different length never match, so an IPv4 address never matches an IPv6
			// prefix.
			if (addressLength == addrBytes2.Length)
			{
				uint startIpPart, endIpPart, mask;
				int cidrBitsRemaining = cidrBits;
				// IPV4
				if (addressLength == IpAddressv4Length)
				{
					// For /24 the mask is 0xFFFFFF00, so only the first three bytes are compared.
					startIpPart = ConvertIPAddressBytesToInteger(addrBytes1, 0);
					endIpPart = ConvertIPAddressBytesToInteger(addrBytes2, 0);
					// rather than saying equals cidr bits, rather get the mask in CIDR bits.
					mask = uint.MaxValue << (MaxCidrBitsIPv4 - Math.Min(cidrBitsRemaining, MaxCidrBitsIPv4));
					// Use mask to find the bits.
					startIpPart &= mask;
					endIpPart &= mask;
					isMatch = (startIpPart == endIpPart);
				}
				else if (addressLength == IpAddressv6Length)
				{
					// IPV6
					isMatch = true;
					// The 128 bits are checked as four 32-bit words, and each word consumes up to
					// 32 prefix bits. For /40 the first word is compared whole and the second
					// under 0xFF000000. The loop then stops because no bits remain.
					for (; (startIpBytesIndex < 4); startIpBytesIndex++)
					{
						startIpPart = ConvertIPAddressBytesToInteger(addrBytes1, 4 * startIpBytesIndex);
						endIpPart = ConvertIPAddressBytesToInteger(addrBytes2, 4 * startIpBytesIndex);
						// rather than saying equals cidr bits, rather get the mask in CIDR bits.
						mask = uint.MaxValue << (MaxCidrBitsIPv4 - Math.Min(cidrBitsRemaining, MaxCidrBitsIPv4));
						cidrBitsRemaining -= Math.Min(cidrBitsRemaining, MaxCidrBitsIPv4);
						// Use mask to find the bits.
						startIpPart &= mask;
						endIpPart &= mask;
						if (startIpPart != endIpPart)
						{
							isMatch = false;
							break;
						}
						if (cidrBitsRemaining <= 0) break;
					}
				}
			}
			return isMatch;
		}

		/// <summary>
		/// Validates start and end IP addresses i.e. end must be &gt; start
		/// </summary>
		/// <param name="ipRangeStartString"></param>
		/// <param name="ipRangeEndString"></param>
		/// <param name="ipRangeStart"></param>
		/// <param name="ipRangeEnd"></param>
		/// <param name="cidrBits"></param>
		public static void ValidateIpAddresses(string ipRangeStartString, string ipRangeEndString, out byte[] ipRangeStart, out byte[] ipRangeEnd, out byte cidrBits)
		{
			// assume this will not be a valid range
			cidrBits = 0;
			// Without an end value, the start may carry "/bits". ipRangeEnd comes back null to
			// mark this single-value form.
			int cidrSeparator = ipRangeStartString.IndexOf("/");
			// no need to check the second value
			if (ipRangeEndString == null)
			{
				if (cidrSeparator >= 0)
				{
					// get the CIDR bits and validate
					cidrBits = Math.Max((byte)0, byte.Parse(ipRangeStartString.Substring(cidrSeparator + 1)));

					// Get the byte array.
					ipRangeStart = IPAddress.Parse(ipRangeStartString.Substring(0, cidrSeparator)).GetAddressBytes();
					if (IsIPAddressv4(ipRangeStart))
					{
						cidrBits = Math.Min((byte)IPAddressUtility.MaxCidrBitsIPv4, cidrBits);
					}
					else if (IsIPAddressv6(ipRangeStart))
					{
						cidrBits = Math.Min((byte)IPAddressUtility.MaxCidrBitsIPv6, cidrBits);
					}
				}
				else
				{
					// A bare address gets the full bit count, so it matches only itself.
					ipRangeStart = IPAddress.Parse(ipRangeStartString).GetAddressBytes();
					if (IsIPAddressv4(ipRangeStart))
					{
						cidrBits = IPAddressUtility.MaxCidrBitsIPv4;
					}
					else if (IsIPAddressv6(ipRangeStart))
					{
						cidrBits = IPAddressUtility.MaxCidrBitsIPv6;
					}
				}
				ipRangeEnd = null;
				return;
			}

			// CIDR should not be in the second value.
			if (cidrSeparator >= 0)
				throw new InvalidDataException("A CIDR cannot be used with an IP range: " + ipRangeStartString + "-" + ipRangeEndString + ".");

			// Portion of the IP address form a complete pair
			// IPV4 must have 4 groups each separated by '.'
			// IPV6 requires 8 groups separated by ':'.

			ipRangeStart = IPAddress.Parse(ipRangeStartString).GetAddressBytes();
			ipRangeEnd = IPAddress.Parse(ipRangeEndString).GetAddressBytes();
			int length = ipRangeStart.Length;
			// Both ends must be of the same family.
			if (ipRangeEnd.Length != length)
				throw new InvalidDataException("Invalid IP range: " + ipRangeStartString + "-" + ipRangeEndString + ".");

			// We want start to be < than end.
			// We cannot win here because we have to be certain about how to compare
			// But we can swap if they are invalid.
			for (int i = 0; i < length; i++)
			{
				if (ipRangeStart[i] < ipRangeEnd[i])
				{
					break;
				}
				else if (ipRangeStart[i] > ipRangeEnd[i])
				{
					byte[] temp = ipRangeEnd;
					ipRangeEnd = ipRangeStart;
					ipRangeStart = temp;
					break;
				}
			}
		}

		/// <summary>
		/// Determine if the byte array is withing the range.
		/// </summary>
		/// <param name="ipAddressBytes"></param>
		/// <param name="ipRangeStart"></param>
		/// <param name="ipRangeEnd"></param>
		/// <param name="cidrBits"></param>
		public static bool IsInIpRange(byte[] ipAddressBytes, byte[] ipRangeStart, byte[] ipRangeEnd, byte cidrBits)
		{
			// A 4-byte address never falls in a 16-byte range, and a 16-byte address never falls
			// in a 4-byte range.
			int length = ipRangeStart.Length;
			// Must compare IPAddresses of the same length.
			if (ipAddressBytes.Length != length)
				return false;

			// This must stay at true
			bool isInRange = true;
			// if end is null then no need check.
			if (ipRangeEnd == null)
			{
				// With no end, a cidrBits of 0 accepts every address of the right length.
				// ValidateIpAddresses produces that from a "/0" input.
				if (cidrBits > 0)
				{
					isInRange = IsMatch(ipRangeStart, cidrBits, ipAddressBytes);
				}
				else if (ipAddressBytes.Length == length)
				{
					return true;
				}
			}
			else
			{
				// Are the start and end ips equal?
				bool startIpMay = true;
				bool endIpMay = true;
				// Both bounds are inclusive. startIpMay stays true while the prefix equals the
				// start, because only then can a later byte fall below it. Once a byte exceeds the
				// start, the lower bound is met. endIpMay does the same for the upper bound.
				for (int i = 0; i < length; ++i)
				{
					byte ipAddress = ipAddressBytes[i];
					if (startIpMay)
					{
						byte startIp = ipRangeStart[i];
						if (startIp > ipAddress)
						{
							isInRange = false;
							break;
						}
						else if (startIp < ipAddress)
						{
							startIpMay = false;
						}
					}
					if (endIpMay)
					{
						byte endIp = ipRangeEnd[i];
						if (endIp < ipAddress)
						{
							isInRange = false;
							break;
						}
						else if (endIp > ipAddress)
						{
							endIpMay = false;
						}
					}
					if (!startIpMay && !endIpMay)
					{
						isInRange = true;
					}
				}
			}
			return isInRange;
		}

		private static void GetIpAddressRange(byte[] inputBytes, ref byte cidr, out byte[] startBytes, out byte[] endBytes)
		{
			int byteLength = inputBytes.Length;
			bool isIPv6 = (IpAddressv6Length == byteLength);

			// Defaults.
			startBytes = null;
			endBytes = null;
			// if cidr >= the max, return null for the outputs.
			if (isIPv6 && (MaxCidrBitsIPv6 <= cidr))
			{
				// there is no subnet.
				cidr = MaxCidrBitsIPv6;
				return;
			}
			else
			{
				if ((MaxCidrBitsIPv4 <= cidr) && !isIPv6)
				{
					// there is no subnet.
					cidr = MaxCidrBitsIPv4;
					return;
				}
			}
			//... otherwise continue.
			startBytes = new byte[byteLength];
			endBytes = new byte[byteLength];

			// 192.168.1.1/12
			byte remainder = (byte)(cidr % 8);
			// quotient counts the whole prefix bytes, which are copied unchanged. remainder is the
			// number of prefix bits in the next byte. Because cidr is below the maximum here,
			// index quotient is always inside the array.
			byte quotient = (byte)((cidr - remainder) / 8);
			int mask = (int)Math.Pow(2, (8 - remainder)) - 1; // 15.
			int counter = 0;
			for (; counter < quotient; counter++)
			{
				// Fill the rest of the bytes.
				startBytes[counter] = inputBytes[counter];
				endBytes[counter] = inputBytes[counter];
			}
			endBytes[quotient] = (byte)(inputBytes[quotient] | mask);
			startBytes[quotient] = (byte)(endBytes[quotient] - mask);
			counter = (quotient + 1);
			for (; counter < byteLength; counter++)
			{
				startBytes[counter] = 0;
				endBytes[counter] = 255;
			}
		}

		/// <summary>
		/// Increments the IP address by the increment.
		/// </summary>
		/// <param name="byteArray"></param>
		/// <returns></returns>
		private static byte[] Increment(byte[] byteArray)
		{
			int length = byteArray.Length;
			byte[] copyByte = new byte[length];
			for (int i = length - 1; i >= 0; i--)
			{
				if (byteArray[i] != 255)
				{
					copyByte[i] = (byte)(byteArray[i] + 1);
					if (i <= 0) break;
					Array.Copy(byteArray, copyByte, i);
					break;
				}
				copyByte[i] = 0;
			}
			return copyByte;
		}

		/// <summary>
		/// Decrements the IP address by the increment.
		/// </summary>
		/// <param name="byteArray"></param>
		/// <returns></returns>
		private static byte[] Decrement(byte[] byteArray)
		{
			int length = byteArray.Length;
			byte[] copyByte = new byte[length];
			for (int i = length - 1; i >= 0; i--)
			{
				if (byteArray[i] != 0)
				{
					copyByte[i] = (byte)(byteArray[i] - 1);
					if (i <= 0) break;
					Array.Copy(byteArray, copyByte, i);
					break;
				}
				copyByte[i] = 255;
			}
			return copyByte;
		}
	}
}
