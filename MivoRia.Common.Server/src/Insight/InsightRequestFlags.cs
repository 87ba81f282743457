using System;

namespace MivoRia.Common.Server.Insight
{
    /// <summary>
    ///  Allows the client to request specific data.
    /// </summary>
    [Flags]
    public enum InsightRequestFlags
    {
        None = 0,

        ServerProcessingTime = 0x01,
        
        ProcessCpuUsage = 0x02,
        ProcessMemoryUsage = 0x04,
        /// <summary>
        /// Composite masks: 0x06 = 0x02 | 0x04, and 0x18 = 0x08 | 0x10.
        /// </summary>
        ProcessAnyNonStatic = 0x06,

        MachineCpuUsage = 0x08,
        MachineMemoryUsage = 0x10,
        MachineAnyNonStatic = 0x18,

        DriveUsage = 0x20,

        ProcessName = 0x40,
        ProcessVersion = 0x80,
        ProcessUpTime = 0x100,
        ProcessUserName = 0x200,
        ProcessIsBuildTypeRelease = 0x400,
        /// <summary>
        /// 0x7C0 covers the five process bits 0x40 through 0x400.
        /// </summary>
        ProcessAnyStatic = 0x7C0,

        MachineName = 0x800,
        MachineOSName = 0x1000,
        MachineProcessorCount = 0x2000,
        MachineUpTime = 0x4000,
        /// <summary>
        /// 0x7800 covers the four machine bits 0x800 through 0x4000.
        /// </summary>
        MachineAnyStatic = 0x7800,

        /// <summary>
        /// Custom is the top bit of the 16-bit range that All (0xFFFF) covers.
        /// </summary>
        Custom = 0x8000,

        All = 0xFFFF,          // careful when adding to this so we don't exceed 0xFFFF

        // The names the Insight jobs and response classes use for the same bits.
        RequestProcessCpu = ProcessCpuUsage,
        RequestProcessMemory = ProcessMemoryUsage,
        RequestMachineCpu = MachineCpuUsage,
        RequestMachineMemory = MachineMemoryUsage,
        CpuUsagePercentage = MachineCpuUsage,
        MemoryUsagePercentage = MachineMemoryUsage,
        RequestDriveData = DriveUsage,
        ProcessUptimeSec = ProcessUpTime,
        UserName = ProcessUserName,
        IsBuildTypeRelease = ProcessIsBuildTypeRelease,
        AllProcessStatic = ProcessAnyStatic,
        OSName = MachineOSName,
        ProcessorCount = MachineProcessorCount,
        MachineUptimeSec = MachineUpTime,
        AllMachineStatic = MachineAnyStatic,
    }
}
