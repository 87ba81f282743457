using System;
using Hardware.Info;

namespace MivoRia.Agent.Foundation.Platform.Internal
{
	/// <summary>
	/// Reads host facts through one HardwareInfo instance per object, so each instance keeps its
	/// own refreshed state.
	/// </summary>
	internal class CommonDevice : IDeviceInfo
    {
        public string MachineName => Environment.MachineName;

        public double CpuUsagePercentage
        {
            get
            {
                // Each read refreshes the list, so every call samples the processors again.
                _hardwareInfo.RefreshCPUList(true, 500, true);

                // If `RefreshCPUList` call fails:
                // 1. The `CpuList` will be empty.
                if (_hardwareInfo.CpuList.Count == 0) return 0.0;

                ulong cpuTimeSum = 0;
                foreach (var cpu in _hardwareInfo.CpuList)
                {
                    cpuTimeSum += cpu.PercentProcessorTime;
                }
                    
                // Divides as double so the average keeps its fraction, e.g. readings 30 and 45
                // give 37.5.
                double usageAverage = cpuTimeSum / (double) _hardwareInfo.CpuList.Count;
                return usageAverage;
            }
        }

        public double MemoryUsagePercentage
        {
            get
            {
                _hardwareInfo.RefreshMemoryStatus();

                // If `RefreshMemoryStatus` call fails:
                // 1. Some or all of the `MemoryStatus` fields may be left uninitialized.
                // 2. Default values are declared by the library to account for this situation.
                if (_hardwareInfo.MemoryStatus.TotalPhysical == 0) return 0.0;

                // Used is total minus available, e.g. 16 GB total with 4 GB free gives 12 GB used.
                ulong memoryStatusUsedRam =
                    _hardwareInfo.MemoryStatus.TotalPhysical - _hardwareInfo.MemoryStatus.AvailablePhysical;

                // The zero check above keeps this division from dividing by zero; 12 of 16 GB
                // gives 75.
                double ramUsagePercent =
                    (memoryStatusUsedRam / (double) _hardwareInfo.MemoryStatus.TotalPhysical) * 100;
                
                return ramUsagePercent;
            }
        }

        private readonly HardwareInfo _hardwareInfo = new();
	}
}
