/*
 * Account-level feature switches kept as bits of one long, combined with OR and tested with
 * HasFlag or a mask. Bits 1 to 62 each name one feature. Members near the end reuse existing
 * values, so several names can stand for the same bit.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	[Flags]
	public enum AvailableFeatures : long
	{
		/// <summary>
		/// HasFlag(None) is true for any value, because it tests no bits.
		/// </summary>
		None = 0L,
		/// <summary>
		/// Members that also appear in AvailableDivisionFeatures have equal values there; for
		/// example, EnterpriseEnabled is 0x8000000000 in both.
		/// </summary>
		IEMonitorEnabled = 2L,
		RealUserEnabled = 4L,
		SimpleViewEnabled = 8L,
		PublicLinksEnabled = 0x10L,
		APIPull = 0x20L,
		AdvancedAlertsEnabled = 0x40L,
		EmulatedMonitorEnabled = 0x80L,
		AdvancedPerformanceViewEnabled = 0x100L,
		StatisticalPerformanceViewEnabled = 0x200L,
		ChromeMonitorEnabled = 0x400L,
		OptOutOfResearchAndDevelopment = 0x800L,
		CaptureHttpHeaders = 0x1000L,
		CaptureResponseContentOrMetaData = 0x2000L,
		CaptureTestEndScreenshot = 0x4000L,
		CaptureFilmstrip = 0x8000L,
		CalculatePageSpeedScore = 0x10000L,
		InsightAPI = 0x20000L,
		ReportsEnabled = 0x40000L,
		InsightEnabled = 0x80000L,
		APIDataPush = 0x100000L,
		APIAlert = 0x200000L,
		HostDataEnabled = 0x400000L,
		ZoneDataEnabled = 0x800000L,
		PlaybackMonitorEnabled = 0x1000000L,
		MobilePlaybackMonitorEnabled = 0x2000000L,
		DashboardsEnabled = 0x4000000L,
		OverviewReportEnabled = 0x8000000L,
		MobileMonitorEnabled = 0x10000000L,
		LastMileEnabled = 0x20000000L,
		WirelessEnabled = 0x40000000L,
		PrivateNodeEnabled = 0x80000000L,
		/// <summary>
		/// ChildErrorReporting is bit 32, the first value above the int range, which is why the
		/// base type is long.
		/// </summary>
		ChildErrorReporting = 0x100000000L,
		RequestReporting = 0x200000000L,
		DataProtectionAgreementEnabled = 0x400000000L,
		OneMinuteFrequencyEnabled = 0x800000000L,
		DivisionsEnabled = 0x1000000000L,
		IndexesEnabled = 0x2000000000L,
		FourMinuteFrequencyEnabled = 0x4000000000L,
		EnterpriseEnabled = 0x8000000000L,
		IPv6Enabled = 0x10000000000L,
		StoreCaptureDataOutsideOfCloud = 0x20000000000L,
		RestrictData = 0x40000000000L,
		BackboneEnabled = 0x80000000000L,
		SingleSignOn = 0x100000000000L,
		SelfVersusThirdPartyZonesEnabled = 0x200000000000L,
		ProductPointsAllocation = 0x400000000000L,
		AllowDownloadLimitOverride = 0x800000000000L,
		EnterpriseNodeActivationEnabled = 0x1000000000000L,
		APMIntegrationEnabled = 0x2000000000000L,
		SLADataClassificationEnabled = 0x4000000000000L,
		APMRecursiveSearch = 0x8000000000000L,
		SLAReportEnabled = 0x10000000000000L,
		EnforceAllocations = 0x20000000000000L,
		UseMivoriaProvisioningForSSO = 0x40000000000000L,
		PublicCloudEnabled = 0x80000000000000L,
		EventsEnabled = 0x100000000000000L,
		SyntheticPageUrlTruncationDisabled = 0x200000000000000L,
		SaaSManageTestTemplates = 0x400000000000000L,
		JavaScriptAPI = 0x800000000000000L,
		SaaSTestBetaAccess = 0x1000000000000000L,
		SyntheticTestEndDateRequired = 0x2000000000000000L,
		/// <summary>
		/// Bit 62 is the highest bit in use. Setting bit 63 would make the underlying long
		/// negative.
		/// </summary>
		SonarEnabled = 0x4000000000000000L,
        // members the BackEndDataObjects code (022/084) uses
        // older names of features above
        CaptureHeaders = CaptureHttpHeaders,
        CaptureResponseContent = CaptureResponseContentOrMetaData,
        Filmstrip = CaptureFilmstrip,
        FinalBrowserSnapshot = CaptureTestEndScreenshot,
        UnlimitedUrlLength = SyntheticPageUrlTruncationDisabled,
        // older per-type features with no bit of their own in this full enum: they share the
        // unused bit 0 (value 1)
        CaptureDetailCertificate = 1L,
        MonitorTypeDnsQuery = 1L,
        MonitorTypeDnsSoa = 1L,
        MonitorTypeDnsTrace = 1L,
        MonitorTypeFtpDownLoad = 1L,
        MonitorTypeHttp = 1L,
        MonitorTypePing = 1L,
        NetworkSynthetic1G = 1L,
        NetworkSynthetic2G = 1L,
        NetworkSynthetic3G = 1L,
        NetworkSynthetic4G = 1L,
        NetworkSynthetic5G = 1L,
        NetworkSyntheticIpv6 = 1L,
        RequestServerPingByDeviceHost = 1L,
        SyntheticAddtoMaxTestSize = 1L
    }
}
