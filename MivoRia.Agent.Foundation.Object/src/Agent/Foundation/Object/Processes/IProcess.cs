using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace MivoRia.Agent.Foundation.Object.Processes;

/// <summary>
/// The members of a System.Diagnostics.Process, so callers can be given a wrapper or a fake.
/// </summary>
public interface IProcess : IDisposable
{
    event DataReceivedEventHandler ErrorDataReceived;
    /// <summary>
    /// On a Process this is raised only when EnableRaisingEvents is true.
    /// </summary>
    event EventHandler Exited;
    event DataReceivedEventHandler OutputDataReceived;

    int BasePriority { get; }
    bool EnableRaisingEvents { get; set; }
    /// <summary>
    /// On a Process, ExitCode and ExitTime throw InvalidOperationException until the process has
    /// exited.
    /// </summary>
    int ExitCode { get; }
    DateTime ExitTime { get; }
    nint Handle { get; }
    int HandleCount { get; }
    string MachineName { get; }
    ProcessModule MainModule { get; }
    nint MainWindowHandle { get; }
    string MainWindowTitle { get; }
    nint MaxWorkingSet { get; set; }
    nint MinWorkingSet { get; set; }
    bool Responding { get; }
    ISynchronizeInvoke SynchronizingObject { get; set; }
    ProcessModuleCollection Modules { get; }
    long NonpagedSystemMemorySize64 { get; }
    long PagedMemorySize64 { get; }
    long PagedSystemMemorySize64 { get; }
    long WorkingSet64 { get; }
    long VirtualMemorySize64 { get; }
    TimeSpan UserProcessorTime { get; }
    TimeSpan TotalProcessorTime { get; }
    ProcessThreadCollection Threads { get; }
    DateTime StartTime { get; }
    ProcessStartInfo StartInfo { get; set; }
    /// <summary>
    /// On a Process these streams are usable only when the matching Redirect flag in StartInfo was
    /// set before Start.
    /// </summary>
    StreamReader StandardError { get; }
    StreamWriter StandardInput { get; }
    StreamReader StandardOutput { get; }
    bool HasExited { get; }
    SafeProcessHandle SafeHandle { get; }
    nint ProcessorAffinity { get; set; }
    string ProcessName { get; }
    TimeSpan PrivilegedProcessorTime { get; }
    long PrivateMemorySize64 { get; }
    ProcessPriorityClass PriorityClass { get; set; }
    bool PriorityBoostEnabled { get; set; }
    long PeakWorkingSet64 { get; }
    long PeakVirtualMemorySize64 { get; }
    long PeakPagedMemorySize64 { get; }
    int SessionId { get; }
    int Id { get; }

    /// <summary>
    /// Line events arrive only after these are called, and each needs its stream redirected.
    /// </summary>
    void BeginErrorReadLine();
    void BeginOutputReadLine();
    void CancelErrorRead();
    void CancelOutputRead();
    void Close();
    bool CloseMainWindow();
    void Kill();
    /// <summary>
    /// Process values are cached after first read; Refresh drops them so the next read is current.
    /// </summary>
    void Refresh();
    bool Start();
    void WaitForExit();
    /// <summary>
    /// Returns false when the time runs out before the process exits.
    /// </summary>
    bool WaitForExit(int milliseconds);
    bool WaitForInputIdle(int milliseconds);
    bool WaitForInputIdle();
}
