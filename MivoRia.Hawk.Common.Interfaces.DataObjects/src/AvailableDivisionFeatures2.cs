/*
 * Division-level flags whose values equal the same-named members of AvailableFeatures2; for
 * example, TracingEnabled is 1024 in both.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	[Flags]
	public enum AvailableDivisionFeatures2 : long
	{
		None = 0L,
		EdgeMonitorEnabled = 16L,
		EnterpriseLightEnabled = 32L,
		BGPStandardEnabled = 256L,
		BGPBasicEnabled = 512L,
		TracingEnabled = 1024L
	}
}
