/*
 * Turns the capability dictionary of an SSL test into fixed, typed session settings. The
 * constructor checks each known key in turn. It overrides a default only when the key exists and
 * its value has the exact expected type; a missing key or a value of another type leaves the
 * property as it was. All setters are private, so the settings cannot change after construction.
 * Collection capabilities are kept by reference, not copied, so a caller that later changes one of
 * those collections changes what the policy exposes.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SslTestMonitor
{
  internal class MonitorTestSessionPolicy
  {
    private const DnsAddressSelectionStrategy DefaultDnsAddressSelectionStrategy = DnsAddressSelectionStrategy.Default;
    private const EncryptionPolicy DefaultEncryptionPolicySetting = EncryptionPolicy.RequireEncryption;
    private const Boolean DefaultSecureCheckCertificateRevocationSetting = true;
    /// <summary>
    /// TLS 1.1 and 1.2 are allowed unless a capability overrides them.
    /// </summary>
    private const SslProtocols DefaultSecureProtocolsSetting = SslProtocols.Tls11 | SslProtocols.Tls12;

    /// <summary>
    /// Read back through the Int32 conversion of Seconds to set the starting value of
    /// UrlRetrievalTimeout.
    /// </summary>
    private static readonly Seconds DefaultRevocationTimeout = new Seconds(5L);

    private static readonly X509RevocationMode DefaultRevocationMode = X509RevocationMode.Online;
    private static readonly X509RevocationFlag DefaultRevocationFlag = X509RevocationFlag.EntireChain;

    /// <summary>
    /// Null unless common.test.auth-certificates holds an X509Certificate2Collection.
    /// </summary>
    public X509Certificate2Collection ClientCertificates { get; private set; }

    /// <summary>
    /// Null when cp-ssl.certificates is missing or is not a Dictionary&lt;Uri,
    /// X509Certificate2Collection&gt;.
    /// </summary>
    public Dictionary<Uri, X509Certificate2Collection> AddOnCertificates { get; private set; }
   
    public EncryptionPolicy DefaultEncryptionPolicy { get; private set; }

    public Boolean DefaultSecureCheckCertificateRevocation { get; private set; } = DefaultSecureCheckCertificateRevocationSetting;

    public SslProtocols DefaultSecureProtocols { get; private set; } = DefaultSecureProtocolsSetting;

    public Boolean FormatMultiLine { get; private set; } = true;

    public DnsAddressSelectionStrategy DnsAddressSelectionStrategy { get; private set; }

    public X509RevocationMode RevocationMode { get; private set; } = DefaultRevocationMode;

    public X509RevocationFlag RevocationFlag { get; private set; } = DefaultRevocationFlag;

    /// <summary>
    /// The Int32 value fills the seconds field of the TimeSpan, which normalizes larger counts, so
    /// 90 becomes 00:01:30.
    /// </summary>
    public TimeSpan UrlRetrievalTimeout { get; private set; } = new TimeSpan(0, 0, (Int32)DefaultRevocationTimeout);

    /// <summary>
    /// Stays null when the cp-ssl.pinned-thumbprints capability is absent or is not a
    /// List&lt;String&gt;.
    /// </summary>
    public List<String> PinnedThumbprints { get; private set; } // The list of pinned thumbprints the user might provide to validate the certificate

    public List<String> PinnedPublicKeys { get; private set; } // The list of pinned public keys the user might provide to validate the certificate

    /// <summary>
    /// desiredCapabilities and its Capabilities must not be null, because both are dereferenced
    /// before any key is read; TestSessionBase.Initialize rejects a null argument before calling
    /// this.
    /// </summary>
    public MonitorTestSessionPolicy(ITestMonitorCapabilities desiredCapabilities)
    {
      var capabilities = desiredCapabilities.Capabilities;
      Object capabilityValue;

      if (capabilities.TryGetValue("common.test.auth-certificates", out capabilityValue) && capabilityValue is X509Certificate2Collection)
      {
        ClientCertificates = (X509Certificate2Collection)capabilityValue;
      }

      if (capabilities.TryGetValue("cp-ssl.certificates", out capabilityValue) && capabilityValue is Dictionary<Uri, X509Certificate2Collection>)
      {
        AddOnCertificates = (Dictionary<Uri, X509Certificate2Collection>)capabilityValue;
      }

      if (capabilities.TryGetValue("common.test.dns-addr-select-strategy", out capabilityValue) && capabilityValue is DnsAddressSelectionStrategy)
      {
        DnsAddressSelectionStrategy = (DnsAddressSelectionStrategy)capabilityValue;
      }
      // Turning revocation checking off switches RevocationMode to NoCheck, and turning it on sets
      // Online. The cp-ssl.revocation-mode key is read later and wins: with false here and Online
      // there, the result is Online.
      if (capabilities.TryGetValue("common.test.network-check-cert-revocation", out capabilityValue) && capabilityValue is Boolean)
      {
        DefaultSecureCheckCertificateRevocation = (Boolean)capabilityValue;
        RevocationMode = DefaultSecureCheckCertificateRevocation ? X509RevocationMode.Online : X509RevocationMode.NoCheck;
      }

      if (capabilities.TryGetValue("cp-ssl.format-multi-line", out capabilityValue) && capabilityValue is Boolean)
      {
        FormatMultiLine = (Boolean)capabilityValue;
      }

      if (capabilities.TryGetValue("common.test.network-encryption-policy", out capabilityValue) && capabilityValue is EncryptionPolicy)
      {
        DefaultEncryptionPolicy = (EncryptionPolicy)capabilityValue;
      }

      if (capabilities.TryGetValue("common.test.network-secure-protocols", out capabilityValue) && capabilityValue is SslProtocols)
      {
        DefaultSecureProtocols = (SslProtocols)capabilityValue;
      }

      if (capabilities.TryGetValue("cp-ssl.revocation-mode", out capabilityValue) && capabilityValue is X509RevocationMode)
      {
        RevocationMode = (X509RevocationMode)capabilityValue;
      }

      if (capabilities.TryGetValue("cp-ssl.revocation-flag", out capabilityValue) && capabilityValue is X509RevocationFlag)
      {
        RevocationFlag = (X509RevocationFlag)capabilityValue;
      }

      // Only a Seconds instance is accepted, so a plain integer or a TimeSpan under this key is
      // ignored.
      if (capabilities.TryGetValue("cp-ssl.revocation-timeout", out capabilityValue) && capabilityValue is Seconds)
      {
        UrlRetrievalTimeout = new TimeSpan(0, 0, (Int32)(Seconds)capabilityValue);
      }

      // The list is stored as given, and duplicates and letter case are not normalized here.
      if (capabilities.TryGetValue("cp-ssl.pinned-thumbprints", out capabilityValue) && capabilityValue is List<String>)
      {
        PinnedThumbprints = (List<String>)capabilityValue;
      }

      if (capabilities.TryGetValue("cp-ssl.pinned-public-keys", out capabilityValue) && capabilityValue is List<String>)
      {
        PinnedPublicKeys = (List<String>)capabilityValue;
      }
    }
  }
}
