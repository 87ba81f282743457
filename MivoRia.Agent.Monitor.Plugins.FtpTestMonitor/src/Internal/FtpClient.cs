/*
 * FtpClientBase wraps each FTP operation (connect, delete, download, file size, upload) in a
 * cancellation check. It rethrows any failure as an exception for that operation, carrying the
 * result object. FtpClient implements those hooks over FluentFTP's IFtpClient: it blocks on each
 * async call, times it with the timing provider, writes the outcome into the result through With
 * and, in finally, hands the result both log buffers. OnLogEvent, attached to the FluentFTP client
 * in the constructor, fills those buffers; the code here never clears them, so they hold
 * everything logged during the client's lifetime. BufferGenerator builds the random upload payload
 * from the policy's size limits.
 */
using System;
using System.Text;
using System.Threading;
using FluentFTP;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Tools;
using System.IO;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal
{
    internal abstract class FtpClientBase : IFtpClientType
    {
        protected abstract void ConnectFtp(FtpConnectResult ftpConnectResult, CancellationToken cancellationToken);

        protected abstract void DeleteFtp(string remotePath, FtpDeleteResult ftpDeleteResult, CancellationToken cancellationToken);

        protected abstract void DownloadFtp(
            string remotePath, 
            FtpMonitorTestSessionPolicy policy, 
            FtpDownloadResult ftpDownloadResult, 
            CancellationToken cancellationToken);

        protected abstract void GetFileSizeFtp(string remotePath, FtpFileSizeResult ftpFileSizeResult, CancellationToken cancellationToken);
        
        protected abstract void UploadFtp(
            Stream randomStream, 
            string remotePath, 
            FtpUploadResult ftpUploadResult, 
            CancellationToken cancellationToken);

        public abstract void Dispose();

        /// <summary>
        /// MaxDownloadSize comes from the session policy (see FtpClient's constructor) and is the
        /// byte limit Download enforces.
        /// </summary>
        public FtpClientBase(long maxDownloadSize, IBufferGeneratorFactory bufferGeneratorFactory)
        {
            MaxDownloadSize = maxDownloadSize;
            _bufferGeneratorFactory = bufferGeneratorFactory;
        }

        /// <summary>
        /// Every exception, including OperationCanceledException from the check below, is wrapped
        /// in FtpConnectException together with the result, so callers catch one type per
        /// operation.
        /// </summary>
        public void Connect(FtpConnectResult ftpConnectResult, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                ConnectFtp(ftpConnectResult, cancellationToken);
            }
            catch (Exception x)
            {
                throw new FtpConnectException(x, ftpConnectResult);
            }
        }

        /// <summary>
        /// The session policy is accepted for a uniform signature but is not passed to DeleteFtp.
        /// </summary>
        public void Delete(
            FtpMonitorTestSessionPolicy sessionPolicy,
            string remotePath,
            FtpDeleteResult ftpDeleteResult,
            CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                DeleteFtp(remotePath, ftpDeleteResult, cancellationToken);
            }
            catch (Exception x)
            {
                throw new FtpDeleteException(x, ftpDeleteResult);
            }
        }

        public void Download(FtpMonitorTestSessionPolicy sessionPolicy, string remotePath, FtpDownloadResult ftpDownloadResult, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                DownloadFtp(remotePath, sessionPolicy, ftpDownloadResult, cancellationToken);
            }
            catch (Exception x)
            {
                throw new FtpDownloadException(x, ftpDownloadResult);
            }
        }

        public void GetFileSize(
            FtpMonitorTestSessionPolicy sessionPolicy,
            string remotePath, 
            FtpFileSizeResult ftpFileSizeResult,
            CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                GetFileSizeFtp(remotePath, ftpFileSizeResult, cancellationToken);
            }
            catch (Exception x)
            {
                throw new FtpFileSizeException(x, ftpFileSizeResult);
            }
        }

        /// <summary>
        /// A new payload is generated from the policy on every call, before the hook runs. A
        /// failure while building it is also wrapped as FtpUploadException.
        /// </summary>
        public void Upload(FtpMonitorTestSessionPolicy sessionPolicy, string remotePath, FtpUploadResult ftpUploadResult, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                var bufferGenerator = _bufferGeneratorFactory.Create();

                Stream randomStream = bufferGenerator.GetBuffer(sessionPolicy);

                UploadFtp(randomStream, remotePath, ftpUploadResult, cancellationToken);
            }
            catch (Exception x)
            {
                throw new FtpUploadException(x, ftpUploadResult);
            }
        }

        /// <summary>
        /// Compared with the size the server reports before a download starts; Download skips the
        /// comparison when the policy sets IgnoreFileSizeLimits.
        /// </summary>
        public long MaxDownloadSize;

        private IBufferGeneratorFactory _bufferGeneratorFactory;        
    }

    internal class FtpClient : FtpClientBase
    {
        /// <summary>
        /// The four prefixes are used by OnLogEvent: library log text starting with Command: or
        /// Response: is shown with C: or S: instead.
        /// </summary>
        private const string Client = "C:";
        private const string Command = "Command:";
        private const string Response = "Response:";
        private const string Server = "S:";

        protected IFtpClient _ftpClient;
        protected IFtpProxyProvider _ftpProxyProvider;

        protected readonly ILog _logger;
        protected readonly ITimingProvider _timingProvider;
        protected readonly FtpMonitorTestSessionPolicy _sessionPolicy;

        /// <summary>
        /// Protocol commands and replies only, filled by OnLogEvent from Info-level messages.
        /// </summary>
        protected StringBuilder _ftpTransactionData = new StringBuilder();
        /// <summary>
        /// Every library log message, each prefixed with its trace level.
        /// </summary>
        protected StringBuilder _verboseLogData = new StringBuilder();

        /// <summary>
        /// With no ftpClientFactory, _ftpClient stays null, and each operation then fails in
        /// VerifyArgument and surfaces as that operation's wrapping exception.
        /// </summary>
        public FtpClient(
            Uri url,
            ILog logger,
            ITimingProvider timingProvider,
            FtpMonitorTestSessionPolicy sessionPolicy,
            IBufferGeneratorFactory bufferGeneratorFactory,
            IFtpProxyProvider proxyProvider,
            IFtpClientFactory ftpClientFactory = null)
            :base(sessionPolicy.MaxDownloadSize, bufferGeneratorFactory)
        {
            _logger = logger;
            _timingProvider = timingProvider;
            _ftpProxyProvider = proxyProvider;
            _sessionPolicy = sessionPolicy;

            // The factory must return a FluentFTP.FtpClient, since the cast below throws for any
            // other IFtpClient implementation.
            _ftpClient = ftpClientFactory?.CreateFtpClient(url, sessionPolicy, _ftpProxyProvider);
            if (_ftpClient != null)
            {
                ((FluentFTP.FtpClient)_ftpClient).OnLogEvent = OnLogEvent;
            }
        }

        protected override void ConnectFtp(FtpConnectResult ftpConnectResult, CancellationToken cancellationToken)
        {
            Connect(_ftpClient, ftpConnectResult, cancellationToken);
        }
        protected override void DeleteFtp(string remotePath, FtpDeleteResult ftpDeleteResult, CancellationToken cancellationToken)
        {
            Delete(_ftpClient, remotePath, ftpDeleteResult, cancellationToken);
        }
        protected override void DownloadFtp(string remotePath, FtpMonitorTestSessionPolicy policy, FtpDownloadResult ftpDownloadResult, CancellationToken cancellationToken)
        {
            Download(_ftpClient, remotePath, policy, ftpDownloadResult, cancellationToken);
        }
        protected override void GetFileSizeFtp(string remotePath, FtpFileSizeResult ftpFileSizeResult, CancellationToken cancellationToken)
        {
            GetFileSize(_ftpClient, remotePath, ftpFileSizeResult, cancellationToken);
        }
        protected override void UploadFtp(Stream randomStream, string remotePath, FtpUploadResult ftpUploadResult, CancellationToken cancellationToken)
        {
            Upload(_ftpClient,  randomStream, remotePath, ftpUploadResult, cancellationToken);
        }
        
        
        /// <summary>
        /// If the failure comes before actionStart is set, the failure time frame starts at
        /// Timestamp.Invalid. On success, Log in finally runs before the time frame is recorded by
        /// the With after the block; on failure, With runs first.
        /// </summary>
        protected virtual void Connect(IFtpClient client, FtpConnectResult ftpConnectResult, CancellationToken cancellationToken)
        {
            Timestamp actionStart = Timestamp.Invalid;
            TimeFrame actionTimeFrame = TimeFrame.Invalid;

            try
            {
                ValidationHelper.VerifyArgument(client, nameof(client));
                cancellationToken.ThrowIfCancellationRequested();
                
                actionStart = _timingProvider.GetTimestamp();

                // Blocks the caller. A cancelled token ends the wait with
                // OperationCanceledException, and a faulted task surfaces as AggregateException;
                // both are logged, recorded and rethrown.
                client.ConnectAsync(cancellationToken).Wait(cancellationToken);
                
                actionTimeFrame = new TimeFrame(actionStart, _timingProvider.GetTimestamp());
            }
            catch (Exception x)
            {
                _logger.Debug($"[{_sessionPolicy.TestId}] {nameof(FtpClient)}.{nameof(Connect)} {x}");

                actionTimeFrame = new TimeFrame(actionStart, _timingProvider.GetTimestamp());
                ftpConnectResult.With(null, actionTimeFrame);
                
                throw;
            }
            finally
            {
                ftpConnectResult.Log(_ftpTransactionData, _verboseLogData);
            }
            
            ftpConnectResult.With(null, actionTimeFrame);
        }

        /// <summary>
        /// Follows the same timing and logging pattern as Connect. Unlike the other results,
        /// FtpDeleteResult.With takes the time frame first.
        /// </summary>
        private void Delete(IFtpClient client, string remotePath, FtpDeleteResult ftpDeleteResult, CancellationToken cancellationToken)
        {
            Timestamp actionStart = Timestamp.Invalid;
            TimeFrame actionTimeFrame = TimeFrame.Invalid;

            try
            {
                ValidationHelper.VerifyArgument(client, nameof(client));
                cancellationToken.ThrowIfCancellationRequested();

                actionStart = _timingProvider.GetTimestamp();

                client.DeleteFileAsync(remotePath, cancellationToken).Wait(cancellationToken);
                
                actionTimeFrame = new TimeFrame(actionStart, _timingProvider.GetTimestamp());
            }
            catch (Exception x)
            {
                _logger.Debug($"[{_sessionPolicy.TestId}] {nameof(FtpClient)}.{nameof(Delete)} {x}");
                actionTimeFrame = new TimeFrame(actionStart, _timingProvider.GetTimestamp());
                ftpDeleteResult.With(actionTimeFrame, null);
                throw;
            }
            finally
            {
                ftpDeleteResult.Log(_ftpTransactionData, _verboseLogData);
            }
            
            ftpDeleteResult.With(actionTimeFrame, null);
        }

        /// <summary>
        /// Works in two steps, a size query and then the transfer. The whole file is read into a
        /// byte array, so the size limit is checked before any data moves.
        /// </summary>
        private void Download(IFtpClient client, string remotePath, FtpMonitorTestSessionPolicy policy, FtpDownloadResult ftpDownloadResult, CancellationToken cancellationToken)
        {
            Timestamp actionStart = Timestamp.Invalid;
            TimeFrame actionTimeFrame = TimeFrame.Invalid;
            byte[] downloadedBytes = null;

            try
            {
                ValidationHelper.VerifyArgument(client, nameof(client));
                cancellationToken.ThrowIfCancellationRequested();

                actionStart = _timingProvider.GetTimestamp();
                var fileSizeTask = client.GetFileSizeAsync(remotePath, cancellationToken);
                fileSizeTask.Wait(cancellationToken);

                // Example: the server reports 10,000,000 bytes, MaxDownloadSize is 5,000,000 and
                // IgnoreFileSizeLimits is false, so the download is refused before the transfer. A
                // negative reported size is never greater than the limit, so it passes this check.
                if (!policy.IgnoreFileSizeLimits && fileSizeTask.Result > MaxDownloadSize)
                {
                    throw new FileTooLargeToDownloadException(
                        $"File size {fileSizeTask.Result} exceeds configured limit of {MaxDownloadSize} bytes");
                }

                // The start is taken again so the recorded time frame covers only the transfer,
                // not the size query.
                actionStart = _timingProvider.GetTimestamp();

                // Restart position 0 and no progress reporter, so the whole file is fetched from
                // its first byte.
                var downloadTask = client.DownloadAsync(remotePath, 0L, null, cancellationToken);
                downloadTask.Wait(cancellationToken);
                downloadedBytes = downloadTask.Result;

                actionTimeFrame = new TimeFrame(actionStart, _timingProvider.GetTimestamp());
            }
            catch (Exception x)
            {
                _logger.Debug($"[{_sessionPolicy.TestId}] {nameof(FtpClient)}.{nameof(Download)} {x}");

                // A new frame is built only when none was recorded yet; a failure at any point
                // before the transfer finished gets a frame from actionStart to now.
                actionTimeFrame = actionTimeFrame.IsInvalid 
                    ? new TimeFrame(actionStart, _timingProvider.GetTimestamp()) 
                    : actionTimeFrame;
                ftpDownloadResult.With(null, null, actionTimeFrame);
                throw;
            }
            finally
            {
                ftpDownloadResult.Log(_ftpTransactionData, _verboseLogData);
            }
            
            // Records the number of bytes received; the byte count is null when no array came
            // back.
            ftpDownloadResult = ftpDownloadResult.With(downloadedBytes?.Length, null, actionTimeFrame);
        }

        /// <summary>
        /// The time frame covers only the size query. When the query succeeds, the result gets the
        /// size and no Log call follows the final With, unlike Connect and Delete.
        /// </summary>
        private void GetFileSize(IFtpClient client, string remotePath, FtpFileSizeResult ftpFileSizeResult, CancellationToken cancellationToken)
        {
            Timestamp actionStart = Timestamp.Invalid;
            TimeFrame actionTimeFrame = TimeFrame.Invalid;

            try
            {
                ValidationHelper.VerifyArgument(client, nameof(client));
                cancellationToken.ThrowIfCancellationRequested();

                actionStart = _timingProvider.GetTimestamp();

                var fileSizeTask = client.GetFileSizeAsync(remotePath, cancellationToken);
                fileSizeTask.Wait(cancellationToken);

                actionTimeFrame = new TimeFrame(actionStart, _timingProvider.GetTimestamp());
                
                // A negative size is treated as a missing file and turned into a 550 command
                // error. The catch below then overwrites the recorded size with null and rethrows.
                if (fileSizeTask.Result < 0)
                {
                    throw new FtpCommandException("550", "The system cannot find the file specified.");
                }

                ftpFileSizeResult.With(fileSizeTask.Result, null, actionTimeFrame);
            }
            catch (Exception x)
            {
                _logger.Debug($"[{_sessionPolicy.TestId}] {nameof(FtpClient)}.{nameof(GetFileSize)} {x}");
                actionTimeFrame = new TimeFrame(actionStart, _timingProvider.GetTimestamp());
                ftpFileSizeResult.With(null, null, actionTimeFrame);
                throw;
            }
            finally
            {
                ftpFileSizeResult.Log(_ftpTransactionData, _verboseLogData);
            }
        }

        /// <summary>
        /// Overwrites any existing remote file and does not create missing remote directories (the
        /// false argument). A non-success FtpStatus is not an exception: it records the payload
        /// length with an error key, and the caller sees no throw.
        /// </summary>
        private void Upload(IFtpClient client, Stream randomStream, string remotePath, FtpUploadResult ftpUploadResult, CancellationToken cancellationToken)
        {
            Timestamp actionStart = Timestamp.Invalid;
            TimeFrame actionTimeFrame = TimeFrame.Invalid;

            try
            {
                ValidationHelper.VerifyArgument(client, nameof(client));
                cancellationToken.ThrowIfCancellationRequested();

                actionStart = _timingProvider.GetTimestamp();

                var uploadTask = client.UploadAsync(
                    randomStream,
                    remotePath,
                    FtpRemoteExists.Overwrite,
                    false,
                    null,
                    cancellationToken);

                uploadTask.Wait(cancellationToken);

                actionTimeFrame = new TimeFrame(actionStart, _timingProvider.GetTimestamp());

                if (uploadTask.Result == FtpStatus.Success)
                {
                    ftpUploadResult.With(randomStream.Length, null, actionTimeFrame);
                }
                else
                {
                    ftpUploadResult.With(randomStream.Length, "cp-ftp.results.error.upload-failure", actionTimeFrame);
                }
            }
            catch (Exception x)
            {
                _logger.Debug($"[{_sessionPolicy.TestId}] {nameof(FtpClient)}.{nameof(Upload)} {x}");
                actionTimeFrame = new TimeFrame(actionStart, _timingProvider.GetTimestamp());
                ftpUploadResult.With(null, null, actionTimeFrame);
                throw;
            }
            finally
            {
                ftpUploadResult.Log(_ftpTransactionData, _verboseLogData);
            }
        }        

        /// <summary>
        /// Example: the Info message "Command:  PWD" is stored as "C:  PWD" in both buffers. The
        /// prefix test uses the original message and ignores case, while Replace is case-sensitive.
        /// Non-Info messages reach only the verbose buffer, with the level right-aligned in ten
        /// characters.
        /// </summary>
        protected void OnLogEvent(FtpTraceLevel traceLevel, string message)
        {
            // This is just a workaround, to let users see client and server sent commands which
            // shows who is the command's sender
            var messageTemp = message.Replace(Command, Client).Replace(Response, Server);
            _verboseLogData.AppendLine($"{traceLevel,10}: {messageTemp}");

            if (traceLevel == FtpTraceLevel.Info)
            {
                if (message.StartsWith(Command, StringComparison.InvariantCultureIgnoreCase) 
                    || message.StartsWith(Response, StringComparison.InvariantCultureIgnoreCase))
                {
                    _ftpTransactionData.AppendLine(messageTemp);
                }
            }
        }

        /// <summary>
        /// Disconnects only a connected client, then disposes it and clears the field, so a second
        /// call finds null and does nothing. The disconnect blocks without a cancellation token.
        /// </summary>
        public override void Dispose()
        {
            if (_ftpClient is {IsConnected: true})
            {
                _ftpClient.DisconnectAsync().Wait();
            }

            _ftpClient?.Dispose();
            _ftpClient = null;
        }
    }

    /// <summary>
    /// The requested size is capped by one of two limits, chosen by IgnoreFileSizeLimits. A size of
    /// zero or less falls back to MinUploadSizeLimit. Example: UploadSize 5000 with a limit of 4096
    /// gives 4096 random bytes.
    /// </summary>
    internal class BufferGenerator : IBufferGenerator<FtpMonitorTestSessionPolicy, Stream>
    {
        public Stream GetBuffer(FtpMonitorTestSessionPolicy policy)
        {
            var uploadSize = 0;
            byte[] randomBytes;

            int uploadSizeLimit = policy.IgnoreFileSizeLimits
                ? policy.MaxUploadSizeLimitWithIgnoreFileSize
                : policy.MaxUploadSizeLimit;

            uploadSize = policy.UploadSize > uploadSizeLimit
                ? uploadSizeLimit
                : policy.UploadSize;
            
            if (uploadSize > 0)
            {
                randomBytes = new byte[uploadSize];
            }
            else
            {
                randomBytes = new byte[policy.MinUploadSizeLimit];
            }

            // The bytes come from the cryptographic random generator, and the MemoryStream wraps
            // the array at position 0, so the upload reads the payload from its start.
            var randomBytesGenerator = new System.Security.Cryptography.RNGCryptoServiceProvider();
            randomBytesGenerator.GetBytes(randomBytes);
            return new MemoryStream(randomBytes);
        }
    }
}
