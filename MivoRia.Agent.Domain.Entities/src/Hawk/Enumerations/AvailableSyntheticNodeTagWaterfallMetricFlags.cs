/*
 * Bit flags that describe one waterfall entry, such as protocol version, content encoding, caching
 * and capture state; each member is a single distinct bit, so any set of them combines without
 * overlap.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Bits are not assigned in declaration order; for example, IsHttpVersion2 | IsGzipped is
    /// 0x2002.
    /// </summary>
    [Flags]
    public enum AvailableSyntheticNodeTagWaterfallMetricFlags : int
    {
        None = 0x00000000,

        IsHttpVersion1Point1 = 0x00000001,
        IsHttpVersion2 = 0x00002000,
        IsGzipped = 0x00000002,
        IsBrotli = 0x00010000,
        IsChunked = 0x00000100,
        IsKeepAlive = 0x00000004,
        IsDeflated = 0x00000008,
        HasResponseContentStopped = 0x00004000,

        IsHttpVersion3 = 0x00008000,

        IsCached = 0x00000010,

        HasRequestHeaders = 0x00000200,
        HasCapturedHeaders = 0x00000020,
        HasCapturedResponseContent = 0x00000040,

        IsResponseCodeFailureOK = 0x00000400,

        FromPrecedingStep = 0x00000080,
        IsCriticalPath = 0x00000800,
        
        HasRedirectNeedsConfirmation = 0x00001000,
    }
}
