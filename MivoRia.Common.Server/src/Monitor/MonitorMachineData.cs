using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Monitor
{
    /// <summary>
    /// Machine-wide CPU and memory load (one sample per instance). The OS facts are read once into statics by Init.
    /// On Linux the samples come from /proc/stat and /proc/meminfo; elsewhere the CPU is the sum over the processes.
    /// </summary>
    public class MonitorMachineData : BaseVersionedData, ICloneable, IEquatable<MonitorMachineData>, IJsonReaderWriter, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = "MonitorMachineData.Version";
        public const string RandomizeCpuPercentageKey = "MonitorMachineData.CpuPercentage";
        public const string RandomizeMemoryBytesKey = "MonitorMachineData.MemoryBytes";

        private const string ProcStat = "/proc/stat", ProcMemInfo = "/proc/meminfo";

        private static readonly object _lockCpu = new object();
        private static DateTime _lastBootupTimeUtc;
        /// <summary>
        /// Set when the type is first used, not by Init.
        /// </summary>
        private static DateTime _startupTimeUtc = DateTime.UtcNow;
        private static long _memoryCapacityBytes;
        private static string _osName;
        private static int _processorCount = Environment.ProcessorCount;
        /// <summary>
        /// Previous readings are static and shared, so a sample from any instance is measured
        /// against the last sample taken by any instance. _lockCpu guards them.
        /// </summary>
        private static ulong _prevCpuBusy, _prevCpuTotal;
        private static TimeSpan _prevProcessorTime;
        private static DateTime _prevSnapshotUtc;

        private float _cpuPercentage;
        private long _memoryBytes;

        public static DateTime LastBootupTimeUtc => _lastBootupTimeUtc;
        public static string MachineName => Environment.MachineName;
        public static long MemoryCapacityBytes => _memoryCapacityBytes;
        public static string OSName => _osName;
        public static string OSVersion => Environment.OSVersion.VersionString;
        /// <summary>Service pack of the operating system (Windows keeps it in the version's revision parts; 0 elsewhere).</summary>
        public static int ServicePackMajorVersion => Environment.OSVersion.Version.MajorRevision;
        public static int ServicePackMinorVersion => Environment.OSVersion.Version.MinorRevision;
        public static string NetFramworkVersion => System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;
        public static int ProcessorCount => _processorCount;
        public static DateTime StartupTimeUtc => _startupTimeUtc;

        public float CpuPercentage { get => _cpuPercentage; set => _cpuPercentage = value; }
        public long MemoryBytes { get => _memoryBytes; set => _memoryBytes = value; }
        /// <summary>
        /// 4 GB used of 16 GB gives 25; the result is 0 while the capacity is unknown.
        /// </summary>
        public float MemoryBytesPercentage => 0 < _memoryCapacityBytes ? (float)Math.Round(100.0 * _memoryBytes / _memoryCapacityBytes, 3) : 0;

        public override byte CurrentVersion => CurrentVersionValue;

        public MonitorMachineData()
        {
        }

        public MonitorMachineData(MonitorMachineData copyFrom) : base(copyFrom)
        {
            _cpuPercentage = copyFrom._cpuPercentage;
            _memoryBytes = copyFrom._memoryBytes;
        }

        /// <summary>
        /// Reads the OS facts (boot time, memory capacity, OS name) and takes the first CPU sample.
        /// </summary>
        public static void Init(bool delayPerfCounters)
        {
            _osName = RuntimeInformation.OSDescription;
            // TickCount64 is milliseconds since system start, so subtracting it from now gives the
            // boot time.
            _lastBootupTimeUtc = DateTime.UtcNow - TimeSpan.FromMilliseconds(Environment.TickCount64);
            _memoryCapacityBytes = ReadMemInfoBytes("MemTotal:") ?? GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
            // Takes the baseline sample. Without it, the first Update reports the average since
            // boot on Linux, where the previous counters start at zero, and 0 elsewhere.
            if (!delayPerfCounters)
                SampleCpuPercentage();
        }

        public static string GetStaticMonitorContent(MonitorFormat format)
        {
            var ret = new HtmlWriter();
            ret.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, "status:machine (static)"));
            ret.Table().Tr().Th("Machine").Th("OS").Th("Processors").Th("Memory").Th("Last Boot-up (UTC)").Th("Startup (UTC)").TrEnd();
            ret.Tr().Td(MachineName).Td(_osName).Td(_processorCount.ToString(CultureInfo.InvariantCulture))
               .Td(_memoryCapacityBytes.ToString("n0", CultureInfo.InvariantCulture))
               .Td(_lastBootupTimeUtc.ToString("u", CultureInfo.InvariantCulture)).Td(_startupTimeUtc.ToString("u", CultureInfo.InvariantCulture)).TrEnd();
            ret.TableEnd();
            return ret.ToString();
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Takes a new sample of the machine's CPU and used memory (the process data is not needed on Linux).
        /// </summary>
        public void Update(MonitorProcessData monitorProcessData, TimeIntervalMetricJob metricJob = null, DateTime? utcNow = null)
        {
            _cpuPercentage = SampleCpuPercentage();
            var available = ReadMemInfoBytes("MemAvailable:");
            // Used memory is MemTotal minus MemAvailable. Without /proc/meminfo, the GC's memory
            // load is used instead.
            _memoryBytes = available.HasValue ? _memoryCapacityBytes - available.Value : GC.GetGCMemoryInfo().MemoryLoadBytes;
        }

        private static float SampleCpuPercentage()
        {
            lock (_lockCpu)
            {
                if (File.Exists(ProcStat))
                {
                    // "cpu  user nice system idle iowait irq softirq steal ..." (USER_HZ ticks since boot)
                    var lines = File.ReadLines(ProcStat).GetEnumerator();
                    lines.MoveNext();
                    var parts = lines.Current.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    ulong total = 0, idle = 0;
                    // Only the first eight counters after the "cpu" label are summed. The 4th and
                    // 5th (idle and iowait) count as idle.
                    for (var i = 1; i < parts.Length && i <= 8; i++)
                    {
                        var v = ulong.Parse(parts[i], CultureInfo.InvariantCulture);
                        total += v;
                        if (i == 4 || i == 5) idle += v;
                    }
                    var busy = total - idle;
                    // CPU % over the interval since the previous sample. If busy rises from 1000
                    // to 1300 while total rises from 5000 to 6000, the result is 30. If total did
                    // not advance, 0 is returned rather than dividing by zero.
                    var ret = total > _prevCpuTotal ? (float)Math.Round(100.0 * (busy - _prevCpuBusy) / (total - _prevCpuTotal), 3) : 0f;
                    _prevCpuBusy = busy;
                    _prevCpuTotal = total;
                    return ret;
                }

                // No /proc: the processor time of all processes since the previous sample.
                var now = DateTime.UtcNow;
                var sum = TimeSpan.Zero;
                foreach (var p in System.Diagnostics.Process.GetProcesses())
                {
                    // Processes whose time cannot be read are skipped, and each Process is
                    // disposed either way.
                    try { sum += p.TotalProcessorTime; } catch (Exception) { } finally { p.Dispose(); }
                }
                // Capacity of all processors over the interval: 1000 ms on 4 processors is 4000
                // ms, so 1000 ms of process time within it gives 25.
                var span = (now - _prevSnapshotUtc).TotalMilliseconds * _processorCount;
                var cpu = _prevSnapshotUtc != default && 0 < span ? (float)Math.Round(100.0 * (sum - _prevProcessorTime).TotalMilliseconds / span, 3) : 0f;
                _prevSnapshotUtc = now;
                _prevProcessorTime = sum;
                // Processes that exited since the previous sample drop out of the sum, so the
                // difference can be negative. The result is held to 0..100.
                return Math.Max(0f, Math.Min(100f, cpu));
            }
        }

        private static long? ReadMemInfoBytes(string key)
        {
            // Returns null when /proc/meminfo is absent or lacks the key; callers then fall back
            // to the GC memory figures.
            if (!File.Exists(ProcMemInfo))
                return null;
            foreach (var line in File.ReadLines(ProcMemInfo))
            {
                // "MemTotal:       16318440 kB"
                if (line.StartsWith(key, StringComparison.Ordinal))
                    return 1024L * long.Parse(line.Substring(key.Length).Trim().Split(' ')[0], CultureInfo.InvariantCulture);
            }
            return null;
        }

        public object Clone()
        {
            // Copies only the per-instance sample; the machine facts are static and shared.
            return new MonitorMachineData(this);
        }

        public override void Write(BinaryWriter writer)
        {
            // The field order must match Read: base data, then CPU as a float, then memory as a
            // long.
            base.Write(writer);
            writer.Write(_cpuPercentage);
            writer.Write(_memoryBytes);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _cpuPercentage = reader.ReadSingle();
            _memoryBytes = reader.ReadInt64();
        }

        /// <summary>
        /// JSON form: [cpu-percentage, memory-bytes].
        /// </summary>
        public void Write(out JsonObject writer)
        {
            // Read expects this order: index 0 is CPU, index 1 is memory.
            writer = new JsonObject(new List<JsonObject> { new JsonObject((double)_cpuPercentage), new JsonObject(_memoryBytes) });
        }

        public void Read(JsonObject reader)
        {
            reader.ValidateArray();
            var listArray = reader.ArrayObject;
            _cpuPercentage = (float)listArray[0].FloatObject;
            _memoryBytes = listArray[1].IntegerObject;
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            var ret = new HtmlWriter(64);
            ret.Th("Machine CPU %").Th("Machine Memory").Th("Machine Memory %");
            return ret.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var ret = new HtmlWriter(64);
            ret.Td(_cpuPercentage.ToString("0.0", CultureInfo.InvariantCulture)).Td(_memoryBytes.ToString("n0", CultureInfo.InvariantCulture))
               .Td(MemoryBytesPercentage.ToString("0.0", CultureInfo.InvariantCulture));
            return ret.ToString();
        }

        public bool Equals(MonitorMachineData other)
        {
            return base.Equals(other) && _cpuPercentage.Equals(other._cpuPercentage) && _memoryBytes == other._memoryBytes;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _cpuPercentage = RandomizeUtility.RandomInt(0, 100, true);
            _memoryBytes = RandomizeUtility.RandomInt(0, int.MaxValue, false);
        }
    }
}
