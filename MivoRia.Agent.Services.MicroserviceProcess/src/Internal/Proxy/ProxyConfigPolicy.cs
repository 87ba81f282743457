/*
 * Turns configuration strings into proxy settings: switches for proxy use, fixed servers, PAC,
 * WPAD and local bypass, plus credentials, a per-protocol fixed server table, a PAC address and
 * bypass lists. Four properties, FixedProxyTable, BypassList, BypassOverrideList and PacUrl, are
 * parsed by private converters here. Every other property uses the base conversion, after which a
 * successfully converted Username is split into user and Domain. Each converter returns a success
 * flag, the converted object and a failure message, so errors it catches are reported rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;
using Environment = System.Environment;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy;

internal class ProxyConfigPolicy : Policy, IProxyConfigPolicy, IProxyConfigPolicy2
{
    private const char BypassListItemsDelimiter = ';';
    private const char NtlmDomainDelimiter = '\\';
    private const char NtlmAltDomainDelimiter = '@';
    private static readonly Regex RegexStartWithHttpOrHttps = new(@"^https?://", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static class Default
    {
        public const bool BypassLocal = false;
        public const bool UseFixed = false;
        public const bool UsePac = false;
        public const bool UseProxy = false;
        public const bool UseWpad = false;

        /// <summary>
        /// A single static list; each instance's BypassList starts as a reference to this same
        /// object.
        /// </summary>
        public static readonly List<string> BypassList = new();
        public static readonly IReadOnlyList<string> BypassOverrideList = new List<string> { "localhost", System.Net.IPAddress.Loopback.ToString(), $"[{System.Net.IPAddress.IPv6Loopback}]" };
        public static readonly string Domain = string.Empty;
        public static readonly IReadOnlyDictionary<ProxyProtocolType, System.Uri> FixedProxyTable = new Dictionary<ProxyProtocolType, System.Uri>();
        public static readonly System.Uri PacUrl = null;
        public static readonly string Password = string.Empty;
        public static readonly string Username = string.Empty;
    }

    public List<string> BypassList { get; protected set; } = Default.BypassList;
    public bool BypassLocal { get; protected set; } = Default.BypassLocal;
    public string Domain { get; protected set; } = Default.Domain;
    public IReadOnlyDictionary<ProxyProtocolType, Uri> FixedProxyTable { get; protected set; } = Default.FixedProxyTable;
    public Uri PacUrl { get; protected set; } = Default.PacUrl;
    public string Password { get; protected set; } = Default.Password;
    public bool UseFixed { get; protected set; } = Default.UseFixed;
    public bool UsePac { get; protected set; } = Default.UsePac;
    public bool UseProxy { get; protected set; } = Default.UseProxy;
    public string Username { get; protected set; } = Default.Username;
    public bool UseWpad { get; protected set; } = Default.UseWpad;
    public IReadOnlyList<string> BypassOverrideList { get; protected set; } = Default.BypassOverrideList;

    /// <summary>
    /// Finds name=address pairs separated by semicolons. Group 1 is the name (http, https, or http
    /// followed by more s characters) and group 2 runs up to the next semicolon. For example,
    /// "http=p1:80;https=p2:443" yields (http, p1:80) and (https, p2:443).
    /// </summary>
    private readonly Regex FixedProxyHttpOrHttpsSchemeRegex = new(@"\s*;*\s*(https*)=([^;]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private readonly Regex FixedProxyFtpSchemeRegex = new(@"\s*;*\s*(ftp)=([^;]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public ProxyConfigPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
        : base(systemPolicy, policyDictionary) { }

    protected override (bool Success, object ConvertedValue, string FailureDetails) TryConvertConfigSettingToPolicyPropertyType(string propName, Type propType, string value)
    {
        // These four names are handled before the base call and outside its try. They never fall
        // back to base conversion, and any exception they throw is not caught here.
        if (propName == nameof(FixedProxyTable))
        {
            return ConvertFixedProxyTableFromPolicyToProperty(value);
        }

        if (propName == nameof(BypassList))
        {
            return ConvertBypassListPolicyToProperty(value);
        }

        if (propName == nameof(BypassOverrideList))
        {
            return ConvertBypassOverrideListPolicyToProperty(value);
        }

        if (propName == nameof(PacUrl))
        {
            return ConvertPacUrlToCanonicalUrl(value);
        }

        try
        {
            var converted = base.TryConvertConfigSettingToPolicyPropertyType(propName, propType, value);
            if (converted.Success)
            {
                if (propName == nameof(Username))
                {
                    // Only a successfully converted Username is split. The domain part is written
                    // straight to the Domain property rather than returned.
                    FixNtlmProxyCredentials(ref converted);
                }
            }

            return converted;
        }
        catch (FormatException fe)
        {
            // Only a FormatException from the base conversion becomes a failure result; the raw
            // string is returned as the value alongside the message.
            var msg = $"Unable to convert configuration setting value '{value ?? "(null)"}' to {GetType().Name}.{propName} property's target type. The default policy value will be used " + "instead. Exception details: " + propType.Name + fe;

            return (false, value, msg);
        }
    }

    private (bool convertedOkay, object result, string resultInfo) ConvertBypassOverrideListPolicyToProperty(string value)
    {
        var convertedOkay = true;
        string resultInfo = null;
        List<string> bypassOverrideList = null;
        try
        {
            var entries = ConvertDelimitedPolicyListToCollection(value);
            bypassOverrideList = new List<string>(entries);
        }
        catch (Exception ex)
        {
            convertedOkay = false;
            resultInfo = $"Unable to convert value {value} to {nameof(BypassOverrideList)} type.{Environment.NewLine}{ex}";
        }

        return (convertedOkay, bypassOverrideList, resultInfo);
    }

    private (bool convertedOkay, object result, string resultInfo) ConvertFixedProxyTableFromPolicyToProperty(string value)
    {
        var convertedOkay = true;
        string resultInfo = null;

        string httpProxyAddress = null;
        string httpsProxyAddress = null;
        string ftpProxyAddress = null;

        // A null value throws at this Contains call. A value containing '=' is read as per-scheme
        // pairs; otherwise it is one address for all schemes.
        if (value.Contains('='))
        {
            var matches = FixedProxyHttpOrHttpsSchemeRegex.Matches(value);
            // At least one http or https pair is required, so "ftp=p3:21" alone fails.
            if (matches.Count == 0)
            {
                convertedOkay = false;
                resultInfo = "No http or https proxy specified. Input: " + value;
            }
            else if (matches.Count > 0)
            {
                foreach (Match schemeSpecificConfigMatch in matches)
                {
                    var schemeName = schemeSpecificConfigMatch.Groups[1].Value;
                    var schemeAddress = schemeSpecificConfigMatch.Groups[2].Value;

                    if (string.Equals(schemeName, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase))
                        httpProxyAddress = schemeAddress;
                    else if (string.Equals(schemeName, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                        httpsProxyAddress = schemeAddress;
                }
            }

            if (convertedOkay)
            {
                // The ftp address is looked up only after an http or https pair was found, and the
                // first ftp pair wins.
                var ftpMatch = FixedProxyFtpSchemeRegex.Match(value);
                if (ftpMatch.Success)
                    ftpProxyAddress = ftpMatch.Groups[2].Value;
            }
        }
        else
        {
            // Takes the first segment that is not blank, without trimming it. For example,
            // ";proxy:8080;other" gives "proxy:8080" for Http, Https and Ftp.
            var addressNonBlank = value.Split(BypassListItemsDelimiter).FirstOrDefault(addr => addr.Trim().Length > 0);
            if (!string.IsNullOrEmpty(addressNonBlank))
            {
                var address = addressNonBlank;
                ftpProxyAddress = httpProxyAddress = httpsProxyAddress = address;
            }
            else
            {
                convertedOkay = false;
                resultInfo = "No valid proxy server address or hostname specified! Input: " + value;
            }
        }

        object fixedProxyTable = null;
        if (convertedOkay)
        {
            try
            {
                // All three keys are always present, and a scheme with no address maps to null.
                // For example, "http=p1:80" alone leaves Https and Ftp null.
                fixedProxyTable = new Dictionary<ProxyProtocolType, Uri>
                {
                    [ProxyProtocolType.Http] = CreateProxyUriFromConfigAddress(httpProxyAddress),
                    [ProxyProtocolType.Https] = CreateProxyUriFromConfigAddress(httpsProxyAddress),
                    [ProxyProtocolType.Ftp] = CreateProxyUriFromConfigAddress(ftpProxyAddress)
                };
            }
            catch (UriFormatException ex)
            {
                convertedOkay = false;
                resultInfo = $"Unable to convert proxy address to a URL. Input: {value}{Environment.NewLine}{ex}";
            }
        }

        return (convertedOkay, fixedProxyTable, resultInfo);
    }

    private (bool convertedOkay, object result, string resultInfo) ConvertBypassListPolicyToProperty(string value)
    {
        var convertedOkay = true;
        string resultInfo = null;
        List<string> bypassList = null;

        try
        {
            var entries = ConvertDelimitedPolicyListToCollection(value);

            if (entries.Any())
                entries = entries.Union(BypassOverrideList, new CaseInsensitiveOrdinalStringEqualityComparer());
            else
                entries = BypassOverrideList;

            bypassList = new List<string>(entries);
        }
        catch (Exception ex)
        {
            convertedOkay = false;
            resultInfo = $"Unable to convert value {value} to {nameof(BypassList)} type.{Environment.NewLine}" + ex;
        }

        return (convertedOkay, bypassList, resultInfo);
    }

    private IEnumerable<string> ConvertDelimitedPolicyListToCollection(string value)
    {
        // This sequence is lazy: splitting and trimming run only when the caller enumerates it,
        // which happens inside the callers' try blocks when the List is built.
        var entries = (value ?? string.Empty)
            .Split(BypassListItemsDelimiter, StringSplitOptions.RemoveEmptyEntries)
            .Select(entry_ => entry_.Trim())
            .Where(entry_ => !string.IsNullOrEmpty(entry_));

        return entries;
    }

    private (bool convertedOkay, object result, string resultInfo) ConvertPacUrlToCanonicalUrl(string value)
    {
        // An absolute URI is kept as parsed; anything else is retried as a file URI.
        var convertedOkay = Uri.TryCreate(value, UriKind.Absolute, out var url);
        string resultInfo = null;

        if (!convertedOkay)
        {
            // Spoof of absolute URI...maybe fix the PAC URL?
            var scrubbedValue = value.TrimStart(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            convertedOkay = Uri.TryCreate(Uri.UriSchemeFile + Uri.SchemeDelimiter + "/" + scrubbedValue, UriKind.Absolute, out url);
        }

        if (!convertedOkay)
            resultInfo = @"Unable to parse and convert PAC URL string """ + value + @""" to a canonical URL.";

        return (convertedOkay, url, resultInfo);
    }

    private void FixNtlmProxyCredentials(ref (bool convertedOkay, object result, string resultInfo) convertResult)
    {
        var username = (string)convertResult.result;
        if (username.Contains(NtlmDomainDelimiter.ToString()))
        {
            var credentialSegments = username.Split(NtlmDomainDelimiter);
            if (credentialSegments.Length == 2)
            {
                Domain = credentialSegments[0];
                convertResult.result = credentialSegments[1];
            }
        }
        else if (username.Contains(NtlmAltDomainDelimiter.ToString()))
        {
            var credentialSegments = username.Split(NtlmAltDomainDelimiter);
            if (credentialSegments.Length == 2)
            {
                convertResult.result = credentialSegments[0];
                Domain = credentialSegments[1];
            }
        }
    }

    private Uri CreateProxyUriFromConfigAddress(string address)
    {
        if (address is null)
            return null;

        var isHttpOrHttpsScheme = RegexStartWithHttpOrHttps.Match(address);
        if (!isHttpOrHttpsScheme.Success)
            address = Uri.UriSchemeHttp + Uri.SchemeDelimiter + address;

        var uri = new Uri(address);

        return uri;
    }

    /// <summary>
    /// Used by the BypassList union so that entries differing only in letter case count as one.
    /// </summary>
    protected class CaseInsensitiveOrdinalStringEqualityComparer : EqualityComparer<string>
    {
        public override bool Equals(string x, string y)
        {
            return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode(string obj)
        {
            return obj.ToLowerInvariant().GetHashCode();
        }
    }
}
