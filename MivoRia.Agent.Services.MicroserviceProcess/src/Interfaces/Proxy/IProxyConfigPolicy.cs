using System;
using System.Collections.Generic;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy
{
  [PolicyDescription(
      "Global settings for proxy configuration for Harmony Agent."
  )]
  [PolicySynchronization( PolicySynchronizationMode.StandaloneOnly )]
  public interface IProxyConfigPolicy
  {
    /// <summary>
    /// Local addresses that collectively constitute the bypass list when <see cref="UseProxy"/> is true.
    /// </summary>
    List<string> BypassList { get; }

    /// <summary>
    /// Indicates whether the <see cref="BypassList"/> should include local addresses.
    /// This configuration enables the bypassing of local addresses from the proxy server.
    /// </summary>
    bool BypassLocal { get; }

    /// <summary>
    /// Domain for proxy configuration. This is typically used in environments where
    /// the proxy server requires domain information for authentication.
    /// </summary>
    string Domain { get; }

    /// <summary>
    /// Consolidated table of proxy servers associated with supported protocol types (like Http, Https, etc.)
    /// </summary>
    IReadOnlyDictionary<ProxyProtocolType, Uri> FixedProxyTable { get; }

    /// <summary>
    /// URL to the PAC file that provides proxy configuration settings.
    /// This file can dynamically specify the proxy server to use based on the
    /// requested URL and other conditions.
    /// </summary>
    Uri PacUrl { get; }

    /// <summary>
    /// Password associated with the Username for proxy authentication.
    /// </summary>
    string Password { get; }

    /// <summary>
    /// Indicates whether to use fixed proxy servers as defined in the system's 
    /// proxy settings. When false, fixed proxy servers will not be used.
    /// </summary>
    bool UseFixed { get; }

    /// <summary>
    /// Indicates whether to use PAC (Proxy Auto-Configuration) to obtain proxy
    /// settings. When 'true', the system will attempt to retrieve a PAC file
    /// to configure proxy settings dynamically.
    /// </summary>
    bool UsePac { get; }

    /// <summary>
    /// Indicates whether proxy servers are used to access their respective
    /// internet resources or not.
    /// This broad configuration switch overrides and contains all other
    /// related proxy settings to ensure consistent application of proxy
    /// behavior.
    /// </summary>
    bool UseProxy { get; }

    /// <summary>
    /// Username used for authentication with the proxy servers.
    /// </summary>
    string Username { get; }

    /// <summary>
    /// Indicates whether to use WPAD (Web Proxy Auto-Discovery Protocol) for
    /// proxy settings discovery. When 'true', the system will attempt to
    /// automatically discover proxy settings using WPAD.
    /// </summary>
    bool UseWpad { get; }
  }
  /// <summary>
  /// Extended proxy configuration policy that introduces an override list of bypass addresses
  /// or hostnames. These addresses or hostnames are always applied to the BypassList policy setting.
  /// </summary>
  [PolicyDescription(
      "Additional global settings for proxy configuration for Harmony Agent."
  )]
  public interface IProxyConfigPolicy2 : IProxyConfigPolicy
  {
    /// <summary>
    /// Provides the override list of bypass addresses or hostnames that are always applied to the
    /// BypassList policy setting. This is normally local hostnames/addresses that Harmony Agent requires 
    /// to communicate directly with its other components via HTTP without being routed to a proxy and 
    /// possibly blocking the traffic and potentially preventing the Agent from running correctly.
    /// If BypassList is empty, this override list is copied to it.
    /// If BypassList is not empty, this override list will be merged into it.
    /// If this list is empty, local bypass overrides are considered disabled and whatever is provided
    /// in BypassList will prevail.
    /// </summary>
    [PolicyDescription(
        "Provides the override list of bypass addresses or hostnames that are always applied to the BypassList policy setting. " +
        "This is normally local hostnames/addresses that Harmony Agent requires to communicate directly with its other components " +
        "via HTTP without being routed to a proxy and possibly blocking the traffic and potentially preventing the Agent from " +
        "running correctly. If BypassList is empty, this override list is copied to it. If BypassList is not empty, this " +
        "override list will be merged into it. If this list is empty, local bypass overrides are considered disabled and whatever " +
        "is provided in BypassList will prevail."
    )]
    IReadOnlyList<string> BypassOverrideList { get; }
  }
}
