namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Run frequency as stored in a test's run minute bit flags: one bit per minute-based
    /// frequency; every hour-based frequency carries the HourBased bit (0x10000), which OneDay
    /// shares. One hour has no value of its own here (0 falls back to one hour).
    /// </summary>
    public enum AvailableTestFrequency : long
    {
        None = 0,
        OneMinuteOnly = 0x1,
        TwoMinutesOnly = 0x2,
        ThreeMinutesOnly = 0x4,
        FourMinutesOnly = 0x8,
        FiveMinutesOnly = 0x10,
        TenMinutesOnly = 0x20,
        FifteenMinutes = 0x40,
        TwentyMinutesOnly = 0x80,
        ThirtyMinutesOnly = 0x100,
        Minutes60 = 0x200,
        TwoHours = 0x10000 | 0x20000,
        ThreeHours = 0x10000 | 0x40000,
        FourHours = 0x10000 | 0x80000,
        SixHours = 0x10000 | 0x100000,
        EightHours = 0x10000 | 0x200000,
        TwelveHours = 0x10000 | 0x400000,
        OneDay = 0x10000 | 0x800000,

        Minutes1 = OneMinuteOnly,
        Minutes2 = TwoMinutesOnly,
        Minutes3 = ThreeMinutesOnly,
        Minutes4 = FourMinutesOnly,
        Minutes5 = FiveMinutesOnly,
        Minutes10 = TenMinutesOnly,
        Minutes15 = FifteenMinutes,
        Minutes20 = TwentyMinutesOnly,
        Minutes30 = ThirtyMinutesOnly,
        Hours2 = TwoHours,
        Hours3 = ThreeHours,
        Hours4 = FourHours,
        Hours6 = SixHours,
        Hours8 = EightHours,
        Hours12 = TwelveHours,
        Hours24 = OneDay,
    }
}
