/*
 * Gets the calling thread's native Linux id by making the thread-id system call directly through
 * libc's syscall, choosing the call number from the process architecture on each call.
 */
using System.Runtime.InteropServices;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;

namespace MivoRia.Agent.Diagnostics.CpuUsageProbe;

/// <summary>
/// Provides the current Linux thread ID through a raw system call.
/// </summary>
public sealed class LinuxCurrentThreadIdProvider :
    ICurrentThreadIdProvider
{
    private const long X64GetTidSystemCallNumber = 186;
    private const long Arm64GetTidSystemCallNumber = 178;
    private const long X86GetTidSystemCallNumber = 224;
    private const long ArmGetTidSystemCallNumber = 224;

    public int? GetCurrentThreadId()
    {
        var threadId = NativeMethods.Syscall((nint)GetTidSystemCallNumber);

        // A failed call returns -1, and a value beyond the int range cannot be returned as an id;
        // both give null.
        return threadId <= 0 || threadId > int.MaxValue
            ? null
            : (int)threadId;
    }

    /// <summary>
    /// Any architecture other than the four listed throws PlatformNotSupportedException, so
    /// GetCurrentThreadId throws there instead of returning null.
    /// </summary>
    private static long GetTidSystemCallNumber =>
        RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.X64 => X64GetTidSystemCallNumber,
            Architecture.Arm64 => Arm64GetTidSystemCallNumber,
            Architecture.X86 => X86GetTidSystemCallNumber,
            Architecture.Arm => ArmGetTidSystemCallNumber,
            _ => throw new PlatformNotSupportedException(
                $"The current process architecture is not supported: " +
                $"{RuntimeInformation.ProcessArchitecture}.")
        };

    private static class NativeMethods
    {
        [DllImport(
            "libc",
            EntryPoint = "syscall",
            CallingConvention = CallingConvention.Cdecl,
            SetLastError = true)]
        internal static extern nint Syscall(nint syscallNumber);
    }
}
