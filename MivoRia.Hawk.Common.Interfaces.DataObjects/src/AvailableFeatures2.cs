/*
 * A second set of account-level feature bits in a long. Every bit from 0 to 62 holds exactly one
 * member, from NodeToNodePublicNodesEnabled at 1 to BGPPrivatePeerEnabled at 2^62, with no
 * aliases.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	[Flags]
	public enum AvailableFeatures2 : long
	{
		None = 0L,
		NodeToNodePublicNodesEnabled = 1L,
		LibraryUserAssignment = 2L,
		ForceToNewUIEnabled = 4L,
		DuoAuthenticationEnabled = 8L,
		/// <summary>
		/// EdgeMonitorEnabled, EnterpriseLightEnabled, BGPStandardEnabled, BGPBasicEnabled and
		/// TracingEnabled have the same values as in AvailableDivisionFeatures2, so a numeric cast
		/// keeps them.
		/// </summary>
		EdgeMonitorEnabled = 0x10L,
		EnterpriseLightEnabled = 0x20L,
		SloEnabled = 0x40L,
		InternetWeatherEnabled = 0x80L,
		BGPStandardEnabled = 0x100L,
		BGPBasicEnabled = 0x200L,
		TracingEnabled = 0x400L,
		NonpersistentSessionEnabled = 0x800L,
		TestSuitesEnabled = 0x1000L,
		RecentErrorsEnabled = 0x2000L,
		ManageWebpageInstantTests = 0x4000L,
		LibraryCustomAccessOnly = 0x8000L,
		LibraryClientDivisionAdminFullAccess = 0x10000L,
		RestrictiveCSPEnabled = 0x20000L,
		StackMapEnabled = 0x40000L,
		TracingFixedPricingEnabled = 0x80000L,
		SeleniumAPIEnabled = 0x100000L,
		WebpageClientFree = 0x200000L,
		WebpageClientPro = 0x400000L,
		BGPDashboard = 0x800000L,
		Contacts = 0x1000000L,
		ControlCenter = 0x2000000L,
		ContactGroups = 0x4000000L,
		Nodes = 0x8000000L,
		Alerts = 0x10000000L,
		AccountActivity = 0x20000000L,
		AccountInfo = 0x40000000L,
		Explorer = 0x80000000L,
		/// <summary>
		/// UserRoles, at 0x100000000, is bit 32. From here on the values exceed int, so storing
		/// them needs the full long.
		/// </summary>
		UserRoles = 0x100000000L,
		Schedules = 0x200000000L,
		CustomVisualization = 0x400000000L,
		UsageReport = 0x800000000L,
		TestSmartboard = 0x1000000000L,
		SyntheticSmartboard = 0x2000000000L,
		TracingSmartboard = 0x4000000000L,
		TraceRouteSmartboard = 0x8000000000L,
		BGPSmartboard = 0x10000000000L,
		NodeToNodeSmartboard = 0x20000000000L,
		SyntheticDashboard = 0x40000000000L,
		TestDashboard = 0x80000000000L,
		TracingDashboard = 0x100000000000L,
		SystemDashboard = 0x200000000000L,
		NodeSmartboard = 0x400000000000L,
		Incidents = 0x800000000000L,
		BgpPeers = 0x1000000000000L,
		TestRecords = 0x2000000000000L,
		RumRecords = 0x4000000000000L,
		SyntheticRecords = 0x8000000000000L,
		WptRecords = 0x10000000000000L,
		WptSmartboard = 0x20000000000000L,
		InternetWeatherDashboard = 0x40000000000000L,
		Instances = 0x80000000000000L,
		EndpointInstantTest = 0x100000000000000L,
		SyntheticInstantTest = 0x200000000000000L,
		WptDashboard = 0x400000000000000L,
		ManageBackboneNodes = 0x800000000000000L,
		TracingSyntheticTracePricingEnabled = 0x1000000000000000L,
		RumMobileApp = 0x2000000000000000L,
		/// <summary>
		/// Only bit 63, the sign bit, is left. A member there would be negative and equal to
		/// long.MinValue.
		/// </summary>
		BGPPrivatePeerEnabled = 0x4000000000000000L
	}
}
