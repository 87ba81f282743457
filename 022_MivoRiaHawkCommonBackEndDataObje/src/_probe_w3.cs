namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederGlimpseSite { }
    public class FeederInternetServiceJob { }
    public class FeederAlertGroupJob { }
    public class FeederTestJob<T> { }
    public class FeederCustomInternetServiceJob { }
}
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public class DnsTraceData { }
    public class DnsTraceResponseRecordAnswer { }
    public abstract class BaseZoneData { public class ImpactData { } }
    public class SyntheticNodeWebSocketTestResultsData { }
}
namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp { public class BgpDataItem { } }
namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting { public class ReportFeederTestFlyweightJob { } }
namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler { public class TestQueueManagerJob { } }
namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser { public class GlimpseGeographyIpRangeFlyweight { } public class GlimpseSingleObjectRecord { } public class GlimpseFlexEndpointMachineData { } }
namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts { public class ReportSyntheticLocationMachineStatsAggData { } }
