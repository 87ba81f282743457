/*
 * Kinds of insight-module data: process and machine measurements, descriptive facts such as names,
 * versions and up-times, and Custom at 16. None at zero is the default.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableInsightModuleDataType
    {
        None = 0,
        ServerProcessingTime = 1,
        ProcessCpuUsage = 2,
        ProcessMemoryUsage = 3,
        MachineCpuUsage = 4,
        MachineMemoryUsage = 5,
        DriveUsage = 6,
        ProcessName = 7,
        ProcessVersion = 8,
        ProcessUpTime = 9,
        ProcessUserName = 10,
        ProcessIsBuildTypeRelease = 11,
        MachineName = 12,
        MachineOSName = 13,
        MachineProcessorCount = 14,
        MachineUpTime = 15,
        Custom = 16
    }
}
