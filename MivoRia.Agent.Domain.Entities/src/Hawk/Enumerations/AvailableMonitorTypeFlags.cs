/*
 * Bit flags for monitor kinds on a 64-bit long, so a whole set of kinds fits in one value and is
 * tested with &. Each name it shares with AvailableMonitorType sits at bit n, where n is that
 * name's value there. None is the empty set.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	[Flags]
	public enum AvailableMonitorTypeFlags : long {
		None = 0,
		SyntheticNode = 1,
		RealUser = 2,
		SyntheticNodeSingleObject = 4,
		SyntheticNodeEmulated = 8,
		SyntheticNodeBrowserFeoDesktop = 16,
		SyntheticNodeMqtt = 32,
		SyntheticNodeImap = 64,
		SyntheticNodeNtp = 128,
		SyntheticNodePing = 256,
		SyntheticNodeTraceRoute = 512,
		SyntheticNodeDnsTrace = 1024,
		SyntheticNodePingTcp = 2048,
		SyntheticNodeDnsExperience = 4096,
		SyntheticNodeDnsDirect = 8192,
		SyntheticNodeTraceRouteUdp = 16384,
		SyntheticNodePortTcp = 32768,
		SyntheticNodeFtp = 65536,
		SyntheticNodeApiRealTimeSummary = 131072,
		SyntheticNodeBrowserChrome = 262144,
		SyntheticNodeEmulatedPlus = 524288,
		SyntheticNodeEmulatedPlusMobile = 1048576,
		SyntheticNodeSmtp = 2097152,
		SyntheticNodePortUdp = 4194304,
		SyntheticNodePingUdp = 8388608,
		SyntheticNodeStreaming = 16777216,
		SyntheticNodeEmulatedApi = 33554432,
		SyntheticNodeBrowserMobile = 67108864,
		SyntheticNodeSftp = 134217728,
		SyntheticNodeSsh = 268435456,
		SyntheticNodeTraceRouteTcp = 536870912,
		SyntheticNodeWebSocket = 1073741824,
		/// <summary>
		/// At 2 to the 31 this is beyond int's range, so from here on only the long base type holds
		/// the values.
		/// </summary>
		SyntheticNodeSsl = 2147483648,
		SyntheticNodeWifi = 4294967296,
		SyntheticNodeShellScript = 8589934592,
		SyntheticNodeBgp = 17179869184,
		SyntheticNodeTraceRouteSack = 34359738368,
		BandwidthTest = 68719476736,
		WebPageTest = 137438953472,
		UploadLogFile = 274877906944,
		SyntheticNodeEdge = 549755813888,
		Nprobe = 1099511627776,
		SyntheticNodeBgpBasic = 2199023255552,
		SyntheticNodeTraceRouteQuic = 4398046511104,
		/// <summary>
		/// NprobeRFactor is bit 43, the last flag whose name is shared with AvailableMonitorType.
		/// </summary>
		NprobeRFactor = 8796093022208,
		// Monitor types that 080's scheme table and 076's capabilities name but AvailableMonitorType does not
		// list (no test from CommEng carries them); bit 44 stays with BgpPeerStatus.
		cp_three_tier_http = 35184372088832,
		/// <summary>
		/// Values keep doubling from bit 45, e.g. cp_two_tier_http is 2 to the 46.
		/// </summary>
		cp_two_tier_http = 70368744177664,
		cp_two_tier_standalone_http = 140737488355328,
		cp_sno_sw = 281474976710656,
		cp_transport_quic = 562949953421312,
		scriptedWebBrowserGroup = 1125899906842624,
		playwrightLoginFormGroup = 2251799813685248,
		/// <summary>
		/// Monitor_RDP is bit 52, which leaves bits up to 62 before the sign bit of long.
		/// </summary>
		Monitor_RDP = 4503599627370496,
	}
}
