/*
 * Resolves a host name or address with System.Net.Dns and returns the first address it yields.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace MivoRia.Common.Core.Web
{
    public static class DnsUtility
    {
        /// <summary>
        /// Takes the first entry in the order Dns returns; an empty address list makes the index
        /// throw IndexOutOfRangeException.
        /// </summary>
        public static IPAddress GetFirstHostEntry(string hostNameOrAddress)
        {
            IPHostEntry entry = Dns.GetHostEntry(hostNameOrAddress);
            return entry.AddressList[0];
        }

        static class NativeFunctions
        {
            [DllImport("NativeUtilities.x64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            public static extern int GetFirstHostEntry([MarshalAs(UnmanagedType.LPWStr), In] string hostNameOrAddress, out IntPtr lpbyAddressBytes, out int rnAddressBytesLength);
        }
    }
}
