/*
 * Picks the client implementation for a test from the URL scheme: cp-ftp, cp-ftps and cp-sftp map
 * to the FTP, FTPS and SFTP clients, and any other scheme throws NotSupportedException. The
 * injected logger, timing provider, buffer generator factory and low-level client factory are
 * passed on to whichever client is created.
 */
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Enums;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Net;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Factories
{
    internal class FtpClientTypeFactory : IFtpClientTypeFactory
    {
        private readonly IFtpClientFactory _ftpClientFactory;
        private readonly ITimingProvider _timingProvider;
        private readonly ILog _loggerServices;
        private readonly IBufferGeneratorFactory _bufferGeneratorFactory;

        public FtpClientTypeFactory(ITimingProvider timingProvider,
            ILog loggerServices, IFtpClientFactory ftpClientFactory,
            IBufferGeneratorFactory bufferGeneratorFactory)
        {
            _timingProvider = timingProvider;
            _loggerServices = loggerServices;
            _ftpClientFactory = ftpClientFactory;
            _bufferGeneratorFactory = bufferGeneratorFactory;
        }

        /// <summary>
        /// The resolved ipAddress is used only for SFTP; the FTP and FTPS clients take their host
        /// from the URL instead.
        /// </summary>
        public IFtpClientType Create(Uri url, IPAddress ipAddress, FtpMonitorTestSessionPolicy sessionPolicy,
            IFtpProxyProvider proxyProvider)
        {
            var type = url.Scheme;
            switch (type)
            {
                case "cp-ftp":
                    return new FtpClient(url, _loggerServices, _timingProvider, sessionPolicy, _bufferGeneratorFactory, proxyProvider, _ftpClientFactory);

                case "cp-ftps":
                    var encryptionMode = EncryptionMode.Explicit;
                    //As Ftps implicit encryption port and default Ftps port are same
                    if (url.Port == (int)InternetPort.Ftps)
                        encryptionMode = EncryptionMode.Implicit;
                    return new FtpsClient(url, _loggerServices, _timingProvider, sessionPolicy, encryptionMode, _bufferGeneratorFactory, proxyProvider, _ftpClientFactory);

                case "cp-sftp":
                    // A port of -1 or 0 falls back to the standard SFTP port.
                    var sftpPort = url.Port >= 1 ? url.Port : (int)InternetPort.Sftp;
                    return new SftpClient(_loggerServices, _timingProvider, sessionPolicy, new IPEndPoint(ipAddress, sftpPort), _bufferGeneratorFactory, _ftpClientFactory);

                default:
                    throw new NotSupportedException($"The specified URI scheme is not supported: {url}");
            }
        }
    }
}
