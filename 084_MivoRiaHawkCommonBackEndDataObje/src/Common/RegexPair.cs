/*
 * Holds a text pattern with integer flags and tests strings against it. The pattern constructor
 * runs PrepareRegex once, which turns wildcard text into regex form and passes it to
 * RegularExpressionUtility to produce the Regex. This step is skipped when the pattern is empty or
 * flagged as a direct constant. IsMatch uses the Regex when one exists and otherwise compares
 * ordinally against direct constants, honouring the ignore-case flag.
 */
using System;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    public class RegexPair
    {
        private string _pattern;
        private int _regexFlags;
        private bool _isPatternInRegexFormat;
        private Regex _regex;

        /// <summary>
        /// For wildcard input this returns the converted regex text, since PrepareRegex rewrites
        /// _pattern in place.
        /// </summary>
        public string Pattern { get { return _pattern; } }
        public int RegexFlags { get { return _regexFlags; } }
        public bool IsPatternInRegexFormat { get { return _isPatternInRegexFormat; } }
        public Regex Regex { get { return _regex; } }

        /// <summary>
        /// With no pattern and no Regex, IsMatch on this instance returns false for every input.
        /// </summary>
        public RegexPair() { }
        /// <summary>
        /// Shares the same Regex object and the already-converted pattern, so PrepareRegex is not
        /// rerun and wildcards are not escaped twice.
        /// </summary>
        public RegexPair(RegexPair copyFrom)
        {
            this._pattern = copyFrom._pattern;
            this._regexFlags = copyFrom._regexFlags;
            this._isPatternInRegexFormat = copyFrom._isPatternInRegexFormat;
            this._regex = copyFrom._regex;
        }
        public RegexPair(string strtingPattern, int regexFlags, bool isPatternInRegexFormat = true)
        {
            this._pattern = strtingPattern;
            this._regexFlags = regexFlags;
            this._isPatternInRegexFormat = isPatternInRegexFormat;
            PrepareRegex();
        }
        private void PrepareRegex()
        {
            if (string.IsNullOrEmpty(this._pattern) || RegularExpressionUtility.HasRegexFlag(this._regexFlags, RegularExpressionUtility.RegexFlags.RF_PatternIsDirectConstant)) return;
            // Wildcard form is turned into a regex by mapping each "*" to ".*"; other regex
            // metacharacters in the text are escaped, so "a.b*" does not match "axb".
            if (!_isPatternInRegexFormat) _pattern = System.Text.RegularExpressions.Regex.Escape(_pattern).Replace("\\*", ".*");
            RegularExpressionUtility.PrepareRegex(ref this._pattern, this._regexFlags, out _regex, false);
        }
        public bool IsMatch(string data)
        {
            // Null or empty input never matches, even when the pattern could match an empty
            // string.
            if (string.IsNullOrEmpty(data)) return false;
            bool result = false;
            if (this._regex != null)
            {
                result = this._regex.Match(data).Success;
            }
            else if (!string.IsNullOrEmpty(this._pattern))
            {
                // Reached only without a Regex; unless the direct-constant flag is set, the result
                // stays false.
                if (RegularExpressionUtility.HasRegexFlag(this.RegexFlags, RegularExpressionUtility.RegexFlags.RF_PatternIsDirectConstant))
                {
                    result = string.Equals(this._pattern, data, RegularExpressionUtility.HasRegexFlag(this._regexFlags, RegularExpressionUtility.RegexFlags.RF_IgnoreCase) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
                }
            }
            return result;
        }
    }
}
