/*
 * Blocks on the child with wait4, which reaps it and returns its resource usage in one call, then
 * decodes the POSIX wait status into an exit code, a signal flag and a timeout flag. Cancelling
 * the token kills the process tree, which ends the pending wait, and marks the result as a
 * timeout. If the pid is no longer a waitable child, the exit code comes from the managed Process
 * object instead, without CPU time.
 */
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Exceptions;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MivoRia.Agent.Diagnostics.CpuUsageProbe;

/// <summary>
/// Waits for a Linux child process and captures CPU time from the wait result.
/// </summary>
public sealed partial class LinuxChildProcessWaiter : IChildProcessWaiter
{
    /// <summary>
    /// Errors equal to this are retried, because the wait was interrupted before the child changed
    /// state.
    /// </summary>
    private const int InterruptedSystemCallErrorCode = 4;
    /// <summary>
    /// Errors equal to this send the wait to HandleReapedChild.
    /// </summary>
    private const int NoChildProcessErrorCode = 10;
    private const int ManagedExitStateTimeoutMilliseconds = 5000;
    /// <summary>
    /// The wait status holds the exit code in bits 8 to 15 and the terminating signal in the low 7
    /// bits: status 0x0300 means exit code 3, and status 9 means signal 9.
    /// </summary>
    private const int ExitCodeMask = 0xFF;
    private const int ExitCodeShift = 8;
    /// <summary>
    /// Signal deaths are reported as 128 plus the signal number, so SIGKILL becomes 137.
    /// </summary>
    private const int SignalExitCodeOffset = 128;
    private const int SigKill = 9;
    private const int SignalMask = 0x7F;

    public ProcessExecutionResult Wait(
        Process process,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(process);

        var cancellationRequested = false;

        // If the token is already cancelled, the callback runs inside Register, so the process is
        // killed before the wait starts and the wait still reaps it; disposing the registration on
        // return keeps the callback from firing afterwards.
        using var registration = cancellationToken.Register(() =>
        {
            cancellationRequested = true;

            TryKill(process);
        });

        int waitStatus;
        int waitError;

        NativeMethods.ResourceUsage resourceUsage;
        int waitResult;

        var shouldRetry = true;

        do
        {
            waitResult = NativeMethods.Wait(
                process.Id,
                out waitStatus,
                0,
                out resourceUsage);

            // The error is read right after the failed call, before other calls can overwrite the
            // saved errno.
            waitError = waitResult < 0
                ? Marshal.GetLastPInvokeError()
                : 0;

            shouldRetry = waitResult < 0 && InterruptedSystemCallErrorCode == waitError;

        } while (shouldRetry);

        if (waitResult < 0)
        {
            if (waitError == NoChildProcessErrorCode)
            {
                return HandleReapedChild(process, cancellationRequested);
            }

            throw new ChildProcessWaitException(waitError);
        }

        var isSignaled = IsSignaled(waitStatus);

        var signal = isSignaled
            ? GetSignal(waitStatus)
            : 0;

        var exitCode = (uint)(isSignaled
            ? SignalExitCodeOffset + signal
            : GetExitCode(waitStatus));

        var isTimeout = cancellationRequested || 
            signal == SigKill;

        // A cancelled run that still exited normally also gets no CPU time, because isTimeout
        // covers it, as does any SIGKILL, whoever sent it.
        var processCpuTime = isSignaled || isTimeout
            ? null 
            : resourceUsage.GetTotalCpuTime();

        return new ProcessExecutionResult(
            exitCode,
            isTimeout,
            isSignaled,
            processCpuTime);
    }

