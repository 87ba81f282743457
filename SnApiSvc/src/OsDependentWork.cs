using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System;
using MivoRia.Hawk.Agent.Service.Api.Actors;

namespace MivoRia.Hawk.Agent.Service.Api
{
    /// <summary>
    /// Linux/Mono process and service helpers. They rely on /proc and on the service control
    /// command.
    /// </summary>
    public class OsDependentWork
    {
        private static void SetEnvVarsPartial(ref ProcessStartInfo pinfo)
        {
            // UseShellExecute must be false for EnvironmentVariables to take effect on the started
            // process.
            pinfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = "/opt/meldalor/registry";
            pinfo.UseShellExecute = false;
        }
        public static void SetEnvVars(ref ProcessStartInfo pinfo)
        {
            SetEnvVarsPartial(ref pinfo);
        }


       //
       // Note this works only when the test is run out of the service directory, 
       // not the version of Hawk that is running under testbox.
       //
        
        private static void SnsMatchedPartial(Process[] plist, ref bool matched)
        {
            matched = false;
            if (plist == null)
                return;

            foreach (var p in plist)
            {
                var path = String.Format("/proc/{0}/cmdline", p.Id);
                try
                {
                    // /proc cmdline is NUL-separated with no newlines, so it reads as one line
                    // that is matched as a whole. Processes that exit or cannot be read are
                    // skipped by the empty catch.
                    var qty = File.ReadAllLines(path).Where(line => line.Contains("HawkSyntheticNodeService.exe")).Count();
                    if (qty > 0)
                    {
                        matched = true;
                        break;
                    }
                }
                catch
                { }
            }
        }
        
        public static bool SnsMatched(Process[] plist)
        {
            bool res = false;
            SnsMatchedPartial(plist, ref res);
            return res;
        }
        
        private static void GetProcessesByNamePartial(ref Process[] plist, string processName = null)
        {
            if (processName != null)
            {
                // Keeps the matches packed at the front of the array and disposes the rest. Name
                // comparison ignores case. Entries that throw are neither kept nor disposed.
                plist = Process.GetProcesses();
                if (plist.Length == 0)
                    return;
                
                int pindex = 0;
                for (int i = 0; i < plist.Length; i++)
                {
                    try
                    {
                        if (String.Compare(processName, plist[i].ProcessName, true) == 0)
                            plist[pindex++] = plist[i];
                        else
                            plist[i].Dispose();
                    }
                    catch (SystemException) {}
                }
                Array.Resize(ref plist, pindex);
                return;
            }

            // With no name given, the pid file is used. If it is missing or unreadable, plist
            // stays null, and a stale pid is also caught here and gives null.
            try
            {
                int procId;
                if (File.Exists("/var/run/mivoria/cpsns.pid") &&
                    int.TryParse(File.ReadAllText("/var/run/mivoria/cpsns.pid"), out procId))
                {
                    var p = Process.GetProcessById(procId);
                    plist = new Process[] { p };
                }
            }
            catch (Exception)
            {
                plist = null;
            }
        }
        
        public static Process[] GetProcessesByName(string processName = null)
        {
            Process[] res = null;
            GetProcessesByNamePartial(ref res, processName);
            return res;
        }

        private const int ServiceWaitDelayMs = 2000;

        //
        // On Mono, there is no concept of waiting for the exit of a foreign process 
        // that has been detached from the parent tree via double-fork.
        //
        // New children will be reparented to init once they detach from the parent's tree.
        // On Linux, waiting for a non-child process you need to wait for it's exit 
        // (or anything in the path to the root of the process fork tree)
        // by monitoring for the disappearance of "/proc/<PID>"
        //
        // The single most thread safe means of knowing the process is gone 
        // is to poll for the disappearance of the /proc/<PID>/status file.
        //
        // The status file can (and frequently is) be missing for a dead process.
        //
        private static void WaitForProcessExitPartial(Process p)
        {
            // Has no timeout. It blocks the calling thread for as long as /proc/<pid>/status
            // exists, checking every 2 s.
            while (true)
            {
                if (File.Exists(String.Format("/proc/{0}/status", p.Id)) == false)
                {
                    break;
                }
                System.Threading.Thread.Sleep(ServiceWaitDelayMs);
            }
        }

        public static void WaitForProcessExit(Process p)
        {
            WaitForProcessExitPartial(p);
        }

        private static void IsServiceRunningPartial(string serviceName, ref bool ret)
        {
            bool ok;
            string status;
            // Any failure of the control call counts as "not running", never as an error.
            if (Fixme.ServiceCtl("is-active", serviceName, out ok, out status, null) == false || ok == false)
            {
                ret = false;
                return;
            }
            ret = (status.Trim() == "active");
        }
        
        public static void IsServiceRunning(string serviceName, ref bool ret)
        {
            IsServiceRunningPartial(serviceName, ref ret);
        }

        public async static Task WaitForServiceStarted(string serviceName)
        {
            bool isRunning = false;
            // Has no timeout. It keeps checking every 2 s until the service reports exactly
            // "active".
            while (isRunning == false)
            {
                IsServiceRunning(serviceName, ref isRunning);
                await Task.Delay(ServiceWaitDelayMs);
            }
        }
        private static void ProcessHasExitedPartial(int pid, string exePath, ref bool exited)
        {
            exited = false;
            try
            {
                // An unknown pid throws ArgumentException and sets exited true, so a process
                // that is already gone counts as exited. A pid whose /proc cmdline does not name
                // exePath's file belongs to another program, so it counts as exited too.
                using (Process p = Process.GetProcessById(pid))
                {
                    exited = p.HasExited || !File.ReadAllText(String.Format("/proc/{0}/cmdline", pid)).Contains(Path.GetFileName(exePath));
                }
            }
            catch (ArgumentException) { exited = true; }
            catch (IOException) { exited = true; }
            catch (System.InvalidOperationException) { }
        }
        
        public static bool ProcessHasExited(int pid, string exePath)
        {
            bool res = false;
            ProcessHasExitedPartial(pid, exePath, ref res);

            return res;
        }
    }
}
