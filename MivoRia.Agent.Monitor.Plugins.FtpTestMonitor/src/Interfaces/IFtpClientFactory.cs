/*
 * Creates the clients used by the FTP test. Plain and secure FluentFTP clients are built from a
 * URL, the session policy and a proxy provider, and the secure one also takes an EncryptionMode.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Enums;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;

using FluentFTP;
using System;
using System.Net;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces
{
    internal interface IFtpClientFactory
    {
        IFtpClient CreateFtpClient(Uri url, FtpMonitorTestSessionPolicy sessionPolicy, IFtpProxyProvider ftpProxyProvider);

        IFtpClient CreateFtpSecureClient(Uri url, FtpMonitorTestSessionPolicy sessionPolicy, IFtpProxyProvider ftpProxyProvider, EncryptionMode encryptionMode);

        /// <summary>
        /// Unlike the other two methods, this takes an IP endpoint instead of a URL and no proxy
        /// provider.
        /// </summary>
        ISftpRenciClient CreateSecureFtpClient(FtpMonitorTestSessionPolicy sessionPolicy, IPEndPoint endpoint);
    }
}
