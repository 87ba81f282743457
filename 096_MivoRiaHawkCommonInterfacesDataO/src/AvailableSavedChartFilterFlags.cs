using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	[Flags]
	public enum AvailableSavedChartFilterFlags
	{
		/// <summary>
		/// There is no zero member and bit 0x01 is unused: StartsWith begins at 0x02, so an empty
		/// mask has no name.
		/// </summary>
		StartsWith         = 0x00000002,
		Contains           = 0x00000004,
		Regex              = 0x00000008,
		ExactMatch         = 0x00000010,
		IsGroup            = 0x00000020,
		HideQueryString	   = 0x00000040,	// true for links, which enables the ability to hide querystring part for table data, while still applying breakdown to them
	}
}
