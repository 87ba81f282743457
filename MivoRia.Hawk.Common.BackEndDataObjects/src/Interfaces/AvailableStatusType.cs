using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Status of a configuration object.
    /// </summary>
    public enum AvailableStatusType : byte
    {
        InActive = 0,
        Active = 1,
        Live = 2,
        Suspended = 3,
        Valid = 4,
        Success = 5
    }
}
