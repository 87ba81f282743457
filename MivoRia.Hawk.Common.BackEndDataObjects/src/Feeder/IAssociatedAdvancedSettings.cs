/*
 * Full set of advanced test settings, extending the light contract's bit flags with browser width
 * and height, DNS query attempts and timeout, DSCP and ECN values, per-hop ping and probe counts,
 * a failing-hop threshold, step runtime and wait overrides, film strip capture frequency, a
 * self-zone pattern with regex options and free-form configuration data. Every member is settable;
 * nullable ones can stay unset.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public interface IAssociatedAdvancedSettings : IAssociatedAdvancedSettingsLight
    {
        string AdditionalConfigurationData { get; set; }
        int? BandwidthThrottleSettingsId { get; set; }
        short CaptureSnapshotFilmStripFreq { get; set; }
        byte? DnsQueryAttempts { get; set; }
        short? DnsQueryTimeout { get; set; }
        byte? DscpValue { get; set; }
        byte? EcnValue { get; set; }
        short Height { get; set; }
        byte HttpSettingsId { get; set; }
        bool IsSelfZonePatternInRegexFormat { get; set; }
        byte LastHopProbeCount { get; set; }
        short MaxStepRuntimeSecOverride { get; set; }
        byte PingsPerHop { get; set; }
        byte? PlaybackTime { get; set; }
        string SelfZonePattern { get; set; }
        int? SelfZoneRegexFlags { get; set; }
        byte ThresholdForContinuousFailingHops { get; set; }
        short WaitForNoRequestOverride { get; set; }
        short Width { get; set; }
    }
}
