/*
 * Launches an external program with redirected stdout and stderr, buffers each line into string
 * builders and re-raises lines, process exit and start failures as events. StartProcess validates
 * its arguments and hooks the cancellation token so that cancellation kills the child. It then
 * runs StartProcessTaskProc either on a thread-pool task or on the caller's thread, where it
 * blocks until the child exits. The running Process is shared through _watchedProcess so that
 * OnTokenCanceled and Dispose, which may run on other threads, can kill it. Protected virtual
 * hooks let subclasses react to the caught exception types and to an early cancellation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Foundation.Object.Processes {
    public class ProcessWatcher : IProcessWatcher, IDisposable {
        /// <summary>
        /// Set on the worker thread in StartProcessTaskProc and read from the cancellation callback
        /// and from Dispose, hence volatile; it still points at the Process after the using block
        /// there has disposed it.
        /// </summary>
        protected volatile Process _watchedProcess;
        /// <summary>
        /// These collect stdout and stderr for the lifetime of the instance and nothing clears
        /// them, so a second StartProcess call appends to the first run's output.
        /// </summary>
        protected StringBuilder _stdOutString;
        protected StringBuilder _stdErrString;
        private bool disposedValue;

        public virtual string Id {
            get;
            private set;
        }

        protected virtual CancellationToken CancellationToken {
            get;
            set;
        }

        /// <summary>
        /// Returns whatever stdout has been captured so far, so it can be read while the child is
        /// still running.
        /// </summary>
        public string StdOutContents {
            get {
                return (_stdOutString.ToString());
            }
        }

        public string StdErrContents {
            get {
                return (_stdErrString.ToString());
            }
        }

        public event DataReceivedEventHandler ErrorOccurred;

        public event DataReceivedEventHandler OutputReceived;

        public event EventHandler<EventArgs> ProcessExitOccurred;

        public event EventHandler<FatalErrorEventArgs> FatalErrorOccurred;

        public virtual void StartProcess(string processName, string commandLine, string workingDirectory, System.Threading.CancellationToken cancellationToken,
            IReadOnlyDictionary<string, string> environmentVars, bool runAsync = true) {
            // Null gives ArgumentNullException and "" or "   " gives ArgumentException;
            // workingDirectory and environmentVars are passed through unchecked.
            if(processName == null) {
                throw new ArgumentNullException(nameof(processName));
            }
            else if(string.IsNullOrWhiteSpace(processName)) {
                throw new ArgumentException($"Parameter cannot be an empty or all-whitespace string", nameof(processName));
            }
            if(commandLine == null) {
                throw new ArgumentNullException(nameof(commandLine));
            }
            else if(string.IsNullOrWhiteSpace(commandLine)) {
                throw new ArgumentException($"Parameter cannot be an empty or all-whitespace string", nameof(commandLine));
            }
            try {
                // Only OperationCanceledException is caught below, so a disposed watcher throws
                // ObjectDisposedException straight to the caller.
                if(this.disposedValue) {
                    throw new System.ObjectDisposedException("ProcessWatcher");
                }
                // Checking before Register means an already-canceled token ends in
                // StartProcessCanceled without registering the kill callback or starting anything.
                cancellationToken.ThrowIfCancellationRequested();
                cancellationToken.Register(OnTokenCanceled);
                this.CancellationToken = cancellationToken;
                // With runAsync the call returns at once and failures reach the caller only
                // through FatalErrorOccurred; without it the caller blocks until the child exits.
                if(runAsync) {
                    Task.Run(() => {
                        this.StartProcessTaskProc(processName, commandLine, workingDirectory, environmentVars);
                    });
                }
                else {
                    this.StartProcessTaskProc(processName, commandLine, workingDirectory, environmentVars);
                }
            }
            catch(OperationCanceledException ex) {
                this.StartProcessCanceled(ex);
            }
        }

        /// <summary>
        /// Dispose(true) is its only caller here, and there is no finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(!this.disposedValue) {
                if(disposing && this._watchedProcess != null) {
                    // Kill and Dispose may hit a Process that has exited or was already disposed
                    // by the using block in StartProcessTaskProc; those exceptions are swallowed
                    // so Dispose itself does not throw.
                    try {
                        try {
                            this._watchedProcess.Kill();
                        }
                        catch(System.ComponentModel.Win32Exception) {
                            // Process was most likely already dead
                        }
                        this._watchedProcess.Dispose();
                        this._watchedProcess = null;
                    }
                    catch(ObjectDisposedException) {
                    }
                    catch(InvalidOperationException) {
                    }

                }
                // Set even when there was no process to kill, so any later StartProcess throws
                // ObjectDisposedException.
                this.disposedValue = true;
            }
        }

        public void Dispose() {
            this.Dispose(true);
        }

        public ProcessWatcher() {
            // Each instance gets a fresh GUID string as its Id.
            this.Id = Guid.NewGuid().ToString();
            this._stdOutString = new System.Text.StringBuilder();
            this._stdErrString = new System.Text.StringBuilder();
        }

        /// <summary>
        /// Kills the child process; the Process handle is released when the watching call returns.
        /// </summary>
        protected virtual void OnTokenCanceled() {
            // The null check and the catches cover a cancellation that arrives before the Process
            // is assigned, or after it has exited or been disposed.
            if(this._watchedProcess != null) {
                try {
                    this._watchedProcess.Kill();
                }
                catch(ObjectDisposedException) {
                }
                catch(InvalidOperationException) {
                }
                catch(System.ComponentModel.Win32Exception) {
                }
            }
        }

        protected virtual void StartProcessTaskProc(string processName, string commandLine, string workingDirectory, IReadOnlyDictionary<string, string> environmentVars) {
            Exception eThrown = null;
            // Shell execute must be off for the stream redirection,
            // BeginOutputReadLine/BeginErrorReadLine and psi.Environment to work.
            var psi = new ProcessStartInfo() {
                CreateNoWindow = true,
                FileName = processName,
                Arguments = commandLine,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDirectory,
                UseShellExecute = false
            };

            // Entries are laid over the inherited environment: a key that already exists is
            // overwritten and all other variables are kept.
            if(environmentVars != null) {
                foreach(var kv in environmentVars)
                    psi.Environment[kv.Key] = kv.Value;
            }
            using(var p = new Process()) {
                // Assigned before Start, so a cancellation that arrives during startup finds the
                // Process to kill.
                this._watchedProcess = p;
                p.StartInfo = psi;

                p.ErrorDataReceived += Process_ErrorDataReceived;
                p.OutputDataReceived += Process_OutputDataReceived;
                p.Exited += Process_Exited;
                // Exited is raised only when this is true.
                p.EnableRaisingEvents = true;
                try {
                    bool started = p.Start();
                    // Line reading starts only after Start; the data handlers then run on
                    // thread-pool threads, so OutputReceived and ErrorOccurred fire off the
                    // caller's thread.
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();

                    // A process that did not start is reported as a start failure, with captured stdout
                    // appended to the message.
                    if(started)
                        p.WaitForExit();
                    else
                        this.FatalErrorOccurred?.Invoke(this, new FatalErrorEventArgs($"Unable to start process: {processName}! " +
                            $"exit-code={p.ExitCode}{Environment.NewLine}" + this._stdOutString.ToString(), null));
                    // The finally still runs after this return, but eThrown is null there, so the
                    // normal path raises no fatal error.
                    return;
                }
                catch(ObjectDisposedException ode) {
                    // Each caught type first goes to its subclass hook, and then the finally
                    // raises FatalErrorOccurred with the exception attached; for example, a
                    // missing executable arrives as Win32Exception. Other exception types
                    // propagate out of this method.
                    eThrown = ode;
                    EncounteredObjectDisposedException(ode);
                }
                catch(InvalidOperationException ioe) {
                    eThrown = ioe;
                    EncounteredInvalidOperationException(ioe);
                }
                catch(System.ComponentModel.Win32Exception we) {
                    eThrown = we;
                    EncounteredWin32Exception(we);
                }
                finally {
                    if(eThrown != null) {
                        this.FatalErrorOccurred?.Invoke(this, new FatalErrorEventArgs($"Unable to start process: {processName}!", eThrown));
                    }
                }
            }
        }

        /// <summary>
        /// Re-raised with this watcher as the sender instead of the Process.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e) {
            this.ProcessExitOccurred?.Invoke(this, e);
        }

        private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e) {
            // Every line is kept, including empty ones and the null Data that marks end of stream,
            // which AppendLine turns into a bare newline.
            this._stdOutString.AppendLine(e.Data);
            this.OutputReceived?.Invoke(this, e);
        }

        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e) {
            // Empty lines and the end-of-stream null are dropped, so ErrorOccurred fires only for
            // lines that contain text.
            if(!string.IsNullOrEmpty(e.Data)) {
                this._stdErrString.AppendLine(e.Data);                
                this.ErrorOccurred?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Called from StartProcessTaskProc just before FatalErrorOccurred is raised; the default
        /// does nothing.
        /// </summary>
        protected virtual void EncounteredObjectDisposedException(ObjectDisposedException e) { }

        protected virtual void EncounteredInvalidOperationException(InvalidOperationException e) { }

        protected virtual void EncounteredWin32Exception(Exception e) { }

        protected virtual void PrintStandardOutput(string output) { }

        protected virtual void PrintStandardError(string errorOutput) { }

        protected virtual void ProcessEndedSuccessfully(int exitcode) { }

        protected virtual void ProcessEndedUnsuccessfully(int exitCode) { }

        /// <summary>
        /// Called when the token is already canceled at the time StartProcess is called.
        /// </summary>
        protected virtual void StartProcessCanceled(OperationCanceledException ex) { }
    }
}
