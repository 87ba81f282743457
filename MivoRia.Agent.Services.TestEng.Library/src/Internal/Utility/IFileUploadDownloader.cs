/*
 * Downloads the files listed in an int-keyed map of file references, taking a cancellation token,
 * and can clear cached upload files.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Utility
{
    internal interface IFileUploadDownloader
    {
        void DownloadFiles(IReadOnlyDictionary<int, IFileReference> dictionaryFileData, ICancellationToken cancellationToken);

        void ClearCachedUploadFiles();
    }
}
