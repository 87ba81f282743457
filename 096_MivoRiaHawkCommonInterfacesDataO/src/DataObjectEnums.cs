/*
 * Defines option sets for grouping account activity, and for an extra monitor and its protocol.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableAccountActivityGroupBy
	{
		Month,
		Test,
		DistinctTests,
		TimeRange,
		TestByDay,
		SingleTestByDay,
		AccountDailyActivity
	}

	public enum AvailableAdditionalMonitorProtocol
	{
		ICMP,
		UDP,
		TCP
	}

	public enum AvailableAdditionalMonitor
	{
		/// <summary>
		/// None is 0, the default.
		/// </summary>
		None,
		TraceRoute,
		Ping
	}
}
