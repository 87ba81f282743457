/*
 * Builds configured FluentFTP clients for plain FTP and TLS FTP, and builds a wrapped SSH.NET
 * client for SFTP, each from one session policy. For FTP, the proxy provider decides per URL
 * between two clients: an HTTP/1.1 proxy client, whose proxy login comes from GetProxyCredentials,
 * or a direct client. Both FTP methods then apply the same host, login, port, timeout and
 * data-connection settings. The SFTP method takes no proxy provider.
 */
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Enums;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using FluentFTP;
using FluentFTP.Proxy;
using Renci.SshNet;
using System;
using System.Net;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Factories
{
    internal class FtpClientFactory : IFtpClientFactory
    {
        public IFtpClient CreateFtpClient(Uri url, FtpMonitorTestSessionPolicy sessionPolicy, IFtpProxyProvider ftpProxyProvider)
        {
            IFtpClient client = null;
            // IsProxyConfigured is checked before GetProxy, so GetProxy is asked only for URLs
            // that actually have a proxy.
            if (ftpProxyProvider.IsProxyConfigured(url))
            {
                var proxy = ftpProxyProvider.GetProxy(url);
                client = new FtpClientHttp11Proxy(this.GetProxyCredentials(proxy, sessionPolicy));
            }
            else
            {
                client = new FluentFTP.FtpClient();
            }
            client.Host = url.DnsSafeHost;
            client.Credentials = new NetworkCredential(sessionPolicy.FtpUserName.ToString(), sessionPolicy.FtpPassword.ToString());
            client.Port = url.Port < 1 ? (int)InternetPort.Ftp : url.Port;
            // The policy timeouts are cast to int and FluentFTP reads them as milliseconds. The
            // same connect and read limits are applied to the control connection and to the data
            // connections.
            client.ConnectTimeout = (int)sessionPolicy.MaxConnectionTimeout;
            client.DataConnectionType = sessionPolicy.IsPassive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
            client.ReadTimeout = (int)sessionPolicy.MaxSendAndRecieveTimeout;
            client.DownloadRateLimit = (uint)sessionPolicy.ReadBufferSize;
            client.DataConnectionConnectTimeout = (int)sessionPolicy.MaxConnectionTimeout;
            client.DataConnectionReadTimeout = (int)sessionPolicy.MaxSendAndRecieveTimeout;

            return client;
        }

        /// <summary>
        /// This does the same setup as CreateFtpClient and also sets the TLS mode; the caller picks
        /// Explicit or Implicit from the URL port.
        /// </summary>
        public IFtpClient CreateFtpSecureClient(Uri url, FtpMonitorTestSessionPolicy sessionPolicy, IFtpProxyProvider ftpProxyProvider, EncryptionMode encryptionMode)
        {
            IFtpClient client = null;
            if (ftpProxyProvider.IsProxyConfigured(url))
            {
                var proxy = ftpProxyProvider.GetProxy(url);
                client = new FtpClientHttp11Proxy(this.GetProxyCredentials(proxy, sessionPolicy));
            }
            else
            {
                client = new FluentFTP.FtpClient();
            }

            client.Host = url.DnsSafeHost;
            client.Credentials = new NetworkCredential(sessionPolicy.FtpUserName.ToString(), sessionPolicy.FtpPassword.ToString());
            client.Port = url.Port < 1 ? (int)InternetPort.Ftp : url.Port;
            client.ConnectTimeout = (int)sessionPolicy.MaxConnectionTimeout;
            client.DataConnectionType = sessionPolicy.IsPassive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
            // The cast maps by numeric value, so the members of EncryptionMode must keep the same
            // values as FluentFTP's FtpEncryptionMode.
            client.EncryptionMode = (FtpEncryptionMode)encryptionMode;
            client.ReadTimeout = (int)sessionPolicy.MaxSendAndRecieveTimeout;
            client.DownloadRateLimit = (uint)sessionPolicy.ReadBufferSize;
            client.DataConnectionConnectTimeout = (int)sessionPolicy.MaxConnectionTimeout;
            client.DataConnectionReadTimeout = (int)sessionPolicy.MaxSendAndRecieveTimeout;
            return client;
        }

        /// <summary>
        /// Connects by IP address and port rather than by host name, and wraps the SSH.NET client
        /// so that each operation runs under the policy's per-operation timeouts.
        /// </summary>
        public ISftpRenciClient CreateSecureFtpClient(FtpMonitorTestSessionPolicy sessionPolicy, IPEndPoint iPEndPoint)
        {
            // OperationTimeout reads MaxStepTime as whole seconds, and BufferSize is taken from
            // the policy's read buffer size.
            var sftpClient = new Renci.SshNet.SftpClient(iPEndPoint.Address.ToString(),
                iPEndPoint.Port, sessionPolicy.FtpUserName.ToString(), sessionPolicy.FtpPassword.ToString())
            {
                OperationTimeout = new TimeSpan(0, 0, 0, (int)(long)sessionPolicy.MaxStepTime, 0),
                BufferSize = (uint)sessionPolicy.ReadBufferSize,
            };


            return new SftpRenciClient(sftpClient, sessionPolicy);
        }

        /// <summary>
        /// Builds proxy connection info from the proxy URI. Credentials are left null, so the proxy
        /// is used without a login, when either the proxy user name or the proxy password equals
        /// its Invalid value.
        /// </summary>
        private ProxyInfo GetProxyCredentials(Uri proxyUri, FtpMonitorTestSessionPolicy sessionPolicy)
        {
            NetworkCredential credentials = null;
            if (TestUserName.Invalid == sessionPolicy.ProxyUserName || TestPassword.Invalid == sessionPolicy.ProxyPassword)
            {
                credentials = null;
            }
            else
            {
                credentials = new NetworkCredential(sessionPolicy.ProxyUserName.ToString(), sessionPolicy.ProxyPassword.ToString());
            }
            return new ProxyInfo
            {
                Host = proxyUri.Host,
                Port = proxyUri.Port,
                Credentials = credentials
            };
        }
    }
}
