/*
 * Holds the option keys for a scripted browser test, each formed by interpolating TestPrefix, so
 * BrowserType resolves to "test.scripted-web-browser.browser-type".
 */
using JetBrains.Annotations;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;

public class ScriptedWebBrowserTestOptions
{
	[PublicAPI]
	public const string ScriptEngineType = $"{TestPrefix}script-engine-type";

	[PublicAPI]
	public const string BrowserType = $"{TestPrefix}browser-type";

	[PublicAPI]
	public const string MobileUserAgent = $"{TestPrefix}mobile-user-agent";

	[PublicAPI]
	public const string FileReferenceData = $"{TestPrefix}file-reference-data";

	internal const string TestPrefix = "test.scripted-web-browser.";
}
