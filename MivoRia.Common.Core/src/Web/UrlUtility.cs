using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Common.Core.Web
{
    /// <summary>
    /// Collection of common URL related tasks and methods
    /// </summary>
    public static class UrlUtility
    {
        /// <summary>
        /// The character set consisting of the characters using which a URL path starts.
        /// </summary>
        public static readonly char[] StartOfUrlPathCharacters = new char[] { '/', '?', '#' };

        /// <summary>
        /// Regular expression for parsing the background attribute of a table data or table heading HTML element (i.e., td or th) based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementBackground = new Regex(@"^(t[dh])(.*?)\sbackground\s*=(\s*[""'][^""']+[""']|\S+)(.*)", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// Regular expression for parsing the codebase attribute of an applet or object HTML element based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementCodebase = new Regex(@"^(applet|object)(.*?)\scodebase\s*=(\s*[""'][^""']+[""']|\S+)(.*)", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// Regular expression for parsing the href attribute of a link or base HTML element based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementHref = new Regex(@"^(link|base)(.*?)\shref\s*=(\s*[""'][^""']+[""']|\S+)(.*)", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// Regular expression for parsing the start of a scrript, noscript, or frame HTML element based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementScriptOrFrameStart = new Regex(@"^((?:no)?script|i?frame)", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// Regular expression for parsing the end of a scrript, noscript, or frame HTML element based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementScriptOrFrameEnd = new Regex(@"^/\s*((?:no)?script|i?frame)", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// Regular expression for parsing the src attribute of an applet, embed, frame, iframe, imb, input, script, or xml HTML element based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementSrc = new Regex(@"^(applet|embed|i?frame|img|input|script|xml)(.*?)\ssrc\s*=(\s*[""'][^""']+[""']|\S+)(.*)", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// Regular expression for parsing the type attribute of a style HTML element based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementStyle = new Regex(@"^(style)(.*?)\stype\s*=(\s*[""'][^""']+[""']|\S+)(.*)", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// Regular expression for parsing an attribute of an HTML element based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementAttribute = new Regex(@"^(\w+)\s*=(\s*[""'][^""']+[""']|\S+)(.*)", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// Regular expression for parsing an attribute without a value of an HTML element based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementAttributeWithoutValue = new Regex(@"^(\w+)\s*(.*)", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// Regular expression for parsing the end of an HTML object element based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementObjectEnd = new Regex(@"(.*?)<\s*/\s*object\s*>", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// Regular expression for parsing the param attribute of an HTML object element based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementObjectParam = new Regex(@"^\s*(param)(.*?)\svalue\s*=(\s*[""'][^""']+[""']|\S+)(.*)", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// Regular expression for parsing the content of an HTML style element based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementStyleContentImport = new Regex(@"^\s*\@import(?:\s+url\s*\()?(\s*[""'][^""']+[""']|\S+)\)?\s*;", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// Regular expression for parsing the value of the name attribute of an HTML param object style element based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementObjectParamNameMovie = new Regex(@"\s*name\s*=\s*[""']?movie[""']?\s*", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// Regular expression for parsing the rel attribute of a link HTML element based on backwards compatability and best practices recommendations.
        /// </summary>
        private static readonly Regex RegexHtmlElementLinkRelIcon = new Regex(@"rel\s*=\s*['""]?(?:shortcut)?\s*icon\s*['""]?", (RegexOptions.Compiled | RegexOptions.IgnoreCase));

        /// <summary>
        /// The character set consisting of the characters using which a URL path ends.
        /// </summary>
        private static readonly char[] EndOfUrlPathCharacters = new char[] { '?', '#' };

        /// <summary>
        /// The scheme separator consisting of standard representation of a URL scheme (i.e. "://").
        /// </summary>
        public const string SchemeColonSlashes = @"://";

        /// <summary>
        /// The scheme consisting of standard representation of a URL scheme for HTTP (i.e. "http") without being followed by ":///".
        /// </summary>
        public const string SchemeHttpWithoutColonSlashes = @"http";

        /// <summary>
        /// The scheme consisting of standard representation of a URL scheme for HTTPS (i.e. "https") without being followed by ":///".
        /// </summary>
        public const string SchemeHttpsWithoutColonSlashes = @"https";

        /// <summary>
        /// The scheme consisting of standard representation of a URL scheme for HTTP (i.e. "http://").
        /// </summary>
        public const string SchemeHttp = @"http://";

        /// <summary>
        /// The scheme consisting of standard representation of a URL scheme for HTTPS (i.e. "https://").
        /// </summary>
        public const string SchemeHttps = @"https://";

        /// <summary>
        /// The maximum number of recursive URL decodes that will be performed when comparing URLs.
        /// </summary>
        private const int MaxUrlDecodeRecursions = 3;

        /// <summary>
        /// Pattern that consists of RFC 1808 that describes the format of a URL.
        /// </summary>
        private const string UrlPattern = @"(\s*[""'][^""']+[""']|\S+)";

        /// <summary>
        /// Pattern that consists of RFC 1808 that describes the format of a URL.
        /// </summary>
        private const string UrlPatternAndMore = @"(\s*[""'][^""']+[""']|\S+)(.*)";

        /// <summary>
        /// The object type representing the base element.
        /// </summary>
        private const string HtmlElementTypeBase = @"base";

        /// <summary>
        /// The object type representing the link element.
        /// </summary>
        private const string HtmlElementTypeLink = @"link";

        /// <summary>
        /// The object type representing the link element that matches the rel attribute given expression
        /// </summary>
        private const string HtmlElementTypeLinkAttributeRel = @"rel";

        /// <summary>
        /// The object type representing the link element that matches the rel attribute matches icon
        /// </summary>
        private const string HtmlElementTypeLinkAttributeRelIcon = @"icon";

        /// <summary>
        /// The text value representing the link element attribute rel value's stylesheet alternative
        /// </summary>
        private const string HtmlElementTypeLinkAttributeRelStylesheet = @"stylesheet";

        /// <summary>
        /// The object type representing the object element.
        /// </summary>
        private const string HtmlElementTypeObject = @"object";

        /// <summary>
        /// The object type representing the style element.
        /// </summary>
        private const string HtmlElementTypeStyle = @"style";

        /// <summary>
        /// The text value representing the style element's css type alternative
        /// </summary>
        private const string HtmlElementTypeStyleAttributeTypeCss = @"text/css";

        /// <summary>
        /// Match pattern for extracting the second level domain for a given absolute URL.
        /// </summary>
        private const string SecondLevelDomainMatchPattern = @"([\w\-]+\.)?(?<secondLevelDomain>([\w\-]+))\.[a-z]{2,3}(\.[a-z]{2})?$";

        /// <summary>
        /// A collection of regular expressions that will be used to find the URL attributes of HTML elements.
        /// </summary>
        private static readonly Regex[] RegexChecks = new Regex[] { RegexHtmlElementSrc, RegexHtmlElementCodebase, RegexHtmlElementHref, RegexHtmlElementStyle, RegexHtmlElementBackground };

        /// <summary>
        /// Regular expression to identify URL-encoded data.
        /// </summary>
        private static readonly Regex RegexUrlEncoded = new Regex(@"(?:%[0-9A-Fa-f]{2}|\+)", (RegexOptions.Compiled));

        /// <summary>
        /// Regular expression to identify key/value combinations in a CGI string.
        /// </summary>
        private static readonly Regex RegexCgiKeyValuePair = new Regex(@"^\s*([^=]+)=(.*)$", (RegexOptions.Compiled));

        /// <summary>
        /// Regular expression to identify hosts with applied ports.
        /// </summary>
        private static readonly Regex RegexHostWithPort = new Regex(@"^\s*(\S+):(\d{2,5})\s*$", (RegexOptions.Compiled));

        private static readonly Regex RegexStartWithHttp = new Regex(@"^http://", (RegexOptions.IgnoreCase | RegexOptions.Compiled));

        /// <summary>
        /// Regular expression to check if a URL starts with HTTP or HTTPs.
        /// </summary>
        private static readonly Regex RegexStartWithHttpOrHttps = new Regex(@"^https?://", (RegexOptions.IgnoreCase | RegexOptions.Compiled));

        /// <summary>
        /// Regular expression to check if a URL starts with a scheme.
        /// </summary>
        private static readonly Regex RegexStartWithScheme = new Regex(@"^((?:[a-z]+:)?//)", (RegexOptions.IgnoreCase | RegexOptions.Compiled));

        /// <summary>
        /// Regular expression to check if a URL is an about: URL.
        /// </summary>
        private static readonly Regex RegexAbout = new Regex(@"^(?:https?://)?about:", (RegexOptions.Compiled));

        /// <summary>
        /// Regular expression to replace carriage return or new line characters.
        /// </summary>
        private static readonly Regex RegexReplaceWhitespace = new Regex(@"[\r\n]", (RegexOptions.Compiled));

        /// <summary>
        /// Definition for a delegate that will handle and parse all of the URLs within an HTML document.
        /// </summary>
        public delegate void HandleParsedUriDelegate(string url, Uri uri, string htmlElementType, IDictionary<string, string> dictionaryAttributes, string urlParent);

        /// <summary>
        /// Provides a wrapper for calling system TryCreate and verify that the URI is not empty to avoid assert in SystemDotUri.AbsoluteUri
        /// </summary>
        /// <param name="uriString">A System.String that identifies the resource to be represented by the System.Uri
        /// instance. This string must be a well-formed URI according to RFC 2396 or
        /// can be used as a relative URI to create an absolute URI.</param>
        /// <param name="uriKind">The type of uriString, either relative or absolute.</param>
        /// <param name="result">When this method returns, contains the new System.Uri instance created using uriString or null
        /// if reference is not created successfully.</param>
        /// <returns>
        /// true if reference was created successfully; otherwise, false.
        /// </returns>
        public static bool UriTryCreate(string uriString, UriKind uriKind, out Uri result)
        {
            bool status;

            // The host check rejects absolute results that have an empty host, so callers can read
            // Host and AbsoluteUri without running into empty values.
            status = Uri.TryCreate(uriString, uriKind, out result) && IsUriRelativeOrHostValid(result);
            if (!status)
            {
                result = null;
            }

            return status;
        }

        /// <summary>
        /// Provides a wrapper for calling system TryCreate and verify that the URI is not empty to avoid assert in SystemDotUri.AbsoluteUri
        /// </summary>
        /// <param name="baseUri">
        /// A System.URI object that represents the absolute URI to combine with relativeUri.
        /// </param>
        /// <param name="relativeUri">
        /// A System.URI object or a System.String that represents the relative URI to combine with
        /// baseUri.
        /// </param>
        /// <param name="result">
        /// When this method returns, contains the new System.Uri instance created using baseUri and relativeUri
        /// or null if reference is not created successfully.
        /// </param>
        /// <returns>
        /// true if reference was created successfully; otherwise, false.
        /// </returns>
        public static bool UriTryCreate(Uri baseUri, Uri relativeUri, out Uri result)
        {
            bool status;

            status = Uri.TryCreate(baseUri, relativeUri, out result) && IsUriRelativeOrHostValid(result);
            if (!status)
            {
                result = null;
            }

            return status;
        }

        /// <summary>
        /// Provides a wrapper for calling system TryCreate and verify that the URI is not empty to avoid assert in SystemDotUri.AbsoluteUri
        /// </summary>
        /// <param name="baseUri">
        /// A System.URI object that represents the absolute URI to combine with relativeUri.
        /// </param>
        /// <param name="relativeUri">
        /// A System.URI object or a System.URI object or a System.String that represents the relative URI to combine with
        /// baseUri.
        /// </param>
        /// <param name="result">
        /// When this method returns, contains the new System.Uri instance created using baseUri and relativeUri
        /// or null if reference is not created successfully.
        /// </param>
        /// <returns>
        /// true if reference was created successfully; otherwise, false.
        /// </returns>
        public static bool UriTryCreate(Uri baseUri, string relativeUri, out Uri result)
        {
            bool status;

            status = Uri.TryCreate(baseUri, relativeUri, out result) && IsUriRelativeOrHostValid(result);
            if (!status)
            {
                result = null;
            }

            return status;
        }

        /// <summary>
        /// Helper method for checking if a Uri is valid for our TryParse and TryCreate wrappers
        /// </summary>
        /// <param name="uri">The Uri being checked -- we do not want TryParse/Create to create an empty Uri</param>
        /// <returns>Was the Uri valid?</returns>
        private static bool IsUriRelativeOrHostValid(Uri uri)
        {
            // Relative URIs pass this check because they have no host to check.
            return ((!uri.IsAbsoluteUri || !string.IsNullOrEmpty(uri.Host)));
        }

        /// <summary>
        /// Convenience wrapper around System.Uri.TryCreate that is safe against lack of RelativeOrAbsolute support in Mono's 1.1 and 1.2 versions of the Uri class
        /// </summary>
        /// <param name="uriString">A System.String that identifies the resource to be represented by the System.Uri
        /// instance. This string must be a well-formed URI according to RFC 2396 or
        /// can be used as a relative URI to create an absolute URI.</param>
        /// <param name="uriKind">The type of uriString, either relative or absolute.</param>
        /// <param name="result">When this method returns, contains the new System.Uri instance created using uriString or null
        /// if reference is not created successfully.</param>
        /// <returns>
        /// true if reference was created successfully; otherwise, false.
        /// </returns>
        public static bool SafeTryCreate(string uriString, UriKind uriKind, out Uri result)
        {
            // Relative is tried first, so a string that parses both ways comes back relative.
            if (UriKind.RelativeOrAbsolute == uriKind)
            {
                bool isRelative = UriTryCreate(uriString, UriKind.Relative, out result);

                if (!isRelative)
                {
                    return UriTryCreate(uriString, UriKind.Absolute, out result);
                }

                return isRelative;
            }
            else
            {
                return UriTryCreate(uriString, uriKind, out result);
            }
        }

        /// <summary>
        /// Apply a port override to a redirection URI so that tests can run through varied HTTP environments with proxyied and non-proxied support
        /// </summary>
        /// <param name="parentUrl">A System.URI object that represents the originating target of the request [formed as either http: or https:]</param>
        /// <param name="redirUrl">A System.URI object that represents location field on an HTTP redirect [forced as either https: or http: since we don't cross domains]</param>
        /// <returns>A System.URI object for redirUrl with a port override applied according to the specific states of parentUrl</returns>
        public static Uri ApplyRedirectionUrlPortOverride(Uri parentUrl, Uri redirUrl)
        {
            Uri redirect = redirUrl;

            string parentScheme = parentUrl.Scheme;
            string redirScheme = redirUrl.Scheme;
            string parentHost = parentUrl.Host;
            string redirHost = redirUrl.Host;

            int parentPort = parentUrl.Port;

            // if we anticipate that there's to be a port override, it is only because we want to apply a port that is a non-default port for its scheme
            if ((parentScheme == redirScheme) && (parentHost == redirHost) && (UrlUtility.GetDefaultPortForScheme(parentScheme) != parentPort) && (redirUrl.Port == UrlUtility.GetDefaultPortForScheme(redirScheme)))
            {
                // the parentUrl uses a non-default port for the same scheme and host, force ports to converge
                UriBuilder uriBuilder = new UriBuilder(redirUrl);
                uriBuilder.Port = parentPort;
                redirect = uriBuilder.Uri;
            }

            // if anything else is different, the redirection is left as it is

            return redirect;
        }

        /// <summary>
        /// Try to run the main method without the need to build a URL giving the parent
        /// </summary>
        /// <param name="parentUrlStr">A System.String that represents the originating target of the original request</param>
        /// <param name="redirUrl">A System.URI object that represents location field on an HTTP redirect [forced as either https: or http: since we don't cross domains]</param>
        /// <returns>A System.URI object for redirUrl with a port override applied according to the specific states of parentUrl</returns>
        public static Uri ApplyRedirectionUrlPortOverride(string parentUrlStr, Uri redirUrl)
        {
            Uri parentUrl;

            if (!UriTryCreate(parentUrlStr, UriKind.Absolute, out parentUrl))
            {
                // do nothing with the URL if the passed parent is broken
                return redirUrl;
            }

            return UrlUtility.ApplyRedirectionUrlPortOverride(parentUrl, redirUrl);
        }

        /// <summary>
        /// Run the port override operation based entirely on strings
        /// </summary>
        /// <param name="parentUrlStr">A System.String that represents the originating target of the original request</param>
        /// <param name="redirUrlStr">A System.String that represents the redirectoring location destination</param>
        /// <returns>A System.URI object for redirUrlStr with a port override applied according to the specific states of parentUrlStr</returns>
        public static Uri ApplyRedirectionUrlPortOverride(string parentUrlStr, string redirUrlStr)
        {
            Uri parentUrl, redirUrl;

            // Unlike the overload that takes a Uri redirect, this returns null rather than the
            // input when either string does not parse.
            if (!UriTryCreate(parentUrlStr, UriKind.Absolute, out parentUrl) || !UriTryCreate(redirUrlStr, UriKind.Absolute, out redirUrl))
            {
                // do nothing with the URL if the passed parent is broken or if the redirect isn't correct to parse from a URL object
                return null;
            }

            return UrlUtility.ApplyRedirectionUrlPortOverride(parentUrl, redirUrl);
        }

        /// <summary>
        /// Try to parse the hostname for a string, return a host name and a optional port number if specified, and get an IP address object as well.
        /// Before starting, the host string may actually be a URL with a host - we can check this.
        /// If it is a URL with a specific host in it, we can pull out that host part and alter the contents of the host variable string.
        /// </summary>
        /// <param name="host">The value of a host string that may or may not have a port added to it - by reference, it may also be explicitly cut down (ref ignored on true results)</param>
        /// <param name="address">The string's equal host IP address when host is parseable, null otherwise 1-1</param>
        /// <param name="port">The port value that matches for the host by reference, if one is explicitly mentioned; if not, it leaves the /port unchanged</param>
        /// <returns>True if the host combination is acceptable; otherwise false.</returns>
        public static bool TryParse(ref string host, out IPAddress address, ref int port)
        {
            Uri uri;
            Match match;
            bool parsed = UriTryCreate(host, UriKind.Absolute, out uri);

            if (parsed)
            {
                // if this is a URL, there may be a port embedded
                host = uri.Host;
                port = uri.Port;

                // IMPORTANT- IgnoredResult-- (in other words, if this fails, there's still success but address will be equal to null)
                IPAddress.TryParse(host, out address);
            }
            else if (IPAddress.TryParse(host, out address))
            {
                parsed = true;
            }
            else
            {
                // The "name:port" form needs a port of 2 to 5 digits. For example, "h:8080" sets
                // port 8080, while "h:8" matches nothing and returns false.
                match = RegexHostWithPort.Match(host);
                if (match.Success)
                {
                    host = match.Groups[1].ToString();
                    // int.Parse cannot fail here, because the pattern allows at most 5 digits,
                    // which fits in an int.
                    port = int.Parse(match.Groups[2].ToString(), CultureInfo.InvariantCulture);

                    // IMPORTANT- IgnoredResult-- (in other words, if this fails, there's still success but address will be equal to null)
                    IPAddress.TryParse(host, out address);
                }
            }

            // A plain host name with no port returns false, and host and port are left unchanged.
            return parsed;
        }

        /// <summary>
        /// Attempt to parse a given string as an IP address; if it is not an IP address, attempt to resolve the hostname;
        /// If the string is a valid Uniform Resource Indicator (URI), cut down the host to be the value of its serial form.
        /// </summary>
        /// <param name="host">Either an IP address or hostname - if it is a URI, the value is reduced so as to find the real hostname only or serial IP address</param>
        /// <returns>An IP address that matches host - guaranteed to not be null as long as the hostname can be resolved-- it matches IPv4/6 depending on the IP address of the host</returns>
        /// <exception>ArgumentNullException Parameter resolves to a null string - or - Parameter could not resolve to an IP address or a known host name string.</exception>
        public static IPAddress GetIPAddressFromHost(ref string host)
        {
            Uri uri;
            IPAddress address = null;

            if (UriTryCreate(host, UriKind.Absolute, out uri))
            {
                host = uri.Host;
            }

            if (!IPAddress.TryParse(host, out address))
            {
                // Dns.GetHostEntry throws when the name cannot be resolved. The first returned
                // address is used whatever its family.
                address = Dns.GetHostEntry(host).AddressList[0];
            }

            return address;
        }

        /// <summary>
        /// Attempt to parse a given string as an IP address; if it is not an IP address, attempt to resolve the hostname;
        /// If the string is a valid Uniform Resource Indicator (URI), cut down the host to be the value of its serial form.
        /// </summary>
        /// <param name="isIPv6Enabled">The test does or does not support IPv6</param>
        /// <param name="host">Either an IP address or hostname - if it is a URI, the value is reduced so as to find the real hostname only or serial IP address</param>
        /// <returns>An IP address that matches host - guaranteed to not be null as long as the hostname can be resolved-- it matches IPv4/6 depending on the IP address of the host</returns>
        /// <exception>ArgumentNullException Parameter resolves to a null string - or - Parameter could not resolve to an IP address or a known host name string.</exception>
        public static IPAddress GetIPAddressFromHost(bool isIPv6Enabled, ref string host)
        {
            Uri uri;
            IPAddress result = null;

            if (UriTryCreate(host, UriKind.Absolute, out uri))
            {
                host = uri.Host;
            }

            if (!IPAddress.TryParse(host, out result))
            {
                IPAddress[] addressList = Dns.GetHostEntry(host).AddressList;
                result = addressList[0];

                // 16 bytes is an IPv6 address and 4 bytes is IPv4. The first address of the wanted
                // family is picked, and the first address overall is kept when none matches.
                int byteCount = isIPv6Enabled ? 16 : 4;

                if (result.GetAddressBytes().Length != byteCount)
                {
                    foreach (IPAddress address in addressList)
                    {
                        if (address.GetAddressBytes().Length == byteCount)
                        {
                            result = address;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Determines whether the specified URLs are equal based on partial comparison.
        /// </summary>
        /// <param name="url1">The URL being compared.</param>
        /// <param name="url2">The URL to which the URL is being compared.</param>
        /// <returns>true if the specified URLs are equal; otherwise, false.</returns>
        public static bool AreUrlsEqual(string url1, string url2)
        {
            return (AreUrlsEqual(url1, url2, 0, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Determines whether the specified URLs are equal based on partial comparison.
        /// </summary>
        /// <param name="url1">The URL being compared.</param>
        /// <param name="url2">The URL to which the URL is being compared.</param>
        /// <param name="comparison">One of the enumeration values that specifies the rules for the comparison.</param>
        /// <returns>true if the specified URLs are equal; otherwise, false.</returns>
        /// <exception cref="System.ArgumentException">comparision is not a StringComparison enumeration value.</exception>
        public static bool AreUrlsEqual(string url1, string url2, StringComparison comparison)
        {
            return (AreUrlsEqual(url1, url2, 0, comparison));
        }

        /// <summary>
        /// Parses HTML body and parses all of the embedded URLs.
        /// </summary>
        /// <param name="htmlData">The binary content of the HTML body.</param>
        /// <param name="urlParent">The parent URL or URL path for resolution of embedded URLs.</param>
        /// <param name="delHandleParsedUri">
        /// A System.Uri.HandleParsedUriDelegate delegate that represents the callback method that that
        /// handles an URI being parsed.
        /// </param>
        public static void ParseHtmlUrls(byte[] htmlData, string urlParent, UrlUtility.HandleParsedUriDelegate delHandleParsedUri)
        {
            if (htmlData == null || htmlData.Length == 0)
            {
                return;
            }

            UrlUtility.ParseHtmlUrls(System.Text.Encoding.UTF8.GetString(htmlData), urlParent, delHandleParsedUri);
        }

        /// <summary>
        /// Parses HTML body and parses all of the embedded URLs.
        /// </summary>
        /// <param name="htmlContent">The text content of the HTML body.</param>
        /// <param name="urlParent">The parent URL or URL path for resolution of embedded URLs.</param>
        /// <param name="delHandleParsedUri">
        /// A System.Uri.HandleParsedUriDelegate delegate that represents the callback method that that
        /// handles an URI being parsed.
        /// </param>
        public static void ParseHtmlUrls(string htmlContent, string urlParent, UrlUtility.HandleParsedUriDelegate delHandleParsedUri)
        {
            if (string.IsNullOrEmpty(htmlContent))
            {
                return;
            }

            Dictionary<string, string> dictionaryAttributes = new Dictionary<string, string>();
            bool unclosedTag;
            int countScripts = 0;
            int offsetStart = 0;
            int offsetEnd = 0;
            int offsetTag = -1;
            int htmlEndLoc = 0;
            int offsetCommentChunk = 0;
            Match match;
            string content;
            string elementContent;
            string htmlElementLocaleStr = null;
            string url, urlAlt;
            string urlIcon = null;
            string urlIconAttributes = null;
            string htmlElementType = null;
            string scriptOrFrameFilter = null;
            string urlParentPath = null;

            Uri urlBase = null;

            // Without a valid absolute parent, only absolute URLs can be accepted, because
            // relative ones have nothing to resolve against.
            UriKind uriKind = String.IsNullOrEmpty(urlParent) || !UrlUtility.UriTryCreate(urlParent, UriKind.Absolute, out urlBase) ? UriKind.Absolute : UriKind.RelativeOrAbsolute;

            if (null != urlBase)
            {
                string urlBaseString = urlBase.ToString();

                if (!String.IsNullOrEmpty(urlBaseString))
                {
                    urlParentPath = UrlUtility.GetUrlParentPath(urlBase);
                }

                if (null == urlParentPath)
                {
                    // if the parent path is invalid, only absolute URLs can be used
                    uriKind = UriKind.Absolute;
                }
            }

            ////
            // this entire block is designed to loop through the HTML of a document,
            // grabbing URLs that are considered to be links,
            // considering that some link containing HTML element contents are not to be considered as such
            // i.e., script tags (and iframe considered as close enough) that hold actual HTML content
            // we make the effort to exclude and recurse so that we don't discover false links for an actual web page.
            ////
            while (-1 < offsetStart && offsetStart < htmlContent.Length)
            {
                // offsetTag holds the '<' already found by the previous pass. Reusing it avoids
                // searching again; -1 means a fresh search is needed.
                offsetEnd = (-1 == offsetTag) ? htmlContent.IndexOf('<', offsetStart) : offsetTag;

                if (-1 == offsetEnd)
                {
                    // we didn't have anything worth our while here
                    break;
                }

                // From here, offsetStart and offsetEnd point just past '<', at the first character
                // of the tag name.
                offsetStart = offsetEnd = (offsetEnd + 1);

                htmlEndLoc = htmlContent.IndexOf('>', offsetStart);

                // A result of -1 means there is no closing '>' anywhere, so the rest of the
                // document cannot hold a complete tag.
                if (0 >= htmlEndLoc)
                {
                    // skip onward, or, if it's a problem tag, escape this logic
                    if (-1 == htmlEndLoc)
                    {
                        break;
                    }

                    // whether the result was 0, it is an issue and should not have happened
                    offsetTag = -1;

                    continue;
                }

                // there was an HTML comment inside, so skip it...
                offsetTag = htmlContent.IndexOf('<', offsetStart);

                // Another '<' before this tag's '>' means the current chunk is not a simple tag.
                // The two cases are a comment that contains markup, or a stray '<' that is skipped
                // by restarting at the inner '<'.
                if (((-1 < offsetTag) && (offsetTag < htmlEndLoc)))
                {
                    // it was a valid HTML comment like <!--comment-->
                    if (htmlContent[offsetStart].Equals('!'))
                    {
                        // is it a multi-line comment
                        if (offsetStart == htmlContent.IndexOf("!--", offsetStart))
                        {
                            // it was actually (also) a multi-line comment
                            offsetStart++;
                            // Comments are skipped up to the matching "-->" (3 characters), so
                            // tags inside a comment are never reported.
                            offsetTag = -1;

                            // peak ahead of the current chunk and
                            // try to find where the end of a multi-line comment is that contains an embedded tag...
                            offsetCommentChunk = htmlContent.IndexOf("-->", offsetStart);
                            if (0 <= offsetCommentChunk)
                            {
                                offsetStart = (offsetCommentChunk + 3);
                            }
                            else
                            {
                                // there was no closing comment
                                offsetStart = -1;
                            }
                        }
                        else
                        {
                            // there was nothing to match,
                            // just move on until we find another exit loop condition
                            offsetStart = (htmlEndLoc + 1);
                            offsetTag = -1;
                        }
                    }
                    else
                    {
                        // there was nothing there to worry about...
                        offsetStart = offsetTag;
                        continue;
                    }
                }
                else
                {
                    // we need to ensure that the next tag continues the movement of the primary loop
                    // before we do any RegEx, match assignments, or continue execution errantly
                    offsetStart = offsetTag;

                    // grab the current element chunk
                    content = htmlContent.Substring(offsetEnd, htmlEndLoc - offsetEnd).Trim();

                    // lets just assume that after all this,
                    // an unclosed tag will be the main context,
                    // as it is rare to have an unclosed 'link' tag
                    unclosedTag = false;

                    if (content.Length != 0)
                    {
                        if (content[0].Equals('/'))
                        {
                            // try getting the closing script or frame implied...
                            // this only needs to match, because we'll know that for any given rule
                            // [no]script or frame, its name always equals the explict activator recursion
                            if (0 < countScripts)
                            {
                                // ensure that (originally) when one closes a no/script implied multi stacked iframe,
                                // the multi-iframe vars are accurately parsed in their implied nesting structure
                                match = RegexHtmlElementScriptOrFrameEnd.Match(content);
                                if (match.Success && String.Equals(scriptOrFrameFilter, match.Groups[1].ToString(), StringComparison.OrdinalIgnoreCase))
                                {
                                    // we presently have a value
                                    // decrement your values like a good iframe should when it is told to...
                                    countScripts--;
                                }
                            }
                        }
                        else if (content[0].Equals('!'))
                        {
                            // skip onward, this is either mal-formed or not a tag we'd be concerned with
                            if (content.IndexOf("!--", 0) == 0)
                            {
                                // it was actually a multiline comment
                                // ignore the value of ! after the angle bracket and start at --
                                offsetEnd++;
                                offsetTag = -1;

                                // peak ahead of the current chunk and
                                // try to find where the end of a multi-line comment is
                                offsetCommentChunk = htmlContent.IndexOf("-->", offsetEnd);

                                // restore the primary loop movement to after the comment has closed
                                // (if the value is set and greater than zero)
                                if (0 <= offsetCommentChunk)
                                {
                                    offsetStart = (offsetCommentChunk + 3);
                                }
                                else
                                {
                                    // there was no closing comment
                                    offsetStart = -1;
                                }
                            }
                        }
                        else
                        {
                            // A trailing '/' marks a self-closing tag. It is cut off so it does
                            // not end up in the URL, and such a tag never opens a script or frame
                            // block.
                            if (content[content.Length - 1].Equals('/'))
                            {
                                unclosedTag = true;
                                content = content.Substring(0, content.Length - 1);
                            }

                            // perform url translation against main HTML element body
                            content = content.Replace('\n', ' ');

                            // Patterns are tried in RegexChecks order, and at most one URL is
                            // taken per tag. Every path that gets past a match ends with break.
                            foreach (Regex regex in RegexChecks)
                            {
                                match = regex.Match(content);

                                if (!match.Success)
                                {
                                    continue;
                                }

                                urlAlt = null;

                                htmlElementType = match.Groups[1].ToString();

                                // Groups 2 and 4 are the text before and after the URL attribute.
                                // Together they form the attribute string handed to ApplyUrl and
                                // the icon check.
                                htmlElementLocaleStr = String.Format(CultureInfo.InvariantCulture, "{0} {1}", match.Groups[2].ToString(), match.Groups[4].ToString()).Trim();

                                url = UrlUtility.ParseUrlQuotes(match.Groups[3].ToString());

                                if (string.IsNullOrEmpty(url))
                                {
                                    break;
                                }

                                // Inside a script, noscript or frame block, URLs are not reported,
                                // though the block's own start tag was already reported above.
                                if (0 < countScripts)
                                {
                                    // the user doesn't want to see anything in a script block, or in a recursed frame from a no/script block (denoted by its value greater than 0)
                                    break;
                                }

                                // For style, group 3 is the type attribute rather than a URL. Only
                                // text/css blocks are scanned for @import lines between this '>'
                                // and the next '<'.
                                if (htmlElementType.Equals(HtmlElementTypeStyle, StringComparison.OrdinalIgnoreCase))
                                {
                                    if (url.Equals(HtmlElementTypeStyleAttributeTypeCss, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // offsetTag is the next '<' in the document. A positive
                                        // length means the style element has body text before any
                                        // further tag.
                                        if ((0 < (offsetTag - 1 - htmlEndLoc)))
                                        {
                                            elementContent = htmlContent.Substring(htmlEndLoc + 1, offsetTag - 1 - htmlEndLoc).Trim();

                                            while (0 < elementContent.Length)
                                            {
                                                match = RegexHtmlElementStyleContentImport.Match(elementContent);

                                                if (!match.Success)
                                                {
                                                    break;
                                                }

                                                urlAlt = UrlUtility.ParseUrlQuotes(match.Groups[1].ToString());

                                                if (!string.IsNullOrEmpty(urlAlt))
                                                {
                                                    UrlUtility.ApplyUrl(urlAlt, urlParent, ref urlParentPath, htmlElementType, dictionaryAttributes, uriKind, htmlElementLocaleStr, delHandleParsedUri);
                                                }

                                                // Each matched @import is consumed in turn. The scan
                                                // stops at the first line that is not an @import, so
                                                // imports after other rules are not found.
                                                elementContent = elementContent.Substring(match.Groups[0].ToString().Length).Trim();
                                            }

                                            urlAlt = null;
                                        }
                                    }
                                }
                                else if (htmlElementType.Equals(HtmlElementTypeObject, StringComparison.OrdinalIgnoreCase))
                                {
                                    // handle object tags specially,
                                    // it's probably weird that we found an object,
                                    // but we must test for it until HTML5 usage is considered common

                                    // we want to make sure that we loop through the object and find the param-- cut out where it's supposed to be
                                    elementContent = htmlContent.Substring(htmlEndLoc + 1);
                                    elementContent = UrlUtility.RegexReplaceWhitespace.Replace(elementContent, " ");
                                    match = RegexHtmlElementObjectEnd.Match(elementContent);

                                    if (match.Success)
                                    {
                                        elementContent = match.Groups[1].ToString();
                                    }
                                    else
                                    {
                                        elementContent = String.Empty;
                                    }

                                    // offsetStart and offsetEnd are reused here as offsets into
                                    // elementContent, not into the document. They are put back
                                    // below only when the object has a body.
                                    offsetEnd = 0;

                                    while (offsetEnd < elementContent.Length)
                                    {
                                        offsetStart = (elementContent.IndexOf('<', offsetEnd));
                                        if (-1 == offsetStart || offsetStart == (elementContent.Length - 1) || elementContent.Substring(offsetStart + 1).Trim().IndexOf(@"/object", 0, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            offsetEnd = (elementContent.IndexOf('>', offsetEnd));
                                            if (-1 == offsetEnd)
                                            {
                                                break;
                                            }

                                            // Handles "<>" by stepping past the empty tag.
                                            if ((offsetEnd - offsetStart) == 1)
                                            {
                                                offsetEnd++;
                                            }
                                            else
                                            {
                                                string param = elementContent.Substring(offsetStart + 1, offsetEnd - offsetStart);
                                                match = RegexHtmlElementObjectParam.Match(param, 0, param.Length);

                                                if (match.Success)
                                                {
                                                    // Only a param named "movie" yields a URL, and the
                                                    // name may appear before or after the value
                                                    // attribute.
                                                    if (RegexHtmlElementObjectParamNameMovie.Match(match.Groups[2].ToString()).Success ||
                                                        RegexHtmlElementObjectParamNameMovie.Match(match.Groups[4].ToString()).Success)
                                                    {
                                                        // IMPORTANT-- allow it to pass to the following code
                                                        urlAlt = UrlUtility.ParseUrlQuotes(match.Groups[3].ToString());
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        offsetEnd = (offsetEnd + 1);
                                                    }
                                                }
                                                else
                                                {
                                                    offsetEnd = (offsetEnd + 1);
                                                }
                                            }
                                        }
                                    }

                                    if (0 < elementContent.Length)
                                    {
                                        // there's a chance that the param is nested inside the content of an object-- if so, we need to bypass this content
                                        offsetStart = (htmlEndLoc + elementContent.Length + 1);

                                        // ensure that we don't exit because the tag is tied to the object - there are more fish in the sea (pun intended)
                                        offsetTag = -1;
                                    }
                                }
                                else
                                {
                                    // we just stop with the 'url' that was passed to us
                                    urlAlt = url;

                                    if (htmlElementType.Equals(HtmlElementTypeLink, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // A link is treated as an icon when its rel contains
                                        // "icon" or "shortcut icon". Icons are set aside so they
                                        // are reported after the whole page, which lets a later
                                        // base element still apply to them.
                                        if (RegexHtmlElementLinkRelIcon.Match(htmlElementLocaleStr).Success)
                                        {
                                            // only the first icon is kept, it is applied after the whole document was parsed
                                            if (null != urlIcon)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                urlIcon = urlAlt;
                                                urlIconAttributes = htmlElementLocaleStr;

                                                break;
                                            }
                                        }
                                    }
                                }

                                // urlAlt stays null for a style element (whose imports were
                                // already reported) and for an object element with no movie param.
                                if (urlAlt == null)
                                {
                                    break;
                                }

                                UrlUtility.ApplyUrl(urlAlt, urlParent, ref urlParentPath, htmlElementType, dictionaryAttributes, uriKind, htmlElementLocaleStr, delHandleParsedUri);

                                break;
                            }

                            // Only a non-self-closing script, noscript, frame or iframe start tag
                            // opens a block. Nested tags of other kinds in this group do not
                            // change the count.
                            if (!unclosedTag)
                            {
                                // match the opening scrip tag for recursion
                                match = RegexHtmlElementScriptOrFrameStart.Match(content);

                                if (match.Success)
                                {
                                    if (countScripts == 0)
                                    {
                                        // do not recurse any other archetypal opening values, if already bootstrapped
                                        scriptOrFrameFilter = match.Groups[1].ToString();

                                        countScripts = 1;
                                    }
                                    else if (String.Equals(scriptOrFrameFilter, match.Groups[1].ToString(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        // if we already found the selected no/script tag from our filter, just recurse if needed and continue (this implies a multi-nested frame)
                                        countScripts++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            ////
            // save the icon till last since we don't know, if we found one that is "better"
            ////
            if (null != urlIcon)
            {
                // The first icon is reported last, using the final value of urlParentPath after
                // any base elements.
                UrlUtility.ApplyUrl(urlIcon, urlParent, ref urlParentPath, HtmlElementTypeLink, dictionaryAttributes, uriKind, urlIconAttributes, delHandleParsedUri);
            }
        }

        /// <summary>
        /// Resolves and returns an absolute URL based on the original document for the given relative URL.
        /// </summary>
        /// <param name="parentUrlPath">An absolute URL where relative URLS should be resolved.</param>
        /// <param name="urlPath">A relative URL that is used to produce absolute URLs.</param>
        /// <param name="filterAnchorMark">Whether a named anchor should be removed from the URL.</param>
        /// <returns>Returns an absolute URL that reoslves the given relative URL.</returns>
        public static string ResolveUrl(string parentUrlPath, string urlPath, bool filterAnchorMark)
        {
            string url = null;

            if (!String.IsNullOrEmpty(urlPath))
            {

                if (filterAnchorMark)
                {
                    // Filter the named anchor...
                    int position = urlPath.IndexOf('#');
                    if (0 <= position)
                    {
                        urlPath = urlPath.Substring(0, position);
                    }

                    // An encoded '#' ("%23") is cut as well, so a fragment written that way is
                    // removed.
                    position = urlPath.IndexOf(@"%23");
                    if (0 <= position)
                    {
                        urlPath = urlPath.Substring(0, position);
                    }
                }

                Uri uriCandidate;
                if (!String.IsNullOrEmpty(urlPath) && SafeTryCreate(urlPath, UriKind.RelativeOrAbsolute, out uriCandidate))
                {
                    // Without a parent, a relative reference is returned unresolved.
                    if (uriCandidate.IsAbsoluteUri || string.IsNullOrEmpty(parentUrlPath))
                    {
                        // the URL was already absolute, leave it alone
                        url = urlPath;
                    }
                    else
                    {
                        url = ConvertRelativeToAbsoluteUrl(parentUrlPath, urlPath);
                    }
                }
            }

            return url;
        }

        /// <summary>
        /// Converts a relative URL to its absolute counterpart using a known parent.
        /// </summary>
        /// <param name="parentUrlPath">The parent URL.</param>
        /// <param name="relativeUrl">The relative URL to be converted</param>
        /// <returns>An absolute, formatted URL based on a parent URL and relative url path.</returns>
        public static string ConvertRelativeToAbsoluteUrl(string parentUrlPath, string relativeUrl)
        {
            StringBuilder builderUrl = new StringBuilder();
            int offset = -1;
            bool appendRelative = false;
            bool isInitialPath = true;

            // The loop runs again only while nothing has been built. That happens after a leading
            // "./" or "../" is consumed, so "../../x" strips one parent segment per pass.
            while (0 < relativeUrl.Length && builderUrl.Length == 0)
            {
                switch (relativeUrl[0])
                {
                    case '/':

                        // The "//" form is honoured only on the first pass. After "./" or "../"
                        // has been consumed, a later "//" falls to the root-relative branch.
                        if (isInitialPath && 1 < relativeUrl.Length && relativeUrl[1].Equals('/'))
                        {
                            offset = parentUrlPath.IndexOf(':');

                            if (0 < offset)
                            {
                                builderUrl.AppendFormat(CultureInfo.InvariantCulture, @"{0}{1}", parentUrlPath.Substring(0, (offset + 1)), relativeUrl);
                            }
                        }
                        else
                        {
                            offset = (8 < parentUrlPath.Length ? parentUrlPath.IndexOf('/', 8) : -1);

                            if (0 <= offset)
                            {
                                builderUrl.AppendFormat(CultureInfo.InvariantCulture, @"{0}{1}", parentUrlPath.Substring(0, (offset + 1)), relativeUrl.Substring(1));
                            }
                            else
                            {
                                builderUrl.AppendFormat(CultureInfo.InvariantCulture, @"{0}{1}", parentUrlPath, relativeUrl);
                            }
                        }

                        break;

                    case '.':

                        if (1 < relativeUrl.Length)
                        {
                            switch (relativeUrl[1])
                            {
                                case '/':
                                    relativeUrl = relativeUrl.Substring(2);
                                    appendRelative = true;
                                    break;

                                case '.':

                                    if (2 < relativeUrl.Length && relativeUrl[2].Equals('/'))
                                    {
                                        relativeUrl = relativeUrl.Substring(3);
                                        offset = parentUrlPath.LastIndexOf('/');

                                        // make sure that our offset is still within the parent domain value, after double slash
                                        if (8 < offset)
                                        {
                                            parentUrlPath = parentUrlPath.Substring(0, offset);
                                        }
                                    }
                                    else
                                    {
                                        // A name that only starts with ".." (such as "..x") is
                                        // kept as a normal relative segment.
                                        appendRelative = true;
                                    }
                                    break;

                                default:
                                    appendRelative = true;
                                    break;
                            }

                            if (appendRelative)
                            {
                                builderUrl.AppendFormat(CultureInfo.InvariantCulture, @"{0}/{1}", parentUrlPath, relativeUrl);
                            }
                        }
                        else
                        {
                            // A lone "." resolves to the parent itself.
                            builderUrl.Append(parentUrlPath);
                        }
                        break;

                    default:
                        builderUrl.AppendFormat(CultureInfo.InvariantCulture, @"{0}/{1}", parentUrlPath, relativeUrl);
                        break;
                }

                if (isInitialPath)
                {
                    isInitialPath = false;
                }
            }

            // Reached when the relative value was fully consumed (for example "./") or the parent
            // had no ':' for a "//" reference. The parent is returned unchanged in that case.
            if (builderUrl.Length == 0)
            {
                builderUrl.Append(parentUrlPath);
            }

            return builderUrl.ToString();
        }

        /// <summary>
        /// URL encode data unless it was previously URL encoded.
        /// </summary>
        /// <param name="data">Data as given in a request.</param>
        /// <returns>URL encoded data.</returns>
        public static string UrlEncodeData(string data)
        {
            // The input is returned unchanged when it is null or when it already contains any
            // "%xx" sequence or '+'.
            string encodedData = data;

            if (data != null && !UrlUtility.RegexUrlEncoded.Match(data).Success)
            {
                StringBuilder sb = new StringBuilder(2 * data.Length);
                Match match;
                string[] keyValues = data.Split(new char[] { '&' });

                foreach (string keyValue in keyValues)
                {
                    // Only the value is encoded and the key is kept as is. For example, "a=b c&d"
                    // becomes "a=b+c&d". A part without '=' is encoded as a whole.
                    match = UrlUtility.RegexCgiKeyValuePair.Match(keyValue);

                    if (sb.Length > 0)
                    {
                        sb.Append('&');
                    }

                    if (match.Success)
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", match.Groups[1].ToString(), HttpUtility.UrlEncode(match.Groups[2].ToString()));
                    }
                    else
                    {
                        sb.Append(HttpUtility.UrlEncode(keyValue));
                    }
                }

                encodedData = sb.ToString();
            }

            return encodedData;
        }

        /// <summary>
        /// Returns the scheme, authority and parent path components of a System.Uri instance based on a given URL string.
        /// </summary>
        /// <param name="url">A valid URL in string format that should be converted into a System.Uri instance.</param>
        /// <returns>The URL parent path; otherwise, null.</returns>
        public static string GetUrlParentPath(string url)
        {
            string urlParentPath = null;

            Uri uri;

            if (UrlUtility.UriTryCreate(url, UriKind.Absolute, out uri))
            {
                urlParentPath = UrlUtility.GetUrlParentPath(uri);
            }

            return (urlParentPath);
        }

        /// <summary>
        /// Returns the scheme, authority and parent path components of a specified System.Uri instance.
        /// </summary>
        /// <param name="uri">A valid URI.</param>
        /// <returns>The string that contains the scheme, authority and parent path components of the given URI; otherwise, null.</returns>
        public static string GetUrlParentPath(Uri uri)
        {
            StringBuilder result = null;

            if (((null != uri) && !String.IsNullOrEmpty(uri.ToString())))
            {
                result = new StringBuilder();
                // Authority includes a non-default port, for example "h:8080".
                result.AppendFormat(CultureInfo.InvariantCulture, "{0}://{1}", uri.Scheme, uri.Authority);

                string path = uri.AbsolutePath;
                int locIndex = path.LastIndexOf('/');

                if (0 < locIndex)
                {
                    result.Append(path, 0, locIndex);
                }
            }

            if (result == null)
            {
                return null;
            }

            return result.ToString();
        }

        /// <summary>
        /// Parses and removes quotes from a given URL.
        /// </summary>
        /// <param name="url">The URL that should have quotates removed.</param>
        /// <returns>A URL that no longer contains quotes -- otherwise the original url.</returns>
        public static string ParseUrlQuotes(string url)
        {
            if (url == null)
            {
                return url;
            }

            string parsedUrl = url.Trim();
            int length = parsedUrl.Length;

            // One leading quote is dropped and one closing quote of either kind is dropped. For
            // example, "'a.css'" gives "a.css", "\"a" gives "a", and a lone "'" gives an empty
            // string.
            if (0 < length && (parsedUrl[0].Equals('"') || parsedUrl[0].Equals('\'')))
            {
                parsedUrl = parsedUrl.Substring(1);

                if (0 < (--length) && (parsedUrl[--length].Equals('"') || parsedUrl[length].Equals('\'')))
                {
                    if (0 < length)
                    {
                        parsedUrl = parsedUrl.Substring(0, length).Trim();
                    }
                    else
                    {
                        parsedUrl = String.Empty;
                    }
                }
            }

            return parsedUrl;
        }

        /// <summary>
        /// Returns the default port for a specified URL scheme.
        /// </summary>
        /// <param name="urlScheme">The scheme of the given URL.</param>
        /// <returns>The default port number for a given scheme -- otherwise, 0.</returns>
        public static int GetDefaultPortForScheme(string urlScheme)
        {
            int defaultPort = 0;

            if (!string.IsNullOrEmpty(urlScheme))
            {
                urlScheme = urlScheme.ToLowerInvariant();
                if (urlScheme == Uri.UriSchemeHttp)
                {
                    defaultPort = 80;
                }
                else if (urlScheme == Uri.UriSchemeHttps)
                {
                    defaultPort = 443;
                }
                else if (urlScheme == Uri.UriSchemeFtp)
                {
                    // FTP maps to 20 here. That value is what ApplyRedirectionUrlPortOverride
                    // compares against for ftp URLs.
                    defaultPort = 20;
                }
            }

            return defaultPort;
        }

        /// <summary>
        /// Returns the port as a string in the from of ":80" section for a given URI or string URL.
        /// </summary>
        /// <param name="uri">A URI address that contains the possibility of an explicitly matching port.</param>
        /// <returns>If the address has an explicit port, the port number in string format with a symbolic colon should be returned. -- otherwise, a empty string.</returns>
        public static string GetPortString(Uri uri)
        {
            string port = String.Empty;

            if ((null == uri))
            {
                return port;
            }

            return GetPortString(uri.Scheme, uri.Port);
        }

        /// <summary>
        /// Returns the port as a string in the from of ":80" section for a given URI or string URL.
        /// </summary>
        /// <param name="url">A URL address as string with an implicit or explicit port.</param>
        /// <returns>If the address has an explicit port, the port number in string format with a symbolic colon should be returned. -- otherwise, a empty string.</returns>
        public static string GetPortString(string url)
        {
            string portString = String.Empty;

            if (!string.IsNullOrEmpty(url))
            {
                portString = GetPortString(GetSchemeFromUrl(url), GetPortFromUrl(url));
            }

            return portString;
        }

        /// <summary>
        /// Returns the port as a string in the from of ":80" section for a given URI or string URL.
        /// </summary>
        /// <param name="scheme">The URL uri protocol prefix that terminates with the characters ':+//'.</param>
        /// <param name="port">The implicit or explicit port that corresponds with the role of the uri protocol prefix.</param>
        /// <returns>If the address has an explicit port, the port number in string format with a symbolic colon should be returned. -- otherwise, a empty string.</returns>
        public static string GetPortString(string scheme, int port)
        {
            string portString = String.Empty;

            if (null != scheme)
            {
                // The scheme match is ordinal and case-sensitive. For example, ("http", 80) gives
                // "" while ("HTTP", 80) gives ":80", and ("http", 8080) gives ":8080".
                switch (scheme)
                {
                    case SchemeHttpWithoutColonSlashes:

                        if (port == 80)
                        {
                            port = 0;
                        }
                        break;

                    case SchemeHttpsWithoutColonSlashes:

                        if (port == 443)
                        {
                            port = 0;
                        }
                        break;
                }
            }

            // A port of 0 or below, such as from an unparsable URL, gives an empty string.
            if (0 < port)
            {
                portString = String.Format(CultureInfo.InvariantCulture, ":{0}", port);
            }

            return portString;
        }

        /// <summary>
        /// Return the second level domain part based on a given host name.
        /// </summary>
        /// <param name="host">A hostname</param>
        /// <returns>The second level domain name or an IP address.</returns>
        public static string GetSecondLevelDomainFromHost(string host)
        {
            string secondLevelDomain = null;

            IPAddress address = null;
            Match match = null;

            if (!string.IsNullOrEmpty(host))
            {
                match = Regex.Match(host, SecondLevelDomainMatchPattern, RegexOptions.IgnoreCase);

                if (match.Success)
                {
                    secondLevelDomain = match.Groups["secondLevelDomain"].ToString();
                }
                else if (IPAddress.TryParse(host, out address))
                {
                    secondLevelDomain = address.ToString();
                }
            }

            return secondLevelDomain;
        }

        /// <summary>
        /// Remove the named anchor of a given string URL.
        /// </summary>
        /// <param name="urlPart">A URL as a string</param>
        /// <returns>A URL that doesn't contain a named anchor -- otherwise, the original URL.</returns>
        public static string FilterNamedAnchor(string urlPart)
        {
            string url = urlPart;

            if (!string.IsNullOrEmpty(url))
            {
                // Filter the named anchor...
                int position = url.IndexOf('#');

                if (0 <= position)
                {
                    url = url.Substring(0, position);
                }
            }
            return url;
        }

        /// <summary>
        /// Returns the host component of a given URL in string format.
        /// </summary>
        /// <param name="url">A URL string.</param>
        /// <returns>The host name of a URL; otherwise, null.</returns>
        public static string GetHostFromUrl(string url)
        {
            string host = null;

            if (!string.IsNullOrEmpty(url) && UrlUtility.UriTryCreate(url, UriKind.Absolute, out Uri uri))
            {
                host = uri.Host;
            }

            return host;
        }

        /// <summary>
        /// Returns the path and query of a given URL.
        /// </summary>
        /// <param name="url">A URL</param>
        /// <returns>A URL that contains the path and quary components of the URL. Returns null, if protocol is not found.</returns>
        public static string GetPathAndQueryFromUrl(string url)
        {
            string path = null;

            if (!string.IsNullOrEmpty(url))
            {
                int location = url.IndexOf("//", StringComparison.Ordinal);

                if (0 <= location)
                {
                    location = url.IndexOfAny(UrlUtility.StartOfUrlPathCharacters, location + 2);

                    if (0 < location)
                    {
                        path = url.Substring(location);
                    }
                    else
                    {
                        path = @"/";
                    }
                }
            }

            return path;
        }

        /// <summary>
        /// Returns the path of a given URL.
        /// </summary>
        /// <param name="url">A URL.</param>
        /// <returns>A URL that contains the path component of the URL. Returns null, if protocol is not found.</returns>
        public static string GetPathFromUrl(string url)
        {
            string path = UrlUtility.GetPathAndQueryFromUrl(url);

            if (!string.IsNullOrEmpty(path))
            {
                int location = path.IndexOfAny(UrlUtility.EndOfUrlPathCharacters);

                if (0 <= location)
                {
                    path = path.Substring(0, location);
                }
            }

            return path;
        }

        /// <summary>
        /// Returns the port of a given URL.
        /// </summary>
        /// <param name="url">A URL.</param>
        /// <returns>Port number in the URL; otherwise, 0.</returns>
        public static int GetPortFromUrl(string url)
        {
            int port = 0;

            if (!string.IsNullOrEmpty(url) && UrlUtility.UriTryCreate(url, UriKind.Absolute, out Uri uri))
            {
                port = uri.Port;
            }

            return port;
        }

        /// <summary>
        /// Returns the query of a given URL.
        /// </summary>
        /// <param name="url">A URL.</param>
        /// <returns>Query component of the URL; otherwise, empty.</returns>
        public static string GetQueryFromUrl(string url)
        {
            string query = UrlUtility.GetPathAndQueryFromUrl(url);

            if (!string.IsNullOrEmpty(query))
            {
                int location = query.IndexOfAny(UrlUtility.EndOfUrlPathCharacters);

                if (0 <= location && query[location] == '?')
                {
                    query = query.Substring(location);
                }
                else
                {
                    query = string.Empty;
                }
            }

            return query;
        }

        /// <summary>
        /// Returns the scheme of a given URL.
        /// </summary>
        /// <param name="url">A URL.</param>
        /// <returns>SCheme component of the URL; otherwise, null.</returns>
        public static string GetSchemeFromUrl(string url)
        {
            string scheme = null;

            if (!string.IsNullOrEmpty(url))
            {
                int location = url.IndexOf(UrlUtility.SchemeColonSlashes, StringComparison.Ordinal);

                // Requires at least one character before "://", so "://h" gives null.
                if (0 < location)
                {
                    scheme = url.Substring(0, location);
                }
            }

            return scheme;
        }

        /// <summary>
        /// Breaks URL path into segments (e.g., /abc/def/ghi will be broken into /, abc/, def/, ghi).
        /// </summary>
        /// <param name="url">A URL.</param>
        /// <returns>An array of strings or null.</returns>
        public static string[] GetSegmentsFromUrl(string url)
        {
            List<string> segments = null;

            string path = UrlUtility.GetPathFromUrl(url);

            if (!string.IsNullOrEmpty(path))
            {
                int index = path.IndexOf('/');

                // The path must start with '/'. For example, "/abc/def/ghi" gives "/", "abc/",
                // "def/", "ghi", and "/a/" gives "/", "a/".
                if (index == 0)
                {
                    segments = new List<string> { "/" };

                    int current = 1;
                    int count = path.Length;

                    while (current < count)
                    {
                        index = path.IndexOf('/', current);

                        if (current <= index)
                        {
                            segments.Add(path.Substring(current, (index - current + 1)));
                            current = index + 1;
                        }
                        else
                        {
                            segments.Add(path.Substring(current));
                            break;
                        }
                    }
                }
            }

            return segments?.ToArray();
        }

        /// <summary>
        /// Returns the scheme, host, and port (authority) components of a given URL.
        /// </summary>
        /// <param name="url">A valid URL.</param>
        /// <returns>Autority component of the URL; otherwise, null.</returns>
        public static string GetAuthorityFromUrl(string url)
        {
            string authority = null;

            if (!string.IsNullOrEmpty(url) && UrlUtility.UriTryCreate(url, UriKind.Absolute, out Uri uri))
            {
                authority = uri.Authority;
            }

            return authority;
        }

        /// <summary>
        /// Returns the scheme, host, and port (authority) components of a given URL with out the scheme.
        /// </summary>
        /// <param name="url">A valid URL without the scheme. </param>
        /// <returns>Autority component of the URL; otherwise, null.</returns>
        public static string GetAuthorityFromUrlWithoutProtocol(string url)
        {
            return GetAuthorityFromUrl(SchemeHttp + url);
        }

        /// <summary>
        /// Returns the scheme with the scheme, host, and port (authority) components of a given URL.
        /// </summary>
        /// <param name="url">A valid URL.</param>
        /// <returns>Scheme with the authority component of the URL; otherwise, null.</returns>
        public static string GetSchemeAuthorityFromUrl(string url)
        {
            string schemeAuthority = null;

            if (!string.IsNullOrEmpty(url) && UrlUtility.UriTryCreate(url, UriKind.Absolute, out Uri uri))
            {
                schemeAuthority = string.Format(CultureInfo.InvariantCulture, "{0}://{1}", uri.Scheme, uri.Authority);
            }

            return schemeAuthority;
        }

        /// <summary>
        /// Returns the scheme, host, port (authority), path and quary components of a given URL.
        /// </summary>
        /// <param name="url">A valid URL.</param>
        /// <returns>A combination of autority, path and query of the URL.</returns>
        public static string GetAuthorityPathAndQueryFromUrl(string url)
        {
            string result = null;

            if (!string.IsNullOrEmpty(url))
            {
                int location = url.IndexOf("//", StringComparison.Ordinal);

                if (0 <= location)
                {
                    // Everything after the first "//" is returned, including user info, port,
                    // path, query and fragment.
                    result = url.Substring(location + 2);
                }
            }

            return result;
        }

        #region Private methods

        /// <summary>
        /// Checks if the expected URLs are equals as given.
        /// </summary>
        /// <param name="url1">The first URL to compare.</param>
        /// <param name="url2">The second URL to compare with.</param>
        /// <param name="iteration">The current iteration for ensuring that recursion will be stopped at a max value.</param>
        /// <param name="comparison">There are differnt types of comparison that let you eases the matching mechanizem.</param>
        /// <returns>True if the two URLs are equals; otherwise, false.</returns>
        private static bool AreUrlsEqual(string url1, string url2, int iteration, StringComparison comparison)
        {
            if (url1 == null || url2 == null)
            {
                // Two nulls are equal; a single null is never equal to a string.
                return string.Equals(url1, url2, comparison);
            }

            bool equal = url1.Equals(url2, comparison);

            if (!equal)
            {
                int length1 = url1.Length;
                int length2 = url2.Length;
                int position = 0;

                if (length1 == (length2 - 1) || length2 == (length1 - 1))
                {
                    if (length1 < length2)
                    {
                        position = url2.IndexOf(url1, comparison);
                        equal = (0 == position && url2[(length2 - 1)].Equals('/'));

                        if (!equal && (url1.Length < 8 || -1 == url1.IndexOf('/', 8)))
                        {
                            position = url1.IndexOf('?');
                            equal = (0 < position && string.Equals(string.Format(CultureInfo.InvariantCulture, @"{0}/{1}", url1.Substring(0, position), url1.Substring(position)), url2, comparison));
                        }
                    }
                    else
                    {
                        position = url1.IndexOf(url2, comparison);
                        equal = (0 == position && url1[(length1 - 1)].Equals('/'));

                        if (!equal && (url2.Length < 8 || -1 == url2.IndexOf('/', 8)))
                        {
                            position = url2.IndexOf('?');
                            equal = (0 < position && string.Equals(string.Format(CultureInfo.InvariantCulture, @"{0}/{1}", url2.Substring(0, position), url2.Substring(position)), url1, comparison));
                        }
                    }
                }

                // Encoded forms are decoded at most MaxUrlDecodeRecursions (3) times, so text that
                // stays encoded after each decode still ends the recursion. For example, "%2541"
                // decodes to "%41" and then to "A".
                if (!equal && iteration < UrlUtility.MaxUrlDecodeRecursions)
                {
                    Match match1 = UrlUtility.RegexUrlEncoded.Match(url1);
                    Match match2 = UrlUtility.RegexUrlEncoded.Match(url2);

                    if (match1.Success || match2.Success)
                    {
                        // Only the side that contains "%xx" or '+' is decoded. Note that UrlDecode
                        // also turns '+' into a space.
                        equal = AreUrlsEqual(match1.Success ? HttpUtility.UrlDecode(url1) : url1, match2.Success ? HttpUtility.UrlDecode(url2) : url2, ++iteration, comparison);
                    }
                }
            }

            return equal;
        }

        /// <summary>
        /// Transforms and adds a for the given URL in a relative or absolute path.
        /// </summary>
        /// <param name="url">The URL that should be transform.</param>
        /// <param name="urlParent">The parent URL of the url.</param>
        /// <param name="urlParentPath">A absolute URL without the parent where the relative URLS should be resolved.</param>
        /// <param name="htmlElementType">Type of the HTML element.</param>
        /// <param name="dictionaryAttributes">The dictionary attributes.</param>
        /// <param name="uriKind">The Uri Kind.</param>
        /// <param name="htmlElementAttributes">The HTML element attributes.</param>
        /// <param name="delHandleParsedUri">An instance of a given callback method.</param>
        private static void ApplyUrl(string url, string urlParent, ref string urlParentPath, string htmlElementType, IDictionary<string, string> dictionaryAttributes, UriKind uriKind, string htmlElementAttributes, HandleParsedUriDelegate delHandleParsedUri)
        {
            // Attribute values are HTML-decoded first. For example, "a?x=1&amp;y=2" becomes
            // "a?x=1&y=2".
            url = HttpUtility.HtmlDecode(url);

            if (UrlUtility.SafeTryCreate(url, uriKind, out Uri uri))
            {
                // The same dictionary instance is reused for every URL in a document. It is
                // emptied here, so the callback sees only the current element's attributes and
                // must copy them if it keeps them.
                dictionaryAttributes.Clear();

                Match match;
                string attribute, value, value_alt;

                while (0 < htmlElementAttributes.Length)
                {
                    match = UrlUtility.RegexHtmlElementAttribute.Match(htmlElementAttributes);

                    if (match.Success)
                    {
                        attribute = match.Groups[1].ToString().ToLowerInvariant();
                        value = UrlUtility.ParseUrlQuotes(match.Groups[2].ToString());
                        htmlElementAttributes = match.Groups[3].ToString().Trim();

                        // Only the first occurrence of a repeated attribute is kept. Attribute
                        // names are lower-cased, so "REL" and "rel" count as the same name.
                        if (!dictionaryAttributes.TryGetValue(attribute, out value_alt))
                        {
                            // only the first instance of an attribute for the HTML element is kept
                            dictionaryAttributes.Add(attribute, value);
                        }
                    }
                    else
                    {
                        // A bare attribute such as "async" is stored with a null value.
                        match = UrlUtility.RegexHtmlElementAttributeWithoutValue.Match(htmlElementAttributes);

                        // Stops at text that begins with neither a word nor name=value, so
                        // attributes after it are dropped.
                        if (!match.Success)
                        {
                            break;
                        }

                        attribute = match.Groups[1].ToString().ToLowerInvariant();
                        value = null;
                        htmlElementAttributes = match.Groups[2].ToString().Trim();

                        if (!dictionaryAttributes.TryGetValue(attribute, out value_alt))
                        {
                            dictionaryAttributes.Add(attribute, value);
                        }
                    }
                }

                if (htmlElementType.Equals(UrlUtility.HtmlElementTypeLink, StringComparison.OrdinalIgnoreCase))
                {
                    if (dictionaryAttributes.TryGetValue(UrlUtility.HtmlElementTypeLinkAttributeRel, out value_alt) && null != value_alt)
                    {
                        // ensure that we truely have an icon, else skip it
                        int offset = value_alt.LastIndexOf(UrlUtility.HtmlElementTypeLinkAttributeRelIcon, StringComparison.OrdinalIgnoreCase);

                        // A link is kept only when its rel ends in "icon" (for example "shortcut
                        // icon") or equals "stylesheet".
                        if (((-1 == offset) || ((offset + UrlUtility.HtmlElementTypeLinkAttributeRelIcon.Length) != value_alt.Length)) && !value_alt.Equals(UrlUtility.HtmlElementTypeLinkAttributeRelStylesheet, StringComparison.OrdinalIgnoreCase))
                        {
                            uri = null;

                            // only icons and stylesheets are of interest
                        }
                    }
                    else
                    {
                        uri = null;

                        // links without a rel value are ignored
                    }
                }
                else if (htmlElementType.Equals(UrlUtility.HtmlElementTypeBase, StringComparison.OrdinalIgnoreCase))
                {
                    // A base element is never reported. It changes urlParentPath through the ref
                    // parameter, so every later URL in the same document resolves against it.
                    if (uri.IsAbsoluteUri)
                    {
                        urlParentPath = GetUrlParentPath(uri);
                    }
                    else
                    {
                        // A relative base is resolved against the current parent path first.
                        url = ConvertRelativeToAbsoluteUrl(urlParentPath, uri.ToString());

                        if (UriTryCreate(url, UriKind.Absolute, out uri))
                        {
                            urlParentPath = GetUrlParentPath(uri);
                        }
                    }

                    uri = null;
                }

                if (null != uri)
                {
                    if (!uri.IsAbsoluteUri)
                    {
                        string base_uri = uri.ToString();
                        url = ConvertRelativeToAbsoluteUrl(urlParentPath, base_uri);

                        if (!UriTryCreate(url, UriKind.Absolute, out uri))
                        {
                            uri = null;
                        }
                    }

                    if (((null != uri) && (null != delHandleParsedUri)))
                    {
                        // filter out about: links and anything that is not HTTP or HTTPS
                        if (!UrlUtility.RegexAbout.Match(uri.ToString()).Success)
                        {
                            // Only http and https results reach the callback, so javascript:,
                            // mailto: and similar are dropped here.
                            if (UrlUtility.DoesUrlStartWithHttpOrHttps(url))
                            {
                                delHandleParsedUri.Invoke(url, uri, htmlElementType, dictionaryAttributes, urlParent);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Format the URI query of a given URL string of a query of KeyValue pair to be always url encoded as expected by the service.
        /// </summary>
        /// <param name="url">A string representation of a URL.</param>
        /// <returns>String representation of a URL with the query fragment url encoded; otherwise, the orignal URL.</returns>
        public static string CgiQueryEncode(string url)
        {
            // url must not be null. Only the first '?' splits the base from the query.
            int index = url.IndexOf("?");
            if (index == -1)
            {
                return (url);
            }

            string baseUrl = url.Substring(0, index);
            string query = url.Substring(index + 1);
            if (query.Length == 0)
            {
                return (url);
            }

            string[] keyValue = query.Split(new Char[] { '&' });
            StringBuilder sb = new StringBuilder();
            sb.Append(baseUrl);
            sb.Append("?");
            string delim = string.Empty;
            foreach (string s in keyValue)
            {
                string[] parts = s.Split(new Char[] { '=' });
                string resultItem;
                // A pair with no '=' or with more than one '=' is copied as is.
                if (parts.Length != 2)
                {
                    resultItem = s;
                }
                else
                {
                    string x = System.Web.HttpUtility.UrlDecode(s, System.Text.Encoding.UTF8);
                    // If decoding leaves the pair unchanged, it was not encoded and its value is
                    // encoded now. Otherwise it is left alone so it is not encoded twice.
                    if (s.Equals(x, StringComparison.InvariantCulture))
                    {
                        // at this point we know that the original string was not URL encoded
                        resultItem = string.Format(CultureInfo.InvariantCulture, @"{0}={1}", parts[0], System.Web.HttpUtility.UrlEncode(parts[1], System.Text.Encoding.UTF8));
                    }
                    else
                    {
                        resultItem = s;
                    }
                }

                sb.Append(delim);
                sb.Append(resultItem);
                delim = "&";
            }

            return (sb.ToString());
        }

        /// <summary>
        /// To switch the scheme part of a given URL.
        /// </summary>
        /// <param name="url">The URL for which http protocall should be verified.</param>
        /// <param name="schemeOverride">The scheme to use instead of http://.</param>
        /// <returns>URL with the replaced scheme.</returns>
        public static string ReplaceScheme(string url, string schemeOverride = null)
        {
            // if the url is null / empty, return url as-is
            if (string.IsNullOrEmpty(url)) return url;

            Match match = RegexStartWithScheme.Match(url);
            string hostAndRest = match.Success
                ? url.Substring(match.Groups[1].Length).Trim()
                : url;
            return (schemeOverride ?? SchemeHttp) + hostAndRest;
        }

        /// <summary>
        /// To switch the scheme part of a given URL.
        /// </summary>
        /// <param name="url">The URL for which http protocall should be verified.</param>
        /// <param name="otherScheme">Specifies the scheme that should be observed.</param>
        /// <returns>URL with the switched scheme.</returns>
        public static string SwitchUrlScheme(string url, string otherScheme)
        {
            string modifiedUrl = url;

            if (!string.IsNullOrEmpty(modifiedUrl))
            {
                int location = modifiedUrl.IndexOf(UrlUtility.SchemeColonSlashes);

                if (0 < location)
                {
                    modifiedUrl = string.Format(CultureInfo.InvariantCulture, "{0}{1}", otherScheme, modifiedUrl.Substring(location));
                }
            }

            return modifiedUrl;
        }

        /// <summary>
        /// Checks if a given URL begns with http:// or https:// protocol.
        /// </summary>
        /// <param name="url">The URL for which http protocall should be verified.</param>
        /// <returns>True if the given URL begins with http or https; otherwise, false.</returns>
        public static bool DoesUrlStartWithHttpOrHttps(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return (false);
            }

            Match match = UrlUtility.RegexStartWithHttpOrHttps.Match(url);

            return (match.Success);
        }

        /// <summary>
        /// Checks if a given URL begns with http://.
        /// </summary>
        /// <param name="url">The URL for which http protocall should be verified.</param>
        /// <returns>True if a given URL begins with http://; otherwise, false.</returns>
        public static bool DoesUrlStartWithHttp(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            return RegexStartWithHttp.Match(url).Success;
        }

        /// <summary>
        /// Verifies whether a given URL begins with http:// or https:// protocol. If it doesn't it adds http:// protocol.
        /// </summary>
        /// <param name="url">The URL for which http protocall should be verified.</param>
        /// <returns>URL with http:// or https:// protocol.</returns>
        public static string VerifyUrlBeginsWithHttpOrHttps(string url)
        {
            string httpUrl = (url != null && url.Length > 0) ? url : string.Empty;

            if (!string.IsNullOrEmpty(httpUrl) && !DoesUrlStartWithHttpOrHttps(httpUrl))
            {
                httpUrl = ReplaceScheme(httpUrl);
            }
            return httpUrl;
        }

        /// <summary>
        /// Verifies whether a given URL begins with http:// protocol. If it doesn't it adds http:// protocol.
        /// </summary>
        /// <param name="url">The url for which http:// protocall should be verified.</param>
        /// <returns>URL with http:// protocol.</returns>
        public static string VerifyUrlBeginsWithHttp(string url)
        {
            string httpUrl = (url != null && url.Length > 0) ? url : string.Empty;

            if (!string.IsNullOrEmpty(httpUrl) && !DoesUrlStartWithHttp(httpUrl))
            {
                httpUrl = ReplaceScheme(httpUrl);
            }
            return httpUrl;
        }
    }
}
