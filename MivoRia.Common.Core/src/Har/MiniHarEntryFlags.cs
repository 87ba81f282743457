/*
 * Bit flags for an entry that can be combined, e.g. IsRoot | IsHttps is 5.
 */
using System;

namespace MivoRia.Common.Core.Har
{
	[Flags]
	public enum MiniHarEntryFlags
	{
		None						= 0,
		IsRoot						= 1,
		IsBlockingScript			= 2,
		IsHttps						= 4
	}
}
