/*
 * Defines combinable dimension options as single bits within the low byte, from summary
 * suppression to multi-value combining.
 */
using System;

namespace MivoRia.Common.Interfaces.Orchestra
{
	[Flags]
	public enum OrchestraDimensionFlags
	{
		None						= 0x0000,
		SuppressSummary				= 0x0001,
		ApplyPagingKeys				= 0x0002,
		TreatAsTimestamp			= 0x0004,
		UsePrimaryRecord			= 0x0008,
		DisplayAsFullText			= 0x0010,
		PageBy						= 0x0020,
        ApplyAfterAggregations      = 0x0040,
        CombineMultiValue           = 0x0080,

    }
}
