/*
 * Holds one proxy configuration behind IProxySettings: credentials and domain, bypass rules, fixed
 * proxy URIs for each scheme, and a PAC URL. Only the username and password are required. Every
 * other constructor argument defaults to null or false and is copied into a settable property
 * unchanged.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Internal.Capabilities;

public class ProxySettings : IProxySettings
{
    public IReadOnlyList<string> BypassList { get; set; }
    public bool IsBypassLocal { get; set; }

    // proxy authentication
    public TestUserName Username { get; set; }
    public TestPassword Password { get; set; }
    public string Domain { get; set; }

    // proxy configuration
    public Uri FixedProxyHttp { get; set; }
    public Uri FixedProxyHttps { get; set; }
    public Uri FixedProxyFtp { get; set; }
    public Uri PacUrl { get; set; }

    /// <summary>
    /// BypassList keeps the caller's List reference rather than a copy, so later edits to that list
    /// show through it.
    /// </summary>
    public ProxySettings(TestUserName username, TestPassword password, List<string> bypassList = default, bool bypassLocal = false, string domain = default, Uri fixedProxyHttp = default, Uri fixedProxyHttps = default, Uri fixedProxyFtp = default, Uri pacUrl = default)
    {
        Username = username;
        Password = password;
        BypassList = bypassList;
        IsBypassLocal = bypassLocal;
        Domain = domain;
        FixedProxyHttp = fixedProxyHttp;
        FixedProxyHttps = fixedProxyHttps;
        FixedProxyFtp = fixedProxyFtp;
        PacUrl = pacUrl;
    }
}
