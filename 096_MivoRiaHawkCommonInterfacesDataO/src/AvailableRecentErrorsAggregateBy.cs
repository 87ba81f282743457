/*
 * Aggregation granularity for recent errors: Min5 is 0 and the default, Hour is 1 and All is 2.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableRecentErrorsAggregateBy
	{
		Min5 = 0,
		Hour = 1,
		All = 2,
	}
}
