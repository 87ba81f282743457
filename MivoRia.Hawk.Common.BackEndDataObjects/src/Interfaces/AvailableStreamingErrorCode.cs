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
        MethodIssueStreamingCheckFailure = 8,
        // player diagnostics that StreamingData reads from the player's "error" text and meta code
        Error_Init = 9,
        Error_NameServer = 10,
        Error_Connection = 11,
        Error_FileNotFound = 12,
        Error_TotalTimeTimeout = 13,
        Error_Loading = 14,
        Error_Other = 15,
        Error_BufferCount = 16,
        Error_PlayTime = 17,
        Error_PageContent = 18,
        Error_StreamingTimeout = 19,
        // set by the node before the player starts: the stream's host does not resolve, the URL does not parse
        HostNotFound = 20,
        InvalidRequestUrl = 21
    }
}
