/*
 * Division-level flags that share values 64 and 2048 with the same-named members of
 * AvailableFeatures3.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	[Flags]
	public enum AvailableDivisionFeatures3 : long
	{
		None = 0L,
		UseClickHouseForRumWebQueries = 64L,
		UseClickHouseForN2nQueries = 2048L
	}
}
