/*
 * Lists monitor kinds, with SyntheticNode at 0 and each later member one higher, up to
 * BgpPeerStatus at 44.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableMonitorType {
		/// <summary>
		/// Marks an unset monitor type; outside the declaration-order values.
		/// </summary>
		NotDefined = -1,
		/// <summary>
		/// Each value from here matches a bit position in AvailableMonitorTypeFlags, e.g.
		/// SyntheticNodePing at 8 pairs with flag 256, which is 1 shifted left by 8.
		/// </summary>
		SyntheticNode = 0,
		RealUser,
		SyntheticNodeSingleObject,
		SyntheticNodeEmulated,
		SyntheticNodeBrowserFeoDesktop,
		SyntheticNodeMqtt,
		SyntheticNodeImap,
		SyntheticNodeNtp,
		SyntheticNodePing,
		SyntheticNodeTraceRoute,
		SyntheticNodeDnsTrace,
		SyntheticNodePingTcp,
		SyntheticNodeDnsExperience,
		SyntheticNodeDnsDirect,
		SyntheticNodeTraceRouteUdp,
		SyntheticNodePortTcp,
		SyntheticNodeFtp,
		SyntheticNodeApiRealTimeSummary,
		SyntheticNodeBrowserChrome,
		SyntheticNodeEmulatedPlus,
		SyntheticNodeEmulatedPlusMobile,
		SyntheticNodeSmtp,
		SyntheticNodePortUdp,
		SyntheticNodePingUdp,
		SyntheticNodeStreaming,
		SyntheticNodeEmulatedApi,
		SyntheticNodeBrowserMobile,
		SyntheticNodeSftp,
		SyntheticNodeSsh,
		SyntheticNodeTraceRouteTcp,
		SyntheticNodeWebSocket,
		SyntheticNodeSsl,
		SyntheticNodeWifi,
		SyntheticNodeShellScript,
		SyntheticNodeBgp,
		SyntheticNodeTraceRouteSack,
		BandwidthTest,
		WebPageTest,
		UploadLogFile,
		SyntheticNodeEdge,
		Nprobe,
		SyntheticNodeBgpBasic,
		SyntheticNodeTraceRouteQuic,
		NprobeRFactor,
		/// <summary>
		/// A member added after this would take 45, a bit that AvailableMonitorTypeFlags already
		/// gives to cp_three_tier_http.
		/// </summary>
		BgpPeerStatus
	}
}
