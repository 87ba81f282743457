/*
 * Holds a URL pattern that is either a regular expression or a plain wildcard string, and answers
 * whether a given string matches it. The three-argument constructor stores the pattern and flags
 * and then calls PrepareRegex, which rewrites wildcard text into regex syntax and builds the Regex
 * object once. Patterns flagged Literal are never compiled; IsMatch compares them to the input by
 * whole-string equality instead.
 */
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Shared.SafeRegex;
using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
  // helper class to handle Url patterns, which can be string pattern or Regex one
  public class RegexPair
  {
    #region Fields
    private string _pattern;
    private int _regexFlags;
    private bool _isPatternInRegexFormat;

    private Regex _regex;
    #endregion

    #region Properties
    public string Pattern { get { return _pattern; } }
    public int RegexFlags { get { return _regexFlags; } }
    public bool IsPatternInRegexFormat { get { return _isPatternInRegexFormat; } }
    public Regex Regex { get { return _regex; } }
    #endregion

    #region Init

    public RegexPair()
    {
    }

    public RegexPair(RegexPair copyFrom)
    {
      this._pattern = copyFrom._pattern;
      this._regexFlags = copyFrom._regexFlags;
      this._isPatternInRegexFormat = copyFrom._isPatternInRegexFormat;
      this._regex = copyFrom._regex;
    }

    /// <summary>
    /// Assigns all three fields before calling PrepareRegex, because PrepareRegex reads them and
    /// may rewrite _pattern.
    /// </summary>
    public RegexPair(string strtingPattern, int regexFlags, bool isPatternInRegexFormat = true)
    {
      this._pattern = strtingPattern;
      this._regexFlags = regexFlags;
      this._isPatternInRegexFormat = isPatternInRegexFormat;

      this.PrepareRegex();
    }

    /// <summary>
    /// Leaves _regex null for an empty pattern or a Literal pattern; IsMatch relies on that null to
    /// choose its comparison path.
    /// </summary>
    private void PrepareRegex()
    {
      if (string.IsNullOrEmpty(this._pattern) ||
          RegularExpressionUtility.HasRegexFlag(this._regexFlags, RegularExpressionUtility.RegexFlags.Literal))
      {
        return;
      }

      if (!this._isPatternInRegexFormat)
      {
        // Converts wildcards so that "*.example.com" becomes ".*\.example\.com"; all other
        // characters are escaped, so they match only themselves.
        this._pattern = System.Text.RegularExpressions.Regex.Escape(this._pattern).Replace("\\*", ".*");
      }

      // The pattern is passed by ref, so the Pattern property returns whatever text this call
      // leaves behind, not necessarily the constructor argument.
      RegularExpressionUtility.PrepareRegex(ref this._pattern, this._regexFlags, out this._regex, false);
    }

    #endregion
    #region Methods

    public bool IsMatch(string data)
    {
      // Null or empty input never matches, even when the pattern would accept an empty string.
      if (string.IsNullOrEmpty(data))
        return false;

      var success = false;
      // With no compiled regex and no Literal flag (for example an empty pattern), success stays
      // false. For a Literal pattern "Foo" with IgnoreCase, "foo" matches; without IgnoreCase it
      // does not.
      if (this._regex != null)
        success = this._regex.Match(data).Success;
      else if (!String.IsNullOrEmpty(this._pattern) && RegularExpressionUtility.HasRegexFlag(this._regexFlags, RegularExpressionUtility.RegexFlags.Literal))
      {
        var comparison = RegularExpressionUtility.HasRegexFlag(this._regexFlags, RegularExpressionUtility.RegexFlags.IgnoreCase) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        success = String.Equals(this._pattern, data, comparison);
      }

      return success;
    }
    #endregion
  }
}
