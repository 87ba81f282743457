/*
 * Declares P/Invoke entry points for POSIX shared memory: shm_open and shm_unlink come from librt,
 * and close, ftruncate, mmap and munmap come from libc. Every import sets SetLastError, so Errno
 * can read the error code right after a failed call, as long as no other SetLastError import runs
 * first.
 */
using System.Runtime.InteropServices;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Linux
{
    internal static class NativeSharedMemoryMethods
    {
        private const string LibC = "libc.so.6";
        private const string LibRt = "librt.so.1";

        [DllImport(LibC, SetLastError = true)]
        public static extern int close(int fd);

        [DllImport(LibC, SetLastError = true)]
        public static extern int ftruncate(int fd, long length);

        [DllImport(LibC, SetLastError = true)]
        public static extern nint mmap(nint addr, ulong length, int prot, int flags, int fd, long offset);

        [DllImport(LibC, SetLastError = true)]
        public static extern int munmap(nint addr, ulong length);

        [DllImport(LibRt, SetLastError = true)]
        public static extern int shm_open(string name, int oflag, uint mode);

        [DllImport(LibRt, SetLastError = true)]
        public static extern int shm_unlink(string name);

        public static int Errno => Marshal.GetLastPInvokeError();
    }
}
