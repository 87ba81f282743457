/*
 * Downloads files referenced by the scheduler into a local cache directory, skipping any file
 * whose cached copy already has the expected checksum, and can empty that cache. DownloadFiles
 * hashes the files already cached. For each reference that is missing or differs, it builds a
 * request URL with the file id and checksum and calls AttemptDownloadFile. That method sends the
 * request through the messaging gateway and blocks on a linked cancellation token.
 * DoContentAvailable cancels that token once it has written the received bytes to the cache, while
 * a timeout or an error from the callback makes the wait end in an exception.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.TestEng.Library.Internal.Utility;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Utility;

internal class FileUploadDownloader : IFileUploadDownloader
{
    private readonly IFileSystem _fileSystem;
    /// <summary>
    /// Header sent with each download request, through CreateHttpHeaders.
    /// </summary>
    private const string HttpToCommEngHeaderName = "CommEng-CoreRequest";
    private const string HttpToCommEngHeaderValue = "1";
    /// <summary>
    /// Query parameter names for the checksum and the id in the download URL.
    /// </summary>
    private const string SchedulerFileReferenceChecksum = "cksm";
    private const string SchedulerFileReferenceId = "id";
    private const string SendDataEncoding = "utf-8";
    protected IRequestContentMessageFactory RequestContentMessageFactory { get; }
    protected ICoreServersPolicy2 CoreServersPolicy { get; }
    protected ICoreServersListsPolicy CoreServersListsPolicy { get; }
    protected ICoreServersUrlFormatter CoreServersUrlFormatter { get; }
    protected IDynamicResponseMessagingGateway DynamicResponseMessagingGateway { get; }
    protected IFileUploadDownloaderPolicy DownloaderPolicy { get; }


    public FileUploadDownloader(IRequestContentMessageFactory requestContentMessageFactory,
                                ICoreServersPolicy2 coreServersPolicy,
                                ICoreServersListsPolicy coreServersListsPolicy,
                                ICoreServersUrlFormatter coreServersUrlFormatter,
                                IDynamicResponseMessagingGateway dynamicResponseMessagingGateway,
                                IFileUploadDownloaderPolicy fileUploadDownloaderPolicy,
                                IFileSystem fileSystem)
    {
        RequestContentMessageFactory = requestContentMessageFactory;
        CoreServersPolicy = coreServersPolicy;
        CoreServersListsPolicy = coreServersListsPolicy;
        CoreServersUrlFormatter = coreServersUrlFormatter;
        DynamicResponseMessagingGateway = dynamicResponseMessagingGateway;
        DownloaderPolicy = fileUploadDownloaderPolicy;
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Deletes the files directly in the cache directory, not its subdirectories. A failed delete
    /// goes to HandleFileDeletionError and the loop continues; a missing directory goes to
    /// HandleUploadCacheFileDirectoryNotExist.
    /// </summary>
    public virtual void ClearCachedUploadFiles()
    {
        if (!_fileSystem.Directory.Exists(DownloaderPolicy.DownloadCacheFileDir))
        {
            HandleUploadCacheFileDirectoryNotExist(DownloaderPolicy.DownloadCacheFileDir);
        }
        else
        {
            string[] fileList = _fileSystem.Directory.GetFiles(DownloaderPolicy.DownloadCacheFileDir);
            foreach (var file in fileList)
            {
                try
                {
                    _fileSystem.File.Delete(file);
                }
                catch (Exception)
                {
                    HandleFileDeletionError(file);
                }
            }
        }
    }
    /// <summary>
    /// Only the dictionary's values are used; its integer keys play no part. Files are fetched one
    /// after another, each call blocking until its download ends.
    /// </summary>
    public void DownloadFiles(IReadOnlyDictionary<int, IFileReference> dictionaryFileData,
                              ICancellationToken cancellationToken)
    {
        // Server and endpoint path are read once per call, so every file in one call goes to the
        // same server.
        var baseUri = CoreServersUrlFormatter.MakeEndpointBaseUrl(CoreServersListsPolicy.CurrentScheduleServer,
                                                                  CoreServersPolicy.FileRefEndpointPath);

        var builder = new UriBuilder(baseUri);
        // Hashes every cached file, not only the requested ones; a missing directory gives an
        // empty map, so every reference is downloaded.
        var existingFileChecksums = GetAllExistingFilesAndChecksums(DownloaderPolicy.DownloadCacheFileDir);

        foreach (var fileData in dictionaryFileData.Values)
        {
            // Cached names combine division and file name: division 12 and report.bin give
            // 12_report.bin.
            var actualLocalFileName = AssembleActualLocalFileName(fileData);

            if (existingFileChecksums.TryGetValue(actualLocalFileName, out var calculatedChecksum))
            {
                // Local checksums are lowercase hex, so the case-insensitive compare still matches
                // a server checksum written in upper case.
                if (string.Equals(calculatedChecksum, fileData.Checksum, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
            }

            // The shared builder keeps the base URL, and only its query is replaced for each file,
            // e.g. id=42&cksm= followed by the checksum.
            builder.Query = $"{SchedulerFileReferenceId}={fileData.Id}&{SchedulerFileReferenceChecksum}={fileData.Checksum}";
            AttemptDownloadFile(builder.Uri, actualLocalFileName, cancellationToken);
        }
    }

    /// <summary>
    /// Runs in the gateway's completion callback. Content that arrives after the wait has ended,
    /// through timeout, caller cancellation or an earlier delivery, is dropped. A non-null status
    /// message counts as failure; otherwise the cache directory is created if needed and the bytes
    /// are written.
    /// </summary>
    protected virtual void DoContentAvailable(UniqueMessageId senderId, byte[] content, string statusMessage, IReadOnlyList<KeyValuePair<string, string>> responseHeaders,
                                              CancellationTokenSource cancellationTokenSource, string localFilename)
    {
        // did the content arrive after cancellation occurred?
        if (cancellationTokenSource.IsCancellationRequested)
        {
            return;
        }

        if (statusMessage != null)
        {
            throw new WebException("CommEng: " + statusMessage);
        }

        if (!_fileSystem.Directory.Exists(DownloaderPolicy.DownloadCacheFileDir))
        {
            try
            {
                _fileSystem.Directory.CreateDirectory(DownloaderPolicy.DownloadCacheFileDir);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error creating file upload cache directory: " + ex.Message, ex);
            }
        }

        // Names that resolve outside the cache are rejected before anything is written.
        var localFilePath = GetCacheFilePath(localFilename);

        try
        {
            _fileSystem.File.WriteAllBytes(localFilePath,
                                           content);
        }
        catch (Exception ex)
        {
            throw new IOException("Error writing downloaded file to cache: " + ex.Message, ex);
        }

        // This will end the WaitOne() in AttemptDownloadFile()
        cancellationTokenSource.Cancel();
    }

    /// <summary>
    /// core servers require the comm engine URL plus GET parameters to specify file-id and checksum.  The checksum is used
    /// so that we need not re-download this large file, we can establish integrity between what we have and what the core has.
    /// </summary>
    /// <param name="url"></param>
    protected virtual void AttemptDownloadFile(Uri url, string localFilename, ICancellationToken token)
    {
        using (new Mutex())
        {
            // Linked to the caller's token; its wait handle is the completion signal, set after a
            // successful write, on a callback error, or when the caller's token is cancelled.
            using (var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token.Token))
            {
                var httpHeaders = CreateHttpHeaders();
                var commonHeaders = new KeyValuePair<string, string>[][]
                        {
                            httpHeaders
                        };
                // One URL, one header set and no request body.
                var message = RequestContentMessageFactory.Create(new Uri[] { url }, // request urls
                                                                  commonHeaders,     // common headers
                                                                  (IReadOnlyList<IReadOnlyList<byte>>)null); // request data

                // Set on the callback's thread and read here after the wait, so a callback error
                // surfaces on the calling thread.
                Exception downloadError = null;
                var completionAction = new Action<IContentAvailableMessage>(x =>
                {
                    try
                    {
                        DoContentAvailable(x.SenderId, x.Content, x.StatusMessage, x.Metadata,
                                           cancellationTokenSource, localFilename);
                    }
                    catch (Exception ex)
                    {
                        downloadError = ex;
                        cancellationTokenSource.Cancel();
                        // After being recorded, the exception is also rethrown to the gateway.
                        throw;
                    }
                });
                DynamicResponseMessagingGateway.DeliverMessage(message, completionAction);
                // The policy's DownloadTimeout is converted through Time.Milliseconds and then to
                // int for the wait.
                var timeout = (Time.Milliseconds)DownloaderPolicy.DownloadTimeout;
                // WaitOne returns true whenever the source is cancelled, so cancelling the
                // caller's token ends the wait with no exception and no file unless the callback
                // stored an error.
                if (!cancellationTokenSource.Token.WaitHandle.WaitOne((int)timeout))
                {
                    cancellationTokenSource.Cancel();
                    throw new WebException($"No response from CommEng after {DownloaderPolicy.DownloadTimeout} seconds.");
                }

                if (downloadError != null)
                {
                    // Rethrows the callback's exception with its original stack trace.
                    ExceptionDispatchInfo.Capture(downloadError).Throw();
                }
            }
        }
    }

    /// <summary>
    /// Empty overridable hooks, so by default a failed delete or a missing cache directory passes
    /// without notice.
    /// </summary>
    protected virtual void HandleFileDeletionError(string filepath)
    {
    }

    protected virtual void HandleUploadCacheFileDirectoryNotExist(string filepath)
    {
    }

    #region Class Specific Helpers

    private string AssembleActualLocalFileName(IFileReference fileData)
    {
        var actualLocalFileName = $"{fileData.DivisionId}_{fileData.FileName}";
        return actualLocalFileName;
    }

    /// <summary>
    /// Requires the resolved path to lie inside the cache directory, and an empty setting means the
    /// current directory. The separator is added before the ordinal prefix check, so with cache
    /// /app/cache a path /app/cache2/x does not pass. A name like 7_../../x resolves to /app/x and
    /// throws IOException.
    /// </summary>
    private string GetCacheFilePath(string localFilename)
    {
        var cacheDir = DownloaderPolicy.DownloadCacheFileDir;
        var fullCacheDir = _fileSystem.Path.GetFullPath(string.IsNullOrEmpty(cacheDir) ? "." : cacheDir);
        var fullFilePath = _fileSystem.Path.GetFullPath(Path.Combine(fullCacheDir, localFilename));
        var cacheDirPrefix = Path.EndsInDirectorySeparator(fullCacheDir)
                                 ? fullCacheDir
                                 : fullCacheDir + Path.DirectorySeparatorChar;

        if (!fullFilePath.StartsWith(cacheDirPrefix, StringComparison.Ordinal))
        {
            throw new IOException("Downloaded file name resolves outside the cache directory: " + localFilename);
        }

        return fullFilePath;
    }

    /// <summary>
    /// Lowercase hex MD5 without dashes, 32 characters, compared with the server checksum in
    /// DownloadFiles.
    /// </summary>
    private string CalculateMD5CheckSum(string filepath)
    {
        using (var md5 = MD5.Create())
        {
            using (var stream = _fileSystem.File.OpenRead(filepath))
            {
                var hash = md5.ComputeHash(stream);
                return BitConverter.ToString(hash)
                                   .Replace("-", "")
                                   .ToLowerInvariant();
            }
        }
    }

    private KeyValuePair<string, string>[] CreateHttpHeaders()
    {
        return [KeyValuePair.Create(HttpToCommEngHeaderName, HttpToCommEngHeaderValue)];
    }

    /// <summary>
    /// Maps each file name directly in the folder, without its directory, to its MD5; used only to
    /// decide which downloads to skip.
    /// </summary>
    private Dictionary<string, string> GetAllExistingFilesAndChecksums(string path)
    {
        var existingFileChecksums = new Dictionary<string, string>();

        if(!_fileSystem.Directory.Exists(path))
            return existingFileChecksums;

        var existingFiles = _fileSystem.Directory.GetFiles(path);
        foreach (var existingFile in existingFiles)
        {
            existingFileChecksums.Add(Path.GetFileName(existingFile), CalculateMD5CheckSum(existingFile));
        }

        return existingFileChecksums;
    }
    #endregion Class Specific Helpers
}
