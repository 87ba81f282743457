/*
 * Read-only and settable views of the fields a waterfall entry carries: a version, a compact URL,
 * and a start time in milliseconds held as an int.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IBaseWaterfallMetric
    {
        byte Version { get; }

        IUrlCompact UrlForSerialization { get; }
        int StartTimeMSec { get; }
    }

    public interface IBaseWaterfallMetricMutable
    {
        byte Version { get; set; }

        IUrlCompact UrlForSerialization { get; set; }
        int StartTimeMSec { get; set; }
    }
}
