/*
 * Unix half of ProcessUtility: ends processes by name with pkill, or by id with Mono.Unix signals,
 * and lists child processes by running pgrep. Killing by id sends SIGTERM, then one second later
 * sends SIGKILL if the process is still alive. When descendants are included, they are gathered
 * before the parent is signalled and are themselves signalled one second later on a background
 * continuation. Most methods catch exceptions, log them through LoggerSingleton and return false
 * or a possibly partial list instead of throwing. Parent ids come from ParentPid in the other half
 * of the class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    ///     Provides utilities about the process entry (exe//etc.)
    /// </summary>
    public static partial class ProcessUtility
    {
        /// <summary>
        /// A constant, so IsBuildTypeRelease, which compares it with "Release", is fixed when the
        /// code is compiled.
        /// </summary>
        public const string BuildType = "Debug";
        /// <summary>
        /// One second: the gap between SIGTERM and SIGKILL, the wait before descendants are
        /// signalled, and the pause between kill and recheck in ForceKillRebootUnkillable.
        /// </summary>
        const int DefaultTaskDelayMs = 1000;
        /// <summary>
        /// Five seconds: how long ForceKillRebootUnkillable waits before it checks the process
        /// again.
        /// </summary>
        const int DefaultForceKillRetryDelayMs = 5000;

        /// <summary>
        /// Returns true only if pkill started and exited with code 0, which pkill reports when at
        /// least one process matched; a failed launch is logged and gives false.
        /// </summary>
        internal static bool Pkill(string imageName, bool force = false)
        {
            var r = false;

            using (var pkill = new Process())
            {
                var pi = pkill.StartInfo;
                // Linux keeps process names to 15 characters and pkill matches against that name
                // by default, so a longer name is cut down, e.g. "my-long-service-name" becomes
                // "my-long-service".
                if (imageName.Length > 15)
                {
                    imageName = imageName.Substring(0, 15);
                }
                pi.FileName = "pkill";
                // ArgumentList passes the signal and the name as separate arguments, with no shell
                // quoting involved.
                pi.ArgumentList.Add(force ? "-KILL" : "-TERM");
                pi.ArgumentList.Add(imageName);
                try
                {
                    r = pkill.Start();
                    if (r)
                    {
                        // Waits with no timeout, so this call blocks until pkill itself exits.
                        pkill.WaitForExit();
                        r = (pkill.ExitCode == 0);
                    }
                }
                catch (Exception ex)
                {
                    // If the logger is null, the whole call chain is skipped.
                    Log.LoggerSingleton.Log
                    ?.From()
                    .Warn(ex, "Launching " + pi.FileName + " " + string.Join(" ", pi.ArgumentList));
                    r = false;
                }
            }
            return r;
        }

        /// <summary>
        /// The result reflects only whether the SIGTERM syscall succeeded; the later SIGKILL is not
        /// awaited and its outcome is not reported. A process that has already exited gives false,
        /// and so does an unknown pid, whose exception from GetProcessById is logged.
        /// </summary>
        internal static bool EnsureKillSingleProcess(int processId)
        {
            bool retB = false;
            try
            {
                using (Process proc = Process.GetProcessById(processId))
                {
                    if (!proc.HasExited)
                    {
                        // The kill syscall returns 0 on success.
                        retB = (Mono.Unix.Native.Syscall.kill(processId, Mono.Unix.Native.Signum.SIGTERM) == 0);
                        //              try   to                   kill -9  after a second
                        Task.Delay(DefaultTaskDelayMs).ContinueWith(_ =>
                        {
                            try
                            {
                                // The process is looked up again by pid because the first Process
                                // object has been disposed by the time this runs; if the pid is
                                // gone, the lookup throws and the exception is logged.
                                using (Process proc2 = Process.GetProcessById(processId))
                                {
                                    if (!proc2.HasExited)
                                        Mono.Unix.Native.Syscall.kill(processId, Mono.Unix.Native.Signum.SIGKILL);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.LoggerSingleton.Log
                                ?.From ()
                                .Warn (ex, $"Killing {processId}");
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LoggerSingleton.Log
                ?.From ()
                .Warn (ex, $"Terminating {processId}");
            }
            return retB;
        }

        /// <summary>
        ///     kills a process (and optionally its child processes)
        /// </summary>
        public static bool ForceKillRunningProcess(int processId, bool killDescendants = true, bool killDirectDescendentsOnly = false)
        {
            // The result reflects only the SIGTERM sent to the parent, never the outcome for its
            // descendants.
            bool retB = false;

            if (killDescendants)
            {
                // Descendants are listed before the parent is signalled, because once the parent
                // dies its children are reparented and pgrep -P would no longer find them.
                var children = GetDescendantProcesses(processId, killDirectDescendentsOnly);
                retB = EnsureKillSingleProcess(
                    processId
                );

                // killing children
                //
                Task.Delay(DefaultTaskDelayMs).ContinueWith((t) =>
                {
                    // Each descendant is refreshed, signalled through EnsureKillSingleProcess
                    // (which schedules its own SIGKILL) and disposed; an exception for one child
                    // is logged and the loop goes on to the next.
                    foreach (Process proc in children)
                    {
                        try
                        {
                            proc.Refresh();
                            if (!proc.HasExited)
                                EnsureKillSingleProcess(proc.Id);
                            proc.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Log.LoggerSingleton.Log
                            ?.From ()
                            .Warn(ex, $"Exception killing child process {proc?.ProcessName} pid:{proc?.Id}");
                        }
                    }
                });
            }
            else
                retB = EnsureKillSingleProcess(
                    processId
                );

            return retB;
        }

        /// <summary>
        /// Null gives ArgumentNullException and "" gives ArgumentException; unlike the string
        /// overload of ForceKillRunningProcess, which sends SIGTERM, this sends SIGKILL.
        /// </summary>
        public static bool ForceTerminateRunningProcess(string imageName)
        {
            bool retB = false;
            if (imageName == null)
                throw new System.ArgumentNullException("imageName");
            if (string.IsNullOrEmpty(imageName))
                throw new System.ArgumentException("argument cannot be empty string", "imageName");
            Pkill(imageName, true);

            return retB;
        }

        /// <summary>
        ///           Gets processes with command that match given process name and have given process as parent
        /// </summary>
        public static List<Process> GetProcessesByNameAndParentPid(string processName, int parentProcessId)
        {
            // The caller owns the returned Process objects; every process that does not match is
            // disposed here.
            var processList = new List<Process>();

            foreach (var process in Process.GetProcesses())
            {
                var parentPid = -1;

                try
                {
                    // Refresh makes HasExited current before the name is checked.
                    process.Refresh();
                    if (process.HasExited)
                    {
                        process.Dispose();
                        continue;
                    }

                    // Matches on the name without directory or extension, ignoring case.
                    string friendlyName = GetFriendlyName(process.ProcessName);
                    if (!friendlyName.Equals(processName, StringComparison.OrdinalIgnoreCase))
                    {
                        process.Dispose();
                        continue;
                    }

                    // ParentPid gives -1 when /proc cannot be read, so such processes are dropped
                    // unless the parent id asked for is -1.
                    ParentPid(process.Id, ref parentPid);
                    if (parentPid == parentProcessId)
                    {
                        processList.Add(process);
                    }
                    else
                    {
                        process.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and the scan goes on with the next process.
                    Log.LoggerSingleton.Log
                    ?.From ()
                    .Warn(ex, $"Exception getting child processes of {processName} pid:{parentProcessId}");
                }
            }

            return processList;
        }

        public static void Reboot(ILogger log = null)
        {
        }

        /// <summary>
        /// Strips the directory and the extension, e.g. "/usr/bin/app.exe" becomes "app"; an empty
        /// or null name gives an empty string.
        /// </summary>
        private static string GetFriendlyName(string processName)
        {
            if (string.IsNullOrEmpty(processName))
                return string.Empty;
            var n = processName;
            try
            {
                n = Path.GetFileNameWithoutExtension(processName);
            }
            catch
            {
                // Fallback split on the last '/' and the last '.'; the check l2 > 0 keeps names
                // that only start with a dot, such as ".hidden", whole.
                var l = processName.LastIndexOf('/');
                if (l >= 0)
                    n = processName.Substring(l + 1);
                var l2 = n.LastIndexOf('.');
                if (l2 > 0)
                    n = n.Substring(0, l2);
            }

            return n;
        }

        /// <summary>
        /// Get all the child process of the a process
        /// </summary>
        /// <param name="proc">Parent process</param>
        /// <param name="directOnly">true - Get only the direct children</param>
        /// <returns></returns>
        public static IEnumerable<Process> GetDescendantProcesses(this Process proc, bool directOnly = false)
        {
            // Extension form that forwards to the pid overload.
            return GetDescendantProcesses(proc.Id, directOnly);
        }

        /// <summary>
        /// pgrep -P prints one child pid per line; unless directOnly is set, each child's own
        /// descendants follow it in the list, found by recursion, so the result is depth-first.
        /// </summary>
        public static IEnumerable<Process> GetDescendantProcesses(int processId, bool directOnly = false)
        {
            var processList = new List<Process>();
            var pStartInfo = new ProcessStartInfo()
            {
                FileName = "/usr/bin/pgrep",
                Arguments = $"-P {processId}",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            string output = string.Empty;

            try
            {
                using (Process p2 = Process.Start(pStartInfo))
                {
                    // If pgrep takes longer than 500 ms or exits non-zero (it exits 1 when there
                    // are no children), output stays empty and the list is empty.
                    if (p2.WaitForExit(500) && p2.HasExited && p2.ExitCode == 0)
                        output = p2.StandardOutput.ReadToEnd();
                }

                // The split accepts any line-ending style and drops empty lines.
                foreach (var item in output.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (int.TryParse(item, out int pid))
                    {
                        // GetProcessById throws if the child has already exited; the catch below
                        // then ends the whole loop and the list holds only what was gathered
                        // before that point.
                        processList.Add(Process.GetProcessById(pid));
                        if (directOnly == false)
                            processList.AddRange(GetDescendantProcesses(pid));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LoggerSingleton.Log
                ?.From ()
                .Warn(ex);
            }

            return processList;
        }

        /// <summary>
        /// Get the child pId and process name from a process
        /// </summary>
        /// <returns>Tuple list with item1 - pid and item2 - process name</returns>
        public static IEnumerable<Tuple<int, string>> GetDescendantProcessesWithChildProcessName(int processId)
        {
            var pidToNameMap = new List<Tuple<int, string>>();
            // With -a, pgrep prints each child's full command line after its pid.
            var pStartInfo = new ProcessStartInfo()
            {
                FileName = "/usr/bin/pgrep",
                Arguments = $"-aP {processId}",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            string output = string.Empty;

            try
            {
                using (Process p2 = Process.Start(pStartInfo))
                {
                    if (p2.WaitForExit(500) && p2.HasExited && p2.ExitCode == 0)
                        output = p2.StandardOutput.ReadToEnd();
                }

                foreach (var item in output.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Output will resemble this:
                    // 4458 socatf77d7f3b6a4b464
                    // 4466 python3

                    string[] split = item.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    // The second field is the executable, whatever arguments follow it; for
                    // example, "10 python3 app.py" maps to "python3".
                    if (int.TryParse(split.First(), out int pid))
                    {
                        // If a line has only one token, split.Last() is that same token, so "4466"
                        // gives (4466, "4466").
                        pidToNameMap.Add(Tuple.Create(pid, split.Length > 1 ? split[1] : split.Last()));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LoggerSingleton.Log
                ?.From ()
                .Warn(ex);
            }

            return pidToNameMap;
        }

        public static bool IsUnkillable(this Process proc)
        {
            bool retB = false;

            return retB;
        }

        [Obsolete(message: "No longer needed in Agent 2.0", error: false)]
        public static string Architecture
        {
            get
            {
                var archString = string.Empty;

                // uname's machine field, e.g. "x86_64" or "aarch64"; if uname fails, the result is
                // an empty string.
                return Mono.Unix.Native.Syscall.uname(out var info) == 0 ? info.machine : archString;
            }
        }
    }
}
