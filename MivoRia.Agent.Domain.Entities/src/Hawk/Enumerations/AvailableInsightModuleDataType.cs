/*
 * Lists insight module data kinds, counted in declaration order from None at 0 to Custom at 16.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableInsightModuleDataType {
		None,
		ServerProcessingTime,
		ProcessCpuUsage,
		ProcessMemoryUsage,
		MachineCpuUsage,
		MachineMemoryUsage,
		DriveUsage,
		ProcessName,
		ProcessVersion,
		ProcessUpTime,
		ProcessUserName,
		ProcessIsBuildTypeRelease,
		MachineName,
		MachineOSName,
		MachineProcessorCount,
		MachineUpTime,
		Custom
	}
}
