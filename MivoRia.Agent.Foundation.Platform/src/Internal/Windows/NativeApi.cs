/*
 * Wraps the Win32 GetVersionExW call and turns a failed call into a thrown exception.
 */
using System.Runtime.InteropServices;

namespace MivoRia.Agent.Foundation.Platform.Internal.Windows
{
	internal static class NativeApi
	{
		[DllImport("kernel32.dll", EntryPoint = "GetVersionExW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool GetVersionEx(ref OSVERSIONINFOEX lpVersionInfo);

		public static OSVERSIONINFOEX GetVersionEx()
		{
			// The size field must be set first, because the API reads it to tell which structure
			// layout it was passed.
			OSVERSIONINFOEX callResult = new() {dwOSVersionInfoSize = (uint) Marshal.SizeOf<OSVERSIONINFOEX>()};
			if (!GetVersionEx(ref callResult))
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
			return callResult;
		}
	}
}
