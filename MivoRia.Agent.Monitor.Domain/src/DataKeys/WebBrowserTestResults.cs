/*
 * Defines the single result key, "results.web-browser.specific-browser-version", built from
 * Prefix.
 */
using JetBrains.Annotations;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;

public class WebBrowserTestResults
{
	[PublicAPI]
	public const string SpecificBrowserVersion = $"{Prefix}specific-browser-version";

	internal const string Prefix = "results.web-browser.";
}
