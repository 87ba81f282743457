/*
 * Hands out wrapped UDP clients, TCP clients and SSL streams. Each UDP or TCP client is told at
 * creation whether the machine looks IPv6-capable, and that check is run again on every call by
 * scanning the network adapters. Each SSL overload passes its arguments to the matching
 * FxSslStreamWrapper constructor.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.Net.NetworkInformation;
using System.Net.Security;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    public class FxSocketProvider : ISocketServicesProvider
    {
        public IUdpClient CreateUdpClient()
        {
            return new FxUdpClientWrapper(IsIPv6Node());
        }

        public ITcpClient CreateTcpClient()
        {
            return new FxTcpClientWrapper(IsIPv6Node());
        }

        /// <summary>
        /// The inner stream must come from this hosting layer, because the SSL wrapper casts it to
        /// IStreamImpl.
        /// </summary>
        public ISslStream CreateSslStream(IStream innerStream)
        {
            return new FxSslStreamWrapper(innerStream);
        }

        public ISslStream CreateSslStream(IStream innerStream, bool leaveInnerStreamOpen)
        {
            return new FxSslStreamWrapper(innerStream, leaveInnerStreamOpen);
        }

        public ISslStream CreateSslStream(IStream innerStream, bool leaveInnerStreamOpen, RemoteCertificateValidationCallback userCertificateValidationCallback)
        {
            return new FxSslStreamWrapper(innerStream, leaveInnerStreamOpen, userCertificateValidationCallback);
        }

        public ISslStream CreateSslStream(IStream innerStream, bool leaveInnerStreamOpen, RemoteCertificateValidationCallback userCertificateValidationCallback, LocalCertificateSelectionCallback userCertificateSelectionCallback)
        {
            return new FxSslStreamWrapper(innerStream, leaveInnerStreamOpen, userCertificateValidationCallback, userCertificateSelectionCallback);
        }

        public ISslStream CreateSslStream(IStream innerStream, bool leaveInnerStreamOpen, RemoteCertificateValidationCallback userCertificateValidationCallback, LocalCertificateSelectionCallback userCertificateSelectionCallback, EncryptionPolicy encryptionPolicy)
        {
            return new FxSslStreamWrapper(innerStream, leaveInnerStreamOpen, userCertificateValidationCallback, userCertificateSelectionCallback, encryptionPolicy);
        }

        /// <summary>
        /// Returns true at the first adapter that is Ethernet, reports IPv6 support and is up. For
        /// example, one such Ethernet adapter makes the result true even if every other adapter is
        /// down, while a machine whose only IPv6 adapter is wireless or down gives false.
        /// </summary>
        private bool IsIPv6Node()
        {
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet && adapter.Supports(NetworkInterfaceComponent.IPv6) && adapter.OperationalStatus == OperationalStatus.Up)
                {
                    return true;
                }
            }

            return false;
        }

    }
}
