/*
 * Runs a native library's command-line style entry point from managed code and returns its text
 * output. The static constructor initializes the library once, before main_func can call it.
 * main_func builds a C-style argument vector, passes it with a timeout, then converts the returned
 * native buffer to a string and releases it.
 */
using System;
using System.Runtime.InteropServices;

namespace Mivoria.ExternalTRU
{
    internal enum TRU_ERROR
    {
        TRUERR_NONE = 0,
        TRUERR_DEFAULT = -4
    }

    public class TraceRouteUDP
    {
        const string m_TRU = "libTraceRouteUdp.so";

        [DllImport(m_TRU, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int init_tru();

        [DllImport(m_TRU, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal extern static int main_function(
            [In][MarshalAs(UnmanagedType.I4)] int argc,
            [In][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0, ArraySubType = UnmanagedType.LPStr)] string[] argv,
            [In][MarshalAs(UnmanagedType.I4)] int timeout,
            [In, Out][MarshalAs(UnmanagedType.U4)] ref UInt32 length,
            [In, Out] ref IntPtr byteArray,
            [In, Out][MarshalAs(UnmanagedType.I4)] ref int exited);

        /// <summary>
        /// Runs once before the first use of the class, so init_tru always precedes main_function.
        /// </summary>
        static TraceRouteUDP()
        {
            init_tru();
        }

        /// <summary>
        /// Output stays empty unless the native call returns TRUERR_NONE; the flag is true when
        /// exited is nonzero.
        /// </summary>
        public static Tuple<string, bool> main_func(string[] argv, int timeout)
        {
            IntPtr pByteArray = IntPtr.Zero;
            string progName = Environment.GetCommandLineArgs()[0];
            string output = String.Empty;
            int rc = (int)TRU_ERROR.TRUERR_DEFAULT;
            int exited = 0;

            try
            {
                // Slot 0 is reserved for the program name, so argc is one more than argv.
                int argc = argv.Length + 1;
                string[] _argv = new string[argc];

                // l is the next free slot. Arguments left empty after stripping quotes are
                // skipped, e.g. ["-n", "\"\"", "host"] gives [prog, "-n", "host"] with l = 3.
                int l = 1;
                for (int i = 1; i < argc; i++)
                {
                    var arg = argv[i - 1].Replace("\"", "");
                    if (arg != String.Empty)
                        _argv[l++] = arg;
                }

                // Set _argv[0] to the EXE executing this DLL.
                _argv[0] = progName;

                // Drops the unused trailing slots so the count passed as argc matches the array
                // length.
                Array.Resize(ref _argv, l);
                UInt32 length = 0;
                rc = TraceRouteUDP.main_function(l, _argv, timeout, ref length, ref pByteArray, ref exited);
                if (rc == (int)TRU_ERROR.TRUERR_NONE)
                {
                    output = Marshal.PtrToStringAnsi(pByteArray);
                }
            }
            finally
            {
                // The buffer is released only on success, the same case in which it is read.
                if (rc == (int)TRU_ERROR.TRUERR_NONE)
                {
                    Marshal.FreeHGlobal(pByteArray);
                }
            }
            return Tuple.Create<string, bool>(output, exited != 0);
        }
    };
}
