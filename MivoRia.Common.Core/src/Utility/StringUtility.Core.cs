using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Web;
using SafeRegex = MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// String helpers of MivoRia.Common.Core (059 holds Replace).
    /// </summary>
    public static partial class StringUtility
    {
        public const char Comma = ',';
        public const char DoubleQuote = '"';
        public const char Tab = '\t';
        public const char Newline = '\n';
        public const char Period = '.';

        /// <summary>
        /// Resolves a macro ${keyword} or ${keyword(p1,p2)}: returns false to leave it as written.
        /// </summary>
        public delegate bool MacroDelegate(string keyword, string[] parameters, out string result);

        private static readonly Regex RegexMacro = new Regex(@"\$\{([A-Za-z_][A-Za-z0-9_]*)(?:\(([^)]*)\))?\}", RegexOptions.Compiled);
        private static readonly ConcurrentDictionary<(string, RegexOptions), SafeRegex.Regex> RegexCache = new ConcurrentDictionary<(string, RegexOptions), SafeRegex.Regex>();
        private static readonly string[] ByteStrings = Enumerable.Range(0, 256).Select(i => i.ToString(CultureInfo.InvariantCulture)).ToArray();

        /// <summary>Longest decimal text of each integer type (sign included).</summary>
        public const int ByteDecimalDigitsLength = 3, ShortDecimalDigitsLength = 6, UshortDecimalDigitsLength = 5, IntDecimalDigitsLength = 11,
            UintDecimalDigitsLength = 10, LongDecimalDigitsLength = 20, UlongDecimalDigitsLength = 20;

        public static string FormatThis(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static string Append(this string text, string other)
        {
            return text + other;
        }

        /// <summary>"major.minor[.build[.revision]]" as four numbers (missing parts 0).</summary>
        public static bool TryParseVersionString(string text, out (int, int, int, int) version)
        {
            bool ok = Version.TryParse(text, out Version parsed);
            version = ok ? (parsed.Major, parsed.Minor, Math.Max(0, parsed.Build), Math.Max(0, parsed.Revision)) : default;
            return ok;
        }

        /// <summary>
        /// Replaces every ${keyword} / ${keyword(p1,p2)} in data by what macroDelegate returns for it.
        /// </summary>
        public static string ComposeMacroData(this string data, MacroDelegate macroDelegate)
        {
            if (string.IsNullOrEmpty(data) || null == macroDelegate)
            {
                return data;
            }
            return RegexMacro.Replace(data, match =>
            {
                string[] parameters = match.Groups[2].Success
                    ? match.Groups[2].Value.Split(',').Select(p => p.Trim()).ToArray()
                    : Array.Empty<string>();
                return macroDelegate(match.Groups[1].Value, parameters, out string result) ? result : match.Value;
            });
        }

        public static string ConvertByteArrayToHexString(this byte[] data)
        {
            return null == data ? null : Convert.ToHexString(data);
        }

        /// <summary>
        /// Hex text (upper or lower case, optional "0x" prefix) to bytes.
        /// </summary>
        public static byte[] ConvertHexStringToByteArray(this string hex)
        {
            if (null == hex)
            {
                return null;
            }
            hex = hex.Trim();
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                hex = hex.Substring(2);
            }
            return Convert.FromHexString(hex);
        }

        /// <summary>
        /// First letters of the words, e.g. "Eastern Standard Time" gives "EST".
        /// </summary>
        public static string Acronymize(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }
            return new string(text.Split(new[] { ' ', '\t', '-', '_' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(word => char.ToUpperInvariant(word[0])).ToArray());
        }

        public static string LowercaseFirstCharacter(this string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToLowerInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// The text in a non-breaking HTML span (see HtmlUtility.Nobr).
        /// </summary>
        public static string Nobr(this string text)
        {
            return HtmlUtility.Nobr(text);
        }

        /// <summary>
        /// Decimal digits of a byte, e.g. 192 gives {'1','9','2'} (cached, do not modify).
        /// </summary>
        public static char[] GetCharArrayFromByte(this byte value)
        {
            return ByteStrings[value].ToCharArray();
        }

        /// <summary>
        /// The text cut or right-padded with spaces to exactly length characters.
        /// </summary>
        public static string GetFixedLengthString(string text, int length)
        {
            text ??= string.Empty;
            return text.Length >= length ? text.Substring(0, length) : text.PadRight(length);
        }

        /// <summary>
        /// Escapes separator and escaper with the escaper character (CSV-like fields).
        /// </summary>
        public static string Escape(string data, char separator, char escaper)
        {
            if (string.IsNullOrEmpty(data) || (data.IndexOf(separator) < 0 && data.IndexOf(escaper) < 0))
            {
                return data;
            }
            var sb = new StringBuilder(data.Length + 8);
            foreach (char c in data)
            {
                if (c == separator || c == escaper)
                {
                    sb.Append(escaper);
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        public static string Unescape(string data, char escaper)
        {
            if (string.IsNullOrEmpty(data) || data.IndexOf(escaper) < 0)
            {
                return data;
            }
            var sb = new StringBuilder(data.Length);
            for (int index = 0; index < data.Length; index++)
            {
                if (data[index] == escaper && index + 1 < data.Length)
                {
                    index++;
                }
                sb.Append(data[index]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A compiled Regex for the pattern, shared between callers (cached per pattern and options).
        /// </summary>
        public static SafeRegex.Regex OptimizeRegularExpression(this string pattern, RegexOptions options = RegexOptions.None, bool useCache = true)
        {
            return useCache
                ? RegexCache.GetOrAdd((pattern, options), key => new SafeRegex.Regex(key.Item1, key.Item2 | RegexOptions.Compiled))
                : new SafeRegex.Regex(pattern, options | RegexOptions.Compiled);
        }

        /// <summary>
        /// Wraps data in escaper; inner escapers get a backslash, and an odd run of trailing backslashes one more.
        /// </summary>
        public static string EscapeViaBackslash(this string data, char escaper)
        {
            if (null == data)
            {
                return new string(escaper, 2);
            }
            int trailing = data.Length - data.TrimEnd('\\').Length;
            string body = (1 == trailing % 2 ? data + "\\" : data).Replace(escaper.ToString(), "\\" + escaper);
            return escaper + body + escaper;
        }

        /// <summary>
        /// From index (just after an opening character) finds the matching closing character, skipping nested
        /// pairs and quoted text. On success end is its index and index moves past it.
        /// </summary>
        public static bool FindEndOfString(string text, char open, char close, ref int index, out int end)
        {
            int depth = 1;
            char quote = '\0';
            for (int i = index; null != text && i < text.Length; i++)
            {
                char c = text[i];
                if ('\0' != quote)
                {
                    if ('\\' == c) i++;
                    else if (c == quote) quote = '\0';
                }
                else if ('"' == c || '\'' == c) quote = c;
                else if (c == close && 0 == --depth)
                {
                    end = i;
                    index = i + 1;
                    return true;
                }
                else if (c == open) depth++;
            }
            end = -1;
            return false;
        }

        /// <summary>
        /// The trimmed, non-empty parts of text split at separator; null when there are none.
        /// </summary>
        public static string[] GetTrimmedStringPartsWithLength(this string text, char separator)
        {
            string[] parts = (text ?? string.Empty).Split(separator).Select(p => p.Trim()).Where(p => 0 < p.Length).ToArray();
            return 0 < parts.Length ? parts : null;
        }

        /// <summary>
        /// Removes one pair of surrounding double or single quotes.
        /// </summary>
        public static string TrimQuotes(string text)
        {
            if (null != text && 2 <= text.Length && (('"' == text[0] && '"' == text[text.Length - 1]) || ('\'' == text[0] && '\'' == text[text.Length - 1])))
            {
                return text.Substring(1, text.Length - 2);
            }
            return text;
        }
    }
}
