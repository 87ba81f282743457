/*
 * Adapts the machine's WinHTTP proxy settings to IWebProxy. GetProxy asks WinHttp for each URL's
 * proxy info, checks the WinHTTP bypass string, then picks one server from the address list for
 * the URL's scheme. IsBypassed instead decides from the ProxyConfig flags and its bypass list.
 * Both paths share the wildcard matching and the local-host test. Credentials come from
 * ProxyConfig only when both username and password are set.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Web;
using Mivoria.Hawk.Agent.Common.Models;
using SafeRegex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Hawk.Synthetic.Library.Proxy
{
    public class NetworkSettingsWebProxy : IWebProxy
    {
        private ProxyConfig ProxyConfig { get;set; }

        public NetworkSettingsWebProxy(ProxyConfig pc)
        {
            ProxyConfig = pc;

            if (string.IsNullOrEmpty(pc.username) || string.IsNullOrEmpty(pc.password))
            {
                Credentials = CredentialCache.DefaultNetworkCredentials;
            }
            else
            {
                Credentials = new NetworkCredential(pc.username, pc.password);
            }
        }

        public ICredentials Credentials { get; set; }

        /// <summary>
        /// A new WinHttp lookup runs on every call, and no info means a null proxy.
        /// </summary>
        public Uri GetProxy(Uri uri)
        {
            Uri proxyUri = null;

            var httpInfo = new WinHttp();
            var proxyInfo = httpInfo.GetProxyServerInfoForUrl(uri.ToString());

            if (proxyInfo != null)
                proxyUri = GetProxyUriForUriFromProxyServerInfo(uri, proxyInfo);

            return proxyUri;
        }

        public bool IsBypassed(Uri host)
        {
            if (!ProxyConfig.use_proxy || host.IsLoopback)
                return true;

            // Once use_proxy is on and the host is not loopback, PAC or WPAD mode turns off both
            // the bypass list and bypass_local.
            return !ProxyConfig.use_pac && !ProxyConfig.use_wpad && (
                    IsMatchInBypassList(host, ProxyConfig.bypass_list) ||
                    ((ProxyConfig.bypass_local && IsLocal(host))));
        }

        private Uri GetProxyUriForUriFromProxyServerInfo(Uri uri, MivoRia.Common.Core.Web.WinHttp.ProxyServerInfo proxyInfo)
        {
            if (proxyInfo == null) throw new ArgumentNullException("proxyInfo");

            Uri proxyUri = null;
            string address = null;

            if (!IsHostBypassed(uri, proxyInfo.Bypass))
            {
                // Select the appropriate proxy for the desired protocol.
                var protocol = uri.Scheme;
                // For https the pattern becomes "https*", which is "http" followed by any number
                // of "s", so it matches both http= and https= entries. Plain http matches only
                // http=.
                if (uri.Scheme == Uri.UriSchemeHttps) protocol += "*";

                if (proxyInfo.Address.Contains("="))
                {
                    // Address is in the form of "option=server, option=server; option=server"

                    var regex = new SafeRegex($"\\s*;*\\s*({protocol})=([^;]+)", RegexOptions.IgnoreCase);
                    var matches = regex.Matches(proxyInfo.Address);
                    // Example: with "http=p1:80;https=p2:443", an https URI gets two matches, and
                    // the one whose option equals the scheme, p2:443, wins. With only "http=p1:80"
                    // the single match is used. With only "ftp=p3" no proxy is returned.
                    if (matches.Count == 0)
                    {
                        // "option" not found
                        address = null;
                    }
                    else
                    if (matches.Count == 1)
                    {
                        // Only one option presented; use it
                        address = matches[0].Groups[2].Value;
                    }
                    else
                    {
                        // Multiple options presented; find a match
                        address = matches
                                    .Cast<Match>()
                                    .First(s => string.Compare(s.Groups[1].Value, uri.Scheme,
                                                                StringComparison.InvariantCultureIgnoreCase) == 0)
                                    .Groups[2].Value;
                    }
                }
                else
                {
                    // Address is in the form of "server;server;server"
                    address = proxyInfo.Address.Split(';').First();
                }
            }

            if (address != null)
            {
                address = UrlUtility.DoesUrlStartWithHttpOrHttps(address) ? address : Uri.UriSchemeHttp + Uri.SchemeDelimiter + address;
                var builder = new UriBuilder(address);
                proxyUri = builder.Uri;
            }

            return proxyUri;
        }

        private bool IsHostBypassed(Uri host, string bypass)
        {
            if (host == null) throw new ArgumentNullException("host");

            // An empty WinHTTP bypass string means no bypass, even for loopback hosts or when
            // use_proxy is off.
            if (string.IsNullOrEmpty(bypass))
                return false;

            if (host.IsLoopback || !ProxyConfig.use_proxy)
                return true;

            return (bypass.Contains("<local>") &&
                        IsLocal(host)) || 
                        (IsMatchInBypassList(host, bypass));
        }

        private static Uri CreateProxyUri(string address)
        {
            if (address == null) return null;

            return new Uri(
                (address.IndexOf("://") == -1 ? "http://" : String.Empty) + address);
        }
        
        /// <summary>
        /// Turns a ';'-separated wildcard list into one regex. For example "*.corp.com;10.*"
        /// becomes ".*\.corp\.com|10\..*". The regex is anchored, so an entry must match the whole
        /// tested text.
        /// </summary>
        private bool IsMatchInBypassList(Uri uri, string bypass)
        {
            if (string.IsNullOrWhiteSpace(bypass) || string.IsNullOrWhiteSpace(uri?.ToString())) return false;

            var regStr = bypass
                .Replace(".", @"\.")
                .Replace("*", ".*")
                .Replace(";", "|")
                .Replace("[", @"\[")
                .Replace("]", @"\]");

            var regex = new SafeRegex("^(?:" + regStr + ")$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            return
                regex.IsMatch(uri.Host + ":" + uri.Port.ToString()) ||
                (
                  (uri.IsDefaultPort && regex.IsMatch(uri.Host)) ||
                  (
                    regex.IsMatch(uri.Scheme + "://" + uri.Host) ||
                    regex.IsMatch(uri.Scheme + "://" + uri.Host + ":" + uri.Port.ToString())
                  )
                );
        }

        private bool IsLocal(Uri host)
        {
            var hostname = host.Host;

            if (IPAddress.TryParse(hostname, out var ipAddress))
                return IPAddress.IsLoopback(ipAddress) || IsAddressLocal(ipAddress);

            var dotPosition = hostname.IndexOf('.');

            // A dotless name such as "intranet" counts as local.
            if (dotPosition == -1) return true;

            var domainName = "." + IPGlobalProperties.GetIPGlobalProperties().DomainName;

            // The text from the first dot must equal "." plus the machine's DNS domain, ignoring
            // case. With domain corp.com, "srv.corp.com" matches (9 characters from position 3),
            // but "a.b.corp.com" does not.
            return domainName.Length == hostname.Length - dotPosition &&
                   string.Compare(domainName, 0, hostname, dotPosition, domainName.Length,
                       StringComparison.OrdinalIgnoreCase) == 0;
        }

        private static bool IsAddressLocal(IPAddress ipAddress)
        {
            // Resolves this machine's host name on every call and blocks until DNS answers.
            var loclHostAdresses = System.Net.Dns.GetHostEntryAsync(System.Net.Dns.GetHostName()).GetAwaiter()
                .GetResult().AddressList;

            foreach (var locHostAddress in loclHostAdresses)
            {
                if (ipAddress.Equals(locHostAddress)) return true;
            }

            return false;
        }
    }
}
