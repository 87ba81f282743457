/*
 * Static wrappers, marked obsolete, that decide whether text matches a rule given either as a
 * Regex or as a plain pattern with integer flags. PrepareRegex produces one of two results: a
 * compiled Regex, or a null Regex alongside the pattern, which it lowercases when the
 * case-insensitive flag is set. IsMatch accepts either form, using the Regex when one is given and
 * otherwise comparing strings as the flags direct. Both methods can overwrite the caller's string
 * through ref parameters. The remaining members build new Regex objects, either from per-character
 * alternatives or with a match timeout.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    using MivoRia.Common.Core.Utility;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Text;
    using System.Text.RegularExpressions;
    using static MivoRia.Common.Core.Utility.RegularExpressionUtility;

    /// <summary>
    /// Replacement for deprecated class "MivoRia.Hawk.Common.BackEndDataObjects.Common.RegexUtility" in discovery.
    /// </summary>
    [Obsolete("Use \"MivoRia.Common.Core.Utility.RegularExpressionUtility\" instead.")]
    public static class RegexUtility
    {
        /// <summary>
        /// Bitmask of flags under which matching is done by plain string comparison; any bit shared
        /// with the caller's flags is enough to skip building a Regex.
        /// </summary>
        const int FlagsNotRequiringUseOfRegex = 29;

        /// <summary>
        /// Wrapper for deprecated call of MivoRia.Common.Core.Utility.RegularExpressionUtility.HasRegexFlag(int? regexFlags, AvailableRegexFlag flag).
        /// </summary>
        /// <param name="regexFlags"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        [Obsolete("Use RegularExpressionUtility.HasRegexFlag instead.")]
        public static bool HasRegexFlag(int? regexFlags, AvailableRegexFlag flag)
        {
            // A null flag set counts as having no flags, so the result is false.
            return regexFlags.HasValue ? RegularExpressionUtility.HasRegexFlag(regexFlags.Value, flag) : false;
        }

        /// <summary>
        /// Wrapper for deprecated call of MivoRia.Common.Core.Utility.RegularExpressionUtility.HasRegexFlag(int regexFlags, AvailableRegexFlag flag).
        /// </summary>
        /// <param name="regexFlags"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        [Obsolete("Use RegularExpressionUtility.HasRegexFlag instead.")]
        public static bool HasRegexFlag(int regexFlags, AvailableRegexFlag flag)
        {
            // Any shared bit makes this true. For example, flags 5 tested against a flag value of
            // 4 gives 5 & 4 = 4, which is greater than zero.
            return 0 < (regexFlags & (int)flag);
        }

        /// <summary>
        /// Wrapper for deprecated call of MivoRia.Common.Core.Utility.RegularExpressionUtility.HasRegexFlagsNotRequiringUseOfRegex(RegexFlags regexFlags).
        /// </summary>
        /// <param name="regexFlags"></param>
        /// <returns></returns>
        [Obsolete("Use RegularExpressionUtility.HasRegexFlagsNotRequiringUseOfRegex instead.")]
        public static bool HasRegexFlagsNotRequiringUseOfRegex(AvailableRegexFlag regexFlags)
        {
            // True when at least one bit of the given flags is in the FlagsNotRequiringUseOfRegex
            // mask.
            return 0 < ((int)regexFlags & FlagsNotRequiringUseOfRegex);
        }

        /// <summary>
        /// Wrapper for deprecated call of MivoRia.Common.Core.Utility.RegularExpressionUtility.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="regex"></param>
        /// <param name="pattern"></param>
        /// <param name="flags"></param>
        /// <param name="replacementFilterFlag"></param>
        /// <returns></returns>
        [Obsolete("Use RegularExpressionUtility.HasRegexFlagsNotRequiringUseOfRegex instead.")]
        public static bool IsMatch(string data, 
            Regex regex, 
            string pattern, 
            int? flags, 
            AvailableReplacementFilterFlag replacementFilterFlag = AvailableReplacementFilterFlag.None)
        {
            // Here data is a by-value copy, so any rewrite made by the Subexpression or Pattern
            // filter is not seen by the caller.
            return RegularExpressionUtility.IsMatch(ref data, regex, pattern, flags, replacementFilterFlag);
        }

        /// <summary>
        /// Wrapper for deprecated call of MivoRia.Common.Core.Utility.RegularExpressionUtility.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="regex"></param>
        /// <param name="pattern"></param>
        /// <param name="flags"></param>
        /// <param name="replacementFilterFlag"></param>
        /// <returns></returns>
        [Obsolete("Use RegularExpressionUtility.IsMatch instead.")]
        public static bool IsMatch(ref string data, 
            Regex regex, 
            string pattern, 
            int? flags, 
            AvailableReplacementFilterFlag replacementFilterFlag = AvailableReplacementFilterFlag.None)
        {
            // Null or empty input never matches, and data is left unchanged.
            if (string.IsNullOrEmpty(data))
                return false;

            var isMatch = false;
            if (regex != null)
            {
                // Subexpression mode needs Match rather than IsMatch because it reads the capture
                // groups.
                if (replacementFilterFlag == AvailableReplacementFilterFlag.Subexpression)
                {
                    var match = regex.Match(data);
                    if (match.Success)
                    {
                        isMatch = true;
                        // Groups[0] is the whole match, so a count above one means the regex has a
                        // capturing group. Data becomes the first group's text; with no group,
                        // data is kept.
                        if (match.Groups.Count > 1)
                            data = match.Groups[1].ToString();
                    }
                } else if (regex.IsMatch(data))
                {
                    isMatch = true;
                    // Pattern mode replaces the caller's data with the regex's pattern text, so
                    // later code sees the rule instead of the input.
                    if (replacementFilterFlag == AvailableReplacementFilterFlag.Pattern)
                        data = regex.ToString();
                }
            }
            else if (!string.IsNullOrEmpty(pattern))
            {
                // With null flags the value is 0, so the final else branch applies: an exact,
                // case-sensitive ordinal comparison.
                var actualFlags = flags ?? 0;

                var caseInsensitive =
                    HasRegexFlag(actualFlags, AvailableRegexFlag.CaseInsensitive);

                var compareType = caseInsensitive
                    ? StringComparison.OrdinalIgnoreCase
                    : StringComparison.Ordinal;

                // The flags are tested in the order Contains, StartWith, EndWith. If more than one
                // is set, the first one found decides the result.
                if (HasRegexFlag(actualFlags, AvailableRegexFlag.Contains))
                {
                    // Only data is lowercased here, so a case-insensitive match needs a pattern
                    // that is already lowercase. PrepareRegex leaves the pattern in that form when
                    // it builds no Regex.
                    isMatch = caseInsensitive
                        ? data.ToLowerInvariant().Contains(pattern)
                        : data.Contains(pattern);
                }
                else if (HasRegexFlag(actualFlags, AvailableRegexFlag.StartWith))
                {
                    isMatch = data.StartsWith(pattern, compareType);
                }
                else if (HasRegexFlag(actualFlags, AvailableRegexFlag.EndWith))
                {
                    isMatch = data.EndsWith(pattern, compareType);
                }
                else
                {
                    isMatch = string.Equals(pattern, data, compareType);
                }

                // Pattern mode rewrites data only on a successful match; a failed match leaves it
                // untouched.
                if (isMatch
                    && replacementFilterFlag == AvailableReplacementFilterFlag.Pattern)
                    data = pattern;
            }

            return isMatch;
        }

        /// <summary>
        /// Wrapper for deprecated call of MivoRia.Common.Core.Utility.RegularExpressionUtility.
        /// </summary>
        /// <param name="regexPattern"></param>
        /// <param name="flags"></param>
        /// <param name="regex"></param>
        /// <param name="enforceEndOfStringInRegex"></param>
        [Obsolete("Use RegularExpressionUtility.PrepareRegex instead.")]
        public static void PrepareRegex(ref string regexPattern, 
            int? flags, 
            out Regex regex, 
            bool enforceEndOfStringInRegex = false)
        {
            // The Regex stays null when the pattern is empty or when the flags call for plain
            // comparison, and IsMatch then falls back to the pattern.
            regex = null;
            if (!string.IsNullOrEmpty(regexPattern))
            {
                var actualFlags = flags ?? 0;
                var caseInsensitive
                    = HasRegexFlag(actualFlags, AvailableRegexFlag.CaseInsensitive);

                // This check uses the core utility's version, casting the int flags to RegexFlags.
                if (!RegularExpressionUtility.HasRegexFlagsNotRequiringUseOfRegex((RegexFlags)actualFlags))
                {
                    var newPattern = regexPattern;
                    // Anchors the match at the end of the input. For example, "abc" becomes
                    // "abc$", while "abc$" is left as it is.
                    if (enforceEndOfStringInRegex
                        && !newPattern.EndsWith("$"))
                        newPattern += "$";

                    // Compiled is always set; IgnoreCase is added only for the case-insensitive
                    // flag.
                    var options = RegexOptions.Compiled;
                    if (caseInsensitive)
                        options |= RegexOptions.IgnoreCase;

                    regex = StringUtility.OptimizeRegularExpression(newPattern, options, false);
                }
                else if (caseInsensitive)
                {
                    // Lowercasing through the ref parameter changes the caller's pattern, ready
                    // for IsMatch's lowercased Contains comparison.
                    regexPattern = regexPattern.ToLowerInvariant();
                }
            }
        }

        /// <summary>
        /// Wrapper for deprecated call of MivoRia.Common.Core.Utility.RegularExpressionUtility.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        [Obsolete("Use RegularExpressionUtility.RegexForEveryEncodeCombination instead.")]
        public static Regex RegexForEveryEncodeCombination(string source)
        {
            var stringBuilder = new StringBuilder();
            foreach (var c in source)
            {
                // Each character matches either itself or its percent-encoded form. For example,
                // "a" becomes "(a|%61)", so every mix of plain and encoded characters matches. A
                // character above 255 has no single-byte escape and matches only itself.
                stringBuilder.Append(c > 255 ? Regex.Escape(c.ToString()) : $"({Regex.Escape(c.ToString())}|{Uri.HexEscape(c)})");
            }

            // The Regex has no match timeout; ApplyMatchTimeout can rebuild it with one. An empty
            // source gives an empty pattern, which matches every string.
            return new Regex(stringBuilder.ToString());
        }

        /// <summary>
        /// Wrapper for deprecated call of MivoRia.Common.Core.Utility.RegularExpressionUtility.
        /// </summary>
        /// <param name="regex"></param>
        /// <param name="matchTimeoutMsec"></param>
        /// <returns></returns>
        [Obsolete("Use RegularExpressionUtility.ApplyMatchTimeout instead.")]
        public static Regex ApplyMatchTimeout(Regex regex, int matchTimeoutMsec)
        {
            if (regex == null)
                throw new ArgumentNullException(nameof(regex));

            // Zero and negative values are rejected, so the smallest timeout accepted is 1 ms.
            if (matchTimeoutMsec < 1)
                throw new ArgumentOutOfRangeException(
                    nameof(matchTimeoutMsec),
                    "Timeout should be a positive number.");

            // Builds a new Regex from the old pattern text and options and leaves the input object
            // unchanged. For example, 500 becomes a timeout of half a second.
            return new Regex(regex.ToString(), regex.Options, TimeSpan.FromMilliseconds(matchTimeoutMsec));
        }
    }
}
