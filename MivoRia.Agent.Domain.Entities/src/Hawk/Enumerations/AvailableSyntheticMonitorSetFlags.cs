/*
 * Two bit flags for a monitor set; IsHeavy|IsInternal gives 3.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    [Flags]
    public enum AvailableSyntheticMonitorSetFlags : int
    {
        None = 0,
        IsHeavy = 1,
        IsInternal = 2
    }
}
