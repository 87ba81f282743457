using System;
using System.IO;
using Mono.Unix;
using Mono.Unix.Native;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// This class replaces System.Management Object class. This class
    /// provides child implementations depending on OS. This class is responsible for
    /// only Process Coordination Service usage, i.e. to calculate process attributes like
    /// PROCESSOR_MILLISECONDS, MEMORY_PERCENT, HR_DATA_OBJ, etc.
    /// Note - Attributes COMPUTER_NAME, ENVIRONMENT, WINVERSION, MEMORY, MEMORY_PERCENT_KB are
    /// not used.
    /// </summary>
    /// 

    public class ManagementObjectUtility
    {
        public string Release { get; set; } = Environment.OSVersion.Version.ToString();

        private const string OsRelease = "/etc/os-release"; 
        private const string MemInfoFile = "/proc/meminfo";
        private const long MaxLinuxProcessVirtualMemory = 274877906944; //On Linux Running 64 bit, the maximum is 256 terabytes (i.e. 256 x 1024 x 1024 x 1024 MB),

        private string _lastQuery;
        private object _searcher;

        public static string GetOwner = "GetOwner";
        /// <summary>
        /// Gets free physical memory
        /// </summary>
        /// Free Physical Memory is the "Property of Win32_OperatingSystem WMI class
        private void PrivateFreePhysicalMemory(ref long free)
        {
            long page_size = Syscall.sysconf(SysconfName._SC_PAGESIZE);
            long free_pages = Syscall.sysconf(SysconfName._SC_AVPHYS_PAGES);

            // page size is in bytes so we must divide by 1024
            // to convert it to kilo

            if (free_pages >= 0 && page_size > 0)
            {
                // Pages times page size gives bytes, and dividing by 1024 gives kB. For example,
                // 1000 pages at 4096 bytes is 4096000 bytes, which is 4000 kB. If sysconf returns
                // a negative page count or a page size that is not positive, the caller's -1 is
                // left in place.
                free = (long)(free_pages * page_size) / 1024;
            }
        }

        /// <summary>
        /// Total Visible Memory Size is the "Property of Win32_OperatingSystem WMI class
        /// Refer link [http://msdn.microsoft.com/en-us/library/aa394239(v=vs.85).aspx] for details
        /// </summary>
        public long TotalVisibleMemorySize
        {
            get
            {
                long value = -1;
                PrivateTotalVisibleMemorySize(ref value);
                return value;
            }
        }

        private void PrivateTotalVisibleMemorySize(ref long total)
        {
            try
            {
                string memInfo = File.ReadAllText(MemInfoFile);
                // /proc/meminfo already reports in kB, so a line "MemTotal:  16309412 kB" yields
                // 16309412 with no conversion.
                var memTotalMatch = memTotalRegex.Match(memInfo);
                if (memTotalMatch.Success)
                    total = long.Parse(memTotalMatch.Groups[1].Value);
            }
            catch (Exception)
            {
                // A read or parse failure gives -1. A file with no MemTotal line also leaves the
                // caller's -1 unchanged.
                total = -1;
            }
        }

        /// <summary>
        /// Gets free physical memory
        /// </summary>
        /// Free Physical Memory is the "Property of Win32_OperatingSystem WMI class
        /// Refer link [http://msdn.microsoft.com/en-us/library/aa394239(v=vs.85).aspx] for details
        public long FreePhysicalMemory
        {
            get
            {
                long value = -1;
                PrivateFreePhysicalMemory(ref value);
                return value;
            }
        }

        /// <summary>
        /// This strips everything except digits and dots, so VERSION_ID "8.4" stays "8.4" and any
        /// other characters are dropped.
        /// </summary>
        private Regex versionRegex = new Regex(@"[^\d\.]");
        private Regex memTotalRegex = new Regex(@"MemTotal:\s+(\d+)\s+kB");

        /// <summary>
        /// Gets OS Version
        /// </summary>
        /// <param name="os"></param>
        /// <param name="uname"></param>
        private void GetOsVersion(ref string os, Utsname uname)
        {
            if (uname.sysname == "Linux")
            {
                os = uname.sysname;
                if (File.Exists(OsRelease))
                {
                    string[] opFile = File.ReadAllLines(OsRelease);
                    Dictionary<string, string> osInfo = new Dictionary<string, string>();
                    foreach (var line in opFile.Where(x => x.Contains("=")))
                    {
                        // Splitting on '=' keeps only the text between the first and second '=' as
                        // the value. Quotes are removed next, so NAME="CentOS Linux" becomes
                        // CentOS Linux.
                        string[] kvp = line.Split('=');
                        osInfo.Add(kvp[0], kvp[1].Replace("\"", string.Empty));
                    }

                    if (osInfo.ContainsKey("VERSION_ID"))
                        Release = versionRegex.Replace(osInfo["VERSION_ID"], string.Empty);

                    if (osInfo.ContainsKey("ID"))
                    {
                        switch (osInfo["ID"])
                        {
                            case "centos":
                                os = "CentOS";
                                break;
                            case "ol":
                                os = "Oracle";
                                break;
                            case "rhel":
                                os = "Redhat";
                                break;
                        }
                    }

                    // NAME is used only when ID did not map to one of the three names above, so os
                    // still holds the uname sysname.
                    if (os == "Linux" && osInfo.ContainsKey("NAME"))
                    {
                        os = osInfo["NAME"];
                    }
                }
            }
        }

        /// <summary>
        /// Gets values for the specified keys
        /// </summary>
        /// <param name="keys">List of keys</param>
        /// <param name="pid">Process ID</param>
        /// <param name="lockObj">Object to be locked</param>
        /// <param name="dict">Name value pairs</param>
        private void GetValuesInner(string[] keys, string pid, object lockObj, ref Dictionary<string, object> dict)
        {
            lock (lockObj ?? new object())
            {
                // Only one result is cached, keyed by the last pid. A null pid is the system
                // query and is rebuilt on every call.
                bool cached = _searcher != null && pid != null && pid == _lastQuery;
                Dictionary<string, object> values = null;
                if (!cached)
                {
                    values = new Dictionary<string, object>();

                    if (pid == null)
                    {
                        // Collect cpu platform and chip architecture
                        Utsname uname;
                        string os = Environment.OSVersion.Platform.ToString();

                        int rc = Syscall.uname(out uname);
                        if (rc == 0)
                            GetOsVersion(ref os, uname);

                        //Collect last boot time
                        var uptimeSeconds = (double)Stopwatch.GetTimestamp() / Stopwatch.Frequency;
                        // Boot time is the current local time minus the stopwatch timestamp
                        // expressed in seconds.
                        var bootTime = DateTime.Now.AddSeconds(-uptimeSeconds);

                        // The format is yyyyMMddHHmmss.fff. For example, a boot at 08:30:05.123
                        // ends in "083005.123".
                        values["LastBootUpTime"] = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}.{6:000}",
                                                       bootTime.Year,
                                                       bootTime.Month,
                                                       bootTime.Day,
                                                       bootTime.Hour,
                                                       bootTime.Minute,
                                                       bootTime.Second,
                                                       bootTime.Millisecond);

                        // get total visible memory
                        values["TotalVisibleMemorySize"] = TotalVisibleMemorySize;

                        // get the max addressable process virtual memory size
                        values["MaxProcessMemorySize"] = MaxLinuxProcessVirtualMemory;

                        // When uname fails, the .NET version string stands in for the kernel
                        // release.
                        values["BuildNumber"] = rc == 0 ? uname.release : Environment.OSVersion.Version.ToString();

                        values["Caption"] = os;
                        values["Version"] = Release;

                        if (rc == 0)
                        {
                            // This appends to the os-release version. For example, "8.4" becomes
                            // "8.4;<kernel release>;x86_64".
                            values["Version"] = values["Version"]?.ToString() + $";{uname.release};{uname.machine}";
                        }

                        values["ServicePackMajorVersion"] = Environment.OSVersion.Version.Major;
                        values["ServicePackMinorVersion"] = Environment.OSVersion.Version.Minor;

                        // get the free physical memory 
                        values["FreePhysicalMemory"] = FreePhysicalMemory;
                    }
                    else
                    {
                        //Linux geteuid() never fails - always successfull							
                        Stat st;
                        uint uid = Syscall.stat("/proc/" + pid, out st) == 0 ? st.st_uid : Syscall.geteuid();
                        var pw = Syscall.getpwuid(uid);
                        // The owner comes from the uid owning /proc/<pid>, or this process's
                        // effective uid when that cannot be read. The pid also acts as the cache key.
                        values[GetOwner] = pw.pw_name;
                    }

                    _searcher = values;
                    _lastQuery = pid;
                }
                else
                    values = (Dictionary<string, object>)_searcher;

                // With null keys, dict is left untouched, which is null from GetValues. Requested
                // keys that are not present are silently left out.
                if (keys != null)
                    dict = keys.Where(k => values.ContainsKey(k)).ToDictionary(k => k, k => values[k]);
            }
        }

        /// <summary>
        /// Get values
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="pid"></param>
        /// <param name="lockObj"></param>
        /// <returns></returns>
        public Dictionary<string, object> GetValues(string[] keys, string pid, object lockObj)
        {
            // This returns null when keys is null, even though the values are still computed and
            // cached.
            Dictionary<string, object> values = null;
            GetValuesInner(keys, pid, lockObj, ref values);
            return values;
        }
    }
}
