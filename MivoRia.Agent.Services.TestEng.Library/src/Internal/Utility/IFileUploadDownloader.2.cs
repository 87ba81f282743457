/*
 * Contract for downloading file references, keyed by int, under a cancellation token, and for
 * clearing cached upload files.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Utility
{
    internal interface IFileUploadDownloader
    {
        void DownloadFiles(IReadOnlyDictionary<int, IFileReference> dictionaryFileData,
            ICancellationToken cancellationToken);

        void ClearCachedUploadFiles();
    }
}
