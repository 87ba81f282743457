/*
 * Wraps a System.Diagnostics.Process and forwards each property and method to it. The process's
 * error-output, output and exit events are re-raised with this wrapper as the sender, through
 * virtual On* hooks that subclasses can override. The handlers are attached when the wrapper is
 * constructed and detached in Dispose, which runs its cleanup at most once, even when called
 * repeatedly or from several threads. After disposal the inner process reference is null, so the
 * forwarding members can no longer be used.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace MivoRia.Agent.Foundation.Object.Processes;

public class FxProcess : IProcess, IDisposable
{
    /// <summary>
    /// 0 while live and 1 once disposed. Dispose swaps in 1 atomically, so only the first caller
    /// gets 0 back and runs the cleanup.
    /// </summary>
    private int _disposeState = 0;

    /// <summary>
    /// Not readonly because Dispose replaces it with null; every forwarding member reads this field
    /// directly.
    /// </summary>
    Process _process;

    /// <summary>
    /// The three handlers are subscribed here, before any caller can call Start, so no early output
    /// line or exit notification is missed by this wrapper.
    /// </summary>
    public FxProcess()
    {
        _process = new Process();
        LatchEvents(_process);
    }

    /// <summary>
    /// Raised once per line of redirected standard error, after BeginErrorReadLine; the sender is
    /// this wrapper, not the inner Process.
    /// </summary>
    public event DataReceivedEventHandler? ErrorDataReceived;

    public event EventHandler? Exited;

    public event DataReceivedEventHandler? OutputDataReceived;

    public int BasePriority
    {
        get { return _process.BasePriority; }
    }

    /// <summary>
    /// The inner Process raises Exited only while this is true, so the wrapper's Exited event
    /// depends on it being set, normally before Start.
    /// </summary>
    public bool EnableRaisingEvents
    {
        get
        {
            return _process.EnableRaisingEvents;
        }

        set
        {
            _process.EnableRaisingEvents = value;
        }
    }

    public int ExitCode
    {
        get { return _process.ExitCode; }
    }

    public DateTime ExitTime
    {
        get { return _process.ExitTime; }
    }

    public nint Handle
    {
        get { return _process.Handle; }
    }

    public int HandleCount
    {
        get { return _process.HandleCount; }
    }

    public string MachineName
    {
        get
        {
            return _process.MachineName;
        }
    }

    public ProcessModule MainModule
    {
        get
        {
            return _process.MainModule;
        }
    }

    public nint MainWindowHandle
    {
        get { return _process.MainWindowHandle; }
    }

    public string MainWindowTitle
    {
        get
        {
            return _process.MainWindowTitle;
        }
    }

    public nint MaxWorkingSet
    {
        get
        {
            return _process.MaxWorkingSet;
        }

        set
        {
            _process.MaxWorkingSet = value;
        }
    }

    public nint MinWorkingSet
    {
        get
        {
            return _process.MinWorkingSet;
        }

        set
        {
            _process.MinWorkingSet = value;
        }
    }

    public bool Responding
    {
        get { return _process.Responding; }
    }

    public ISynchronizeInvoke? SynchronizingObject
    {
        get
        {
            return _process.SynchronizingObject;
        }

        set
        {
            _process.SynchronizingObject = value;
        }
    }

    public ProcessModuleCollection Modules
    {
        get { return _process.Modules; }
    }

    public long NonpagedSystemMemorySize64
    {
        get { return _process.NonpagedSystemMemorySize64; }
    }

    public long PagedMemorySize64
    {
        get { return _process.PagedMemorySize64; }
    }

    public long PagedSystemMemorySize64
    {
        get { return _process.PagedSystemMemorySize64; }
    }

    public long WorkingSet64
    {
        get { return _process.WorkingSet64; }
    }

    public long VirtualMemorySize64
    {
        get { return _process.VirtualMemorySize64; }
    }

    public TimeSpan UserProcessorTime
    {
        get { return _process.UserProcessorTime; }
    }

    public TimeSpan TotalProcessorTime
    {
        get { return _process.TotalProcessorTime; }
    }

    public ProcessThreadCollection Threads
    {
        get { return _process.Threads; }
    }

    public DateTime StartTime
    {
        get { return _process.StartTime; }
    }

    /// <summary>
    /// Read by Start, so changes must be made before Start is called.
    /// </summary>
    public ProcessStartInfo StartInfo
    {
        get
        {
            return _process.StartInfo;
        }

        set
        {
            _process.StartInfo = value;
        }
    }

    /// <summary>
    /// Needs RedirectStandardError; reading this stream and also calling BeginErrorReadLine on the
    /// same stream makes Process throw InvalidOperationException.
    /// </summary>
    public StreamReader StandardError
    {
        get
        {
            return _process.StandardError;
        }
    }

    public StreamWriter StandardInput
    {
        get
        {
            return _process.StandardInput;
        }
    }

    public StreamReader StandardOutput
    {
        get
        {
            return _process.StandardOutput;
        }
    }

    public bool HasExited
    {
        get { return _process.HasExited; }
    }

    public SafeProcessHandle SafeHandle
    {
        get { return _process.SafeHandle; }
    }

    public nint ProcessorAffinity
    {
        get
        {
            return _process.ProcessorAffinity;
        }

        set
        {
            _process.ProcessorAffinity = value;
        }
    }

    public string ProcessName
    {
        get { return _process.ProcessName; }
    }

    public TimeSpan PrivilegedProcessorTime
    {
        get { return _process.PrivilegedProcessorTime; }
    }

    public long PrivateMemorySize64
    {
        get { return _process.PrivateMemorySize64; }
    }

    public ProcessPriorityClass PriorityClass
    {
        get
        {
            return _process.PriorityClass;
        }

        set
        {
            _process.PriorityClass = value;
        }
    }

    public bool PriorityBoostEnabled
    {
        get
        {
            return _process.PriorityBoostEnabled;
        }

        set
        {
            _process.PriorityBoostEnabled = value;
        }
    }

    public long PeakWorkingSet64
    {
        get { return _process.PeakWorkingSet64; }
    }

    public long PeakVirtualMemorySize64
    {
        get { return _process.PeakVirtualMemorySize64; }
    }

    public long PeakPagedMemorySize64
    {
        get { return _process.PeakPagedMemorySize64; }
    }

    public int SessionId
    {
        get { return _process.SessionId; }
    }

    public int Id => _process.Id;

    /// <summary>
    /// Starts asynchronous line reads that arrive through ErrorDataReceived; the process must be
    /// started with standard error redirected first.
    /// </summary>
    public void BeginErrorReadLine()
    {
        _process.BeginErrorReadLine();
    }

    public void BeginOutputReadLine()
    {
        _process.BeginOutputReadLine();
    }

    public void CancelErrorRead()
    {
        _process.CancelErrorRead();
    }

    public void CancelOutputRead()
    {
        _process.CancelOutputRead();
    }

    /// <summary>
    /// Frees the inner process's resources but leaves the field set and the handlers attached; only
    /// Dispose clears both.
    /// </summary>
    public void Close()
    {
        _process.Close();
    }

    public bool CloseMainWindow()
    {
        return _process.CloseMainWindow();
    }

    public void Kill()
    {
        _process.Kill();
    }

    public void Refresh()
    {
        _process.Refresh();
    }

    public bool Start()
    {
        return _process.Start();
    }

    public void WaitForExit()
    {
        _process.WaitForExit();
    }

    public bool WaitForExit(int milliseconds)
    {
        return _process.WaitForExit(milliseconds);
    }

    public bool WaitForInputIdle(int milliseconds)
    {
        return _process.WaitForInputIdle(milliseconds);
    }

    public bool WaitForInputIdle()
    {
        return _process.WaitForInputIdle();
    }

    /// <summary>
    /// The disposing flag is not consulted; the same cleanup runs either way. Example: a first call
    /// swaps 0 for 1 and continues, and a second call gets 1 back and returns at once.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (Interlocked.Exchange(ref _disposeState, 1) != 0) return;

        // Taking the reference out with an atomic swap both clears the field and hands this call
        // the single instance it must dispose.
        var process = Interlocked.Exchange(ref _process, null);
        if (process != null)
        {
            // The finally block disposes the inner Process even if removing a handler throws.
            try
            {
                UnlatchEvents(process);
            }
            finally
            {
                process.Dispose();
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Must attach exactly the handlers that UnlatchEvents removes, or a detached Process would
    /// still call back into this wrapper.
    /// </summary>
    protected void LatchEvents(Process process)
    {
        process.ErrorDataReceived += Process_ErrorDataReceived;
        process.Exited += Process_Exited;
        process.OutputDataReceived += Process_OutputDataReceived;
    }

    /// <summary>
    /// Removing the handlers drops the delegates that point back into this wrapper, so the disposed
    /// Process no longer references it.
    /// </summary>
    protected void UnlatchEvents(Process process)
    {
        process.ErrorDataReceived -= Process_ErrorDataReceived;
        process.Exited -= Process_Exited;
        process.OutputDataReceived -= Process_OutputDataReceived;
    }

    /// <summary>
    /// Overrides can filter or transform lines; the base version only raises the public event, and
    /// does nothing if no one has subscribed.
    /// </summary>
    protected virtual void OnErrorDataReceived(DataReceivedEventArgs e)
    {
        ErrorDataReceived?.Invoke(this, e);
    }

    protected virtual void OnExited()
    {
        Exited?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnOutputDataReceived(DataReceivedEventArgs e)
    {
        OutputDataReceived?.Invoke(this, e);
    }

    /// <summary>
    /// These adapters drop the inner Process sender and pass only the event data on, so subscribers
    /// always see the wrapper as the sender.
    /// </summary>
    protected void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e) => OnErrorDataReceived(e);

    protected void Process_Exited(object sender, EventArgs e) => OnExited();

    protected void Process_OutputDataReceived(object sender, DataReceivedEventArgs e) => OnOutputDataReceived(e);
}
