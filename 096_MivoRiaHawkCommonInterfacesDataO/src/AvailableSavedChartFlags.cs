/*
 * Saved chart option bits; each named member sets a single bit, from bit 0 (DisableTooltips) to
 * bit 24 (SyntheticSmartboard), so any combination fits in an int.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	[Flags]
	public enum AvailableSavedChartFlags
	{
		None		  = 0x00000000,
		DisableTooltips   = 0x00000001,
		UseYAxis    	  = 0x00000002,
		OnlySuccesses   = 0x00000004,
		OnlyFailures    = 0x00000008,
		/// <summary>
		/// Chart-kind bits such as StatisticalChart 0x10 and ScatterplotChart 0x20 are separate
		/// bits; combining StatisticalChart with UseLogarithmic 0x80 gives 0x90 (144).
		/// </summary>
		StatisticalChart= 0x00000010,
		ScatterplotChart= 0x00000020,
		DefaultBreakdowns=0x00000040,
		UseLogarithmic  = 0x00000080,
		HistogramChart  = 0x00000100,
		OnlyContentFailures = 0x00000200,
		OnlyJsFailures  = 0x00000400,
		SLA		  = 0x00000800,
		UsePercentUnit		= 0x00001000,
		ExcludeErrors		= 0x00002000,
		CumulativeChart  = 0x00004000,

		HeatMap    = 0x00008000,

		Raw = 0x00010000,
		TableView = 0x00020000,

		EngagementChart = 0x00040000,

        Visualization      = 0x00080000,

        DataView           = 0x00100000,

        SLAAccepted        = 0x00200000,
        SLAPurged          = 0x00400000,

        RUMSmartboard      = 0x00800000,
        SyntheticSmartboard= 0x01000000,
	}
}
