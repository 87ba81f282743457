using System;
using System.Text;
using System.Text.RegularExpressions;

namespace MivoRia.Agent.Foundation.String
{
    /// <summary>
    /// Makes host names with wildcards or other characters that Uri rejects (e.g. "*.example.com")
    /// parseable: each such character becomes the token "-x" + 4 lower-case hex digits + "-"
    /// ("-x002a-.example.com"), which survives Uri's lower-casing and is turned back by the reverse.
    /// </summary>
    public static class HostNameUtility
    {
        public static string TokenizeWildcardOrSpecialCharactersInHost(string host)
        {
            if (string.IsNullOrEmpty(host)) return host;

            var sb = new StringBuilder(host.Length);
            foreach (char c in host)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '-')
                    sb.Append(c);
                else
                    sb.Append(TokenPrefix).Append(((int)c).ToString("x4")).Append(TokenSuffix);
            }
            return sb.ToString();
        }

        public static string ReverseTokenizeWildcardOrSpecialCharactersInHost(string host)
        {
            if (string.IsNullOrEmpty(host)) return host;
            return TokenPattern.Replace(host, m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }

        /// <summary>
        /// Host part of "scheme://[user@]host[:port][/...]" without parsing it as a Uri, so a
        /// wildcard host is found too; null when the text has no "://".
        /// </summary>
        public static string ExtractHostFromValidUrl(string url)
        {
            int start = url?.IndexOf("://", StringComparison.Ordinal) ?? -1;
            if (start < 0) return null;
            start += 3;

            int end = url.IndexOfAny(new[] { '/', '?', '#' }, start);
            string authority = end < 0 ? url.Substring(start) : url.Substring(start, end - start);

            authority = authority.Substring(authority.LastIndexOf('@') + 1);
            if (authority.StartsWith("[", StringComparison.Ordinal))
                return authority.Substring(0, authority.IndexOf(']') + 1);

            int colon = authority.IndexOf(':');
            return colon < 0 ? authority : authority.Substring(0, colon);
        }

        private const string TokenPrefix = "-x";
        private const string TokenSuffix = "-";
        private static readonly Regex TokenPattern = new Regex("-x([0-9a-f]{4})-", RegexOptions.CultureInvariant);
    }
}
