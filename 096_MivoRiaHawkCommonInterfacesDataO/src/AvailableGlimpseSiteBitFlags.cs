/*
 * Per-site option bits; every member above None is a distinct power of two, so options combine
 * with OR and are tested with AND.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableGlimpseSiteBitFlags
    {
        None =  0,
        DoCaseInsensitivePageUrlStorage =  0x1,
        ExcludeSyntheticTests =    0x2,    
        ExcludeBots = 0x4,
        MaskClientIPAddress = 0x8,
        PauseAlerts = 0x10,
        ExplicitZones = 0x20,
        RelativeZones = 0x40,
        RelativeProducts = 0x80,
        PreventTruncatedUrls = 0x100,
        UseHostInPageGroupMatching = 0x200,
        KeepUrlParameters = 0x400,
        IsADefaultSonarAppDuplicate = 0x800,
        /// <summary>
        /// Highest bit in use is 0x1000, so the next free one is 0x2000.
        /// </summary>
        CaptureAllNELErrors = 0x1000
    }
}
