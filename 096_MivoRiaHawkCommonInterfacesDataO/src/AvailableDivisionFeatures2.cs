/*
 * Division feature switches held in a 64-bit flag set; the named bits are 4, 5, 8, 9 and 10 (16,
 * 32, 256, 512 and 1024), and bits 0–3 and 6–7 have no name.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableDivisionFeatures2 : long
    {
        None = 0,
        EdgeMonitorEnabled = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0001_0000,
        EnterpriseLightEnabled = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0010_0000,
        BGPStandardEnabled = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0001_0000_0000,
        BGPBasicEnabled = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0010_0000_0000,
        TracingEnabled = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0100_0000_0000,
    }
}
