/*
 * Runs the SFTP steps of an FTP monitor test (connect, upload, size lookup, download and delete)
 * through a wrapped SSH.NET client created once in the constructor. Each base-class hook forwards
 * to a private method that times the call with the timing provider and writes that timing into the
 * step's result object. On failure, each method logs the exception at debug level with the test
 * id, still records a timing up to the moment of failure, and rethrows, so the caller gets both
 * the exception and a filled result. Dispose releases the wrapped client once.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Tools;
using Renci.SshNet.Common;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal
{
    internal class SftpClient : FtpClientBase
    {
        private readonly ILog _logger;
        private readonly ITimingProvider _timingProvider;
        private readonly FtpMonitorTestSessionPolicy _sessionPolicy;
        private ISftpRenciClient _sftpClient;

        /// <summary>
        /// The download limit passed to the base comes from the policy's MaxDownloadSize, and
        /// Download reads it back as MaxDownloadSize.
        /// </summary>
        public SftpClient(
            ILog logger,
            ITimingProvider timingProvider,
            FtpMonitorTestSessionPolicy sessionPolicy,
            IPEndPoint endPoint,
            IBufferGeneratorFactory bufferGeneratorFactory,
            IFtpClientFactory ftpClientFactory)
            : base(sessionPolicy.MaxDownloadSize, bufferGeneratorFactory)
        {
            _logger = logger;
            _timingProvider = timingProvider;
            _sessionPolicy = sessionPolicy;
            // The wrapped client is built here but not connected; connecting happens only in
            // ConnectFtp.
            _sftpClient = ftpClientFactory.CreateSecureFtpClient(sessionPolicy, endPoint);
        }

        protected override void ConnectFtp(FtpConnectResult ftpConnectResult, CancellationToken cancellationToken)
        {
            this.Connect(_sftpClient, ftpConnectResult, cancellationToken);
        }

        protected override void DeleteFtp(string remotePath, FtpDeleteResult ftpDeleteResult, CancellationToken cancellationToken)
        {
            this.Delete(_sftpClient, remotePath, ftpDeleteResult, cancellationToken);
        }

        protected override void DownloadFtp(string remotePath, FtpMonitorTestSessionPolicy policy, FtpDownloadResult ftpDownloadResult, CancellationToken cancellationToken)
        {
            this.Download(_sftpClient, remotePath, policy, ftpDownloadResult, cancellationToken);
        }

        protected override void GetFileSizeFtp(string remotePath, FtpFileSizeResult ftpFileSizeResult, CancellationToken cancellationToken)
        {
            this.GetFileSize(_sftpClient, remotePath, ftpFileSizeResult, cancellationToken);
        }

        protected override void UploadFtp(Stream randomStream, string remotePath, FtpUploadResult ftpUploadResult, CancellationToken cancellationToken)
        {
            this.Upload(_sftpClient, randomStream, remotePath, ftpUploadResult, cancellationToken);
        }

        /// <summary>
        /// Connect with SftpClient based on given policy
        /// </summary>
        private void Connect(ISftpRenciClient client, FtpConnectResult ftpConnectResult, CancellationToken cancellationToken)
        {
            // The start time and the frame begin as Invalid, so a failure before timing starts
            // records a frame that begins at Timestamp.Invalid.
            var startTime = Timestamp.Invalid;
            var time = TimeFrame.Invalid;

            try
            {
                ValidationHelper.VerifyArgument(client, nameof(client));
                cancellationToken.ThrowIfCancellationRequested();

                // Only the Connect call itself is timed; the argument and cancellation checks are
                // not.
                startTime = _timingProvider.GetTimestamp();
                client.Connect(cancellationToken);

                time = new TimeFrame(startTime, _timingProvider.GetTimestamp());

            }
            catch (Exception ex)
            {
                _logger.Debug($"[{_sessionPolicy.TestId}] {nameof(SftpClient)}.{nameof(Connect)} {ex}");
                time = new TimeFrame(startTime, _timingProvider.GetTimestamp());
                // Connect reports only its timing, and the other two result values are null on
                // both success and failure.
                ftpConnectResult.With(null, time, null);
                throw;
            }

            ftpConnectResult.With(null, time, null);
        }
        /// <summary>
        /// Follows the same pattern as Connect: only the DeleteFile call is timed, and the frame is
        /// stored on both success and failure.
        /// </summary>
        private void Delete(ISftpRenciClient client, string remotePath, FtpDeleteResult ftpDeleteResult, CancellationToken cancellationToken)
        {
            var startTime = Timestamp.Invalid;
            TimeFrame time = TimeFrame.Invalid;

            try
            {
                ValidationHelper.VerifyArgument(client, nameof(client));
                cancellationToken.ThrowIfCancellationRequested();

                startTime = _timingProvider.GetTimestamp();
                client.DeleteFile(remotePath, cancellationToken);
                time = new TimeFrame(startTime, _timingProvider.GetTimestamp());
            }
            catch (Exception ex)
            {
                _logger.Debug($"[{_sessionPolicy.TestId}] {nameof(SftpClient)}.{nameof(Delete)} {ex}");
                time = new TimeFrame(startTime, _timingProvider.GetTimestamp());
                ftpDeleteResult.With(time);
                throw;
            }

            ftpDeleteResult.With(time);
        }
        /// <summary>
        /// Checks the remote size against the limit before transferring, then downloads the file
        /// into memory and reports the number of bytes read together with the transfer time.
        /// </summary>
        private void Download(ISftpRenciClient client, string remotePath, FtpMonitorTestSessionPolicy policy, FtpDownloadResult ftpDownloadResult, CancellationToken cancellationToken)
        {
            var startTime = Timestamp.Invalid;
            TimeFrame time = TimeFrame.Invalid;

            try
            {
                ValidationHelper.VerifyArgument(client, nameof(client));
                cancellationToken.ThrowIfCancellationRequested();
                ValidationHelper.VerifyArgument(client, nameof(client));
                cancellationToken.ThrowIfCancellationRequested();

                startTime = _timingProvider.GetTimestamp();
                var fileSize = (long?)0;
                // If GetAttributes returns null, the limit check is skipped, because the lifted
                // comparison with null is false.
                var attributes = client.GetAttributes(remotePath, cancellationToken);

                //Verify file is greater than read policy
                if (!policy.IgnoreFileSizeLimits && attributes?.Size > MaxDownloadSize)
                {
                    // For example, a 10 MB file with a 5 MB limit throws here unless
                    // IgnoreFileSizeLimits is set. The throw lands in the catch below, which logs
                    // it and records a frame from the first start time before rethrowing.
                    throw new FileTooLargeToDownloadException($"File size {attributes.Size} exceeds configured limit of {MaxDownloadSize} bytes");
                }

                // The start time is taken again so that the size lookup is not counted in the
                // download timing.
                startTime = _timingProvider.GetTimestamp();
                // The file is read fully into memory and only its length is kept; the stream is
                // disposed right after.
                using (Stream output = new MemoryStream())
                {
                    client.DownloadFile(remotePath, output, cancellationToken: cancellationToken);

                    fileSize = output.Length;
                }


                time = new TimeFrame(startTime, _timingProvider.GetTimestamp());

                // On success both the size and the timing are set; the catch sets only the timing.
                ftpDownloadResult.With(fileSize,
                    downloadTiming: time
                );
            }
            catch (Exception ex)
            {
                _logger.Debug($"[{_sessionPolicy.TestId}] {nameof(SftpClient)}.{nameof(Download)} {ex}");
                // Depending on where the failure happened, the frame starts at the first timestamp
                // (size lookup or limit check) or at the second one (the transfer).
                time = new TimeFrame(startTime, _timingProvider.GetTimestamp());
                ftpDownloadResult.With(downloadTiming: time);
                throw;
            }
        }
        /// <summary>
        /// Times a single attributes lookup and reports its Size; a null attributes result reports
        /// a null size.
        /// </summary>
        private void GetFileSize(ISftpRenciClient client, string remotePath, FtpFileSizeResult ftpFileSizeResult, CancellationToken cancellationToken)
        {
            var startTime = Timestamp.Invalid;
            TimeFrame time = TimeFrame.Invalid;

            try
            {
                ValidationHelper.VerifyArgument(client, nameof(client));
                cancellationToken.ThrowIfCancellationRequested();

                startTime = _timingProvider.GetTimestamp();
                var attributes = client.GetAttributes(remotePath, cancellationToken);
                time = new TimeFrame(startTime, _timingProvider.GetTimestamp());
                ftpFileSizeResult.With(attributes?.Size, fileSizeTiming: time);
            }
            catch (Exception ex)
            {
                _logger.Debug($"[{_sessionPolicy.TestId}] {nameof(SftpClient)}.{nameof(GetFileSize)} {ex}");
                time = new TimeFrame(startTime, _timingProvider.GetTimestamp());
                ftpFileSizeResult.With(fileSizeTiming: time);
                throw;
            }
        }

        /// <summary>
        /// The stream is uploaded with overwrite requested, and its Length is reported as the
        /// uploaded size, so the stream must support Length.
        /// </summary>
        private void Upload(ISftpRenciClient client, Stream randomStream, string remotePath, FtpUploadResult ftpUploadResult, CancellationToken cancellationToken)
        {
            var startTime = Timestamp.Invalid;
            TimeFrame time = TimeFrame.Invalid;
            try
            {
                ValidationHelper.VerifyArgument(client, nameof(client));
                cancellationToken.ThrowIfCancellationRequested();

                startTime = _timingProvider.GetTimestamp();
                client.UploadFile(randomStream, remotePath, canOverride: true, cancellationToken);
                time = new TimeFrame(startTime, _timingProvider.GetTimestamp());
                ftpUploadResult.With(randomStream.Length, uploadTiming: time);
            }
            catch (Exception ex)
            {
                _logger.Debug($"[{_sessionPolicy.TestId}] {nameof(SftpClient)}.{nameof(Upload)} {ex}");
                time = new TimeFrame(startTime, _timingProvider.GetTimestamp());
                ftpUploadResult.With(uploadTiming: time);
                throw;
            }
        }

        /// <summary>
        /// The field is set to null after disposing, so a second Dispose call does nothing.
        /// </summary>
        public override void Dispose()
        {
            _sftpClient?.Dispose();
            _sftpClient = null;
        }
    }
}
