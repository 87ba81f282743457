/*
 * Read-only and settable views of one set of test results: a base block under the name _Base, plus
 * ping, trace route, page waterfall and DNS trace parts. The mutable interface does not inherit
 * the read-only one, so a class must implement both to be passed as either.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IBaseSyntheticNodeTestResultsData
    {
        byte VersionBaseSN { get; }
        IPrimaryBaseSyntheticNodeTestResultsData _Base { get; }
        IPingData Ping { get; }
        ITraceRouteData TraceRoute { get; }
        ISyntheticNodeWaterfallMetric PageMetric { get; }
        IDnsTraceData DnsTrace { get; }
    }

    public interface IBaseSyntheticNodeTestResultsDataMutable
    {
        byte VersionBaseSN { get; set; }
        IPrimaryBaseSyntheticNodeTestResultsData _Base { get; set; }
        IPingData Ping { get; set; }
        ITraceRouteData TraceRoute { get; set; }
        ISyntheticNodeWaterfallMetric PageMetric { get; set; }
        IDnsTraceData DnsTrace { get; set; }
    }
}
