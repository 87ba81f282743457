/*
 * Declares an internal contract for recording an X.509 certificate's extensions into SslMetrics
 * and for building its certificate chain.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace MivoRia.Agent.Monitor.Plugins.SslTestMonitor
{
	internal interface ISslDataProvider
	{
		void StoreCertificateExtensions(X509Certificate2 cert, SslMetrics currentMetric);

		/// <summary>
		/// extraCertificates defaults to null, so callers may omit it; the chain comes back paired
		/// with a boolean.
		/// </summary>
		Tuple<X509Chain, bool> BuildCertificateChain(SslMetrics currentMetric, X509Certificate2 certificate, X509Certificate2Collection extraCertificates = null);
	}
}
