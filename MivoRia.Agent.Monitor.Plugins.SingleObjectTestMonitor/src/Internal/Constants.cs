/*
 * Gathers the string and character constants the test monitor shares: its name and scheme
 * identifiers, HTTP and override header names, separators, masking text, certificate markers, CA
 * bundle paths and temporary directory names. Static fields are initialized in textual order, so
 * the newline fields must stay above the certificate markers built from them.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal
{
    internal static class Constants
    {
        #region SNO Constants

        public const string MonitorName = "Mivoria Single Object (SNO) Test Monitor";
        public const string MonitorSnoSchemeId = "cp-sno-http";
        public const string MonitorSnoSecureSchemeId = "cp-sno-https";
        public const string SnoSchemeId = "http";
        public const string SnoSecureSchemeId = "https";

        /// <summary>
        /// Header names from the HTTP region that are grouped as non-HTTP headers; it is a mutable
        /// list shared by every caller, so adding to it affects all of them.
        /// </summary>
        public static readonly List<string> NonHttpHeaders = new List<string>()
        {
            DnsOverride,
            RequestOverride,
            SniOverride,
            RequestDelay,
            RequestBlock,
            DnsResolverOverride
        };

        /// <summary>
        /// Must precede BeginCertificate and EndCertificate: moved below them, those markers would
        /// be built while this field is still null, and null concatenates as an empty string, so
        /// they would lose every line break.
        /// </summary>
        private static readonly string NewLine = Environment.NewLine;
        private static readonly string DoubleNewLines = NewLine + NewLine;

        #endregion SNO Constants

        #region HTTP

        public const string Accept = "Accept";
        public const string AcceptCharSet = "Accept-Charset";
        public const string AcceptEncoding = "Accept-Encoding";
        public const string AcceptLanguage = "Accept-Language";
        public const string CacheControl = "Cache-Control";
        public const string Connection = "Connection";
        public const string Cookie = "Cookie";
        public const string DnsOverride = "Dns-Override";
        public const string DnsResolverOverride = "Dns-Resolver-Override";
        public const string Host = "Host";
        public const string Pragma = "Pragma";
        public const string Referer = "Referer";
        public const string RequestBlock = "Request-Block";
        public const string RequestDelay = "Request-Delay";
        public const string RequestOverride = "Request-Override";
        public const string SniOverride = "Sni-Override";
        public const string UserAgent = "User-Agent";        
        public const string Expect = "Expect";        

        #endregion HTTP

        #region Curl

        public const char Comma = ',';
        public const char SemiColon = ';';
        public const string HeaderSeparator = ":";
        public const char CookieAssignment = '=';
        public const int MaxCookieParts = 2;
        public const int NonHttpError = 0;

        #endregion Curl

        #region Misc
        public const char SingleSpace = ' ';
        /// <summary>
        /// Matches one character that is neither a word character nor a digit; since \w already
        /// covers digits, the \d only restates that.
        /// </summary>
        public const string WordsDigitsRegex = @"[^\w\d]";
        public const string ProxyTypeHttp = "http://";
        public const string Http = "http";
        public const string Https = "https";
        public const string MaskedData = "*****";
        
        /// <summary>
        /// Header names followed by a colon and no value.
        /// </summary>
        public const string ExpectEmpty = "Expect:";
        public const string HostEmpty = "Host:";
        private const string CertificateHeaderSeparator = "==================";
        /// <summary>
        /// With a newline of \n, BeginCertificate yields \n, the separator line, \n, the BEGIN line
        /// and \n; EndCertificate yields \n, the END line and two more newlines.
        /// </summary>
        public static readonly string BeginCertificate = NewLine + CertificateHeaderSeparator + NewLine + "-----BEGIN CERTIFICATE-----" + NewLine;
        public static readonly string EndCertificate = NewLine + "-----END CERTIFICATE-----" + Constants.DoubleNewLines;
        #endregion Misc

        #region Cacert file
        /// <summary>
        /// System bundle path that CaCertificatesProviderLinux copies from; the bundle file name
        /// below holds no directory.
        /// </summary>
        public const string CaCertificateFilePathLinux = "/etc/ssl/certs/ca-certificates.crt"; // Debian (ca-certificates)
        public const string CaBundleFileName = "MivoRia-Ca-Bundle.crt";
        #endregion Cacert file

        #region Directories
        public const string TemporaryCookieDirName = "TempCookies";
        public const string TemporaryKerberosDirName = "TempKrb";
        #endregion Directories

    }
}
