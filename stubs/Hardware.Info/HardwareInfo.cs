// Replaces the Hardware.Info package (not served): the CPU load and memory status that the
// platform library reads, taken from /proc/stat and /proc/meminfo on Linux.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Hardware.Info
{
    public class CPU
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>Busy share of the processor between two samples, 0 to 100.</summary>
        public ulong PercentProcessorTime { get; set; }
    }

    public class MemoryStatus
    {
        public ulong TotalPhysical { get; set; }
        public ulong AvailablePhysical { get; set; }
    }

    public class HardwareInfo
    {
        public List<CPU> CpuList { get; private set; } = new List<CPU>();

        public MemoryStatus MemoryStatus { get; private set; } = new MemoryStatus();

        /// <summary>
        /// One entry for all processors; its load is measured over the given delay. On failure the
        /// list is left empty.
        /// </summary>
        public void RefreshCPUList(bool includePercentProcessorTime = true, int millisecondsDelayBetweenTwoMeasurements = 500, bool includeCoreCount = true)
        {
            CpuList = new List<CPU>();
            try
            {
                var cpu = new CPU { Name = "cpu" };
                if (includePercentProcessorTime)
                {
                    var (busy1, total1) = ReadCpuTimes();
                    Thread.Sleep(millisecondsDelayBetweenTwoMeasurements);
                    var (busy2, total2) = ReadCpuTimes();
                    var total = total2 - total1;
                    cpu.PercentProcessorTime = total == 0 ? 0 : (busy2 - busy1) * 100 / total;
                }
                CpuList.Add(cpu);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException)
            {
            }
        }

        /// <summary>
        /// Total and available physical memory in bytes; left at 0 when /proc/meminfo cannot be read.
        /// </summary>
        public void RefreshMemoryStatus()
        {
            MemoryStatus = new MemoryStatus();
            try
            {
                var table = File.ReadAllLines("/proc/meminfo")
                    .Select(l => l.Split(':', 2))
                    .Where(p => p.Length == 2)
                    .ToDictionary(p => p[0].Trim(), p => ulong.Parse(p[1].Trim().Split(' ')[0]) * 1024);
                MemoryStatus.TotalPhysical = table.GetValueOrDefault("MemTotal");
                MemoryStatus.AvailablePhysical = table.TryGetValue("MemAvailable", out var available) ? available : table.GetValueOrDefault("MemFree");
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException)
            {
            }
        }

        /// <summary>
        /// The first line of /proc/stat: "cpu user nice system idle iowait irq softirq steal ...".
        /// Idle and iowait count as not busy.
        /// </summary>
        private static (ulong busy, ulong total) ReadCpuTimes()
        {
            var fields = File.ReadLines("/proc/stat").First().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Take(8).Select(ulong.Parse).ToArray();
            var total = fields.Aggregate(0UL, (a, b) => a + b);
            var idle = fields[3] + (fields.Length > 4 ? fields[4] : 0);
            return (total - idle, total);
        }
    }
}
