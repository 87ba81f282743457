#region Using directives

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

#endregion

namespace MivoRia.Common.Core.Web
{
	/// <summary>
	/// IP address represented by struct
	/// </summary>
	[Serializable]
	public struct IPAddressStruct : IBinaryReaderWriter, ICloneable, IComparable<IPAddressStruct>, IEquatable<IPAddress>, IEquatable<IPAddressStruct>, IRandomize
    {
		#region Constants

		/// <summary>
		/// The class name
		/// </summary>
		public const string ClassName = "IPAddressStruct";

		/// <summary>
		/// The randomize is I pv4 key
		/// </summary>
		public const string RandomizeIsIPv4Key = ClassName + ".IsIPv4";

		#endregion

		#region ReadOnly & Static & Const Members

		/// <summary>
		/// The randomize is I pv4
		/// </summary>
		private static readonly RandomizeParameter RandomizeIsIPv4;

		/// <summary>
		/// The I pv4 to I pv6,
		/// http://www.tcpipguide.com/free/t_IPv6AddressingOverview.htm
		/// </summary>
		// 0000:0000:0000:0000:0000:FFFF:0000:0000 == 281470681743360 in decimal, in HEX is 0xFFFF00000000
		private const long IPv4ToIPv6Bytes = (long)281470681743360;

		/// <summary>
		/// The I pv4 to I pv6 bytes check
		/// </summary>
		// 0000:0000:0000:0000:0000:FFFF:FFFF:FFFF == 281474976710655 in decimal, in HEX is 0xFFFFFFFFFFFF
		private const long IPv4ToIPv6BytesCheck = (long)281474976710655;

		/// <summary>
		/// The I pv4 size
		/// </summary>
		private const int IPv4Size = 4;

		/// <summary>
		/// The I pv6 size
		/// </summary>
		private const int IPv6Size = 16;

		/// <summary>
		/// The hex to byte
		/// </summary>
		private static readonly byte[] HexToByte;

		/// <summary>
		/// The invalid hex characters
		/// </summary>
		private const byte InvalidHexCharacters = 255;

		/// <summary>
		/// The max I pv4 segment length
		/// </summary>
		private const int MaxIPv4SegmentLength = 12;

		#endregion

		#region Fields

		/// <summary>
		/// The ip bytes1
		/// </summary>
		private long _ipBytes1;

		/// <summary>
		/// The ip bytes2
		/// </summary>
		private long _ipBytes2;

		#endregion
		
		#region Properties

		/// <summary>
		/// Gets the address IP v4.
		/// </summary>
		/// <value>
		/// The address IP v4.
		/// </value>
		public int AddressIPv4
		{
			get
			{
				if (!IsIPv4)
				{
					// Zero is returned both for any IPv6 address and for 0.0.0.0.
					return 0;
				}

				return (int)_ipBytes1;
			}
		}

		/// <summary>
		/// Gets or sets the bytes1.
		/// </summary>
		/// <value>
		/// The bytes1.
		/// </value>
		public long Bytes1
		{
            get { return _ipBytes1; }
			set { _ipBytes1 = value; }
		}

