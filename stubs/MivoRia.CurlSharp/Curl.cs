// Replaces MivoRia.CurlSharp's Curl class and native binding (an in-house libcurl wrapper that is not served):
// global init/cleanup and the P/Invoke declarations, bound to Debian's libcurl4 (libcurl.so.4, OpenSSL flavour).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace MivoRia.CurlSharp
{
    /// <summary>
    /// Process-wide libcurl setup.
    /// </summary>
    public static class Curl
    {
        public static CurlCode GlobalInit(CurlInitFlag flags) => NativeMethods.curl_global_init((long)flags);

        public static void GlobalCleanup() => NativeMethods.curl_global_cleanup();

        /// <summary>
        /// Callers written for the Windows build import "libcurl" (also for the OpenSSL functions it carried);
        /// on Debian that name is libcurl.so.4, whose dependency tree holds libssl.so.3 for those symbols.
        /// </summary>
#pragma warning disable CA2255 // a library's module initializer on purpose: it must run before any "libcurl" import of its load context
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void MapLibraryName()
        {
            var context = AssemblyLoadContext.GetLoadContext(typeof(Curl).Assembly) ?? AssemblyLoadContext.Default;
            context.ResolvingUnmanagedDll += (_, name) => name == "libcurl" ? NativeLibrary.Load(NativeMethods.Library) : IntPtr.Zero;
        }
    }

    /// <summary>
    /// Only part of libcurl's exports are bound here. Functions libcurl also provides have no
    /// declaration, for example curl_version, curl_easy_duphandle, curl_share_setopt and the
    /// curl_multi_* family.
    /// </summary>
    internal static class NativeMethods
    {
        internal const string Library = "libcurl.so.4";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate nuint DataFunction(IntPtr data, nuint size, nuint nmemb, IntPtr userdata);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int DebugFunction(IntPtr handle, int type, IntPtr data, nuint size, IntPtr userdata);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int ProgressFunction(IntPtr clientp, double dlTotal, double dlNow, double ulTotal, double ulNow);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int SslCtxFunction(IntPtr handle, IntPtr sslCtx, IntPtr userdata);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int IoctlFunction(IntPtr handle, int cmd, IntPtr userdata);

        [DllImport(Library)] internal static extern CurlCode curl_global_init(long flags);
        [DllImport(Library)] internal static extern void curl_global_cleanup();
        [DllImport(Library)] internal static extern IntPtr curl_easy_init();
        [DllImport(Library)] internal static extern void curl_easy_cleanup(IntPtr handle);
        [DllImport(Library)] internal static extern void curl_easy_reset(IntPtr handle);
        [DllImport(Library)] internal static extern CurlCode curl_easy_perform(IntPtr handle);
        [DllImport(Library)] internal static extern CurlCode curl_easy_setopt(IntPtr handle, int option, long value);
        [DllImport(Library)] internal static extern CurlCode curl_easy_setopt(IntPtr handle, int option, IntPtr value);
        [DllImport(Library)] internal static extern CurlCode curl_easy_getinfo(IntPtr handle, int info, out IntPtr value);
        [DllImport(Library)] internal static extern CurlCode curl_easy_getinfo(IntPtr handle, int info, out long value);
        [DllImport(Library)] internal static extern CurlCode curl_easy_getinfo(IntPtr handle, int info, out double value);
        [DllImport(Library)] internal static extern IntPtr curl_easy_strerror(CurlCode code);
        [DllImport(Library)] internal static extern IntPtr curl_easy_escape(IntPtr handle, byte[] text, int length);
        [DllImport(Library)] internal static extern IntPtr curl_easy_unescape(IntPtr handle, byte[] text, int length, out int outLength);
        [DllImport(Library)] internal static extern void curl_free(IntPtr pointer);
        [DllImport(Library)] internal static extern IntPtr curl_slist_append(IntPtr list, byte[] text);
        [DllImport(Library)] internal static extern void curl_slist_free_all(IntPtr list);
        [DllImport(Library)] internal static extern IntPtr curl_share_init();
        [DllImport(Library)] internal static extern int curl_share_cleanup(IntPtr share);
        [DllImport(Library)] internal static extern void curl_formfree(IntPtr form);
    }
}
