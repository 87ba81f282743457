/*
 * Grouping for recent errors; the default, 0, groups by test and node together.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableRecentErrorsGroupBy
	{
		TestAndNode = 0,
		Test = 1,
		Node = 2,
	}
}
