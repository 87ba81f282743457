/*
 * Wraps SSH.NET SFTP operations behind cancellable calls, most of which return a bool. Download
 * and upload accept an optional callback that receives a ulong count. Upload also takes a
 * canOverride flag. GetAttributes returns the library's SftpFileAttributes for a path.
 */
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces
{
    internal interface ISftpRenciClient
    {
        public bool Connect(CancellationToken cancellationToken);

        public bool DeleteFile(string path, CancellationToken cancellationToken);

        public bool Disconnect();

        public void Dispose();

        public bool DownloadFile(string path, Stream output, CancellationToken cancellationToken, Action<ulong> downloadCallback = null);

        public SftpFileAttributes GetAttributes(string path, CancellationToken cancellationToken);

        public bool UploadFile(Stream input, string path, bool canOverride, CancellationToken cancellationToken, Action<ulong> uploadCallback = null);
    }
}
