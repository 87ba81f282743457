/*
 * Pairs a host string with an int millisecond impact time and a version byte, in read-only and
 * settable forms with the same three members.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces {
    public interface ISyntheticNodeTriggeredAlertBottleneckData {
        string Host { get; }
        int ImpactTimeMSec { get; }
        byte Version { get; }
    }

    public interface ISyntheticNodeTriggeredAlertBottleneckDataMutable {
        string Host { get; set; }
        int ImpactTimeMSec { get; set; }
        byte Version { get; set; }
    }
}
