/*
 * DNS record types as bits of a long. Each member is 1 shifted left by one less than its DNS type
 * code, so A (type 1) is 2^0 and AAAA (type 28) is 2^27. Types combine with OR; for example, A |
 * AAAA is 134217729.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	[Flags]
	public enum AvailableDnsTraceTypeBitFlags : long
	{
		None = 0L,
		A = 1L,
		NS = 2L,
		MD = 4L,
		MF = 8L,
		CNAME = 16L,
		SOA = 32L,
		MB = 64L,
		MG = 128L,
		MR = 256L,
		NULL = 512L,
		WKS = 1024L,
		PTR = 2048L,
		HINFO = 4096L,
		MINFO = 8192L,
		MX = 16384L,
		TXT = 32768L,
		RP = 65536L,
		AFSDB = 131072L,
		X25 = 262144L,
		ISDN = 524288L,
		RT = 1048576L,
		NSAP = 2097152L,
		NSAPPTR = 4194304L,
		SIG = 8388608L,
		KEY = 16777216L,
		PX = 33554432L,
		GPOS = 67108864L,
		AAAA = 134217728L,
		LOC = 268435456L,
		NXT = 536870912L,
		EID = 1073741824L,
		NIMLOC = 2147483648L,
		SRV = 4294967296L,
		ATMA = 8589934592L,
		NAPTR = 17179869184L,
		KX = 34359738368L,
		CERT = 68719476736L,
		A6 = 137438953472L,
		DNAME = 274877906944L,
		SINK = 549755813888L,
		OPT = 1099511627776L,
		APL = 2199023255552L,
		DS = 4398046511104L,
		SSHFP = 8796093022208L,
		IPSECKEY = 17592186044416L,
		RRSIG = 35184372088832L,
		NSEC = 70368744177664L,
		DNSKEY = 140737488355328L,
		DHCID = 281474976710656L,
		NSEC3 = 562949953421312L,
		NSEC3PARAM = 1125899906842624L,
		/// <summary>
		/// HIP is type 55, which is bit 54. Bits 51 to 53 have no member, and type 63 is the last
		/// that fits below the long's sign bit.
		/// </summary>
		HIP = 18014398509481984L
	}
}
