/*
 * Read-only view of the host machine's name and CPU and memory usage percentages.
 */
namespace MivoRia.Agent.Foundation.Platform
{
	public interface IDeviceInfo
	{
		string MachineName { get; }

		double CpuUsagePercentage { get; }

		double MemoryUsagePercentage { get; }
	}
}
