/*
 * Bit flags that select which timing, process, machine and drive values an insight request asks
 * for. Values combine with bitwise OR.
 */
using System;

namespace MivoRia.Common.Server.Insight
{
    [Flags]
    public enum InsightRequestFlags
    {
        None = 0,

        ServerProcessingTime = 1 << 0,
        ProcessCpuUsage = 1 << 1,
        ProcessMemoryUsage = 1 << 2,
        /// <summary>
        /// The Any* members are composite masks: (flags &amp; mask) != 0 is true when at least one
        /// of their bits is set, while HasFlag(mask) needs all of them.
        /// </summary>
        ProcessAnyNonStatic = ProcessCpuUsage | ProcessMemoryUsage,

        MachineCpuUsage = 1 << 3,
        MachineMemoryUsage = 1 << 4,
        MachineAnyNonStatic = MachineCpuUsage | MachineMemoryUsage,
        DriveUsage = 1 << 5,

        ProcessName = 1 << 6,
        ProcessVersion = 1 << 7,
        ProcessUpTime = 1 << 8,
        ProcessUserName = 1 << 9,
        ProcessIsBuildTypeRelease = 1 << 10,
        /// <summary>
        /// Process name, version, up time, user name and build type are grouped apart from the CPU
        /// and memory usage masks.
        /// </summary>
        ProcessAnyStatic = (((((ProcessName | ProcessVersion) | ProcessUpTime) | ProcessUserName) | ProcessIsBuildTypeRelease)),

        MachineName = 1 << 11,
        MachineOSName = 1 << 12,
        MachineProcessorCount = 1 << 13,
        MachineUpTime = 1 << 14,
        MachineAnyStatic = (((MachineName | MachineOSName) | MachineProcessorCount) | MachineUpTime),

        /// <summary>
        /// Custom takes bit 15, so bits 0 to 15 are all in use and All equals 0xFFFF, which is
        /// 65535.
        /// </summary>
        Custom = (1 << 15),

        /// <summary>
        /// A new flag must also be added here, or All will leave it out.
        /// </summary>
        All = ServerProcessingTime |
            ProcessCpuUsage |
            ProcessMemoryUsage |
            MachineCpuUsage |
            MachineMemoryUsage |
            DriveUsage |
            ProcessName |
            ProcessVersion |
            ProcessUpTime |
            ProcessUserName |
            ProcessIsBuildTypeRelease |
            MachineName |
            MachineOSName |
            MachineProcessorCount |
            MachineUpTime |
            Custom
    }
}
