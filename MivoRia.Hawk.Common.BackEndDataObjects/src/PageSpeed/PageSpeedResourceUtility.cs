/*
 * Estimates request and response sizes and classifies page resources for performance analysis:
 * compressible, cacheable, proxy-cacheable, likely static. Cacheability is layered:
 * HasExplicitNoCacheDirective feeds GetFreshnessLifetimeMSec, which feeds IsCacheableResource;
 * heuristic caching is used only when no explicit lifetime exists. Each caching check parses
 * Cache-Control through GetHeaderDirectives into a fresh dictionary. GetDomainFromHost separately
 * reduces a host name to its registrable-looking suffix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
    public static class PageSpeedResourceUtility
    {
        // This includes some cookies, content type, accept, etc. It's just a rough hueristic guesstimate.
        private const int kHeaderOverhead = 3;

        // See http://tools.ietf.org/html/rfc2616 section 4.2 Message Headers for reference on how these
        // bits are calculated rather than just counting the size of the ASCII representation of the string.
        // These are only good estimates of the header size.
        public static int EstimateHeaderBytes(string key, string value)
        {
            // E.g. key "accept" (6) and value "text/html" (9) give 3 + 6 + 9 = 18.
            return kHeaderOverhead + key.Length + value.Length;
        }

        /// <summary>
        /// Sums the per-header estimate for every entry; an empty dictionary yields 0.
        /// </summary>
        public static int EstimateHeadersBytes(IDictionary<string, string> headers)
        {
            int headerBytes = 0;
            foreach (KeyValuePair<string, string> item in headers)
            {
                headerBytes += kHeaderOverhead + item.Key.Length + item.Value.Length;
            }
            return headerBytes;
        }

        public static int EstimateRequestBytes(PageSpeedResource resource)
        {
            // Request line: method plus space, URL plus space, 8 for the protocol version and 2
            // for the line end; e.g. GET with a 20-character URL gives 4 + 21 + 10 = 35.
            int requestSize = 0;

            // http://tools.ietf.org/html/rfc2616#page-35 approximation
            requestSize += resource.Metric.MethodType.ToString().Length + 1   // method
                + resource.RequestUrl.Length + 1     // url
                + 8 + 2           // http protocol version
            ;

            requestSize += EstimateHeadersBytes(resource.DictionaryRequestHeaders);
            requestSize += resource.RequestBodyLength;

            // Cookies may come from the header or from GetCookies; only the excess of the cookie
            // string over the header estimate is added, so cookies are not counted twice.
            string requestCookieHeader = resource.GetRequestHeader("cookie");
            int requestCookieHeaderBytes = string.IsNullOrEmpty(requestCookieHeader) ? 0
                : EstimateHeaderBytes("cookie", requestCookieHeader);

            string requestCookie = resource.GetCookies();
            int requestCookieBytes = string.IsNullOrEmpty(requestCookie) ? 0
                : EstimateHeaderBytes("cookie", requestCookie);

            if (requestCookieBytes > requestCookieHeaderBytes)
            {
                requestSize += requestCookieBytes - requestCookieHeaderBytes;
            }

            // A Host header is assumed to be sent, so its estimate is added from the URL's host
            // when the request lacks one.
            if (string.IsNullOrEmpty(resource.GetRequestHeader("host")))
            {
                requestSize += EstimateHeaderBytes("host", new UriBuilder(resource.RequestUrl).Host);
            }

            return requestSize;
        }

        /// <summary>
        /// Uses the recorded header and body lengths directly, with no estimation.
        /// </summary>
        public static int EstimateResponseBytes(PageSpeedResource resource)
        {
            return resource.ResponseHeadersLength + resource.ResponseBodyLength;
        }

        /// <summary>
        /// Text-based types count as compressible; images count only when they are SVG.
        /// </summary>
        public static bool IsCompressibleResource(PageSpeedResource resource)
        {
            bool result = false;
            switch (resource.GetResourceType())
            {
                case PageSpeedResourceType.Html:
                case PageSpeedResourceType.Text:
                case PageSpeedResourceType.Css:
                case PageSpeedResourceType.JavaScript:
                    result = true;
                    break;
                case PageSpeedResourceType.Image:
                    if (resource.GetImageType() == MivoRia.Hawk.Common.Interfaces.DataObjects.PageSpeedImageType.Svg)
                    {
                        result = true;
                    }
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308")] // non-linguistic comparisons
        public static bool GetHeaderDirectives(string header, Dictionary<string, string> directiveMap)
        {
            string key = null;
            string value = null;
            bool success = true;
            PageSpeedDirectiveEnumerator directiveEnumerator = new PageSpeedDirectiveEnumerator(header);

            while (directiveEnumerator.GetNext(ref key, ref value))
            {
                if (string.IsNullOrEmpty(key))
                {
                    MivoRia.Common.Core.Log.LoggerSingleton.Log?.Debug(
                        "PageSpeedResourceUtility.GetHeaderDirectives - Received empty key.");
                    directiveMap.Clear();
                    return false;
                }
                directiveMap[key.ToLowerInvariant()] = value;
            }

            if (!directiveEnumerator.IsError && !directiveEnumerator.IsDone)
            {
                MivoRia.Common.Core.Log.LoggerSingleton.Log?.Debug(
                    "PageSpeedResourceUtility.GetHeaderDirectives - Failed to reach terminal state.");
                success = false;
            }
            else if (directiveEnumerator.IsError)
            {
                success = false;
            }

            if (!success)
            {
                directiveMap.Clear();
            }
            return success;
        }

        public static bool HasExplicitNoCacheDirective(PageSpeedResource resource)
        {
            Dictionary<string, string> cacheControlMap = new Dictionary<string, string>();

            if (!GetHeaderDirectives(resource.GetResponseHeader("cache-control"), cacheControlMap))
            {
                MivoRia.Common.Core.Log.LoggerSingleton.Log?.Debug(
                    "PageSpeedResourceUtility.HasExplicitNoCacheDirective"
                    + " - Failed to parse cache control directives for url '{0}'",
                    resource.RequestUrl);

                // If the Cache-control header can't be parsed, it's safest to be
                // conservative and return true.
                return true;
            }

            // If the response has Cache-Control: no-cache, then it canot be cached.
            if (cacheControlMap.ContainsKey("no-cache"))
            {
                return true;
            }

            // If the response has Cache-Control: no-store, then it canot be cached.
            if (cacheControlMap.ContainsKey("no-store"))
            {
                return true;
            }

            if (cacheControlMap.TryGetValue("max-age", out string maxAgeValue)
                && long.TryParse(maxAgeValue, out long maxAge) && 0L == maxAge)
            {
                return true;
            }

            string expiresString = resource.GetResponseHeader("expires");
            if (!string.IsNullOrEmpty(expiresString)
                && !ParseTimeValuedHeader(expiresString, out DateTime expiresDateTime))
            {
                return true;
            }

            string pragmaString = resource.GetResponseHeader("pragma");
            if (-1 != pragmaString.IndexOf("no-cache", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            string varyHeaderString = resource.GetResponseHeader("vary");
            if (-1 != varyHeaderString.IndexOf('*'))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when any lifetime, including zero from a no-cache response, can be determined.
        /// </summary>
        public static bool HasExplicitFreshnessLifetime(PageSpeedResource resource)
        {
            return GetFreshnessLifetimeMSec(resource, out TimeSpan _);
        }

        /// <summary>
        /// 200, 203, 206 and 304 are the only cacheable codes.
        /// </summary>
        public static bool IsCacheableResourceStatusCode(int statusCode)
        {
            bool result = false;
            switch (statusCode)
            {
                case 200: // OK
                case 203: // Non-Authoritative Information
                case 206: // Partial Content
                    result = true;
                    break;
                case 304:
                    // HTTP code 304 means that the server just confirmed that the client's copy
                    // of the resource is up to date, so it is treated as cacheable.
                    result = true;
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// CSS, images, JavaScript, Flash and redirects count as static; Other and any unlisted
        /// type do not.
        /// </summary>
        public static bool IsLikelyStaticResourceType(PageSpeedResourceType type)
        {
            bool result = false;
            switch (type)
            {
                case PageSpeedResourceType.Css:
                case PageSpeedResourceType.Image:
                case PageSpeedResourceType.JavaScript:
                case PageSpeedResourceType.Flash:
                    result = true;
                    break;
                case PageSpeedResourceType.Redirect:
                    // Redirects are expensive and are probably masking the real slow URLs.
                    // Moreover, redirects are generally a sign of misconfigured servers. In
                    // such cases, the client might not even cache the redirect despite the cache
                    // headers.
                    result = true;
                    break;
                case PageSpeedResourceType.Other:
                    break;
                default:
                    break;
            }
            return result;
        }

        [SuppressMessage("Microsoft.Design", "CA1021")]
        public static bool ParseTimeValuedHeader(string time, out DateTime result)
        {
            // On failure, result stays DateTime.MinValue.
            result = DateTime.MinValue;

            if (string.IsNullOrEmpty(time))
                return false;

            // HTTP/1.1 requires time headers in RFC1123 format.
            // http://www.w3.org/Protocols/rfc2616/rfc2616-sec14.html#sec14.18
            // Note that DateTime.TryParse tries out all known formats by default.
            return DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }

        [SuppressMessage("Microsoft.Design", "CA1021")]
        public static bool GetFreshnessLifetimeMSec(PageSpeedResource resource, out TimeSpan freshnessLifetimeMSec)
        {
            freshnessLifetimeMSec = TimeSpan.Zero;

            if (HasExplicitNoCacheDirective(resource))
            {
                return true;
            }

            string cacheControl = resource.GetResponseHeader("cache-control");
            Dictionary<string, string> cacheControlMap = new Dictionary<string, string>();

            if (!GetHeaderDirectives(cacheControl, cacheControlMap))
            {
                MivoRia.Common.Core.Log.LoggerSingleton.Log?.Debug(
                               "PageSpeedResourceUtility.GetFreshnessLifetimeMSec"
                               + " - Failed to parse cache control directives for url '{0}'",
                               resource.RequestUrl);
            }
            else if (cacheControlMap.TryGetValue("max-age", out string maxAgeString))
            {
                // A max-age that does not parse as int falls through to the Expires path instead
                // of failing.
                if (int.TryParse(maxAgeString, out int maxAgeInt))
                {
                    freshnessLifetimeMSec = new TimeSpan(0, 0, 0, maxAgeInt);
                    return true;
                }
            }

            string expiresHeader = resource.GetResponseHeader("expires");
            if (string.IsNullOrEmpty(expiresHeader))
            {
                // If both Cache-Control: max-age and Expires are missing, we cannot determine the freshness lifetime.
                return false;
            }

            string dateHeader = resource.GetResponseHeader("date");
            if (!ParseTimeValuedHeader(dateHeader, out DateTime dateHeaderDateTime))
            {
                return false;
            }

            if (!ParseTimeValuedHeader(expiresHeader, out DateTime expiresHeaderDateTime))
            {
                // Expires header 0 causes the date-time parser to fail to parse.
                // The freshness lifetime is "not specified", which means that the resource is immediately expired.
                // This resource should be recommended for a new expiry time.
                return true;
            }

            freshnessLifetimeMSec = expiresHeaderDateTime - dateHeaderDateTime;
            if (freshnessLifetimeMSec.TotalMilliseconds < 0.0)
            {
                // Freshness lifetime is negative, which means that the resource is already past the expiry time.
                // Pseudo-set the freshness lifetime to 0 milliseconds.
                freshnessLifetimeMSec = TimeSpan.Zero;
            }

            return true;
        }

        /// <summary>
        /// An explicit lifetime decides on its own, so zero means not cacheable; only when none
        /// exists do the heuristic rules apply.
        /// </summary>
        public static bool IsCacheableResource(PageSpeedResource resource)
        {
            if (GetFreshnessLifetimeMSec(resource, out TimeSpan freshnessLifetimeMSec))
            {
                return 0 < freshnessLifetimeMSec.TotalMilliseconds;
            }

            return IsHeuristicallyCacheable(resource);
        }

        /// <summary>
        /// Applies only without an explicit lifetime. It rejects unparsable Cache-Control,
        /// must-revalidate, any URL with a query string, and status codes outside the cacheable
        /// set.
        /// </summary>
        public static bool IsHeuristicallyCacheable(PageSpeedResource resource)
        {
            if (HasExplicitFreshnessLifetime(resource))
            {
                MivoRia.Common.Core.Log.LoggerSingleton.Log?.Debug(
                               "PageSpeedResourceUtility.IsHeuristicallyCacheable"
                               + " - Received a resource with explicit freshness lifetime.");
                return false;
            }

            Dictionary<string, string> cacheControlMap = new Dictionary<string, string>();
            if (!GetHeaderDirectives(resource.GetResponseHeader("cache-control"), cacheControlMap))
            {
                MivoRia.Common.Core.Log.LoggerSingleton.Log?.Debug(
                    "PageSpeedResourceUtility.IsHeuristicallyCacheable"
                    + " - Failed to parse cache control directives for url '{0}'",
                    resource.RequestUrl);
                return false;
            }

            if (cacheControlMap.ContainsKey("must-revalidate"))
            {
                return false;
            }

            string url = resource.RequestUrl;
            if (-1 != url.IndexOf('?'))
            {
                return false;
            }

            if (!IsCacheableResourceStatusCode(resource.StatusCode))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds one rule on top of IsCacheableResource: a Cache-Control private directive, with or
        /// without a value, excludes shared caches.
        /// </summary>
        public static bool IsProxyCacheableResource(PageSpeedResource resource)
        {
            if (!IsCacheableResource(resource))
            {
                return false;
            }

            Dictionary<string, string> cacheControlMap = new Dictionary<string, string>();
            if (!GetHeaderDirectives(resource.GetResponseHeader("cache-control"), cacheControlMap))
            {
                return false;
            }

            if (cacheControlMap.TryGetValue("private", out string _))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires a cacheable status, cacheability, and a static-looking type, checked in that
        /// order.
        /// </summary>
        public static bool IsLikelyStaticResource(PageSpeedResource resource)
        {
            bool result = true;
            if (!IsCacheableResourceStatusCode(resource.StatusCode))
            {
                result = false;
            }
            else if (!IsCacheableResource(resource))
            {
                result = false;
            }
            else if (!IsLikelyStaticResourceType(resource.GetResourceType()))
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns null for null or empty input, IP addresses, single-label hosts, and hosts with a
        /// two-letter last label and only two labels ("example.io"); empty labels before the first
        /// real one are skipped, and an empty label after it ends the scan. Otherwise it keeps the
        /// last two labels, or the last three when the final label has two letters.
        /// </summary>
        public static string GetDomainFromHost(string host)
        {
            string lastTwoComponents = null;

            if (!string.IsNullOrEmpty(host) && !IPAddress.TryParse(host, out IPAddress _))
            {
                // Split the host into its components.
                List<string> hostComponents = new List<string>();
                string[] split = host.Split('.');

                foreach (string component in split)
                {
                    string trimmedComponent = component.Trim();
                    if (0 == trimmedComponent.Length)
                    {
                        if (0 != hostComponents.Count)
                        {
                            break;
                        }
                    }
                    else
                    {
                        hostComponents.Add(trimmedComponent);
                    }
                }

                // Get the last two components, or the last three after a two-character final part.
                int hostComponentsCount = hostComponents.Count;
                if (hostComponentsCount > 1)
                {
                    if (hostComponents[hostComponentsCount - 1].Length >= 3
                       || (hostComponents[hostComponentsCount - 1].Length == 2 && hostComponentsCount > 2))
                    {
                        StringBuilder sb = new StringBuilder();
                        // "a.b.example.com" gives "example.com" and "www.example.co.uk" gives
                        // "example.co.uk".
                        for (int i = hostComponentsCount - (hostComponents[hostComponentsCount - 1].Length == 2 ? 3 : 2); i < hostComponentsCount; i++)
                        {
                            if (0 < sb.Length)
                            {
                                sb.Append('.');
                            }

                            sb.Append(split[i]);
                        }

                        lastTwoComponents = sb.ToString();
                    }
                }
            }

            return lastTwoComponents;
        }
    }
}
