/*
 * Monitor-set traits as bits; IsHeavy | IsInternal is 3.
 */
using System;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    [Flags]
    public enum AvailableSyntheticMonitorSetFlags
    {
        None = 0,
        IsHeavy = 1,
        IsInternal = 2
    }
}
