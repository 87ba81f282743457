/*
 * Keeps a local cache of scheduler file references in the directory named by the downloader
 * policy, and can also empty that cache. DownloadFiles hashes every file already cached, skips
 * references whose MD5 matches, and fetches the rest one at a time from the schedule server's
 * file-reference endpoint. Each fetch hands a request to the messaging gateway and blocks on a
 * linked cancellation token. The response callback either writes the file and cancels the token to
 * signal completion, or records its exception. The waiting thread then throws on timeout or
 * rethrows the callback's exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Threading;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Utility;

class FileUploadDownloader : IFileUploadDownloader
{
    #region Private Members

    /// <summary>
    /// Used for cache reads, writes and deletes. Path.Combine and Path.GetFileName below call
    /// System.IO directly instead.
    /// </summary>
    readonly IFileSystem _fileSystem;
    private const string HttpToCommEngHeaderName = "CommEng-CoreRequest";
    private const string HttpToCommEngHeaderValue = "1";
    /// <summary>
    /// Query parameter names sent to the file-reference endpoint.
    /// </summary>
    private const string SchedulerFileReferenceChecksum = "cksm";
    private const string SchedulerFileReferenceId = "id";
    private const string SendDataEncoding = "utf-8";

    #endregion

    #region Protected properties

    protected IRequestContentMessageFactory RequestContentMessageFactory { get; }
    protected ICoreServersPolicy2 CoreServersPolicy { get; }
    protected ICoreServersListsPolicy CoreServersListsPolicy { get; }
    protected ICoreServersUrlFormatter CoreServersUrlFormatter { get; }
    protected IDynamicResponseMessagingGateway DynamicResponseMessagingGateway { get; }
    protected IFileUploadDownloaderPolicy DownloaderPolicy { get; }

    #endregion

    #region Constructors
    
    /// <summary>
    /// The dependencies are stored without null checks.
    /// </summary>
    public FileUploadDownloader(
        IRequestContentMessageFactory requestContentMessageFactory,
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

    #endregion

    #region  IFileUploadDownloader implementation

    /// <summary>
    /// Deletes top-level files only. A missing directory goes to one hook and the method returns; a
    /// failed deletion goes to another hook, and the loop continues with the next file.
    /// </summary>
    public virtual void ClearCachedUploadFiles()
    {
        if (!_fileSystem.Directory.Exists(DownloaderPolicy.DownloadCacheFileDir))
        {
            HandleUploadCacheFileDirectoryNotExist(DownloaderPolicy.DownloadCacheFileDir);
            return;
        }

        string[] files = _fileSystem.Directory.GetFiles(DownloaderPolicy.DownloadCacheFileDir);

        foreach (string file in files)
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

    public void DownloadFiles(IReadOnlyDictionary<int, IFileReference> dictionaryFileData, ICancellationToken cancellationToken)
    {
        // Built once; only its query is replaced for each file.
        UriBuilder urlbuilder =
            new UriBuilder(CoreServersUrlFormatter.MakeEndpointBaseUrl(CoreServersListsPolicy.CurrentScheduleServer, CoreServersPolicy.FileRefEndpointPath));

        // A snapshot of the cache taken before the loop and keyed by bare file name, so files
        // written during this call are not in it.
        Dictionary<string, string> fileNamesAndChecksum = GetAllExistingFilesAndChecksums(DownloaderPolicy.DownloadCacheFileDir);

        foreach (IFileReference data in dictionaryFileData.Values)
        {
            string localFileName = AssembleActualLocalFileName(data);

            // Example: DivisionId 7 and FileName a.txt give 7_a.txt. If that file is cached and
            // its MD5 equals data.Checksum, ignoring case, it is skipped; otherwise it is
            // downloaded and overwritten.
            if (fileNamesAndChecksum.TryGetValue(localFileName, out string checksum))
            {
                if (string.Equals(checksum, data.Checksum, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
            }
            
            // Example query: id=42&cksm= followed by the reference's checksum.
            urlbuilder.Query = $"{SchedulerFileReferenceId}={data.Id}&{SchedulerFileReferenceChecksum}={data.Checksum}";

            // Downloads run in sequence, and the first exception stops the remaining files.
            AttemptDownloadFile(urlbuilder.Uri, localFileName, cancellationToken);
        }
    }

    #endregion

    #region Content Download

    /// <summary>
    /// Runs inside the gateway callback. Exceptions thrown here are caught in AttemptDownloadFile
    /// and rethrown on the waiting thread.
    /// </summary>
    protected virtual void DoContentAvailable(
        UniqueMessageId senderId,
        byte[] content,
        string statusMessage, 
        IReadOnlyList<KeyValuePair<string, string>> responseHeaders,
        CancellationTokenSource cancellationTokenSource,
        string localFilename)
    {
        // Simply return if tests were cancelled.
        if (cancellationTokenSource.IsCancellationRequested)
        {
            // This also drops a response that arrives after a timeout, after outer cancellation,
            // or after an earlier completion.
            return;
        }

        // A non-null status message means the transfer failed; its text is wrapped in a
        // WebException.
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

        // Path.Combine returns localFilename unchanged when it is rooted, so the containment check
        // below must pass before anything is written.
        string targetPath = Path.Combine(DownloaderPolicy.DownloadCacheFileDir, localFilename);

        // Example: a cache dir named cache and the name ../x resolve to a sibling of the cache.
        // The relative path then starts with .., and the write is rejected.
        if (!IsInsideDirectory(DownloaderPolicy.DownloadCacheFileDir, targetPath))
        {
            throw new IOException("Error writing downloaded file to cache: file name '" + localFilename + "' resolves outside the cache directory.");
        }

        try
        {
            _fileSystem.File.WriteAllBytes(targetPath, content);
        }
        catch (Exception ex)
        {
            throw new IOException("Error writing downloaded file to cache: " + ex.Message, ex);
        }
        
        // Cancelling is the success signal: it releases the WaitOne in AttemptDownloadFile.
        cancellationTokenSource.Cancel();
    }

    #endregion

    #region helper methods

    /// <summary>
    /// Blocks until the callback finishes, the outer token is cancelled, or the timeout elapses. If
    /// the outer token is cancelled first, the method returns without an exception and without a
    /// file.
    /// </summary>
    protected virtual void AttemptDownloadFile(Uri url, string localFilename, ICancellationToken token)
    {
        using (Mutex mutex = new Mutex(false))
        {
            using (CancellationTokenSource cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token.Token))
            {
                IRequestContentMessage request = RequestContentMessageFactory.Create(new[] { url }, new[] { CreateHttpHeaders() }, null);

                Exception callbackError = null;

                // The callback can run on another thread. It sets callbackError before calling
                // Cancel, and this thread reads it only after the wait returns.
                DynamicResponseMessagingGateway.DeliverMessage<IContentAvailableMessage>(request, arg_ =>
                {
                    try
                    {
                        DoContentAvailable(arg_.SenderId, arg_.Content, arg_.StatusMessage, arg_.Metadata, cancellationTokenSource, localFilename);
                    }
                    catch (Exception ex)
                    {
                        callbackError = ex;
                        cancellationTokenSource.Cancel();
                    }
                });

                // WaitOne returns true once the linked source is cancelled, whether by success, by
                // failure or by the outer token. It returns false only on timeout.
                if (!cancellationTokenSource.Token.WaitHandle.WaitOne((int)(Milliseconds)DownloaderPolicy.DownloadTimeout))
                {
                    // Cancelling here makes a late callback return early instead of writing the
                    // file.
                    cancellationTokenSource.Cancel();

                    throw new WebException($"No response from CommEng after {DownloaderPolicy.DownloadTimeout} seconds.");
                }

                if (callbackError != null)
                {
                    // Rethrows the callback's exception with its original stack trace.
                    ExceptionDispatchInfo.Capture(callbackError).Throw();
                }
            }
        }
    }

    /// <summary>
    /// Overridable hooks that do nothing by default.
    /// </summary>
    protected virtual void HandleFileDeletionError(string filepath)
    {

    }

    protected virtual void HandleUploadCacheFileDirectoryNotExist(string filepath)
    {
        
    }

    /// <summary>
    /// Resolves both paths and accepts the target only if its path relative to the base lies
    /// strictly inside the base. It rejects the base itself (.), the parent (..), anything under
    /// ../, and a rooted result, which GetRelativePath returns when the paths share no root. An
    /// empty base counts as the current directory.
    /// </summary>
    private bool IsInsideDirectory(string baseDir, string targetPath)
    {
        string baseFull = _fileSystem.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
        string targetFull = _fileSystem.Path.GetFullPath(targetPath);
        string relative = _fileSystem.Path.GetRelativePath(baseFull, targetFull);

        return relative != "."
            && relative != ".."
            && !relative.StartsWith(".." + _fileSystem.Path.DirectorySeparatorChar, StringComparison.Ordinal)
            && !relative.StartsWith(".." + _fileSystem.Path.AltDirectorySeparatorChar, StringComparison.Ordinal)
            && !_fileSystem.Path.IsPathRooted(relative);
    }

    private string AssembleActualLocalFileName(IFileReference fileData)
    {
        // The division id prefix keeps files with the same name from different divisions apart in
        // the one cache directory.
        return $"{fileData.DivisionId}_{fileData.FileName}";
    }

    /// <summary>
    /// Produces lowercase hex with no separators. Example: bytes AB 01 become AB-01 from
    /// BitConverter, then ab01.
    /// </summary>
    private string CalculateMD5CheckSum(string filepath)
    {
        using (MD5 md5 = MD5.Create())
        {
            using (Stream fileStream = _fileSystem.File.OpenRead(filepath))
            {
                byte[] hashBytes = md5.ComputeHash(fileStream);
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
            }
        }
    }

    /// <summary>
    /// Every request carries the single header pair defined by the constants above.
    /// </summary>
    private KeyValuePair<string, string>[] CreateHttpHeaders()
    {
        return new[]
               {
                   KeyValuePair.Create(HttpToCommEngHeaderName, HttpToCommEngHeaderValue)
               };
    }

    /// <summary>
    /// A missing directory yields an empty map, so every reference is downloaded. Subdirectories
    /// are not scanned.
    /// </summary>
    private Dictionary<string, string> GetAllExistingFilesAndChecksums(string path)
    {
        Dictionary<string, string> existingFiles = new Dictionary<string, string>();

        if (!_fileSystem.Directory.Exists(path))
        {
            return existingFiles;
        }

        string[] files = _fileSystem.Directory.GetFiles(path);

        foreach (string file in files)
        {
            // Every cached file is read and hashed in full on each DownloadFiles call.
            existingFiles.Add(Path.GetFileName(file), CalculateMD5CheckSum(file));
        }

        return existingFiles;
    }

    #endregion

}
