/*
 * File download settings: a Seconds timeout for download operations and the directory path used to
 * cache downloaded files.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface IFileUploadDownloaderPolicy
    {
        [PolicyDescription("This policy setting determines the timeout duration in seconds for file download operations.")]
        Seconds DownloadTimeout { get; }

        [PolicyDescription("This policy setting determines the directory path for caching downloaded files.")]
        string DownloadCacheFileDir { get; }
    }
}
