/*
 * Round-robin grouping: Location 0 (the default), City 1 and ISP 2.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableRoundRobinType
	{
		Location = 0,
		City = 1,
		ISP = 2,
	}
}
