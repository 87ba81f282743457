/*
 * Defines one client that runs the FTP test steps on a remote path. Each step writes its outcome
 * into the result object the caller passes in, instead of returning it, and every step takes a
 * cancellation token. Delete, Download, GetFileSize and Upload also take the session policy, while
 * Connect does not. The factory builds a client from a URL, an IP address, the policy and a proxy
 * provider.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;

using System;
using System.Net;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces
{
    internal interface IFtpClientType : IDisposable
    {
        void Connect(FtpConnectResult ftpConnectResult, CancellationToken cancellationToken);

        void Delete(
            FtpMonitorTestSessionPolicy sessionPolicy,
            string remotePath,
            FtpDeleteResult ftpDeleteResult,
            CancellationToken cancellationToken);

        void Download(
            FtpMonitorTestSessionPolicy sessionPolicy,
            string remotePath,
            FtpDownloadResult ftpDownloadResult,
            CancellationToken cancellationToken);

        void GetFileSize(FtpMonitorTestSessionPolicy sessionPolicy, string remotePath, FtpFileSizeResult ftpGetResult, CancellationToken cancellationToken);

        void Upload(
            FtpMonitorTestSessionPolicy sessionPolicy,
            string remotePath,
            FtpUploadResult ftpUploadResult,
            CancellationToken cancellationToken);
    }

    internal interface IFtpClientTypeFactory
    {
        IFtpClientType Create(Uri url, IPAddress iPAddress, FtpMonitorTestSessionPolicy sessionPolicy, Libraries.ProxyProvider.IFtpProxyProvider proxyProvider);
    }
}
