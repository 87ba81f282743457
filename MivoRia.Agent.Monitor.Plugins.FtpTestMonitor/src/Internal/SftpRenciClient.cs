/*
 * Wraps the SSH.NET SFTP client so that each blocking call runs on a thread-pool task and the
 * caller waits at most the policy's timeout for that operation. A completed wait returns true, or
 * returns the attributes in the case of GetAttributes. A wait that runs out throws
 * SshOperationTimeoutException. Dispose disconnects a connected client before disposing it.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Tools;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal
{
    internal class SftpRenciClient : ISftpRenciClient
    {
        private readonly FtpMonitorTestSessionPolicy _sessionPolicy;
        private readonly Renci.SshNet.SftpClient _renciSftpClient;
        public SftpRenciClient(Renci.SshNet.SftpClient renciSftpClient, FtpMonitorTestSessionPolicy sessionPolicy)
        {

            _sessionPolicy = sessionPolicy;
            _renciSftpClient = renciSftpClient;
        }

        public bool Connect(CancellationToken cancellationToken)
        {
            // Task.Wait with a token throws OperationCanceledException on cancellation, and a
            // failure inside the SSH.NET call surfaces as an AggregateException that wraps it.
            // Neither the timeout nor cancellation stops the background call itself.
            var task = Task.Run(() => _renciSftpClient.Connect(), cancellationToken);
            // The policy timeout is cast to int and used as milliseconds.
            var isCompleted = task.Wait((int)_sessionPolicy.MaxConnectionTimeout, cancellationToken);
            // Once the wait finishes, IsCompleted is always true, so this method either returns
            // true or throws.
            return isCompleted ? task.IsCompleted : throw new SshOperationTimeoutException("Timeout occurred during connect");
        }

        public bool DeleteFile(string path, CancellationToken cancellationToken)
        {
            var task = Task.Run(() => _renciSftpClient.DeleteFile(path), cancellationToken);
            var isCompleted = task.Wait((int)_sessionPolicy.MaxDeleteTimeout, cancellationToken);
            return isCompleted ? task.IsCompleted : throw new SshOperationTimeoutException("Timeout occurred during delete operation");

        }

        /// <summary>
        /// Disconnect takes no token, so only MaxSendAndRecieveTimeout bounds it.
        /// </summary>
        public bool Disconnect()
        {
            var task = Task.Run(() => _renciSftpClient.Disconnect());
            var isCompleted = task.Wait((int)_sessionPolicy.MaxSendAndRecieveTimeout);
            return isCompleted ? task.IsCompleted : throw new SshOperationTimeoutException("Timeout occurred during disconnect");
        }

        /// <summary>
        /// Disconnect runs only while the client is connected, so disposing a client that never
        /// connected goes straight to the SSH.NET Dispose.
        /// </summary>
        public void Dispose()
        {
            if (_renciSftpClient != null)
            {
                if (_renciSftpClient.IsConnected)
                    this.Disconnect();
            }

            _renciSftpClient?.Dispose();
        }

        public bool DownloadFile(string path, Stream output, CancellationToken cancellationToken, Action<ulong> downloadCallback = null)
        {
            var task = Task.Run(() => _renciSftpClient.DownloadFile(path, output), cancellationToken);
            // Downloads are bounded by MaxDownloadTimeout, and the output stream is written on the
            // background thread while the caller waits.
            var isCompleted = task.Wait((int)_sessionPolicy.MaxDownloadTimeout, cancellationToken);
            return isCompleted ? task.IsCompleted : throw new SshOperationTimeoutException("Timeout occurred during download operation");
        }
        public SftpFileAttributes GetAttributes(string path, CancellationToken cancellationToken)
        {
            var task = Task.Run(() => _renciSftpClient.GetAttributes(path), cancellationToken);
            var isCompleted = task.Wait((int)_sessionPolicy.MaxGetTimeout, cancellationToken);
            // Returns the attributes object itself, unlike the other operations, which return a
            // completion flag.
            return isCompleted ? task.Result : throw new SshOperationTimeoutException("Timeout occurred during get filesize operation");
        }

        public bool UploadFile(Stream input, string path, bool canOverride, CancellationToken cancellationToken,
            Action<ulong> uploadCallback = null)
        {
            var task = Task.Run(() => _renciSftpClient.UploadFile(input, path, true), cancellationToken);
            var isCompleted = task.Wait((int)_sessionPolicy.MaxUploadTimeout, cancellationToken);
            return isCompleted ? task.IsCompleted : throw new SshOperationTimeoutException("Timeout occurred during upload operation");
        }
    }
}
