/*
 * Resolves a host name or address string to one IP address through the managed DNS resolver, and
 * also declares a native import of the same name.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;

namespace MivoRia.Common.Core.Web {
	public static class DnsUtility {
		public static IPAddress GetFirstHostEntry(string hostNameOrAddress) {
			// Only the first entry of the resolved AddressList is returned, so its order decides
			// the result; an empty list makes the indexer throw IndexOutOfRangeException.
			return Dns.GetHostEntry(hostNameOrAddress).AddressList[0];
		}

		private static class NativeFunctions {
			/// <summary>
			/// The name goes in as a UTF-16 string, and the address comes back as a native byte
			/// pointer plus its length in the out parameters.
			/// </summary>
			[DllImport("NativeUtilities.x64.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "GetFirstHostEntry")]
			public static extern Int32 GetFirstHostEntry([In(), MarshalAs(UnmanagedType.LPWStr)] string hostNameOrAddress, out IntPtr lpbyAddressBytes, out Int32 rnAddressBytesLength);

		}
	}
}
