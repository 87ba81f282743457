/*
 * Defines combinable filter options with one bit each, so several can be set on a single dimension
 * filter through bitwise OR.
 */
using System;

namespace MivoRia.Common.Interfaces.Orchestra
{
	[Flags]
	public enum OrchestraDimensionFilterFlags
	{
		/// <summary>
		/// None is zero, so HasFlag(None) always returns true; test for None with equality instead.
		/// </summary>
		None						= 0,

		IsFilterOnly				= 0x00000001,
		IsFilterExclude				= 0x00000002,
		IsFilterSingleRegex			= 0x00000004,
		IsFilterPrimary				= 0x00000008,
		IsFilterTextBased			= 0x00000010,
		IsFilterJsonObject			= 0x00000020,
        IsFilterQueryString         = 0x00000040,
        TreatAsReplacementFilter    = 0x00000080,
        AcceptNullFilter            = 0x00000100,
        PreventFilterByParent       = 0x00000200,
        IsFilterActiveRecords       = 0x00000400,
    }
}
