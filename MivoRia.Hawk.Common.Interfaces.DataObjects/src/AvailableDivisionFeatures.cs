/*
 * Division-level feature switches kept as bits of a long. Each member has the same value as its
 * namesake in AvailableFeatures, so a numeric cast between the two keeps these flags. For example,
 * BackboneEnabled is 2^43 in both.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	[Flags]
	public enum AvailableDivisionFeatures : long
	{
		None = 0L,
		IEMonitorEnabled = 2L,
		EmulatedMonitorEnabled = 128L,
		ChromeMonitorEnabled = 1024L,
		PlaybackMonitorEnabled = 16777216L,
		MobilePlaybackMonitorEnabled = 33554432L,
		MobileMonitorEnabled = 268435456L,
		BackboneEnabled = 8796093022208L,
		LastMileEnabled = 536870912L,
		WirelessEnabled = 1073741824L,
		PrivateNodeEnabled = 2147483648L,
		EnterpriseEnabled = 549755813888L,
		PublicCloudEnabled = 36028797018963968L,
		EnforceAllocations = 9007199254740992L
	}
}
