using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Error code of a streaming test.
    /// </summary>
    public enum AvailableStreamingErrorCode : byte
    {
        None = 0,
        Success = None,
        StreamingNotStarted = 1,
        StreamingNotSupported = 2,
        StreamingQualityNotMet = 3,
        StreamingFailed = 4,
        PageContentAlert = 5,
        RedirectionFailure = 6,
        MethodIssueStreamingContentCheckFailure = 7,
        MethodIssueStreamingCheckFailure = 8
    }
}
