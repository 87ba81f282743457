/*
 * Hands out framework-backed UDP clients, TCP clients and SSL streams behind the SDK interfaces.
 * Each client creation first probes the local network interfaces to decide whether the client is
 * built as a dual-mode IPv6 socket or default-constructed. The CreateSslStream overloads pass
 * their arguments straight to the matching FxSslStreamWrapper constructor. That constructor needs
 * the inner stream to implement IStreamImpl so it can reach the raw Stream.
 */
using System.Net.NetworkInformation;
using System.Net.Security;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
	public class FxSocketProvider : ISocketServicesProvider
	{
		#region members implemenatation of ISocketServicesProvider interface
		/// <summary>
		/// The interface probe runs again on every call, so a client created after a network change
		/// can get a different address family.
		/// </summary>
		public IUdpClient CreateUdpClient() => new FxUdpClientWrapper(IsIPv6Node());

		public ITcpClient CreateTcpClient() => new FxTcpClientWrapper(IsIPv6Node());
		

		public ISslStream CreateSslStream(IStream innerStream)
		{
			return new FxSslStreamWrapper(innerStream);
		}

		public ISslStream CreateSslStream(IStream innerStream, bool leaveInnerStreamOpen)
		{
			return new FxSslStreamWrapper(innerStream, leaveInnerStreamOpen);
		}

		public ISslStream CreateSslStream(IStream innerStream, bool leaveInnerStreamOpen,
			RemoteCertificateValidationCallback userCertificateValidationCallback)
		{
			return new FxSslStreamWrapper(innerStream, leaveInnerStreamOpen, userCertificateValidationCallback);
		}

		public ISslStream CreateSslStream(IStream innerStream, bool leaveInnerStreamOpen,
			RemoteCertificateValidationCallback userCertificateValidationCallback,
			LocalCertificateSelectionCallback userCertificateSelectionCallback)
		{
			return new FxSslStreamWrapper(innerStream, leaveInnerStreamOpen, userCertificateValidationCallback,
				userCertificateSelectionCallback);
		}

		public ISslStream CreateSslStream(IStream innerStream, bool leaveInnerStreamOpen,
			RemoteCertificateValidationCallback userCertificateValidationCallback,
			LocalCertificateSelectionCallback userCertificateSelectionCallback,
			EncryptionPolicy encryptionPolicy)
		{
			return new FxSslStreamWrapper(innerStream, leaveInnerStreamOpen, userCertificateValidationCallback,
				userCertificateSelectionCallback, encryptionPolicy);
		}
		#endregion
		/// <summary>
		/// Returns true at the first interface that is Ethernet, supports IPv6 and is up. Wireless,
		/// loopback or down interfaces never count, so a host whose only IPv6 interface is Wi-Fi
		/// gets default-constructed clients.
		/// </summary>
		private bool IsIPv6Node()
		{
			var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
			foreach (var networkInterface in networkInterfaces)
			{
				if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet &&
					networkInterface.Supports(NetworkInterfaceComponent.IPv6) &&
					networkInterface.OperationalStatus == OperationalStatus.Up)
				{
					return true;
				}
			}
			return false;
		}
	}
}
