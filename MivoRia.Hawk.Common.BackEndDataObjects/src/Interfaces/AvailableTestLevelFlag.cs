using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Test-level flags.
    /// </summary>
    [Flags]
    public enum AvailableTestLevelFlag : int
    {
        None = 0,
        Heartbeat = 1,
        IsContinuousFrequencyEnabled = 2,
        AlertsPause = 4,
        AlertSettingsEnable = 8,
        DoHeartbeatRumContinuousMeasurements = 16,
        IsSyntheticTraceRoute = 32,
        IsSyntheticPortPing = 64,
        IsSyntheticPing = 128,
        Test_Original_Monitor = 256,
        PauseAlerts = 512,
        Locked = 1024,
        DoContentZoneLevel = 2048,
        DoContentZoneUrl = 4096,
        DoCustomReports = 8192
    }
}
