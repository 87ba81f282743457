using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Net;

using MivoRia.Common.Core.Log;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
    /// <summary>
    /// Utility class implementing helper methods for PageSpeedResources
    /// </summary>
    public static class PageSpeedResourceUtility
    {
        /// <summary>
        /// Fixed estimate for the size of each header line in a request or response
        /// </summary>
        private const int kHeaderOverhead = 3;   //1 for colon, 2 for carriage-return/new-line

        /// <summary>
        /// Estimate the total byte size of a single request or response header.
        /// </summary>
        /// <param name="key">Header key</param>
        /// <param name="value">Header value</param>
        /// <returns>Estimated total size of the header</returns>
        public static int EstimateHeaderBytes(string key, string value)
        { 
            return kHeaderOverhead + key.Length + value.Length; 
        }

        /// <summary>
        /// Estimate the total byte size of a set of request or response headers.
        /// </summary>
        /// <param name="headers">Dictionary of request or response headers to estimate</param>
        /// <returns>Estimated total size of the set of headers</returns>
        public static int EstimateHeadersBytes(IDictionary<string, string> headers)
        {
            // An empty dictionary yields 0. A null dictionary throws from the foreach.
            int size = 0;
            foreach (var header in headers)
            {
                size += EstimateHeaderBytes(header.Key, header.Value);
            }
            return size;
        }

        /// <summary>
        /// Estimate the byte size of the resource request, including its HTTP request headers
        /// </summary>
        /// <param name="resource">PageSpeedResource to estimate</param>
        /// <returns>Estimated total size of the request</returns>
        public static int EstimateRequestBytes(PageSpeedResource resource)
        {
            int size = 0;

            // Request line is "METHOD SP URL SP VERSION CRLF". Example: GET with a 20-character
            // URL gives 3 + 1 + 20 + 1 + 8 + 2 = 35.
            size += resource.Metric.MethodType.ToString().Length + 1 + resource.RequestUrl.Length + 1 +
                        8 + //8 is a fixed estimate for http version. Is not saved in extension
                        2;  //2 for \r\n

            size += EstimateHeadersBytes(resource.DictionaryRequestHeaders);
            size += resource.RequestBodyLength;

            // RequestHeadersLength doesn't seem to include Cookie or Host header
            string cookie = resource.GetRequestHeader("cookie");
            // Only the amount by which GetCookies exceeds the existing cookie header is added. The
            // cookie header is already counted in the header dictionary, so this avoids counting
            // it twice.
            int cookieLength = string.IsNullOrEmpty(cookie) ? 0 :
              EstimateHeaderBytes("cookie", cookie);
            string cookies = resource.GetCookies();
            int cookiesLength = string.IsNullOrEmpty(cookies) ? 0 :
              EstimateHeaderBytes("cookie", cookies);
            // When the cookie header is as long as or longer than GetCookies, nothing extra is
            // added; the total is never reduced here.
            if (cookiesLength > cookieLength)
            {
                size += cookiesLength - cookieLength;
            }

            if (string.IsNullOrEmpty(resource.GetRequestHeader("host")))
            {
                // A host header is synthesized only when none is present. UriBuilder throws on a
                // URL it cannot parse.
                size += EstimateHeaderBytes("host", new UriBuilder(resource.RequestUrl).Host);
            }

            return size;
        }

        /// <summary>
        /// Estimate the byte size of the resource response, including its HTTP response headers.
        /// </summary>
        /// <param name="resource">PageSpeedResource to estimate</param>
        /// <returns>Estimated total size of the request</returns>
        public static int EstimateResponseBytes(PageSpeedResource resource)
        {
            // Relies on lengths stored on the resource rather than re-estimating headers as the
            // request side does.
            return resource.ResponseHeadersLength + resource.ResponseBodyLength;
        }

        /// <summary>
        /// Determine if a resource is compressible based on its content type and other features.
        /// </summary>
        /// <param name="resource">PageSpeedResource to check</param>
        /// <returns>Whether or not the given resource is compressible</returns>
        public static bool IsCompressibleResource(PageSpeedResource resource)
        {
            bool compressible = false;

            // Any resource type not listed below, including Other and Redirect, stays not
            // compressible.
            switch (resource.GetResourceType())
            {
                case PageSpeedResourceType.Html:
                case PageSpeedResourceType.Text:
                case PageSpeedResourceType.Css:
                case PageSpeedResourceType.JavaScript:
                    {
                        compressible = true;
                        break;
                    }

                case PageSpeedResourceType.Image:
                    {
                        // Of the image formats, only BMP is treated as compressible; other formats
                        // are left as they are.
                        if (resource.GetImageType() == PageSpeedImageType.BMP)
                        {
                            compressible = true;
                        }

                        break;
                    }
            }

            return compressible;
        }

        /// <summary>
        /// Parse cache-control directives from a header string into a (k,v) dictionary
        /// </summary>
        /// <param name="header">Header to parse</param>
        /// <param name="directiveMap">Dictionary of output cache-control directives</param>
        /// <returns>Whether or not the directive list in the header was successfully parsed.</returns>
        public static bool GetHeaderDirectives(string header, Dictionary<string, string> directiveMap)
        {
            bool retVal = true;
            // The enumerator is driven until GetNext returns false, after which IsDone and IsError
            // describe how it stopped.
            PageSpeedDirectiveEnumerator directiveEnumerator = new PageSpeedDirectiveEnumerator(header);

            string key = null;
            string value = null;

            // Read all directives from the header.
            while (directiveEnumerator.GetNext(ref key, ref value))
            {
                // An empty key aborts the whole parse and discards directives already collected,
                // so callers never see a partial map.
                if (string.IsNullOrEmpty(key))
                {
                    LoggerSingleton.Log?.Debug("PageSpeedResourceUtility.GetHeaderDirectives - Received empty key.");
                    directiveMap.Clear();

                    return false;
                }

                // Keys are lowercased so lookups such as "no-cache" match regardless of header
                // casing. A repeated directive keeps its last value.
                directiveMap[key.ToLowerInvariant()] = value;
            }

            // Verify all directives were read.
            if (!directiveEnumerator.IsError && !directiveEnumerator.IsDone)
            {
                LoggerSingleton.Log?.Debug("PageSpeedResourceUtility.GetHeaderDirectives - Failed to reach terminal state.");
                retVal = false;
            }
            else if (directiveEnumerator.IsError)
            {
                retVal = false;
            }

            if (!retVal)
                directiveMap.Clear();

            return retVal;
        }

        /// <summary>
        /// Check if the resource contains an explicit no-cache freshness lifetime.
        /// </summary>
        /// <param name="resource">PageSpeedResource to check</param>
        /// <returns>Whether or not the PageSpeedResource contains an explicit no-cache specifier.</returns>
        public static bool HasExplicitNoCacheDirective(PageSpeedResource resource)
        {
            // Parse cache control directives from the header
            Dictionary<string, string> directiveMap = new Dictionary<string, string>();
            // An unparseable cache-control header is treated as no-cache, which makes every caller
            // that depends on this check err toward not caching.
            if (!GetHeaderDirectives(resource.GetResponseHeader("cache-control"), directiveMap))
            {
                LoggerSingleton.Log?.Debug("PageSpeedResourceUtility.HasExplicitNoCacheDirective - Failed to parse cache control directives for url '{0}'", resource.RequestUrl);
                return true;
            }

            // Check for no-cache and no-store directive flags
            if (directiveMap.ContainsKey("no-cache"))
                return true;
            if (directiveMap.ContainsKey("no-store"))
                return true;

            // Check for max-age of 0
            string maxAgeStr;
            long maxAge;
            // Only an exact max-age of 0 counts here. A negative or non-numeric max-age falls
            // through to the later checks.
            if (directiveMap.TryGetValue("max-age", out maxAgeStr) && long.TryParse(maxAgeStr, out maxAge) && (maxAge == 0))
                return true;

            // Check for expires in the past
            string expireStr = resource.GetResponseHeader("expires");
            // An expires value that parses, even one in the past, does not return true here; only
            // an unparseable one does.
            DateTime expireTime;
            // (if header exists but we can't parse the time, treat as expired per RFC semantics)
            if (!string.IsNullOrEmpty(expireStr) && !ParseTimeValuedHeader(expireStr, out expireTime))
                return true;

            // Check for pragma
            string pragmaHeader = resource.GetResponseHeader("pragma");
            // Assumes GetResponseHeader returns a non-null string for a missing header; a null
            // would throw.
            if (-1 != pragmaHeader.IndexOf("no-cache", StringComparison.OrdinalIgnoreCase))
                return true;

            // Check vary
            string varyHeader = resource.GetResponseHeader("vary");
            // "Vary: *" means any request detail may change the response, so it is treated as
            // uncacheable.
            if (-1 != varyHeader.IndexOf('*'))
                return true;

            return false;
        }

        /// <summary>
        /// Check if the resource contains an explicit freshness lifetime in its response headers.
        /// </summary>
        /// <param name="resource">PageSpeedResource to check</param>
        /// <returns>Whether or not the PageSpeedResource contains an explicit freshness lifetime.</returns>
        public static bool HasExplicitFreshnessLifetime(PageSpeedResource resource)
        {
            TimeSpan freshnessLifetimeMsec;
            // A no-cache directive also returns true here, so a zero lifetime still counts as
            // explicit.
            return GetFreshnessLifetimeMSec(resource, out freshnessLifetimeMsec);
        }

        /// <summary>
        /// Checks if the given HTTP status code corresponds analogous to a cacheable response.
        /// </summary>
        /// <param name="statusCode">HTTP response status code.</param>
        /// <returns>Whether or not the response corresponds to a cacheable response.</returns>
        public static bool IsCacheableResourceStatusCode(int statusCode)
        {
            bool isCacheable = false;

            switch (statusCode)
            {
                case 200:
                case 203:      // non-authoritative info
                case 206:      // partial content
                    {
                        isCacheable = true;
                        break;
                    }

                // A 304 is kept in the cacheable group alongside 200, 203 and 206. All other
                // codes, including other 2xx and 301, return false.
                case 304:      // not modified - cacheable if we have the headers.
                    {
                        isCacheable = true;
                        break;
                    }
            }

            return isCacheable;
        }

        /// <summary>
        /// Determine if the given PageSpeedResourceType represents a "likely" static resource.
        /// </summary>
        /// <param name="type">Resource type to check</param>
        /// <returns>Whether or not the resource type is likely static.</returns>
        public static bool IsLikelyStaticResourceType(PageSpeedResourceType type)
        {
            bool isLikelyStatic = false;

            switch (type)
            {
                case PageSpeedResourceType.Css:
                case PageSpeedResourceType.Image:
                case PageSpeedResourceType.JavaScript:
                case PageSpeedResourceType.Flash:
                    {
                        isLikelyStatic = true;
                        break;
                    }

                // Redirects count as likely static.
                case PageSpeedResourceType.Redirect:
                    {
                        isLikelyStatic = true;
                        break;
                    }

                case PageSpeedResourceType.Other:
                default:
                    {
                        break;
                    }
            }

            return isLikelyStatic;
        }

        /// <summary>
        /// Parse a time-valued header.
        /// </summary>
        /// <param name="time">DateTime-formatted header string to parse</param>
        /// <param name="result">Return value: parsed DateTime</param>
        /// <returns>Whether or not the time-valued header was successfully parsed.</returns>
        public static bool ParseTimeValuedHeader(string time, out DateTime result)
        {
            result = DateTime.MinValue;
            // DateTime.TryParse uses the invariant culture and loose formats, so the result does not
            // vary by machine locale. Empty or null input returns false with MinValue.
            return !string.IsNullOrEmpty(time) && DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }

        /// <summary>
        /// Determines the freshness lifetime of a resource.
        /// </summary>
        /// <param name="resource">PageSpeedResource to check</param>
        /// <param name="freshnessLifetimeMSec">Time after which this resource is considered too stale for the cache.</param>
        /// <returns>Whether or not the freshness lifetime of the resource was found.</returns>
        public static bool GetFreshnessLifetimeMSec(PageSpeedResource resource, out TimeSpan freshnessLifetimeMSec)
        {
            freshnessLifetimeMSec = TimeSpan.Zero;

            // If the resource contains an explicit "no-cache" freshness directive,
            // treat this as a default freshness lifetime of zero.
            if (HasExplicitNoCacheDirective(resource))
                return true;

            string cacheControlHeader = resource.GetResponseHeader("cache-control");
            Dictionary<string, string> directiveMap = new Dictionary<string, string>();
            if (!GetHeaderDirectives(cacheControlHeader, directiveMap))
            {
                LoggerSingleton.Log?.Debug("PageSpeedResourceUtility.GetFreshnessLifetimeMSec - Failed to parse cache control directives for url '{0}'", resource.RequestUrl);
            }
            else
            {
                // Check for "max-age" specifier.
                string maxAgeStr;
                int maxAge;
                // Parsed as int, unlike the long parse in HasExplicitNoCacheDirective. A max-age
                // above int.MaxValue fails here and falls through to expires. Example:
                // "max-age=3600" gives one hour.
                if (directiveMap.TryGetValue("max-age", out maxAgeStr) && int.TryParse(maxAgeStr, out maxAge))
                {
                    freshnessLifetimeMSec = new TimeSpan(0, 0, 0, maxAge);
                    return true;
                }
            }

            // If we did not find the "max-age" from the "cach-control" header, check for "expires" header.
            string expireTimeStr = resource.GetResponseHeader("expires");
            if (String.IsNullOrEmpty(expireTimeStr))
                return false;   // Neither 'max-age' nor 'expires' directive found. Return.

            // Lifetime is expires minus date. Without a parseable date header, no lifetime can be
            // found even when expires is valid.
            string issueTimeStr = resource.GetResponseHeader("date");
            DateTime issueTime;
            // Unparseable 'date' header - we're unable to determine the freshness lifetime of this resource.
            if (!ParseTimeValuedHeader(issueTimeStr, out issueTime))
                return false;

            DateTime expireTime;
            // Unparseable 'expires' header - treat the resource as already expired, per RFC semantics.
            if (!ParseTimeValuedHeader(expireTimeStr, out expireTime))
                return true;

            // Calculate freshnessLifetimeMsec from difference between issue and expire times.
            freshnessLifetimeMSec = (TimeSpan)(expireTime - issueTime);
            if (freshnessLifetimeMSec.TotalMilliseconds < 0)
                freshnessLifetimeMSec = TimeSpan.Zero;

            return true;
        }

        /// <summary>
        /// Determines if the given resource is cacheable.
        /// 
        /// This function compares the freshness lifetime to zero.  For checking if a resource is
        /// cacheable regardless of whether it has a freshness lifetime, use
        /// IsHeuristicallyCacheable instead.
        /// </summary>
        /// 
        /// <param name="resource">Resource to check.</param>
        /// <returns>Whether the given resource is cacheable.</returns>
        public static bool IsCacheableResource(PageSpeedResource resource)
        {
            TimeSpan freshnessLifetimeMsec;
            if (GetFreshnessLifetimeMSec(resource, out freshnessLifetimeMsec))
            {
                // A zero lifetime from no-cache or a past expires makes the resource not
                // cacheable, even with a cacheable status code.
                if (freshnessLifetimeMsec.TotalMilliseconds <= 0)
                    return false;
                return true;
            }
            else
                return IsHeuristicallyCacheable(resource);
        }

        /// <summary>
        /// Given the URL and headers of a HTTP GET response, determine if we should try
        /// to cache it even if there's no explicit freshness lifetime.
        /// </summary>
        /// <param name="resource">Resource to check.</param>
        public static bool IsHeuristicallyCacheable(PageSpeedResource resource)
        {
            // Explicit lifetimes are decided by IsCacheableResource, so this heuristic path
            // declines them.
            if (HasExplicitFreshnessLifetime(resource))
            {
                LoggerSingleton.Log?.Debug("PageSpeedResourceUtility.IsHeuristicallyCacheable - Received a resource with explicit freshness lifetime.");
                return false;
            }

            Dictionary<string, string> directiveMap = new Dictionary<string, string>();
            if (!GetHeaderDirectives(resource.GetResponseHeader("cache-control"), directiveMap))
            {
                LoggerSingleton.Log?.Debug("PageSpeedResourceUtility.IsHeuristicallyCacheable - Failed to parse cache control directives for url '{0}'", resource.RequestUrl);
                return false;
            }

            // Check for must-revalidate flag
            if (directiveMap.ContainsKey("must-revalidate"))
                return false;

            string rawUrl = resource.RequestUrl;
            // If there is a query string, we treat it as non cacheable based on RFC 2616 (see Section 13.9)
            if (-1 != rawUrl.IndexOf('?'))
            {
                return false;
            }

            if (!IsCacheableResourceStatusCode(resource.StatusCode))
                return false;

            return true;
        }

        /// <summary>
        /// Determines whether the given resource can be cached in a public proxy.
        /// </summary>
        public static bool IsProxyCacheableResource(PageSpeedResource resource)
        {
            // Check if cacheable.
            if (!IsCacheableResource(resource))
                return false;

            Dictionary<string, string> directiveMap = new Dictionary<string, string>();
            if (!GetHeaderDirectives(resource.GetResponseHeader("cache-control"), directiveMap))
            {
                return false;
            }

            // Check for private flag.
            string dummy;
            // Only the presence of "private" matters; any value attached to it is ignored.
            if (directiveMap.TryGetValue("private", out dummy))
                return false;

            return true;
        }

        /// <summary>
        /// Determine if the given PageSpeedResource should be cached indefinitely in a resource cache.
        /// </summary>
        /// <param name="resource">Resource to check.</param>
        /// <returns>Whether a resource is "likely static," that is, it should be cached indiefinitely.</returns>
        public static bool IsLikelyStaticResource(PageSpeedResource resource)
        {
            bool isLikelyStatic = true;

            // Check if status code is a cacheable status code
            if (!IsCacheableResourceStatusCode(resource.StatusCode))
            {
                isLikelyStatic = false;
            }
            // Check if resource is cacheable
            else if (!IsCacheableResource(resource))
            {
                isLikelyStatic = false;
            }
            // Check if resource type is a "likely" static type
            else if (!IsLikelyStaticResourceType(resource.GetResourceType()))
            {
                isLikelyStatic = false;
            }

            return isLikelyStatic;
        }
    
    public static string GetDomainFromHost(string host)
        { 
            string domain = null;

            IPAddress Ip;

            // IP literals have no domain and return null, as do null and empty hosts.
            if(!string.IsNullOrEmpty(host) && !IPAddress.TryParse(host,out Ip))
            {
                List<string> labels = new List<string>();
                // skip spaces and empty host names
                foreach(string label in host.Split('.'))
                {
                    string trimmed = label.Trim();
                    if(trimmed.Length > 0)
                        labels.Add(trimmed);
                    // sanity
                    else if(labels.Count > 0)
                        break;
                }
                int labelsCount = labels.Count;
                if (labelsCount > 1 && ((labels[labelsCount- 1].Length >= 3) || ((labels[labelsCount- 1].Length == 2) && (labelsCount > 2))))
                {
                    StringBuilder sb = new StringBuilder(); 

                    for (int i = labelsCount - (labels[labelsCount- 1].Length == 2 ? 3 : 2); i < labelsCount; ++i)
                    {
                        if(0 < sb.Length)
                            sb.Append('.');

                        sb.Append(labels[i]);
                    }   

                    domain = sb.ToString();
                }
            }
 
            return domain;
        }
    }
}
