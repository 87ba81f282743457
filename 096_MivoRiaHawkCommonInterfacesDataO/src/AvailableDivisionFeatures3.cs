/*
 * Division feature flags whose two members, 64 and 2048, equal the members of the same names in
 * AvailableFeatures3.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableDivisionFeatures3 : long
    {
        None = 0,
        UseClickHouseForRumWebQueries =   0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0100_0000,
        UseClickHouseForN2nQueries =      0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_1000_0000_0000,
    }
}
