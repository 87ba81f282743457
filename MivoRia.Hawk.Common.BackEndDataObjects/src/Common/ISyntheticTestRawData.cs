/*
 * Raw synthetic test data exposing a URL and SSL certificate issuer as settable strings with DJB2
 * hashes, plus a call forcing each string's serialization.
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface ISyntheticTestRawData
	{
		string SslCertificateIssuer { get; set; }
		ulong SslCertificateIssuerHashDJB2 { get; }
		string Url { get; set; }
		ulong? UrlHashDJB2 { get; }

		void ForceSslCertificateIssuerSerialization();
		void ForceUrlSerialization();
	}
}
