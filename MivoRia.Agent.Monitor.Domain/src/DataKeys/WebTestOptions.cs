namespace MivoRia.Agent.Monitor.Domain.DataKeys;
/// <summary>
/// The web test option keys.
/// </summary>
public static class WebTestOptions {

	/// <summary>
	/// The request method key puts "common." in front of this prefix, giving
	/// "common.test.web.http-request-method".
	/// </summary>
	internal const string Prefix = "test.web.";

	/// <summary>
	/// The HTTP/S request method.
	/// </summary>
	public const string HttpProtocolRequestMethod = "common."
		+ Prefix
		+ "http-request-method";
}
