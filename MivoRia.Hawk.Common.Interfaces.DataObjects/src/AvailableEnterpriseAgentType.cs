/*
 * Agent kinds numbered 1 to 7 implicitly, so the default 0 has no name.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableEnterpriseAgentType
	{
		MiniComputer = 1,
		VirtualAppliance,
		RackServerM,
		RackServerL,
		LinuxRpm,
		LinuxMini,
		CustomerHardware
	}
}
