/*
 * Metric option bits: Trim is 1 and Sampled is 2, so both together give 3.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	[Flags]
	public enum AvailablePartitionTestReportMetricFlags
	{
		None = 0,
		Trim = 1,
		Sampled = 2,
	}
}