		/// <summary>
		/// Gets or sets the bytes2.
		/// </summary>
		/// <value>
		/// The bytes2.
		/// </value>
		public long Bytes2
		{
            get { return _ipBytes2; }
			set { _ipBytes2 = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is empty.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is empty; otherwise, <c>false</c>.
		/// </value>
		public bool IsEmpty
		{
			get { return _ipBytes1 == 0 && _ipBytes2 == 0; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is I pv4.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is I pv4; otherwise, <c>false</c>.
		/// </value>
		public bool IsIPv4
		{
            get {
                // Bytes2 is not set and Bytes1 is set with the an IPv4ToIPv6 byte mask in the first 6 bytes
                return (_ipBytes2 == 0) && ((_ipBytes1 & IPv4ToIPv6BytesCheck) == (IPv4ToIPv6Bytes | _ipBytes1));
            }
		}

		#endregion

		#region Constructors & Destructor
		
		/// <summary>
		/// Initializes the <see cref="IPAddressStruct"/> class.
		/// </summary>
		static IPAddressStruct()
		{
			RandomizeIsIPv4 = new BooleanRandomizeParameter(RandomizeIsIPv4Key, 80);

			// This covers '0' (48) through 'f' (102), which is 55 slots indexed by char - '0'.
			// Punctuation and letters inside that range that are not hex keep the 255 marker.
			HexToByte = new byte[55];

			// Initialize translation array
			for (int i = 0; i < HexToByte.Length; i++)
			{
				HexToByte[i] = InvalidHexCharacters;
			}

			for (int i = 0; i < HexToByte.Length; i++)
			{
				char c = (char)(i + 48);
				if (c <= '9')
				{
					HexToByte[i] = (byte)(c - 48);
				}
				else if (c >= 'A' && c <= 'F')
				{
					HexToByte[i] = (byte)(c - 65 + 10);
				}
				else if (c >= 'a' && c <= 'f')
				{
					HexToByte[i] = (byte)(c - 97 + 10);
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IPAddressStruct"/> struct.
		/// </summary>
		/// <param name="address">The address.</param>
		public IPAddressStruct(long address)
		{
            // The mask makes the value read as IPv4. Bits 32-47 of address are absorbed by the
            // mask, but any bit from 48 up stays set and IsIPv4 then reads false.
            _ipBytes1 = address | IPv4ToIPv6Bytes;
			_ipBytes2 = 0;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IPAddressStruct"/> struct.
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <param name="isIpv4">The is ipv4.</param>
		/// <exception cref="System.ArgumentException"></exception>
		public IPAddressStruct(byte[] bytes, bool? isIpv4 = null)
		{
			_ipBytes1 = 0;
			_ipBytes2 = 0;
            SetFromBytes(bytes, isIpv4);
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="IPAddressStruct"/> struct.
		/// </summary>
		/// <param name="other">The other.</param>
		public IPAddressStruct(IPAddress other)
			: this(other.GetAddressBytes())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IPAddressStruct"/> struct.
		/// </summary>
		/// <param name="other">The other.</param>
		public IPAddressStruct(IPAddressStruct other)
		{
			_ipBytes1 = other._ipBytes1;
			_ipBytes2 = other._ipBytes2;
		}

        #endregion

		#region Methods

        /// <summary>
		/// Tries the parse.
		/// </summary>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="ipAddressStruct">The ip address struct.</param>
		/// <returns><c>true</c> if XXXX, <c>false</c> otherwise</returns>
		public static bool TryParse(string ipAddress, out IPAddressStruct? ipAddressStruct)
		{
			bool ret = InternalParse(ipAddress, true, out IPAddressStruct tmp);
			// On failure the out value is null rather than an empty address.
			ipAddressStruct = ret ? tmp : (IPAddressStruct?)null;

			return ret;
		}

		/// <summary>
		/// Tries the parse.
		/// </summary>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="ipAddressStruct">The ip address struct.</param>
		/// <returns><c>true</c> if XXXX, <c>false</c> otherwise</returns>
		public static bool TryParse(string ipAddress, out IPAddressStruct ipAddressStruct)
		{
			return InternalParse(ipAddress, true, out ipAddressStruct);
		}

		/// <summary>
		/// Parses the specified ip address.
		/// </summary>
		/// <param name="ipAddress">The ip address.</param>
		/// <returns></returns>
		public static IPAddressStruct Parse(string ipAddress)
		{
			// When parsing fails, InternalParse throws rather than returning false, so ret is only
			// returned on success.
			InternalParse(ipAddress, false, out IPAddressStruct ret);

			return ret;
		}

		/// <summary>
		/// Converts the ip address.
		/// </summary>
		/// <param name="address">The address.</param>
		/// <returns></returns>
		public static IPAddressStruct? FromIPAddress(IPAddress address)
		{
			if (address == null)
			{
				return null;
			}

			return new IPAddressStruct(address);
		}

		/// <summary>
		/// Converts <see cref="System.Net.IPAddress"/> to string.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <returns></returns>
		public static List<string> ConvertToListString(List<IPAddressStruct> list)
		{
			var count = list?.Count ?? 0;
			// Both a null list and an empty list give null.
			if (count == 0)
			{
				return null;
			}

			var ret = new List<string>(count);

			for (var i = 0; i < count; ++i)
			{
				ret.Add(list[i].ToString());
			}

			return ret;
		}

		/// <summary>
		/// Converts string to <see cref="System.Net.IPAddress"/>.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <returns></returns>
		public static List<IPAddressStruct> ConvertFromListString(List<string> list)
		{
			var count = list?.Count ?? 0;
			if (count == 0)
			{
				return null;
			}

			var ret = new List<IPAddressStruct>(count);

			for (var i = 0; i < count; ++i)
			{
				// Entries that fail to parse are skipped rather than failing the whole list.
				if (TryParse(list[i], out IPAddressStruct tmp))
				{
					ret.Add(tmp);
				}
			}

			// Null is returned, not an empty list, when nothing parsed.
			return ret.Count <= 0 ? null : ret;
		}

        /// <summary>
		/// Compares two <see cref="IPAddressStruct"/>
		/// </summary>
		/// <param name="addr1">The addr1.</param>
		/// <param name="addr2">The addr2.</param>
		/// <returns></returns>
		public static bool Equals(IPAddressStruct? addr1, IPAddressStruct? addr2)
		{
			// Two nulls are equal, and a null never equals a value.
			return addr1.HasValue ? addr2.HasValue && addr1.Value.Equals(addr2.Value) : !addr2.HasValue;
		}

		/// <summary>
		/// Internals the parse.
		/// </summary>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="tryParse">if set to <c>true</c> [try parse].</param>
		/// <param name="ipAddressStruct">The ip address struct.</param>
		/// <returns><c>true</c> if XXXX, <c>false</c> otherwise</returns>
		/// <exception cref="ArgumentException">ipAddress has an invalid format:  + ipAddress + .</exception>
		/// <exception cref="ArgumentException">ipAddress has an invalid format:  + ipAddress + .</exception>
		/// <exception cref="ArgumentException">ipAddress has an invalid format:  + ipAddress + .</exception>
		/// <exception cref="ArgumentException">ipAddress cannot be null or empty.</exception>
		private static bool InternalParse(string ipAddress, bool tryParse, out IPAddressStruct ipAddressStruct)
		{
			ipAddressStruct = new IPAddressStruct();

			// Buffer to copy the segments of ipAddress into.
			char[] charBuffer = new char[MaxIPv4SegmentLength];
			int addressLength = ipAddress?.Length ?? 0;

			if (addressLength <= 0)
			{
				if (tryParse)
				{
					return false;
				}

				throw new ArgumentException(@"ipAddress cannot be null or empty.");
			}

			bool isIPv6 = false;
			// The first '.' or ':' decides the format. isIPv6 actually means that a separator was
			// seen. A string whose first separator is a dot is parsed entirely as IPv4, and one
			// whose first separator is a colon is parsed entirely as IPv6.
			for (int i = 0; i < addressLength; ++i)
			{
				char c = ipAddress[i];
				if (c == '.')
				{
					isIPv6 = true;
					// A leading dot is rejected before IPv4 parsing.
					if (i != 0 && TryParseIPv4(ipAddress, 0, addressLength, charBuffer, ref ipAddressStruct))
					{
						break;
					}

					if (tryParse)
					{
						return false;
					}

					throw new ArgumentException(@"ipAddress has an invalid format: " + ipAddress + @".");
				}

				if (c == ':')
				{
					isIPv6 = true;
					if (TryParseIPv6(ipAddress, 0, addressLength, charBuffer, ref ipAddressStruct))
					{
						break;
					}

					if (tryParse)
					{
						return false;
					}

					throw new ArgumentException(@"ipAddress has an invalid format: " + ipAddress + @".");
				}
			}

			// With no separator at all, the whole string is one IPv4 number in decimal, octal or
			// hex.
			if (!isIPv6 && !TryParseIPv4(ipAddress, 0, addressLength, charBuffer, ref ipAddressStruct))
			{
				if (tryParse)
				{
					return false;
				}

				throw new ArgumentException(@"ipAddress has an invalid format: " + ipAddress + @".");
			}

			return true;
		}

		/// <summary>
		/// Tries the parse I pv4.
		/// </summary>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="index">The index.</param>
		/// <param name="length">The length.</param>
		/// <param name="charBuffer">The character buffer.</param>
		/// <param name="ipAddressStruct">The ip address struct.</param>
		/// <returns><c>true</c> if XXXX, <c>false</c> otherwise</returns>
		private static bool TryParseIPv4(string ipAddress, int index, int length, char[] charBuffer, ref IPAddressStruct ipAddressStruct)
		{
			bool ret = TryParseIPv4(ipAddress, index, length, charBuffer, true, out long ipAddressTmp);
			if (ret)
			{
				ipAddressStruct = new IPAddressStruct(ipAddressTmp);
			}
			
			return ret;
		}

		/// <summary>
		/// Tries the parse I pv4.
		/// </summary>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="index">The index.</param>
		/// <param name="length">The length.</param>
		/// <param name="charBuffer">The character buffer.</param>
		/// <param name="useFlexibleFormat">if set to <c>true</c> [use flexible format].</param>
		/// <param name="ret">The ret.</param>
		/// <returns><c>true</c> if XXXX, <c>false</c> otherwise</returns>
		private static bool TryParseIPv4(string ipAddress, int index, int length, char[] charBuffer, bool useFlexibleFormat, out long ret)
		{
			ret = 0;
			long val;

			int shift = 24;
			bool isHex = false;
			bool isHexStringSpecified = false;
			int currentValue = 0;

			for (int i = index; i < length; ++i)
			{
				char c = ipAddress[i];
				if (c == '.')
				{
					// This rejects empty segments ("1..2") and a fifth segment, which would need a
					// negative shift.
					if (shift <= 0 || currentValue == 0)
					{
						// 10000000.0.0.1 or type.
						return false;
					}
					if (!TryGetLongFromString(charBuffer, currentValue, 0xFFL, useFlexibleFormat, out val))
					{
						return false;
					}

					// Each dotted segment fills the next byte down from bit 24 and must be at most
					// 0xFF.
					ret |= val << shift;
					shift -= 8;
					currentValue = 0;
					isHex = false;
					isHexStringSpecified = false;
					continue;
				}

				// This caps a segment at 12 characters, which is the size of charBuffer.
				if (currentValue >= MaxIPv4SegmentLength)
				{
					return false;
				}

				// Once a doubled leading zero has been seen, a later 'x' is rejected, so "00x1"
				// fails.
				if (isHex && (c == 'x' || c == 'X'))
				{
					return false;
				}

				// This collapses redundant zeros. A second '0' after a lone leading '0' is dropped
				// and marks an octal prefix, so "007" is buffered as "07". A '0' right after "0x0"
				// is dropped too, so "0x00ff" is buffered as "0x0ff".
				if (!isHexStringSpecified && (c != '0' || currentValue != 1 || charBuffer[0] != '0') || isHexStringSpecified && (c != '0' || currentValue != 3 || charBuffer[2] != '0'))
				{
					charBuffer[currentValue++] = c;
				}
				else
				{
					isHex = !isHexStringSpecified;
				}

				if (currentValue == 2 && charBuffer[0] == '0')
				{
					if (c == 'x' || c == 'X')
					{
						isHexStringSpecified = true;
					}
				}
			}

			//last value of the address gets processed here.
			if ((!useFlexibleFormat && shift > 0) || (currentValue == 0 || !TryGetLongFromString(charBuffer, currentValue, ((long)1 << shift + 8) - 1, useFlexibleFormat, out val)))
			{
				return false;
			}

			ret |= val;
			return true;
		}

		/// <summary>
		/// Tries the parse I pv6.
		/// </summary>
		/// <param name="ipAddress">The ip address.</param>
		/// <param name="index">The index.</param>
		/// <param name="length">The length.</param>
		/// <param name="charBuffer">The character buffer.</param>
		/// <param name="ipAddressStruct">The ip address struct.</param>
		/// <returns><c>true</c> if XXXX, <c>false</c> otherwise</returns>
		private static bool TryParseIPv6(string ipAddress, int index, int length, char[] charBuffer, ref IPAddressStruct ipAddressStruct)
		{
			bool needsMapping = false;
			int compressedIndex = -1;
			int colonCount = 0;
			int sectionLength = length;

			//let's first check for the compressed representation, all the mapping will be
			//done next by simple shifting the bits
			for (int i = 0; i < length; i++)
			{
				if (ipAddress[i] == ':')
				{
					// A colon directly after the previous colon is "::". The decrement undoes the
					// count for the first colon, and only one "::" is allowed. sectionLength
					// starts at length, so the first colon can never match.
					if (sectionLength + 1 == i)
					{
						colonCount--;

						//two colons can't exist next to each other
						if (compressedIndex >= 0)
						{
							return false;
						}

						compressedIndex = sectionLength;
					}
					else
					{
						colonCount++;
					}

					sectionLength = i;

					// end of current section
				}
				else if (ipAddress[i] == '.')
				{
					//a dot exists in a ipv6 representation so need to map the last 4 bytes
					needsMapping = true;
					// An embedded IPv4 tail occupies two 16-bit groups.
					colonCount += 2;
					break;
				}
			}

			// difference b/w the length on ipv6 string and the current index is
			// the number of : we have but then colonCount is the current section counter
			if (sectionLength != length && !needsMapping)
			{
				colonCount++;
			}

			if (colonCount > 8)
			{
				return false;
			}

			//no compressed index found in an uncompleted ipv6 representation
			if (colonCount < 8 && compressedIndex < 0)
			{
				return false;
			}

			//a colon shouldn't exist in the beginning ((index) == ':') or the end  ((index+length-1) == ':')
			//expect for compressed notation ("::") which has colonCount = index + length - 2
			if ((compressedIndex != index && ipAddress[0] == ':') || (compressedIndex != (length + index - 2) && ipAddress[index + length - 1] == ':'))
			{
				return false;
			}

			long accumulator = 0;
			int bytesCount = 0;
			int currentValue = 0;

			//go another round
			for (int i = 0; i < length; ++i)
			{
				char ipaddr = ipAddress[i];
				if (ipaddr == ':')
				{
					ushort value;
					if (currentValue == 0)
					{
						value = 0;
					}
					else if (!TryGetUShortFromHexString(charBuffer, currentValue, out value))
					{
						return false;
					}

					accumulator += value;

					int shift = 1;

					//in case of compressed representation, shift the bytes by the 
					//unspecified sections
					if (i == compressedIndex)
					{
						// This is the step at "::": one for the group before it plus the zero
						// groups it stands for. For "1::2", colonCount ends at 1, so the step is
						// 7: group 1 and then six zero groups.
						shift = 8 - colonCount;
						++i;
					}

					//take care of the shifting logic
					for (int j = 0; j < shift; ++j)
					{
						bytesCount++;
						// After four groups the accumulator holds the high half. It is moved to
						// _ipBytes2 and the next groups build _ipBytes1.
						if (bytesCount == 4)
						{
							ipAddressStruct._ipBytes2 = accumulator;
							accumulator = 0;
						}

						accumulator <<= 16;
					}

					//check if we are at the end
					if (needsMapping && bytesCount == 6)
					{
						accumulator <<= 16;
						if (TryParseIPv4(ipAddress, i + 1, length, charBuffer, false, out long mapped))
						{
							accumulator |= mapped;
							break;
						}
						
						return false;
					}

					currentValue = 0;
				}
				else
				{
					// A group is at most four hex digits, so the value always fits a ushort and
					// charBuffer's size is never exceeded.
					if (currentValue >= 4)
					{
						return false;
					}

					charBuffer[currentValue++] = ipaddr;
				}
			}

			//last value has been reached - process it
			if (!needsMapping && currentValue > 0)
			{
				if (!TryGetUShortFromHexString(charBuffer, currentValue, out ushort value))
				{
					return false;
				}

				accumulator += value;
			}

			ipAddressStruct._ipBytes1 = accumulator;
			return true;
		}

		/// <summary>
		/// Tries the get long from string.
		/// </summary>
		/// <param name="buffer">The buffer.</param>
		/// <param name="count">The count.</param>
		/// <param name="maxValue">The max value.</param>
		/// <param name="useFlexibleFormat">if set to <c>true</c> [use flexible format].</param>
		/// <param name="ret">The ret.</param>
		/// <returns><c>true</c> if XXXX, <c>false</c> otherwise</returns>
		private static bool TryGetLongFromString(char[] buffer, int count, long maxValue, bool useFlexibleFormat, out long ret)
		{
			ret = 0;

			// Decimal is used unless the flexible format is on and the text starts with '0'. A
			// lone "0" therefore goes through the octal branch with no digits and yields 0.
			if (!useFlexibleFormat || buffer[0] != '0')
			{
				for (int i = 0; i < count; ++i)
				{
					int digit = buffer[i] - '0';
					if (digit < 0 || digit > 9)
					{
						return false;
					}
					ret = ret * 10 + digit;
				}

				return ret <= maxValue;
			}

			if (useFlexibleFormat)
			{
				if (count > 1 && (buffer[1] == 'X' || buffer[1] == 'x'))
				{
					// hexadecimal string
					if (count == 2)
					{
						return false;
					}

					for (int i = 2; i < count; ++i)
					{
						int digit;
						try
						{
							// HexToByte is indexed by (char - '0'). The catch turns characters
							// below '0' or above 'f', which give a negative or too large index,
							// into a parse failure.
							digit = HexToByte[(int)(buffer[i] - '0')];
						}
						catch (IndexOutOfRangeException)
						{
							return false;
						}

						if (digit == InvalidHexCharacters)
						{
							return false;
						}

						ret = (ret << 4) + digit;
					}
				}
				else
				{
					// octal string
					for (int i = 1; i < count; ++i)
					{
						int digit = buffer[i] - '0';
						if (digit < 0 || digit > 7)
						{
							return false;
						}

						ret = (ret << 3) + digit;
					}
				}
			}

			return ret <= maxValue;
		}

		/// <summary>
		/// Tries the GetUShort from hex string.
		/// </summary>
		/// <param name="buffer">The buffer.</param>
		/// <param name="count">The count.</param>
		/// <param name="value">The value.</param>
		/// <returns><c>true</c> if XXXX, <c>false</c> otherwise</returns>
		private static bool TryGetUShortFromHexString(char[] buffer, int count, out ushort value)
		{
			int ret = 0;
			// Bounds are checked explicitly here instead of catching the index exception as
			// TryGetLongFromString does.
			int maxLength = HexToByte.Length;

			bool isValid;
			value = 0;

			for (int i = 0; i < count; i++)
			{
				//get the index of the current "char" of hex to the internal array
				int index = buffer[i] - '0';

				//check the bounds
				if (index < 0 || index >= maxLength)
				{
					return false;
				}

				//get the value stored at the index
				byte digit = HexToByte[buffer[i] - '0'];

				if (digit == InvalidHexCharacters)
				{
					return false;
				}

				// up shift the result by 4 bits (4*x)
				ret = (ret << 4) + digit;
			}

			isValid = ret <= ushort.MaxValue;
			if (isValid)
			{
				value = (ushort)ret;
			}

			return isValid;
		}
		
		/// <summary>
		/// Gets the bytes from long.
		/// </summary>
		/// <param name="longValue">The long value.</param>
		/// <param name="byteArray">The byte array.</param>
		/// <param name="index">The index.</param>
		private static void GetBytesFromLong(long longValue, byte[] byteArray, int index)
		{
			byteArray[7 + index] = (byte)((longValue) & 255);
			byteArray[6 + index] = (byte)((longValue >> 08) & 255);
			byteArray[5 + index] = (byte)((longValue >> 16) & 255);
			byteArray[4 + index] = (byte)((longValue >> 24) & 255);
			byteArray[3 + index] = (byte)((longValue >> 32) & 255);
			byteArray[2 + index] = (byte)((longValue >> 40) & 255);
			byteArray[1 + index] = (byte)((longValue >> 48) & 255);
			byteArray[+index] = (byte)((longValue >> 56) & 255);
		}

		/// <summary>
		/// Changes the short into hex.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="charBuffer">The character buffer.</param>
		/// <returns></returns>
		private static int GetHex(ushort value, char[] charBuffer)
		{
			int offset = 0;
			// Starts at the top nibble (bit 12) and skips leading zero nibbles, writing lowercase.
			// For example 0x00a0 gives "a0". Zero is written as a single "0".
			int shifter = MaxIPv4SegmentLength;
			bool hasBeenSet = false;

			if (value == 0)
			{
				charBuffer[0] = '0';
				return 1;
			}

			for (int y = 0; y < 4; y++)
			{
				byte hex = (byte)((value >> shifter) & 0xF);
				if (hasBeenSet || (hex > 0))
				{
					hasBeenSet = true;

					if (hex < 10)
						charBuffer[offset++] = (char)(hex + '0');
					else
						charBuffer[offset++] = (char)(hex - 10 + 'a');
				}

				shifter -= 4;
			}

			return offset;
		}

		#endregion
		#region Operators

		/// <summary>
		/// Implements the operator ==.
		/// </summary>
		/// <param name="a1">A1.</param>
		/// <param name="a2">The a2.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator ==(IPAddressStruct a1, IPAddressStruct a2)
		{
			return a1.Equals(a2);
		}

		/// <summary>
		/// Implements the operator !=.
		/// </summary>
		/// <param name="a1">A1.</param>
		/// <param name="a2">The a2.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator !=(IPAddressStruct a1, IPAddressStruct a2)
		{
			return !(a1.Equals(a2));
		}
		#endregion
		#region ICloneable Interface

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public object Clone()
		{
			return new IPAddressStruct(this);
		}

		#endregion
		#region IComparable<IPAddressStruct> Interface

		/// <summary>
		/// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
		/// </summary>
		/// <param name="other">An object to compare with this instance.</param>
		/// <returns>
		/// A 32-bit signed integer that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance precedes <paramref name="other" /> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="other" />. Greater than zero This instance follows <paramref name="other" /> in the sort order.
		/// </returns>
		public int CompareTo(IPAddressStruct other)
        {
			// Every IPv4 address sorts before every IPv6 address. Within a kind, the high half is
			// compared first, unsigned, so the order follows the byte order.
			if (IsIPv4 != other.IsIPv4)
			{
				return IsIPv4 ? -1 : 1;
			}

            int ret = ((ulong)_ipBytes2).CompareTo((ulong)other._ipBytes2);
            if (ret == 0)
            {
                ret = ((ulong)_ipBytes1).CompareTo((ulong)other._ipBytes1);
            }

            return ret;
		}

		#endregion
		#region IBinaryWriter Interface

		/// <summary>
		/// Writes to the specified binary writer.
		/// </summary>
		/// <param name="writer">The binary writer.</param>
		public void Write(BinaryWriter writer)
		{
			// This writes 4 bytes for IPv4 or 16 for IPv6 with a length prefix. It must be paired
			// with Read, while WriteFixed must be paired with ReadFixed, which always reads 16 raw
			// bytes.
			BinaryFileUtility.WriteVarBinary1(writer, GetAddressBytes());
		}

		/// <summary>
		/// Writes to binary writer the fixed size.
		/// </summary>
		/// <param name="w">The w.</param>
		public void WriteFixed(BinaryWriter w)
		{
			w.Write(_ipBytes1);
			w.Write(_ipBytes2);
		}

		#endregion
		#region IBinaryReader Implementation

		/// <summary>
		/// Reads from the specified binary reader.
		/// </summary>
		/// <param name="reader">The binary reader.</param>
		public void Read(BinaryReader reader)
		{
			byte[] data = null;
			BinaryFileUtility.ReadVarBinary1(reader, ref data, true);

			SetFromBytes(data);
		}

		/// <summary>
		/// Reads from binary reader the fixed size.
		/// </summary>
		/// <param name="r">The r.</param>
		public void ReadFixed(BinaryReader r)
		{
			// The order must match WriteFixed: _ipBytes1 first, then _ipBytes2.
			_ipBytes1 = r.ReadInt64();
			_ipBytes2 = r.ReadInt64();
		}

		#endregion
		#region IRandomize Implementation

		/// <summary>
		/// Randomizes the specified component using a set of given parameters.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			var isIpv4 = RandomizeUtility.RandomBoolean(parameters, RandomizeIsIPv4);

			// 0000:0000:0000:0000:0000:FFFF:0000:0000 == 281470681743360 in decimal, in HEX is 0xFFFF00000000 and hence offset it with 32 bits
			// 0000:0000:0000:0000:0000:FFFF:FFFF:FFFF == 281474976710655 in decimal, in HEX is 0xFFFFFFFFFFFF
			if (isIpv4)
			{
				// This keeps the random address within 32 bits, so the result always passes
				// IsIPv4.
				_ipBytes1 = RandomizeUtility.RandomLong(0, uint.MaxValue) | IPv4ToIPv6Bytes;
				_ipBytes2 = 0;
				return;
			}

			var currentRoll = RandomizeUtility.ThreadSafeRandom.NextDouble();
			var value = RandomizeUtility.RandomBoolean(50);
			// Both halves are random across the full signed range, so the IPv4 pattern is not
			// excluded here.
			_ipBytes1 = (long)Math.Round(value ? currentRoll * long.MaxValue : currentRoll * long.MinValue);

			currentRoll = RandomizeUtility.ThreadSafeRandom.NextDouble();
			value = RandomizeUtility.RandomBoolean(50);
			_ipBytes2 = (long)Math.Round(value ? currentRoll * long.MaxValue : currentRoll * long.MinValue);
		}

		#endregion
		#region Override Member(s)

		/// <summary>
		/// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (obj is IPAddressStruct)
			{
				var other = (IPAddressStruct)obj;
				return Equals(other);
			}

			return false;
		}

		/// <summary>
		/// Indicates whether the current instance is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this instance.</param>
		/// <returns>
		/// true, if the current instance is equal to the <paramref name="other" /> parameter; otherwise, false.
		/// </returns>
		public bool Equals(IPAddressStruct other)
		{
            return ((_ipBytes1.Equals(other._ipBytes1)) && (_ipBytes2.Equals(other._ipBytes2)));
		}

		/// <summary>
		/// Indicates whether the current instance is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this instance.</param>
		/// <returns>
		/// true, if the current instance is equal to the <paramref name="other" /> parameter; otherwise, false.
		/// </returns>
		public bool Equals(IPAddress other)
		{
			// This compares byte arrays, so an IPv4 value never equals a mapped IPv6 address
			// object, because the lengths differ.
			return ObjectUtility.Equals(GetAddressBytes(), other.GetAddressBytes());
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that is the hash code for this instance.
		/// </returns>
		public override int GetHashCode()
		{
			int hashCode1 = _ipBytes1.GetHashCode();
			int hashCode2 = _ipBytes2.GetHashCode();

			// This rotates hashCode1 left by 5 bits before mixing it with hashCode2.
			uint shiftedHash = (uint)((hashCode1 << 5) | (int)((uint)hashCode1 >> 27));

			return ((int)shiftedHash) + hashCode1 ^ hashCode2;
        }
        
		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
        {
            return IsIPv4 ? ToStringIPv4() : ToStringIPv6();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Change IP address to byte[]
		/// </summary>
		public byte[] GetAddressBytes(byte[] ret = null)
		{
			// A caller-supplied buffer must hold at least 4 bytes for IPv4 and 16 for IPv6. Only
			// those leading bytes are written.
			if (IsIPv4)
			{
				// IPv4
				if (ret == null)
				{
					ret = new byte[IPv4Size];
				}

				ret[3] = (byte)((_ipBytes1) & 255);
				ret[2] = (byte)((_ipBytes1 >> 0x08) & 255);
				ret[1] = (byte)((_ipBytes1 >> 0x10) & 255);
				ret[0] = (byte)((_ipBytes1 >> 0x18) & 255);
				return ret;
			}
			else
			{
				// IPv6
				return GetIPv6AddressBytes(ret);
			}
		}

		/// <summary>
		/// Get the IPv6 address bytes.
		/// </summary>
		public byte[] GetIPv6AddressBytes(byte[] ret = null)
		{
			if (ret == null)
			{
				ret = new byte[IPv6Size];
			}

			GetBytesFromLong(_ipBytes2, ret, 0);
			GetBytesFromLong(_ipBytes1, ret, 8);

			return ret;
		}

		/// <summary>
		/// Converts the ip address to IPAddress object.
		/// </summary>
		/// <returns></returns>
		public IPAddress ToIPAddressObject()
		{
			// IPv4 values give a 4-byte address object, not an IPv4-mapped IPv6 one.
			return new IPAddress(GetAddressBytes());
		}

		/// <summary>
		/// Gets the IP address as hash.
		/// </summary>
		/// <returns></returns>
		public long GetIPAddressAsHash64()
		{
			if (IsIPv4)
			{
				// For IPv4 this returns the stored value including the ffff mask bits, not the
				// bare 32-bit address.
				return _ipBytes1;
			}

			// This does not ensure a unique hash. the bytes would have to be xor'd with a unique value.
			// Gets the greatest and smallest bytes
			int hashCode1 = _ipBytes1.GetHashCode();
			int hashCode2 = _ipBytes2.GetHashCode();

			return ((hashCode1 * 397) ^ hashCode2);
		}

		/// <summary>
		/// Sets the IP address information from byte[]
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <param name="isIpv4">The is ipv4.</param>
		/// <exception cref="System.ArgumentException"></exception>
		private void SetFromBytes(byte[] bytes, bool? isIpv4 = null)
		{
			long ip = 0;
			// A 4-byte array always becomes IPv4, even when isIpv4 is false. isIpv4 == true reads
			// only the first four bytes of an array of any length of at least 4.
			if (bytes.Length == IPv4Size || (isIpv4.HasValue && isIpv4.Value == true))
			{
				// The uint cast stops sign extension: with bytes[0] >= 128 the int is negative,
				// and widening it straight to long would set the upper 32 bits and clear the IPv4
				// check.
				ip = (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);

				_ipBytes2 = 0;
				_ipBytes1 = ip | IPv4ToIPv6Bytes;
			}
			else if (bytes.Length == IPv6Size || (isIpv4.HasValue && isIpv4.Value == false))
			{
				int littleLong = (bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
				int bigLong = (bytes[4] << 24 | bytes[5] << 16 | bytes[6] << 8 | bytes[7]);

				// Big long
				_ipBytes2 = (uint)bigLong | (long)littleLong << 32;

				littleLong = (bytes[8] << 24 | bytes[9] << 16 | bytes[10] << 8 | bytes[11]);
				bigLong = (bytes[12] << 24 | bytes[13] << 16 | bytes[14] << 8 | bytes[15]);

				// Little long
				_ipBytes1 = (uint)bigLong | (long)littleLong << 32;
			}
			else
			{
				// Read reaches this for any stored length other than 4 or 16, because it passes no
				// isIpv4.
				throw new ArgumentException($"The size of the byte array must be either {IPv4Size} or {IPv6Size}.");
			}
		}

		/// <summary>
		/// Change IP to string in IPv4 format
		/// </summary>
		private string ToStringIPv4()
		{
			return ToStringIPv4(_ipBytes1);
		}

		/// <summary>
		/// Change IP to string in IPv4 format
		/// </summary>
		private string ToStringIPv4(long address)
		{
			int offset = 0;
			// Only the low 32 bits are printed, so the ffff mask bits never appear.
			char[] ipChars0 = ((byte)(address & 0xFF)).GetCharArrayFromByte();
			char[] ipChars1 = ((byte)((address >> 0x08) & 0xFF)).GetCharArrayFromByte();
			char[] ipChars2 = ((byte)((address >> 0x10) & 0xFF)).GetCharArrayFromByte();
			char[] ipChars3 = ((byte)((address >> 0x18) & 0xFF)).GetCharArrayFromByte();

			char[] buffer = new char[15];
			for (int i = 0; i < ipChars3.Length; i++)
			{
				buffer[offset++] = ipChars3[i];
			}

			buffer[offset++] = '.';
			for (int i = 0; i < ipChars2.Length; i++)
			{
				buffer[offset++] = ipChars2[i];
			}

			buffer[offset++] = '.';
			for (int i = 0; i < ipChars1.Length; i++)
			{
				buffer[offset++] = ipChars1[i];
			}

			buffer[offset++] = '.';
			for (int i = 0; i < ipChars0.Length; i++)
			{
				buffer[offset++] = ipChars0[i];
			}

			return new string(buffer, 0, offset);
		}

		/// <summary>
		/// Change IP to string in IPv6 format
		/// </summary>
		private string ToStringIPv6()
		{
			char[] hexBuffer = new char[4];
			// Enough for a 0000:0000:0000:0000:0000:0000:0000:0000%4294967295 IP V6
			StringBuilder returnBuffer = new StringBuilder(45);

			int mostZerosCount = 0;
			int currentZerosCount = 0;
			int mostZerosWordNumber = -1;
			int currentZerosWordNumber = -1;

			long tmpIP = _ipBytes2;
			bool needsSeparator = false;
			ushort[] words = new ushort[8];
			int shiftValue = 48;
			for (int i = 0; i < 8; i++)
			{
				if (i == 4)
				{
					tmpIP = _ipBytes1;
					shiftValue = 48;
				}
				else if (i > 0)
				{
					shiftValue -= 16;
				}

				ushort word = (ushort)((tmpIP >> shiftValue) & 0xFFFFL);
				words[i] = word;

				if (word == 0)
				{
					if (currentZerosCount == 0)
					{
						currentZerosWordNumber = i;
					}

					// Strictly greater, so on equal-length zero runs the first one is kept for
					// "::".
					if (++currentZerosCount > mostZerosCount)
					{
						mostZerosWordNumber = currentZerosWordNumber;
						mostZerosCount = currentZerosCount;
					}
				}
				else
				{
					currentZerosCount = 0;
				}
			}

			// A single zero group is written as "0" and not compressed.
			if (mostZerosCount == 1)
			{
				mostZerosWordNumber = -1;
			}

			for (int j = 0; j < 8; j++)
			{
				ushort word = words[j];

				if (word == 0)
				{
					if (j == mostZerosWordNumber)
					{
						if ((j == 0) && (mostZerosCount == 6))
						{
							// this is a v4 address
							returnBuffer.Append("::");
							returnBuffer.Append(ToStringIPv4(_ipBytes1));
							break;
						}

						needsSeparator = true;
						j += mostZerosCount - 1;
						// A run reaching the last group needs both colons here. Otherwise the next
						// group's separator supplies the second colon.
						returnBuffer.Append((j >= 7) ? "::" : ":");
						continue;
					}

					if (needsSeparator)
					{
						returnBuffer.Append(":");
					}

					needsSeparator = true;
					returnBuffer.Append("0");
					continue;
				}

				if (needsSeparator)
				{
					returnBuffer.Append(":");
				}

				needsSeparator = true;
				var count = GetHex(word, hexBuffer);
				returnBuffer.Append(hexBuffer, 0, count);
			}

			return returnBuffer.ToString();
		}

		#endregion

	}
}
