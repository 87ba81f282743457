/*
 * Second half of ProcessUtility, the half shared across platforms. It finds the application's
 * name, description, version and informational version from assembly attributes and caches them,
 * and it also parses that informational version as JSON. It captures the current process once, in
 * the static constructor. It wraps process launching, single-instance checks, parent-pid lookup
 * through /proc and kill helpers that call into the Unix half. Each cached value is filled on
 * first read under one shared lock and is never refreshed, so changing
 * UseAssemblyTitleAsApplicationName or the application assembly after a first read has no effect
 * on values already cached.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;
using System.Runtime.CompilerServices;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// Provides utilities about the process entry (exe//etc.)
    /// </summary>
    public static partial class ProcessUtility
    {
        /// <summary>
        /// Static initializers run in textual order, so this reads
        /// DefaultUseAssyTitleAsAppNameSetting before that field's own initializer has run. Both
        /// give false today, but setting that default to true would not carry over here.
        /// </summary>
        public static bool UseAssemblyTitleAsApplicationName { get; set; } = DefaultUseAssyTitleAsAppNameSetting;
        /// <summary>
        /// Captured once by the static constructor; CurrentProcess, CurrentProcessId and
        /// CurrentProcessName all read from this one instance.
        /// </summary>
        static Process _process;

        static ProcessUtility()
        {
            _process = Process.GetCurrentProcess();
        }
        public static bool RebootDisabled { get; set; }
        static string DefaultVersion = "1.0.0.0";
        static string DefaultInformationalVersion = "Unknown";
        /// <summary>
        /// Shared by all the lazy properties below to serialize their writes to the cache fields.
        /// </summary>
        static object _lockObject = new object();
        static Assembly _applicationAssembly = null;
        public static Assembly ApplicationAssembly
        {
            get
            {
                // Takes the entry assembly, then the assembly that called this getter, then this
                // library; the result is cached without locking.
                if (_applicationAssembly == null)
                    _applicationAssembly = Assembly.GetEntryAssembly()
                        ?? Assembly.GetCallingAssembly()
                        ?? Assembly.GetExecutingAssembly();
                return _applicationAssembly;
            }
        }
        static string _applicationName = null;
        public static string ApplicationName
        {
            get
            {
                // The null check is made outside the lock, so two threads racing here can both
                // compute the name; both store the same value.
                if (_applicationName == null)
                    lock (_lockObject)
                        _applicationName = GetNameFromAssembly(ApplicationAssembly);
                return _applicationName;
            }
        }
        static string _applicationDescription = null;
        public static string ApplicationDescription
        {
            get
            {
                if (_applicationDescription == null)
                    lock (_lockObject)
                        _applicationDescription = GetDescriptionFromAssembly(ApplicationAssembly);
                return _applicationDescription;
            }
        }
        static string _applicationVersion = null;
        public static string ApplicationVersion
        {
            get
            {
                if (_applicationVersion == null)
                    lock (_lockObject)
                        _applicationVersion = GetVersionFromAssembly(ApplicationAssembly) ?? DefaultVersion;

                return _applicationVersion;
            }
        }
        static string _applicationInformationalVersion;
        public static string ApplicationInformationalVersion
        {
            get
            {
                // Uses "Unknown" when the assembly has no AssemblyInformationalVersionAttribute.
                if(_applicationInformationalVersion == null)
                    lock (_lockObject)
                        _applicationInformationalVersion = GetInformationalVersionFromAssembly(ApplicationAssembly) ?? DefaultInformationalVersion;

                return _applicationInformationalVersion;
            }
        }
        static bool _shouldParseAppInformationalVersion = true;
        static JsonObject _applicationInformationalVersionJson;
        public static JsonObject ApplicationInformationalVersionJson
        {
            get
            {
                // Parsing is tried only once: the flag is cleared on success and on failure alike,
                // so after a failed parse the property keeps returning null and the failure is
                // logged only that one time.
                if (_shouldParseAppInformationalVersion)
                {
                    var applicationInformationalVersion = ApplicationInformationalVersion;
                    var applicationInformationalVersionJson = new JsonObject();
                    // A ParseSafe result of -1 or less counts as a failed parse.
                    if (applicationInformationalVersionJson
                        .ParseSafe(applicationInformationalVersion, JsonObject.StringType.Any, normalizeUnicode: false, log: null, normalizeType: null)
                        > -1)
                    {
                        lock (_lockObject)
                        {
                            _shouldParseAppInformationalVersion = false;
                            _applicationInformationalVersionJson = applicationInformationalVersionJson;
                        }
                    }
                    else
                    {
                        lock (_lockObject)
                            _shouldParseAppInformationalVersion = false;
                        LoggerSingleton.Log
                        ?.From()?.Info($"Could not parse AssemblyInformationalVersion as JSON (data={applicationInformationalVersion}).");
                    }
                }

                return _applicationInformationalVersionJson;
            }
        }

        public static string ApplicationNameVersion => $"{ApplicationName}, {ApplicationVersion}";

        public static Process CurrentProcess => _process;
        public static int CurrentProcessId => _process.Id;
        public static string CurrentProcessName => _process.ProcessName;
        /// <summary>
        /// IntPtr is 8 bytes in a 64-bit process and 4 bytes in a 32-bit one.
        /// </summary>
        public static bool Is64BitProcess => 8 == IntPtr.Size;
        public static bool IsBuildTypeRelease
        {
            get
            {
                return BuildType.Equals("Release", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Sends SIGTERM through pkill and returns whether pkill matched something;
        /// ForceTerminateRunningProcess is the variant that sends SIGKILL.
        /// </summary>
        public static bool ForceKillRunningProcess(string imageName)
        {
            if (imageName == null)
                throw new ArgumentNullException("imageName");
            if (string.IsNullOrEmpty(imageName))
                throw new ArgumentException("argument cannot be empty string", "imageName");
            bool retB = false;
            retB = Pkill(imageName);

            return retB;
        }
        public static void SetApplicationAssemblyFromCallingAssembly()
        {
            // Has effect only if ApplicationAssembly has not been resolved yet, and it does not
            // reset any name or version already cached; the assembly stored is the caller of this
            // method.
            if (_applicationAssembly == null)
                _applicationAssembly = Assembly.GetCallingAssembly();
        }
        static bool DefaultUseAssyTitleAsAppNameSetting = false;

        public static string GetNameFromAssembly(Assembly asm)
        {
            AssemblyProductAttribute productAttribute = null;
            AssemblyTitleAttribute titleAttribute = null;

            // Only one attribute is ever read: with the flag false and no AssemblyProduct, the
            // result is the assembly's simple name, and the title is not consulted.
            if (UseAssemblyTitleAsApplicationName)
                titleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute));
            else
                productAttribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyProductAttribute));

            return
                productAttribute != null ? productAttribute.Product
                : titleAttribute != null ? titleAttribute.Title
                : asm.GetName().Name;
        }

        public static string GetInformationalVersionFromAssembly(Assembly asm)
        {
            var attr = (AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyInformationalVersionAttribute));
            // Null when the attribute is absent; ApplicationInformationalVersion then uses
            // "Unknown".
            return attr?.InformationalVersion;
        }

        public static string GetDescriptionFromAssembly(Assembly asm)
        {
            var attr = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyDescriptionAttribute));
            // Gives an empty string rather than null when the attribute is absent.
            return attr != null ? attr.Description : string.Empty;
        }
        public static string GetGuidFromAssembly(Assembly asm)
        {
            // A null assembly gives null rather than throwing.
            var attr = asm != null ? (GuidAttribute)Attribute.GetCustomAttribute(asm, typeof(GuidAttribute)) : null;
            return attr?.Value;
        }

        public static string GetVersionFromAssembly(Assembly asm)
        {
            return asm.GetName().Version.ToString();
        }
        public static bool RunProcess(string executableFileName, string arguments, ILogger log, string logLabel, int waitForExitMSec = 5000)
        {
            bool retB = false;

            // With UseShellExecute true, the output streams cannot be redirected.
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(executableFileName, arguments);
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = false;
            psi.UseShellExecute = true;
            using (Process proc = new Process())
            {
                proc.EnableRaisingEvents = true;
                proc.StartInfo = psi;

                // Success means the process started and exited within waitForExitMSec; its exit
                // code is not checked. On timeout the process is left running and the warning
                // reports "running".
                retB = proc.Start() && proc.WaitForExit(waitForExitMSec) && proc.HasExited;

                if (retB)
                {
                    log
                    ?.Info($"{logLabel} - execute success \"{arguments}\"");
                }
                else
                {
                    log?
                        .Warn($"{logLabel} - execute failure \"{arguments}\" (exit={(proc.HasExited ? proc.ExitCode.ToString() : "running")})");
                }

            }
            return retB;
        }

        public static void StopProcessIfInstanceIsAlreadyRunning(ILogger log)
        {
            // The list includes this process, so a count above one means another instance with the
            // same name exists; start times are not compared, so any instance that runs this check
            // while another one exists exits with code 1.
            var runningProcesses = GetProcessesByName(CurrentProcessName);
            if (runningProcesses.Length > 1)
            {
                log
                ?.From()
                .Warn($"The process '{CurrentProcessName}' is already running, hence stopping the redundant process.");

                Environment.Exit(1);
            }

            // Reached only when no other instance was found; the Process handles are released
            // through ObjectUtility.
            ObjectUtility.SafeDisposeAndUnrootArray(ref runningProcesses);
        }

        /// <summary>
        /// Gets parent process id of the given process 
        /// </summary>
        /// <param name="pid">Process id</param>
        /// <param name="parentPid">out a parent process </param>
        private static void ParentPid(int pid, ref int parentPid)
        {
            try
            {
                // The stat line reads "pid (comm) state ppid ...", so token 3 is the parent pid,
                // e.g. "1234 (bash) S 1000" gives 1000; any failure gives -1.
                string proc_stats_file = string.Format("/proc/{0}/stat", pid);
                string proc_stats = System.IO.File.ReadAllLines(proc_stats_file)[0];
                string[] proc_stats_id = proc_stats.Split(' ');
                parentPid = int.TryParse(proc_stats_id[3], out var result) ? result : -1;
            }
            catch
            {
                parentPid = -1;
            }
        }

        /// <summary>
        /// Gets parent process id of the given process 
        /// </summary>
        /// <param name="pid">Process id</param>
        /// <returns>Gets parent process id</returns>
        public static int ParentPid(int pid)
        {
            // -1 when the parent pid cannot be read.
            int processId = -1;
            ParentPid(pid, ref processId);
            return processId;
        }


        public static bool ForceKill(this Process proc)
        {
            // Ends the process and all its descendants, SIGTERM first and SIGKILL a second later
            // if needed.
            return ForceKillRunningProcess(proc.Id, true, false);
        }

        public static bool ForceKillRebootUnkillable(this Process proc, [CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0)
        {
            // Stays true only if the process had already exited right after ForceKill; since
            // ForceKill signals with SIGTERM first, the result is usually false and the retry
            // below is scheduled.
            bool retB = true;
            try
            {
                // The caller-info parameters are used only for the log location when a warning is
                // written.
                ForceKill(proc);
                proc.Refresh();
                if (!proc.HasExited || IsUnkillable(proc))
                {
                    retB = false;
                    // After a delay, scan the processes for any remaining unkillable processes and reboot
                    //
                    int processId = proc.Id;
                    // The pid is captured rather than proc, since proc may be disposed by the
                    // caller before this runs five seconds later.
                    Task.Delay(DefaultForceKillRetryDelayMs).ContinueWith((_) =>
                    {
                        Process proc2 = null;
                        try
                        {
                            // If the pid no longer exists, there is nothing left to do.
                            proc2 = Process.GetProcessById(processId);
                        }
                        catch
                        {
                            return;
                        }

                        try
                        {

                            if (proc2 == null || (proc2.HasExited && !proc2.IsUnkillable()))
                                return;

                            // Kills the process and its descendants a second time, then waits one
                            // second before looking again.
                            ForceKill(proc2);

                            System.Threading.Thread.Sleep(DefaultTaskDelayMs);
                        }
                        catch
                        {
                        }
                        finally
                        {
                            proc2?.Dispose();
                        }

                        try
                        {
                            // A second lookup after the retry; its result is checked but no
                            // further action follows.
                            proc2 = Process.GetProcessById(processId);
                            if (proc2 == null || (proc2.HasExited && !proc2.IsUnkillable()))
                                return;

                        }
                        catch
                        {
                            return;
                        }
                        finally
                        {
                            proc2?.Dispose();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LoggerSingleton.Log
                ?.From(callerFile, callerName, callerLine)
                .Warn(ex, $"{nameof(ForceKillRebootUnkillable)} - Problem trying to Forcekill process (pid={proc.Id})");
                retB = false;
            }

            return retB;
        }

        public static System.Diagnostics.Process[] GetProcessesByName(string processName)
        {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Process.ProcessName' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            return Process.GetProcessesByName(processName);
#pragma warning restore CA1416
        }

        public static bool RunExternalAndWaitForExit(string filename, string arguments, int timeout)
        {
            // Returns true only if the process exits within timeout ms with exit code 0; a timeout
            // or non-zero exit throws, is logged as an error below and gives false.
            bool result = true;
            var start = new ProcessStartInfo();
            try
            {
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                start.Arguments = arguments;
                start.FileName = filename;
                start.WindowStyle = ProcessWindowStyle.Hidden;

                using (var cmd = Process.Start(start))
                {
                    var stdoutTask = cmd.StandardOutput.ReadToEndAsync();
                    var stderrTask = cmd.StandardError.ReadToEndAsync();
                    var wasCompletedBeforeTimeout = cmd.WaitForExit(milliseconds: timeout);
                    if (!wasCompletedBeforeTimeout)
                    {
                        // On timeout the process and its descendants are killed before the error
                        // is raised.
                        ForceKill(cmd);
                        var erorMsg = $"Unable to run {filename} {arguments}: timeout";
                        throw new InvalidOperationException(erorMsg);
                    }

                    // exit code is reported in non error scenarios.
                    if (cmd.ExitCode != 0)
                    {
                        // stdout and stderr are drained while the child runs, so large output
                        // does not block it before it exits.
                        var erorMsg = $"Unable to run {filename} {arguments}: {Environment.NewLine}{stderrTask.Result}";
                        throw new InvalidOperationException(erorMsg);
                    }
                    LoggerSingleton.Log
                    ?.From()
                    .Info($"Executed {filename} {arguments} successfully.");
                }
            }
            catch (Exception ex)
            {
                result = false;
                LoggerSingleton.Log
                ?.From()
                .Error(ex, $"{filename} {arguments}");
            }
            return result;
        }
    }
}
