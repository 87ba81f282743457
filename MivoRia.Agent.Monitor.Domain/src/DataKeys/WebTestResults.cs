namespace MivoRia.Agent.Monitor.Domain.DataKeys;
/// <summary>
/// Web test result keys.
/// </summary>
public static class WebTestResults {

	/// <summary>
	/// This prefix has no protocol part, so these keys read as "results.certificate-issuer" and may
	/// share a namespace with results keys from other checks.
	/// </summary>
	internal const string Prefix = "results.";

	/// <summary>
	/// Certificate expire date.
	/// </summary>
	public const string CertificateExpireDate = Prefix
		+ "certificate-expire-date";

	/// <summary>
	/// Certificate issuer.
	/// </summary>
	public const string CertificateIssuer = Prefix
		+ "certificate-issuer";

	/// <summary>
	/// The results can include the OpenTelemetry trace id.
	/// </summary>
	public const string OtelTraceId = Prefix
		+ "otel-trace-id";

	/// <summary>
	/// Ssl certificate chain.
	/// </summary>
	public const string SslCertificateChain = Prefix
		+ "ssl-certificate-chain";

	/// <summary>
	/// ssl handshake data.
	/// </summary>
	public const string SslHandshakeData = Prefix
		+ "ssl-handshake-data";
}
