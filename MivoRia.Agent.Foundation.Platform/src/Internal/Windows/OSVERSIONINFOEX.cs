/*
 * Managed mirror of the Win32 extended OS version structure. It is laid out sequentially with
 * Unicode strings to match the wide-character GetVersionExW entry point.
 */
using System.Runtime.InteropServices;

namespace MivoRia.Agent.Foundation.Platform.Internal.Windows
{
	// See https://docs.microsoft.com/en-us/windows/win32/api/winnt/ns-winnt-osversioninfoexa for field documentation.
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct OSVERSIONINFOEX
	{
		public uint dwOSVersionInfoSize;
		public uint dwMajorVersion;
		public uint dwMinorVersion;
		public uint dwBuildNumber;
		public uint dwPlatformId;
		/// <summary>
		/// Marshaled as an inline 128-character buffer rather than a pointer, so the managed size
		/// matches the native structure.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string szCSDVersion;
		public ushort wServicePackMajor;
		public ushort wServicePackMinor;
		public ushort wSuiteMask;
		public byte wProductType;
		public byte wReserved;
	}
}
