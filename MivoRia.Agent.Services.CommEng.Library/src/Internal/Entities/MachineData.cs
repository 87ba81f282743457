using System.Threading;
using MivoRia.Agent.Foundation.Platform;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Entities
{
    /// <summary>
    /// The machine metrics CommEng reports: name, processor count, CPU and memory load; Refresh
    /// reads them again from the device.
    /// </summary>
    internal class MachineData
    {
        private readonly IDeviceInfo _deviceInfo;
        private readonly IHostCpuInfoProvider _hostCpuInfoProvider;

        public MachineData(IDeviceInfo deviceInfo, IHostCpuInfoProvider hostCpuInfoProvider)
        {
            _deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
            // Optional: when it is null, the processor count falls back to
            // Environment.ProcessorCount.
            _hostCpuInfoProvider = hostCpuInfoProvider;
            // Called here so every property holds a value from construction on.
            Refresh();
        }

        public string MachineName { get; private set; }
        public int ProcessorCount { get; private set; }
        public double CpuUsagePercentage { get; private set; }
        public double MemoryUsagePercentage { get; private set; }
        public DateTime RefreshedAtUtc { get; private set; }

        public void Refresh()
        {
            MachineName = _deviceInfo.MachineName;
            ProcessorCount = _hostCpuInfoProvider?.GetTotalHostProcessorCount() ?? Environment.ProcessorCount;
            CpuUsagePercentage = _deviceInfo.CpuUsagePercentage;
            MemoryUsagePercentage = _deviceInfo.MemoryUsagePercentage;
            RefreshedAtUtc = DateTime.UtcNow;
        }

        public override string ToString()
            => $"[{nameof(MachineName)}={MachineName}, {nameof(ProcessorCount)}={ProcessorCount}, {nameof(CpuUsagePercentage)}={CpuUsagePercentage:F1}, {nameof(MemoryUsagePercentage)}={MemoryUsagePercentage:F1}, {nameof(RefreshedAtUtc)}={RefreshedAtUtc:O}]";
    }
}
