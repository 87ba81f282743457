/*
 * Defines two combinable metric flags that set timing relative to aggregation.
 */
using System;

namespace MivoRia.Common.Interfaces.Orchestra
{
	[Flags]
	public enum OrchestraMetricFlags
	{
		None						= 0x0000,
		ApplyAfterAggregations			= 0x0001,
		ApplyDuringAndAfterAggregations	= 0x0002,
	}
}
