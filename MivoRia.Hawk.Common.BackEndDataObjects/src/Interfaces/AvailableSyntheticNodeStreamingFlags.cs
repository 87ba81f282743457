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
        ExtractMetaData = 1,
        // which text captures (capture-server text data) the result has
        CaptureResponseContentAvailable = 2,
        CaptureRequestHeadersAvailable = 4,
        CaptureResponseHeadersAvailable = 8
    }
}
