using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Flags of a streaming test result.
    /// </summary>
    [Flags]
    public enum AvailableSyntheticNodeStreamingFlags : int
    {
        None = 0,
        ExtractMetaData = 1
    }
}