    /// <summary>
    /// Waits up to ManagedExitStateTimeoutMilliseconds for the managed exit state; a negative exit
    /// code is made positive before the uint cast, so -1 becomes 1. Neither CPU time nor a signal
    /// flag is available on this path.
    /// </summary>
    private static ProcessExecutionResult HandleReapedChild(
        Process process,
        bool cancellationRequested)
    {
        try
        {
            if (!process.WaitForExit(
                ManagedExitStateTimeoutMilliseconds))
            {
                throw new ChildProcessWaitException(
                    "Failed to get exit code of reaped child.");
            }

            var exitCode = (uint)Math.Abs(process.ExitCode);

            var isTimeout = cancellationRequested || exitCode == 137;
            //137 - SIGKILL

            return new ProcessExecutionResult(
                exitCode,
                isTimeout,
                false,
                null);
        }
        catch (SystemException exception)
        {
            // Wraps system errors from the managed calls; the ChildProcessWaitException thrown
            // above is not a SystemException, so it passes through unwrapped.
            throw new ChildProcessWaitException(
                "Failed to get exit code of reaped child.",
                exception);
        }
    }

    /// <summary>
    /// Kills the whole process tree and swallows the errors for a process that has exited or cannot
    /// be killed, so cancelling the token does not throw from this callback.
    /// </summary>
    private static void TryKill(Process process)
    {
        try
        {
            process.Kill(true);
        }
        catch (InvalidOperationException)
        {
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
    }

    private static bool IsSignaled(int waitStatus)
    {
        return (waitStatus & SignalMask) != 0;
    }

    private static int GetSignal(int waitStatus) =>
        waitStatus & SignalMask;

    private static int GetExitCode(int waitStatus) =>
        (waitStatus >> ExitCodeShift) & ExitCodeMask;

    private static partial class NativeMethods
    {
        /// <summary>
        /// SetLastError lets the errno from wait4 be read with Marshal.GetLastPInvokeError.
        /// </summary>
        [LibraryImport(
            "libc",
            EntryPoint = "wait4",
            SetLastError = true)]
        internal static unsafe partial int Wait(
            int processId,
            out int waitStatus,
            int options,
            out ResourceUsage resourceUsage);

        /// <summary>
        /// Mirrors struct rusage field by field: two time values, then fourteen C long counters
        /// held as nint so the size matches on 32- and 64-bit; only the times are read, and the
        /// rest keep the layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal readonly struct ResourceUsage
        {
            private const long MicrosecondsPerSecond = 1_000_000;
            private const long TimeSpanTicksPerMicrosecond = 10;

            internal readonly TimeValue UserTime;

            internal readonly TimeValue SystemTime;

            private readonly nint _maximumResidentSetSize;

            private readonly nint _integralSharedMemorySize;

            private readonly nint _integralUnsharedDataSize;

            private readonly nint _integralUnsharedStackSize;

            private readonly nint _pageReclaims;

            private readonly nint _pageFaults;

            private readonly nint _swaps;

            private readonly nint _blockInputOperations;

            private readonly nint _blockOutputOperations;

            private readonly nint _messagesSent;

            private readonly nint _messagesReceived;

            private readonly nint _signalsReceived;

            private readonly nint _voluntaryContextSwitches;

            private readonly nint _involuntaryContextSwitches;

            /// <summary>
            /// Example: user time of 1 s 200000 µs plus system time of 0 s 300000 µs gives 1500000
            /// µs, or 15000000 TimeSpan ticks, which is 1.5 s; overflow gives null.
            /// </summary>
            internal TimeSpan? GetTotalCpuTime()
            {
                try
                {
                    var totalMicroseconds = checked(
                        UserTime.Seconds *
                        MicrosecondsPerSecond +
                        UserTime.Microseconds +
                        SystemTime.Seconds *
                        MicrosecondsPerSecond +
                        SystemTime.Microseconds);

                    return TimeSpan.FromTicks(
                        checked(totalMicroseconds *
                        TimeSpanTicksPerMicrosecond));
                }
                catch (OverflowException)
                {
                    return null;
                }
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        internal readonly struct TimeValue
        {
            internal readonly nint Seconds;

            internal readonly nint Microseconds;
        }
    }
}
