using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Flags of a synthetic node waterfall record.
    /// </summary>
    [Flags]
    public enum AvailableSyntheticNodeWaterfallFlags : int
    {
        None = 0,
        ObjectEntityBaseFailed = 1,
        Ping = 2,
        TraceRoute = 4,
        DnsTrace = 8,
        StepWithFailure = 16,
        StepWithError = 32,
        Error = 64,
        Secondary = 128,
        ErrorTransaction = 256,
        Failure = 512
    }
}
