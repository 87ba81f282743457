/*
 * Picks the proxy for a destination and caches the answer per provider instance. GetProxy consults
 * _proxyTable, then the bypass patterns, then the PAC processor. Only when no PAC URL is set or
 * PAC throws does it use the fixed proxy for the http or https scheme. Every outcome, including
 * null for a direct connection, is stored in _proxyTable, written by BypassProxy on a pattern
 * match or by GetProxy itself.
 */
using MivoRia.Agent.Foundation.Proxy;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider
{
    public class HttpProxyProvider : IHttpProxyProvider
    {
        public const string ClosedBracket = "]";
        public const string Dot = ".";
        public const string Escape = @"\";
        public const string Http = "http";
        public const string Https = "https";
        public const string OpenBracket = "[";
        public const string Star = "*";
        private readonly IReadOnlyList<string> _bypassList;
        private readonly CancellationToken _cancellationToken;
        private readonly Uri _fixedProxyHttps;
        private readonly Uri _fixedProxyHttp;
        private readonly ILog _log;
        private readonly IPacProcessor _pacProcessor;
        private readonly Uri _pacUrl;
        private readonly MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds _regexTimeout;
        /// <summary>
        /// Holds null for destinations that go direct, so TryGetValue, not the stored value, tells
        /// whether a destination was already resolved.
        /// </summary>
        private IDictionary<Uri, Uri> _proxyTable;

        public HttpProxyProvider(
            Uri pacUrl,
            Uri fixedProxyHttps,
            Uri fixedProxyHttp,
            IReadOnlyList<string> bypassList,
            IPacProcessor pacProcessor,
            MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds regexTimeout,
            ILog log,
            CancellationToken cancellationToken)
        {
            _pacUrl = pacUrl;
            _fixedProxyHttps = fixedProxyHttps;
            _fixedProxyHttp = fixedProxyHttp;
            _bypassList = bypassList;
            _pacProcessor = pacProcessor;
            _regexTimeout = regexTimeout;
            _log = log;
            _cancellationToken = cancellationToken;
            _proxyTable = new Dictionary<Uri, Uri>();
        }

        public Uri GetProxy(Uri destination)
        {
            // Returns the cached answer, null included, so the bypass patterns and PAC run at most
            // once per cached destination.
            if (_proxyTable.TryGetValue(destination, out var proxyUri))
            {
                if (proxyUri is not null)
                {
                    _log.Debug($"{nameof(HttpProxyProvider)}.{nameof(GetProxy)} - Proxy for destination ({destination}) found in local table = {proxyUri}");
                }

                return proxyUri;
            }

            if (BypassProxy(destination))
            {
                return null;
            }

            // With a PAC URL set, a successful PAC call wins outright: its result, even null, is
            // cached and returned, and the fixed proxies are never consulted.
            if (_pacUrl is not null)
            {
                try
                {
                    _log.Debug($"{nameof(HttpProxyProvider)}.{nameof(GetProxy)} - Calling PAC processor with PacUrl = {_pacUrl} and destination = {destination}");
                    proxyUri = _pacProcessor.GetProxy(destination, _pacUrl);
                    _log.Debug($"{nameof(HttpProxyProvider)}.{nameof(GetProxy)} - Got the Proxy Url = {proxyUri}");
                    _proxyTable.Add(destination, proxyUri);
                    return proxyUri;
                }
                catch (Exception e)
                {
                    // Swallowing the error lets the fixed proxy act as the fallback. proxyUri is
                    // still null here, since the failed call never assigned it.
                    _log.Debug($"{nameof(HttpProxyProvider)}.{nameof(GetProxy)} - Error in PAC processor = {e}");
                }
            }

            if (destination.Scheme.Equals(Https, StringComparison.InvariantCultureIgnoreCase))
            {
                
                proxyUri = _fixedProxyHttps;
                if (proxyUri is not null)
                {
                    _log.Debug($"{nameof(HttpProxyProvider)}.{nameof(GetProxy)} - Fixed Proxy Https = {proxyUri}");
                }
            }
            else if (destination.Scheme.Equals(Http, StringComparison.InvariantCultureIgnoreCase))
            {
                proxyUri = _fixedProxyHttp;
                if (proxyUri is not null)
                {
                    _log.Debug($"{nameof(HttpProxyProvider)}.{nameof(GetProxy)} - Fixed Proxy Http = {proxyUri}");
                }
            }

            // A null result is cached as well, so a destination whose PAC lookup failed keeps its
            // fallback answer without another PAC attempt.
            _proxyTable.Add(destination, proxyUri);
            return proxyUri;
        }

        public bool IsProxyConfigured(Uri destination)
        {
            if (GetProxy(destination) is not null)
            {
                return true;
            }

            return false;
        }

        private bool BypassProxy(Uri destination)
        {
            if (_bypassList is null)
            {
                return false;
            }

            _log.Debug($"{nameof(HttpProxyProvider)}.{nameof(BypassProxy)} - bypass list provided for url ({destination}) = {string.Join(", ", _bypassList)}");

            foreach (var bypass in _bypassList)
            {
                //Replace special chars
                var regex = bypass
                    .Replace(OpenBracket, Escape + OpenBracket)
                    .Replace(ClosedBracket, Escape + ClosedBracket)
                    .Replace(Dot, Escape + Dot)
                    .Replace(Star, Dot + Star);
                try
                {
                    
                    if (Regex.IsMatch(destination.AbsoluteUri, regex, RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)_regexTimeout)))
                    {
                        
                        // The entry is written here because GetProxy returns at once on a bypass.
                        // The key is absent, since GetProxy checked the table before calling.
                        _proxyTable.Add(destination, null); //cache the destination in the table with null as its proxy
                       
                        _log.Debug($"{nameof(HttpProxyProvider)}.{nameof(BypassProxy)} - Bypass regex {regex} matched for destination {destination}.");

                        return true;  //if any of the pattern matches, we do not evaluate the other pattern in the list 
                    }
                }
                catch (RegexMatchTimeoutException e)
                {
                    // A pattern that times out is treated as not matching, and the remaining
                    // entries are still tried.
                    _log.Debug($"{nameof(HttpProxyProvider)}.{nameof(BypassProxy)} - Error : Bypass regex {bypass} timed out after ({_regexTimeout}) msec.{Environment.NewLine}{e}.");
                }
            }

            return false;
        }
    }
}
