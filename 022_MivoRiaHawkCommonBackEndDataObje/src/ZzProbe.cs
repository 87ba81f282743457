namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederGlimpseSite { }
    public class FeederDivision { }
    public class FeederGlimpseSitePackage { }
    public class FeederTestFolder { }
    public class FeederTimeZone { }
    public class FeederProduct { }
    public class FeederClient { }
    public class FeederSchedule { }
    public class FeederGlimpseSiteBlacklistEntry { }
    public class FeederTestJob<T> { }
    public class FeederInternetServiceJob { }
    public class FeederAlertGroupJob { }
    public class FeederSyntheticPopulation { }
    public class FeederTimeZoneJob { }
    public class FeederInternetServiceOverride { }
    public class FeederCustomInternetServiceJob { }
}
namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting { public class ReportFeederTestFlyweightJob { } }
namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler { public class TestQueueManagerJob { } }
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public class DnsTraceData { }
    public class DnsTraceResponseRecordAnswer { }
    public class BaseZoneData { }
    public class SyntheticNodeTriggeredAlertBottleneckData { }
    public static class RandomizeGlobals { }
    public static class StringConstants { }
}
namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp { public class BgpDataItem { } }
namespace MivoRia.Hawk.Common.BackEndDataObjects.Common { public class TestWaterfall { } }
namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser { public class GlimpseGeographyIpRangeFlyweight { } public class GlimpseSingleObjectRecord { } }
namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts { public class ReportSyntheticLocationMachineStatsAggData { } }
