/*
 * Translates between the identifier enums used for alerts, glimpse reports and partition test
 * reports. Numeric alert subtypes resolve through a static table that
 * BuildAlertSubTypeToBackendMetricMapping fills, and ToReportMetric reduces an enum to its number
 * before that lookup. Glimpse report types and glimpse breakdowns convert in both directions
 * through two matching switch statements, each returning null for unlisted values. Glimpse and
 * partition report types share two tables filled pair by pair by
 * BuildGlimpseReportTypeToPartitionReportTypeMapping. The table lookups see only entries their
 * Build method has already written, and each passes RetrieveValue a fallback for keys the table
 * lacks.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    //---------------------------------------------------------------------------
    public static partial class EnumConversion
    {
        //--------------------------------------------------------------------------------
        private static void BuildAlertSubTypeToBackendMetricMapping()
        {
            // Keys are raw alert subtype numbers in separate bands: 1-3, 50-66, 100-102, 110-112,
            // 130-134, 140-143 and 190-196. Numbers in the gaps, such as 4, 60 or 67, get no
            // entry, so a lookup for them goes to RetrieveValue with the None fallback. Several
            // subtypes share one metric, so the table is many-to-one and cannot be inverted to
            // recover a unique subtype.
            _alertSubTypeToBackendMetricType[1] = AvailablePartitionTestReportMetricType.FileSize;
            _alertSubTypeToBackendMetricType[2] = AvailablePartitionTestReportMetricType.TotalPageFileSize;
            _alertSubTypeToBackendMetricType[3] = AvailablePartitionTestReportMetricType.ResponseContentSize;
            _alertSubTypeToBackendMetricType[50] = AvailablePartitionTestReportMetricType.DnsTime;
            _alertSubTypeToBackendMetricType[51] = AvailablePartitionTestReportMetricType.ConnectTime;
            _alertSubTypeToBackendMetricType[52] = AvailablePartitionTestReportMetricType.SendTime;
            _alertSubTypeToBackendMetricType[53] = AvailablePartitionTestReportMetricType.WaitTime;
            _alertSubTypeToBackendMetricType[54] = AvailablePartitionTestReportMetricType.ReceiveTime;
            _alertSubTypeToBackendMetricType[55] = AvailablePartitionTestReportMetricType.TimeToFirstByteTimePage;
            _alertSubTypeToBackendMetricType[56] = AvailablePartitionTestReportMetricType.WaitReceiveTime;
            _alertSubTypeToBackendMetricType[57] = AvailablePartitionTestReportMetricType.PageLoadTime;
            _alertSubTypeToBackendMetricType[58] = AvailablePartitionTestReportMetricType.TotalLoadTimePage;
            // Subtype 59 maps to TestTime, and subtype 63 below maps to TestTime as well.
            _alertSubTypeToBackendMetricType[59] = AvailablePartitionTestReportMetricType.TestTime;
            _alertSubTypeToBackendMetricType[61] = AvailablePartitionTestReportMetricType.DomTime;
            _alertSubTypeToBackendMetricType[62] = AvailablePartitionTestReportMetricType.PerceivedLoadTime;
            _alertSubTypeToBackendMetricType[63] = AvailablePartitionTestReportMetricType.TestTime;
            _alertSubTypeToBackendMetricType[64] = AvailablePartitionTestReportMetricType.ServerResponseTime;
            _alertSubTypeToBackendMetricType[65] = AvailablePartitionTestReportMetricType.FtpDeleteTime;
            _alertSubTypeToBackendMetricType[66] = AvailablePartitionTestReportMetricType.DocumentCompleteTime;
            _alertSubTypeToBackendMetricType[100] = AvailablePartitionTestReportMetricType.PingRoundTripTime;
            _alertSubTypeToBackendMetricType[101] = AvailablePartitionTestReportMetricType.PingPacketLossPct;
            _alertSubTypeToBackendMetricType[102] = AvailablePartitionTestReportMetricType.Jitter;
            // Subtype 110 maps to Items, and subtype 133 below maps to Items too, so both give the
            // same metric.
            _alertSubTypeToBackendMetricType[110] = AvailablePartitionTestReportMetricType.Items;
            _alertSubTypeToBackendMetricType[111] = AvailablePartitionTestReportMetricType.ExternalHosts;
            _alertSubTypeToBackendMetricType[112] = AvailablePartitionTestReportMetricType.Connections;
            _alertSubTypeToBackendMetricType[130] = AvailablePartitionTestReportMetricType.StartToEndTime;
            _alertSubTypeToBackendMetricType[131] = AvailablePartitionTestReportMetricType.ImpactTime;
            _alertSubTypeToBackendMetricType[132] = AvailablePartitionTestReportMetricType.ImpactTimePct;
            _alertSubTypeToBackendMetricType[133] = AvailablePartitionTestReportMetricType.Items;
            _alertSubTypeToBackendMetricType[134] = AvailablePartitionTestReportMetricType.ItemErrors;
            _alertSubTypeToBackendMetricType[140] = AvailablePartitionTestReportMetricType.AvailabilityPagePct;
            _alertSubTypeToBackendMetricType[141] = AvailablePartitionTestReportMetricType.AvailabilityContentPct;
            _alertSubTypeToBackendMetricType[142] = AvailablePartitionTestReportMetricType.DownTimePct;
            _alertSubTypeToBackendMetricType[143] = AvailablePartitionTestReportMetricType.BgpReachabilityPct;
            // Keys 190 to 196 are written out of numeric order. Each of these keys is assigned
            // only once, so the order of the statements does not change the finished table.
            _alertSubTypeToBackendMetricType[192] = AvailablePartitionTestReportMetricType.SpeedIndex;
            _alertSubTypeToBackendMetricType[191] = AvailablePartitionTestReportMetricType.UniqueASNs;
            _alertSubTypeToBackendMetricType[190] = AvailablePartitionTestReportMetricType.UniqueCities;
            _alertSubTypeToBackendMetricType[193] = AvailablePartitionTestReportMetricType.UniqueCountries;
            _alertSubTypeToBackendMetricType[194] = AvailablePartitionTestReportMetricType.Hops;
            _alertSubTypeToBackendMetricType[195] = AvailablePartitionTestReportMetricType.HandshakeTime;
            _alertSubTypeToBackendMetricType[196] = AvailablePartitionTestReportMetricType.ExpirationTime;
        }

        //--------------------------------------------------------------------------------
        public static AvailablePartitionTestReportMetricType ToReportMetric(AvailableAlertSubtype alertSubtype)
        {
            // The enum value is cast to ushort and then widened to int for the shared lookup. An
            // underlying value above 65535 would keep only its low 16 bits, so only values in the
            // ushort range reach the table unchanged.
            return ToReportMetricFromAlertSubType((ushort) alertSubtype);
        }

        //--------------------------------------------------------------------------------
        public static AvailablePartitionTestReportMetricType ToReportMetricFromAlertSubType(int alertSubtypeId)
        {
            // Takes a plain int so callers holding a raw subtype number can skip the enum. The
            // number is looked up in the table filled above, with None passed as the value for an
            // absent key.
            return RetrieveValue(_alertSubTypeToBackendMetricType, alertSubtypeId,
                AvailablePartitionTestReportMetricType.None);
        }

        //--------------------------------------------------------------------------------
        public static AvailableGlimpseBreakdown? ToGlimpseBreakdown(AvailableGlimpseReportType glimpseReportType)
        {
            // Most cases map a member to the same-named breakdown. The renamed pairs are Pages to
            // Page, Resolution to ScreenResolution, Devices to MobileDevice and Tracepoint to
            // TracepointValue.
            switch (glimpseReportType)
            {
                case AvailableGlimpseReportType.Site:
                    return AvailableGlimpseBreakdown.Site;
                case AvailableGlimpseReportType.Pages:
                    return AvailableGlimpseBreakdown.Page;
                case AvailableGlimpseReportType.Continent:
                    return AvailableGlimpseBreakdown.Continent;
                case AvailableGlimpseReportType.Country:
                    return AvailableGlimpseBreakdown.Country;
                case AvailableGlimpseReportType.Region:
                    return AvailableGlimpseBreakdown.Region;
                case AvailableGlimpseReportType.City:
                    return AvailableGlimpseBreakdown.City;
                case AvailableGlimpseReportType.ASN:
                    return AvailableGlimpseBreakdown.ASN;
                case AvailableGlimpseReportType.ISP:
                    return AvailableGlimpseBreakdown.ISP;
                case AvailableGlimpseReportType.Company:
                    return AvailableGlimpseBreakdown.Company;
                case AvailableGlimpseReportType.Browser:
                    return AvailableGlimpseBreakdown.Browser;
                case AvailableGlimpseReportType.OS:
                    return AvailableGlimpseBreakdown.OS;
                case AvailableGlimpseReportType.Resolution:
                    return AvailableGlimpseBreakdown.ScreenResolution;
                case AvailableGlimpseReportType.Devices:
                    return AvailableGlimpseBreakdown.MobileDevice;
                case AvailableGlimpseReportType.Tracepoint:
                    return AvailableGlimpseBreakdown.TracepointValue;
                case AvailableGlimpseReportType.PageDomain:
                    return AvailableGlimpseBreakdown.PageDomain;
                case AvailableGlimpseReportType.Domain:
                    return AvailableGlimpseBreakdown.Domain;
                case AvailableGlimpseReportType.Request:
                    return AvailableGlimpseBreakdown.Request;
                case AvailableGlimpseReportType.Screen:
                    return AvailableGlimpseBreakdown.Screen;
                case AvailableGlimpseReportType.Provider:
                    return AvailableGlimpseBreakdown.Provider;
                case AvailableGlimpseReportType.Zones:
                    return AvailableGlimpseBreakdown.Zones;
                case AvailableGlimpseReportType.Ajax:
                    return AvailableGlimpseBreakdown.Ajax;
            }

            // Any report type not listed above lands here, so callers must handle a null result
            // instead of getting a default breakdown.
            return null;
        }

        //--------------------------------------------------------------------------------
        public static AvailableGlimpseReportType? ToGlimpseReportType(AvailableGlimpseBreakdown glimpseReportType)
        {
            // This switch is the exact inverse of ToGlimpseBreakdown for all 21 listed pairs, so
            // converting a listed value one way and back returns the value you started with. A
            // case added to one switch needs its partner in the other to keep that round trip.
            switch (glimpseReportType)
            {
                case AvailableGlimpseBreakdown.Site:
                    return AvailableGlimpseReportType.Site;
                case AvailableGlimpseBreakdown.Page:
                    return AvailableGlimpseReportType.Pages;
                case AvailableGlimpseBreakdown.Continent:
                    return AvailableGlimpseReportType.Continent;
                case AvailableGlimpseBreakdown.Country:
                    return AvailableGlimpseReportType.Country;
                case AvailableGlimpseBreakdown.Region:
                    return AvailableGlimpseReportType.Region;
                case AvailableGlimpseBreakdown.City:
                    return AvailableGlimpseReportType.City;
                case AvailableGlimpseBreakdown.ASN:
                    return AvailableGlimpseReportType.ASN;
                case AvailableGlimpseBreakdown.ISP:
                    return AvailableGlimpseReportType.ISP;
                case AvailableGlimpseBreakdown.Company:
                    return AvailableGlimpseReportType.Company;
                case AvailableGlimpseBreakdown.Browser:
                    return AvailableGlimpseReportType.Browser;
                case AvailableGlimpseBreakdown.OS:
                    return AvailableGlimpseReportType.OS;
                case AvailableGlimpseBreakdown.ScreenResolution:
                    return AvailableGlimpseReportType.Resolution;
                case AvailableGlimpseBreakdown.MobileDevice:
                    return AvailableGlimpseReportType.Devices;
                case AvailableGlimpseBreakdown.TracepointValue:
                    return AvailableGlimpseReportType.Tracepoint;
                // Domain and PageDomain appear here in the opposite order to the forward switch.
                // Switch cases match on value alone, so the order has no effect.
                case AvailableGlimpseBreakdown.Domain:
                    return AvailableGlimpseReportType.Domain;
                case AvailableGlimpseBreakdown.PageDomain:
                    return AvailableGlimpseReportType.PageDomain;
                case AvailableGlimpseBreakdown.Request:
                    return AvailableGlimpseReportType.Request;
                case AvailableGlimpseBreakdown.Screen:
                    return AvailableGlimpseReportType.Screen;
                case AvailableGlimpseBreakdown.Provider:
                    return AvailableGlimpseReportType.Provider;
                case AvailableGlimpseBreakdown.Zones:
                    return AvailableGlimpseReportType.Zones;
                case AvailableGlimpseBreakdown.Ajax:
                    return AvailableGlimpseReportType.Ajax;
            }

            // Breakdowns without a case return null, the same as the forward conversion does for
            // unlisted report types.
            return null;
        }

        //--------------------------------------------------------------------------------
        private static void BuildGlimpseReportTypeToPartitionReportTypeMapping()
        {
            // Each Mirror call passes one glimpse report type, one partition report type and both
            // tables, in partition-to-glimpse then glimpse-to-partition order. Six pairs are
            // registered, and the Pages/Glimpse pair is also the one the two lookup methods below
            // fall back to.
            Mirror(AvailableGlimpseReportType.Pages, AvailablePartitionTestReportType.Glimpse,
                _partionReportTypeToGlimpseReportType, _glimpseReportTypeToPartionReportType);
            Mirror(AvailableGlimpseReportType.Ajax, AvailablePartitionTestReportType.GlimpseAjaxRaw,
                _partionReportTypeToGlimpseReportType, _glimpseReportTypeToPartionReportType);
            Mirror(AvailableGlimpseReportType.Provider, AvailablePartitionTestReportType.GlimpseProviderProductRaw,
                _partionReportTypeToGlimpseReportType, _glimpseReportTypeToPartionReportType);
            Mirror(AvailableGlimpseReportType.Zones, AvailablePartitionTestReportType.GlimpseWebZoneRaw,
                _partionReportTypeToGlimpseReportType, _glimpseReportTypeToPartionReportType);
            Mirror(AvailableGlimpseReportType.Request, AvailablePartitionTestReportType.GlimpseMobileRequest,
                _partionReportTypeToGlimpseReportType, _glimpseReportTypeToPartionReportType);
            Mirror(AvailableGlimpseReportType.Screen, AvailablePartitionTestReportType.GlimpseMobileScreen,
                _partionReportTypeToGlimpseReportType, _glimpseReportTypeToPartionReportType);
        }

        //--------------------------------------------------------------------------------
        public static AvailableGlimpseReportType
            ConvertPartitionReportTypeToGlimpseReportType(AvailablePartitionTestReportType partitionReportType)
        {
            // Passes Pages as the fallback, the glimpse side of the first mirrored pair. So a
            // partition type that has no entry ends up treated the same way as Glimpse itself.
            return RetrieveValue(_partionReportTypeToGlimpseReportType, partitionReportType,
                AvailableGlimpseReportType.Pages);
        }

        //--------------------------------------------------------------------------------
        public static AvailablePartitionTestReportType ConvertGlimpseReportTypeToPartitionReportType(
            AvailableGlimpseReportType reportType)
        {
            // Passes Glimpse as the fallback. Report types without a mirrored entry, such as
            // Country or Browser, therefore resolve the same way Pages does.
            return RetrieveValue(_glimpseReportTypeToPartionReportType, reportType,
                AvailablePartitionTestReportType.Glimpse);
        }
    }
}
