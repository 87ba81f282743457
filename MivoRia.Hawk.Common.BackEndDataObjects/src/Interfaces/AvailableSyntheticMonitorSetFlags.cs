using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Flags of a synthetic monitor set.
    /// </summary>
    [Flags]
    public enum AvailableSyntheticMonitorSetFlags : int
    {
        None = 0,
        IsHeavy = 1,
        IsInternal = 2,
        ExecuteInSandbox = 4,
        Internal = IsInternal
    }
}
