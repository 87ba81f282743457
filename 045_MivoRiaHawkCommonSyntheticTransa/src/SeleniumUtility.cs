/*
 * Translates Selenium-style element locators into XPath expressions and turns glob, regexp and
 * exact text patterns into Regex objects. AdaptLocationQuery reads an optional 'type=' prefix, or
 * infers the type from a leading 'document.', '/' or '(', and hands the rest to a per-type
 * converter for id, identifier, name, link, XPath, CSS or DOM forms. A second overload builds an
 * XPath step by step from a list of section descriptions instead. The converters share a small
 * attribute parser (ParseAttributes and ParseAttributeValue) that walks key=value text with quoted
 * or bare values, and EscapeAttributeValue, which wraps literals in quotes for predicates. The
 * only static state is read-only precompiled Regex fields and constants, so calls carry nothing
 * over from one to the next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using RegexUtility = MivoRia.Common.Core.Utility.StringUtility;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    /// <summary>
    /// Stateless helpers: every member is static and works only on its arguments, returning strings
    /// or appending to a list the caller passes in.
    /// </summary>
    public static class SeleniumUtility
    {
        #region Search

        /// <summary>
        /// Matches an attribute name at the start of the remaining text: optional whitespace, a
        /// letter or underscore, then letters, digits, underscores or hyphens, plus any trailing
        /// whitespace. Because trailing whitespace is part of the match, advancing by the match
        /// length also skips the gap before '='; callers trim the key afterwards.
        /// </summary>
        private static readonly Regex RegexAttributeKey = new Regex(@"^(\s*[a-z_][-\w]*\s*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Consumes the '=' and any whitespace after it, so the value parser starts on the first
        /// value character.
        /// </summary>
        private static readonly Regex RegexAttributeEquals = new Regex(@"^(=\s*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// A bare value runs to the next whitespace character, so it keeps any punctuation that
        /// touches it.
        /// </summary>
        private static readonly Regex RegexAttributeValueNoQuotes = new Regex(@"^(\S+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Lazy match up to the first single quote; there is no escape handling, so a single-quoted
        /// value ends at its first inner single quote.
        /// </summary>
        private static readonly Regex RegexAttributeValueEndSingleQuotes = new Regex(@"^(.*?)'", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Same rule for double-quoted values: the capture stops at the first following double
        /// quote.
        /// </summary>
        private static readonly Regex RegexAttributeValueEndDoubleQuotes = new Regex(@"^(.*?)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Detects DOM locators written as 'document.' followed by an array access or method call;
        /// the prefix is stripped before conversion.
        /// </summary>
        private static readonly Regex RegexLocationQueryTypeDom = new Regex(@"^(document\.)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches '&lt;type&gt;=&lt;locator&gt;'. 'id' comes before 'identifier' in the
        /// alternation, but the required '=' makes the engine backtrack, so 'identifier=x' still
        /// selects 'identifier'. Group 2 must begin with a non-space character, so 'id=' alone does
        /// not match and falls through to the other checks.
        /// </summary>
        private static readonly Regex RegexLocationQueryTypeUsingEquals = new Regex(@"^(css|dom|id|identifier|name|xpath|link)\s*=\s*(\S.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// A locator starting with '/' or '(' is taken as XPath without a prefix, covering both
        /// '//tag' and '(//tag)[2]' forms.
        /// </summary>
        private static readonly Regex RegexLocationQueryTypeXPath = new Regex(@"^([\(\/])", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The whole string is unsigned digits with optional surrounding whitespace; used to choose
        /// between a positional predicate and an id/name test.
        /// </summary>
        private static readonly Regex RegexInteger = new Regex(@"^\s*\d+\s*$", RegexOptions.Compiled);

        /// <summary>
        /// Captures the text between a leading '[' and the first ']' after it; nested brackets are
        /// not supported by this pattern.
        /// </summary>
        private static readonly Regex RegexDomArray = new Regex(@"^(\s*\[\s*)([^\]]+)(\])", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches 'name[...]' such as forms[0] or images['logo'], with the array name in group 1
        /// and the raw index text in group 3.
        /// </summary>
        private static readonly Regex RegexDomElementArray = new Regex(@"^([a-z]\w*)(\s*\[\s*)([^\]]+)(\])", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches 'name(...)' such as getElementById('x'), with the method name in group 1 and the
        /// raw argument text up to the first ')' in group 3.
        /// </summary>
        private static readonly Regex RegexDomMethod = new Regex(@"^([a-z]\w*)(\s*\(\s*)([^\)]+)(\))", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex RegexCssArray = new Regex(@"^(\s*\[\s*)([^\]]+)(\])", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Optional tag, then '#', then the id up to the next whitespace; group 1 is empty for a
        /// bare '#id'.
        /// </summary>
        private static readonly Regex RegexCssId = new Regex(@"^([a-z]\w*)?(\s*#\s*)(\S+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RegexCssTag = new Regex(@"^([a-z]\w*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Tag followed by '.', capturing the class text up to whitespace or '['; a bare '.class'
        /// without a tag does not match.
        /// </summary>
        private static readonly Regex RegexCssTagClass = new Regex(@"^([a-z]\w*)(\s*\.\s*)(\S[^\[\s]*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Tag followed by a bracketed block; group 3 holds either an index like 2 or attribute
        /// pairs.
        /// </summary>
        private static readonly Regex RegexCssTagAttributes = new Regex(@"^([a-z]\w*)(\s*\[\s*)([^\]]+)(\])", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Tag followed by ':' and a pseudo-class token up to the next whitespace.
        /// </summary>
        private static readonly Regex RegexCssTagPseudoClass = new Regex(@"^([a-z]\w*)(\s*:\s*)(\S+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Splits a pseudo-class token such as nth-child(2) into method and argument; unlike the
        /// other patterns it is case-sensitive, and the method is lower-cased afterwards.
        /// </summary>
        private static readonly Regex RegexCssTagPseudoClassMethod = new Regex(@"^([^\(]+)(\()([^\)]+)(\))", RegexOptions.Compiled);

        /// <summary>
        /// Matches a name starting with a letter and captures the rest in group 2; applied to a
        /// whole step to lower-case its tag, and to the text after '@' to lower-case an attribute
        /// name.
        /// </summary>
        private static readonly Regex RegexXPathTagAttribute = new Regex(@"^([a-z][-\w]*)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Optional prefix 'glob:', 'regexp:', 'regexpi:' or 'exact:'; the match ignores case, and
        /// group 2 is the pattern text after the colon and any spaces.
        /// </summary>
        private static readonly Regex RegexPatternType = new Regex(@"^(glob|regexp|regexpi|exact)\s*:\s*(\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        #endregion // Search

        #region Enumerations

        /// <summary>
        /// Kind of locator detected by AdaptLocationQuery; only CSS and DOM affect the later
        /// conversion step, while the other kinds are converted as soon as they are detected.
        /// </summary>
        public enum LocationQueryType
        {
            Identifier,
            Id,
            Name,
            XPath,
            DOM,
            CSS,
            Link,
        }

        /// <summary>
        /// Names the four pattern kinds that RegexPatternType and the PatternType constants accept.
        /// </summary>
        public enum StringMatchPatternType
        {
            Glob,
            Regexp,
            Regexpi,
            Exact,
        }

        #endregion // Enumerations

        #region Private Methods

        /// <summary>
        /// Keys compared with the lower-cased locator prefix captured by
        /// RegexLocationQueryTypeUsingEquals.
        /// </summary>
        private const string LocationQueryKeyCss = "css";
        private const string LocationQueryKeyDom = "dom";
        private const string LocationQueryKeyId = "id";
        private const string LocationQueryKeyIdentifier = "identifier";
        private const string LocationQueryKeyLink = "link";
        private const string LocationQueryKeyName = "name";
        private const string LocationQueryKeyXPath = "xpath";

        /// <summary>
        /// Array names after 'document.' that AdaptLocationQueryDOM maps to tag names; compared
        /// with the lower-cased name from the locator.
        /// </summary>
        private const string DomArrayAll = "all";
        private const string DomArrayApplets = "applets";
        private const string DomArrayEmbeds = "embeds";
        private const string DomArrayForms = "forms";
        /// <summary>
        /// Second-level array reachable only through forms[...], as in forms[0].elements[1].
        /// </summary>
        private const string DomArrayFormsElements = "elements";
        private const string DomArrayFrames = "frames";
        private const string DomArrayImages = "images";
        private const string DomArrayLinks = "links";
        private const string DomArrayScripts = "scripts";

        /// <summary>
        /// Method names compared with the lower-cased method from RegexDomMethod; they are matched
        /// exactly as spelled here.
        /// </summary>
        private const string DomMethodGetElementById = "getelementbyid";
        private const string DomMethodGetElementByName = "getelementbyname";
        private const string DomMethodGetElementByTagName = "getelementbytagname";

        /// <summary>
        /// Compared case-sensitively with the captured prefix in GetRegularExpressionFromPattern.
        /// </summary>
        private const string PatternTypeGlob = "glob";
        private const string PatternTypeRegexp = "regexp";
        private const string PatternTypeRegexpi = "regexpi";
        private const string PatternTypeExact = "exact";

        /// <summary>
        /// Overload for non-HTML data; a null or empty input returns false without touching the
        /// list.
        /// </summary>
        public static bool ParseAttributes(IList<KeyValuePair<string, string>> listAttributeKeyValues, string input)
        {
            return string.IsNullOrEmpty(input) ? false : ParseAttributes(listAttributeKeyValues, input, 0, input.Length, false);
        }

        /// <summary>
        /// Parses the whole string; isHtmlBasedData turns off the free-text merging and the case
        /// preservation done by the full overload.
        /// </summary>
        public static bool ParseAttributes(IList<KeyValuePair<string, string>> listAttributeKeyValues, string input, bool isHtmlBasedData)
        {
            return string.IsNullOrEmpty(input) ? false : ParseAttributes(listAttributeKeyValues, input, 0, input.Length, isHtmlBasedData);
        }

        /// <summary>
        /// Appends key/value pairs parsed from input between index and indexEnd to the caller's
        /// list. It returns true if the list holds any entry afterwards, and this includes entries
        /// that were already there before the call. Each pass reads a key, an optional '=' and a
        /// value; a key without '=' gets a null value. Parsing stops at the first position where no
        /// key can start, such as a digit, a quote or '@'. Example: type='text' name=q yields
        /// (type, text) and (name, q).
        /// </summary>
        public static bool ParseAttributes(IList<KeyValuePair<string, string>> listAttributeKeyValues, string input, int index, int indexEnd, bool isHtmlBasedData)
        {
            Match m;
            string key;
            string value;

            var startOffset = 0;

            // Each pass either consumes at least one key character or breaks, so the loop always
            // ends.
            while (index < indexEnd)
            {
                // Remove Leading Whitespace
                var leadingWhitespaceLength = input.Substring(index, indexEnd - index);

                // The pattern is anchored, so on the substring it can only match at position 0.
                m = RegexAttributeKey.Match(leadingWhitespaceLength, 0, leadingWhitespaceLength.Length);

                if (m.Success)
                {
                    // startOffset maps the substring match back to input; with the anchored
                    // pattern, the position check below holds whenever the match succeeds.
                    startOffset = index;
                }

                if (m.Success && index == m.Index + startOffset)
                {
                    key = m.Groups[1].ToString();

                    // The key length includes surrounding whitespace, so index lands on '=' or on
                    // the next token.
                    index = index + key.Length;

                    string temp = input.Substring(index, indexEnd - index);
                    m = RegexAttributeEquals.Match(temp, 0, temp.Length);

                    if (m.Success)
                    {
                        index = index + m.Groups[1].ToString().Length;
                        // ParseAttributeValue moves index past the value and its closing quote; a
                        // missing value or an unclosed quote leaves value null.
                        value = ParseAttributeValue(input, ref index, indexEnd);
                    }
                    else
                    {
                        // A key with no '=' is kept as a bare flag such as 'disabled', unless the
                        // merge below applies.
                        value = null;

                        // Be flexible with attribute data...
                        // If not a selection type (like 'option' or 'radio') then there should be only one attribute.
                        // If the attribute does not end with '=', then the value is likely the rest of the text

                        if (!isHtmlBasedData && 1 == listAttributeKeyValues.Count && (-1) == input.IndexOf('=', index))
                        {
                            // Common Case: 'innertext This is text to be found.'

                            var keyPrev = listAttributeKeyValues[0].Key;
                            var valuePrev = listAttributeKeyValues[0].Value;

                            // The merge applies only to non-HTML data, when the list holds exactly
                            // one entry and no '=' appears later in the input. Rewinding by the
                            // key length puts this word back into the text, and everything from it
                            // to the end is appended to the first entry's value with a space
                            // between them. The list is then rebuilt with that single entry and
                            // parsing stops. Example: 'innertext Find me' ends as one entry keyed
                            // innertext whose value carries 'Find me'.
                            index = index - key.Length;
                            valuePrev = string.Format(CultureInfo.InvariantCulture, "{0} {1}", valuePrev, input.Substring(index).Trim());

                            listAttributeKeyValues.Clear();
                            listAttributeKeyValues.Add(new KeyValuePair<string, string>(keyPrev, valuePrev));
                            break;
                        }
                    }

                    // The whitespace captured with the key is dropped only now, after index has
                    // already advanced by the untrimmed length.
                    key = key.Trim();

                    // The first key of non-HTML data keeps its case when it has no value or an
                    // empty one, so free text like 'InnerText ...' survives as typed; every other
                    // key is lower-cased.
                    if (!isHtmlBasedData && 0 >= listAttributeKeyValues.Count
                        && string.IsNullOrEmpty(value))
                    {
                        // Common Case: 'InnerText Some Text to be found.'
                        // Don't convert 'InnerText' to 'innertext'!
                    }
                    else
                    {
                        key = key.ToLowerInvariant();
                    }

                    // Duplicate keys are kept, and entries stay in input order.
                    listAttributeKeyValues.Add(new KeyValuePair<string, string>(key, value));
                }
                else
                {
                    break;
                }
            }

            return 0 < listAttributeKeyValues.Count;
        }

        /// <summary>
        /// Parses a single value from the start of input; null or empty input returns null.
        /// </summary>
        public static string ParseAttributeValue(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            var temp = 0;
            return ParseAttributeValue(input, ref temp, input.Length);
        }

        /// <summary>
        /// Reads one value at index: a single- or double-quoted string without its quotes, or a
        /// bare run of non-space characters. On success index ends just past the value and its
        /// closing quote, and the result is trimmed. Example: for 'a b' c starting at 0, the result
        /// is a b and index becomes 5.
        /// </summary>
        public static string ParseAttributeValue(string input, ref int index, int indexEnd)
        {
            Match m;
            int offset;

            // Remove Leading Whitespace
            string temp;

            string value = null;

            // At or past indexEnd nothing is read, index is unchanged and null is returned.
            if (index < indexEnd)
            {
                switch (input[index])
                {
                case '\'':
                {
                    // The opening quote is consumed even when no closing quote follows; in that
                    // case value stays null and index points just after the quote.
                    if (++index < indexEnd)
                    {
                        offset = 0;
                        temp = input.Substring(index, indexEnd - index);
                        m = RegexAttributeValueEndSingleQuotes.Match(temp, 0, temp.Length);

                        if (m.Success)
                        {
                            offset = index;
                        }

                        if (m.Success && index == m.Index + offset)
                        {
                            value = m.Groups[1].ToString();
                            // The extra 1 steps over the closing quote.
                            index = index + value.Length + 1;
                        }
                    }
                }
                    break;

                case '"':
                {
                    if (++index < indexEnd)
                    {
                        offset = 0;
                        temp = input.Substring(index, indexEnd - index);
                        m = RegexAttributeValueEndDoubleQuotes.Match(temp, 0, temp.Length);

                        if (m.Success)
                        {
                            offset = index;
                        }

                        if (m.Success && index == m.Index + offset)
                        {
                            value = m.Groups[1].ToString();
                            index = index + value.Length + 1;
                        }
                    }
                }
                    break;

                default:
                {
                    offset = 0;
                    temp = input.Substring(index, indexEnd - index);
                    // Unquoted: the value is the next run of non-whitespace characters.
                    m = RegexAttributeValueNoQuotes.Match(temp, 0, temp.Length);

                    if (m.Success)
                    {
                        offset = index;
                    }

                    if (m.Success && index == m.Index + offset)
                    {
                        value = m.Groups[1].ToString();
                        index = index + value.Length;
                    }
                }
                    break;
                }

                if (null != value)
                {
                    // Trimming only changes quoted values, because a bare run has no spaces; it
                    // happens after index was advanced by the untrimmed length.
                    value = value.Trim();
                }
            }

            return value;
        }

        /// <summary>
        /// Wraps value in quotes for an XPath predicate, choosing the quote kind from the
        /// characters the value contains. Null or empty gives ''. Examples: abc gives 'abc'; it's
        /// gives "it's"; a value already wrapped in single quotes, such as 'abc', is returned
        /// unchanged.
        /// </summary>
        public static string EscapeAttributeValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "''";
            }

            // Assume Single Quotes...

            var escaped = value;

            var indexQuote = value.IndexOf('"');
            int indexLastQuote;

            var length = value.Length;

            // When RegexUtility reports an unescaped trailing backslash, one more backslash is
            // appended before the value is quoted; length still holds the original length.
            if (RegexUtility.HasUnescapedTrailingBackslash(value))
            {
                value += "\\";
            }

            // Double Quotes, Escaped

            if (0 <= indexQuote) // Has Unescaped Double Quotes
            {
                // indexLastQuote stays -1 unless the value starts with the double quote and is
                // longer than one character. So the test below passes a value through as given
                // only when it starts with a double quote and ends with a single quote. Every
                // other value is wrapped in single quotes with each inner single quote written as
                // \'. Example: say "hi" gives 'say "hi"'.
                indexLastQuote = 0 == indexQuote && 1 < length ? value.LastIndexOf('\'') : (-1);

                // if begins with a double quote then ends with a single quote.

                if (0 < indexQuote || indexLastQuote < length - 1)
                {
                    escaped = string.Format(CultureInfo.InvariantCulture, "'{0}'", value.Replace(new string('\'', 1), @"\'"));
                }
            }

                // Single Quotes, Escaped

            else if (0 <= (indexQuote = value.IndexOf('\''))) // Has Unescaped Single Quotes
            {
                // Here the value has single quotes but no double quotes. It is wrapped in double
                // quotes unless it both starts and ends with a single quote, in which case it is
                // treated as already quoted.
                indexLastQuote = 0 == indexQuote && 1 < length ? value.LastIndexOf('\'') : (-1);

                // if begins with a single quote then ends with a double quote.

                if (0 < indexQuote || indexLastQuote < length - 1)
                {
                    escaped = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", value);
                }
            }

                // No single or double quotes inside value

            else
            {
                // No quotes at all: plain single-quote wrapping, e.g. main gives 'main'.
                escaped = string.Format(CultureInfo.InvariantCulture, "'{0}'", value);
            }

            return escaped;
        }

        /// <summary>
        /// Always produces a single-quoted literal by turning every inner single quote into a
        /// double quote, so the result never has a single quote between its outer quotes; the text
        /// itself changes. Example: it's gives 'it"s'. The section-based builder uses this form.
        /// </summary>
        public static string EscapeAttributeValueSingleQuotes(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "''";
            }

            var escaped = string.Format(CultureInfo.InvariantCulture, "'{0}'", value.Replace('\'', '"'));
            return escaped;
        }

        /// <summary>
        /// Overload that discards the link-text pattern.
        /// </summary>
        public static string AdaptLocationQuery(string query)
        {
            Regex regexLink;
            return AdaptLocationQuery(query, out regexLink);
        }

        public static string AdaptLocationQuery(string query, out Regex regexLink)
        {
            var locationQueryType = LocationQueryType.Identifier;
            regexLink = null;

            if (null != query)
            {
                query = query.Trim();
            }

            if (string.IsNullOrEmpty(query))
            {
                return string.Empty;
            }

            string value = string.Empty;
            Match m = RegexLocationQueryTypeUsingEquals.Match(query);

            if (m.Success)
            {
                // <locator-type>=<locator as defined for that type>

                var locator = m.Groups[1].ToString().ToLowerInvariant();
                // From here on, query holds only the locator text after '='.
                query = m.Groups[2].ToString().Trim();

                switch (locator)
                {
                case LocationQueryKeyCss:
                {
                    locationQueryType = LocationQueryType.CSS;
                }
                    break;

                case LocationQueryKeyDom:
                {
                    locationQueryType = LocationQueryType.DOM;
                    // A dom= locator must still begin with 'document.'. Otherwise query is
                    // emptied, the later DOM conversion is skipped and the result is an empty
                    // string.
                    m = RegexLocationQueryTypeDom.Match(query);

                    if (m.Success)
                    {
                        query = query.Substring(m.Groups[1].ToString().Length);
                    }
                    else
                    {
                        query = string.Empty;
                    }
                }
                    break;

                case LocationQueryKeyId:
                {
                    // Id should be an exact match against the @id property of an element
                    // and XPath is the easiest approach. //*[@id = "load_my_content_location_1212186180825"]

                    locationQueryType = LocationQueryType.Id;
                    // With skipParse true, the whole remaining text, spaces included, becomes the
                    // id value.
                    value = AdaptLocationQueryId(query, true);
                }
                    break;

                case LocationQueryKeyIdentifier:
                {
                    locationQueryType = LocationQueryType.Identifier;
                    // Identifier compares the text against either id or name.
                    value = AdaptLocationQueryIdentifier(query, true);
                }
                    break;

                case LocationQueryKeyLink:
                {
                    locationQueryType = LocationQueryType.Link;
                    // The returned XPath selects every anchor; the link-text test is left to the
                    // caller through regexLink.
                    value = AdaptLocationQueryLink(query, out regexLink);
                }
                    break;

                case LocationQueryKeyName:
                {
                    locationQueryType = LocationQueryType.Name;
                    // Name locators may carry extra filters after the name, which
                    // AdaptLocationQueryName parses as attributes.
                    value = AdaptLocationQueryName(query);
                }
                    break;

                case LocationQueryKeyXPath:
                {
                    locationQueryType = LocationQueryType.XPath;
                    value = AdaptLocationQueryXPath(query);
                }
                    break;

                default:
                {
                    locationQueryType = LocationQueryType.XPath;
                    value = AdaptLocationQueryXPath(query);
                }
                    break;
                }
            }
                // document.images['hometop'] document.forms[0]
                // document.getElementById('something_123')

            else if ((m = RegexLocationQueryTypeDom.Match(query)).Success)
            {
                locationQueryType = LocationQueryType.DOM;
                // Without a prefix, 'document.' is removed here and the rest is converted in the
                // switch below.
                query = query.Substring(m.Groups[1].ToString().Length).Trim();
            }
                // Provided the line does not start with x-path or dom its assumed the path is
                // XPath as default case based on input received from PageBuilder

            else if ((m = RegexLocationQueryTypeXPath.Match(query)).Success)
            {
                locationQueryType = LocationQueryType.XPath;
                value = AdaptLocationQueryXPath(query.Trim());
            }
                // No obvious query key type, XPath or DOM clue - default to identifier.
            else
            {
                locationQueryType = LocationQueryType.Identifier;
                value = AdaptLocationQueryIdentifier(query, true);
            }

            // CSS and DOM are converted only after the type is known, from the remaining query;
            // the other kinds have already set value above. If query is empty here, value stays as
            // it is.
            if (!string.IsNullOrEmpty(query))
            {
                switch (locationQueryType)
                {
                case LocationQueryType.CSS:
                    value = AdaptLocationQueryCSS(query);
                    break;
                case LocationQueryType.DOM:
                    value = AdaptLocationQueryDOM(query);
                    break;
                }
            }

            return value;
        }

        public static string AdaptLocationQuery(IList<SyntheticTransactionStepItemSection> listSections)
        {
            var query = new StringBuilder();

            // //tag[@attr="value"][index]

            int count = null != listSections ? listSections.Count : 0;

            SyntheticTransactionStepItemSection sectionCurrent = null;
            SyntheticTransactionStepItemSection sectionPrevious = null;

            string tag;
            string xpathQueryPrevious;
            int tagIndex;
            bool tagIndexIsSpecified;

            for (int i = 0; i < count; i++)
            {
                // sectionPrevious picks the separator for the current step: '//' for the first
                // step or when the previous section allows any descendant, '/' for a direct child.
                sectionPrevious = sectionCurrent;
                sectionCurrent = listSections[i];

                // tag

                tag = sectionCurrent.CheckTag ? sectionCurrent.TagName.ToLowerInvariant() : "*";
                tagIndex = sectionCurrent.TagIndex;

                // A TagIndex of zero or less means no position filter; positive values are
                // zero-based and become one-based below.
                tagIndexIsSpecified = 0 < tagIndex;

                query.AppendFormat(
                                   CultureInfo.InvariantCulture,
                                   "{0}{1}",
                                   0 == i || sectionPrevious.SearchAnyChildren ? "//" : "/",
                                   tag);

                // attr="value"

                if (sectionCurrent.CheckAttributeKey)
                {
                    // With an attribute key, the operator picks exact equality, contains() or
                    // starts-with() on that attribute; any other operator value falls back to
                    // equality.
                    switch (sectionCurrent.Operator)
                    {
                    case SyntheticTransactionStepItemSectionOperator.Contains:
                        query.AppendFormat(
                                           CultureInfo.InvariantCulture,
                                           "[contains(@{0},{1})]",
                                           sectionCurrent.AttributeKey,
                                           EscapeAttributeValueSingleQuotes(sectionCurrent.AttributeValue));
                        break;

                    case SyntheticTransactionStepItemSectionOperator.Equals:
                    default:
                        query.AppendFormat(
                                           CultureInfo.InvariantCulture,
                                           "[@{0}={1}]",
                                           sectionCurrent.AttributeKey,
                                           EscapeAttributeValueSingleQuotes(sectionCurrent.AttributeValue));
                        break;

                    case SyntheticTransactionStepItemSectionOperator.Left:
                        query.AppendFormat(
                                           CultureInfo.InvariantCulture,
                                           "[starts-with(@{0},{1})]",
                                           sectionCurrent.AttributeKey,
                                           EscapeAttributeValueSingleQuotes(sectionCurrent.AttributeValue));
                        break;
                    }
                }
                else
                {
                    // Without a key, the value is tested against both id and name.
                    switch (sectionCurrent.Operator)
                    {
                    case SyntheticTransactionStepItemSectionOperator.Contains:
                        query.AppendFormat(
                                           CultureInfo.InvariantCulture,
                                           "[contains(@id,{0}) or contains(@name,{0})]",
                                           EscapeAttributeValueSingleQuotes(sectionCurrent.AttributeValue));
                        break;

                    case SyntheticTransactionStepItemSectionOperator.Equals:
                    default:

                        // Return Index to filter because no valid attribute value filter.
                        // Do not find any attribute if provided an index!
 
                        if (sectionCurrent.CheckAttributeValue)
                        {
                            query.AppendFormat(
                                               CultureInfo.InvariantCulture,
                                               "[@id={0} or @name={0}]",
                                               EscapeAttributeValueSingleQuotes(sectionCurrent.AttributeValue));

                        }
                        else
                        {
                            // With neither a key nor a value check, the step is filtered by
                            // position alone, inline as [TagIndex + 1], even when TagIndex is
                            // zero; e.g. TagIndex 0 on div gives //div[1].
                            query.AppendFormat(
                                               CultureInfo.InvariantCulture,
                                               "[{0}]",
                                               tagIndex + 1);

                            tagIndexIsSpecified = false;    // Already inserted!
                        }

                        break;

                    case SyntheticTransactionStepItemSectionOperator.Left:
                        query.AppendFormat(
                                           CultureInfo.InvariantCulture,
                                           "[starts-with(@id,{0}) or starts-with(@name,{0})]",
                                           EscapeAttributeValueSingleQuotes(sectionCurrent.AttributeValue));
                        break;
                    }
                }

                // [index]

                if (tagIndexIsSpecified)
                {
                    // The position wraps everything built so far in parentheses, so it counts
                    // across the whole node set selected up to this step, not among siblings.
                    // Example: //form//input with TagIndex 1 becomes (//form//input)[2].
                    xpathQueryPrevious = query.ToString();
                    query.Length = 0;

                    query.AppendFormat(
                                       CultureInfo.InvariantCulture,
                                       "({0})[{1}]",
                                       xpathQueryPrevious,
                                       tagIndex + 1);
                }
            }

            return query.ToString();
        }

        /// <summary>
        /// Returns //a whatever the text is, and builds regexLink from the text. The success flag
        /// of the pattern conversion is not passed on, so regexLink is null when the text is empty
        /// or the conversion fails.
        /// </summary>
        public static string AdaptLocationQueryLink(string query, out Regex regexLink)
        {
            // A[i] where 0 <= i < A.length

            // All 'a' accessible from document.links.
            // Equal to //a

            const string xpathQuery = @"//a";

            GetRegularExpressionFromPattern(query, out regexLink);

            return xpathQuery;
        }

        /// <summary>
        ///     Support patterntype glob | regexp | regexpi | exact
        /// </summary>
        public static bool GetRegularExpressionFromPattern(string pattern, out Regex regexPattern)
        {
            // Null or empty input gives no regex and false. Otherwise the text after an optional
            // prefix is converted, and the method returns whether regexPattern was set.
            if (string.IsNullOrEmpty(pattern))
            {
                regexPattern = null;
                return false;
            }

            var strPatternType = PatternTypeGlob;
            // A pattern without a recognised prefix is treated as a glob over the whole text.
            Match m = RegexPatternType.Match(pattern);

            try
            {
                if (m.Success)
                {
                    // The prefix is kept as written, and the switch compares it case-sensitively.
                    // Only lower-case prefixes reach their own branch; any other spelling takes
                    // the glob branch with the prefix already removed.
                    strPatternType = m.Groups[1].ToString();
                    pattern = m.Groups[2].ToString();
                }

                switch (strPatternType)
                {
                case PatternTypeGlob:
                default:
                {
                    // Regex Specialty Characters => ^ . + [ ] ( ) $ \
                    // Glob Specialty Characters => ? * !
                    // Literals => #={}<>|
                    //
                    // ^         Carat
                    // .         Period
                    // +         Plus Sign
                    // [ ]       Square Brackets
                    // ( )       Parenthesis
                    // $         Dollar Sign
                    // \         Backslash
                    //
                    // ?       Question Mark
                    // *       Asterisk
                    // !       Exclamation Mark

                    // A Glob may contain one or more of these characters:
                    // ? specifies any character (except character separators)
                    // * represents any sequence of zero or more characters (except separators)
                    // Equal to regular expressions: . and .*

                    // Escape Regular Expression Special Characters

                    pattern = Regex.Replace(pattern, @"([\^\.\+\[\]\(\)\$\\\=\<\>\{\}\|\#])", @"\$1");

                    // Replace Escaped Glob Special Characters with regular expression equivalent

                    pattern = pattern.Replace('?', '.').Replace(@"*", @".*");

                    // Example: the glob Log*.txt becomes Log.*\.txt. The result is not anchored,
                    // so it can match anywhere in the text; RegexUtility builds the Regex from it.
                    regexPattern = RegexUtility.OptimizeRegularExpression(pattern, RegexOptions.None, true);
                }
                    break;

                case PatternTypeRegexp:
                {
                    // regexp passes the text through as a regular expression; regexpi below adds
                    // IgnoreCase.
                    regexPattern = RegexUtility.OptimizeRegularExpression(pattern, RegexOptions.None, true);
                }
                    break;

                case PatternTypeRegexpi:
                {
                    regexPattern = RegexUtility.OptimizeRegularExpression(pattern, RegexOptions.IgnoreCase, true);
                }
                    break;

                case PatternTypeExact:
                {
                    // Escape all special characters and enforce exact matching

                    pattern = Regex.Replace(pattern, @"([\^\.\+\[\]\(\)\?\*\$\\\=\<\>\{\}\|\#])", @"\$1");
                    // exact escapes every listed special character, including ? and *, and anchors
                    // both ends, so a.b matches only the text a.b.
                    regexPattern = new Regex(@"^" + pattern + @"$");
                }
                    break;
                }
            }
            catch (Exception ex)
            {
                // Any exception while building the regex is logged as a warning with the already
                // transformed pattern and reported as false instead of being thrown.
                regexPattern = null;
                MivoRia.Common.Core.Log.LoggerSingleton.ILog?.Warn("SeleniumUtility.GetRegularExpressionFromPattern - {0} - msg=\"{1}\", pattern=\"{2}\"", ex.GetType().Name, ex.Message, pattern);
            }

            return null != regexPattern;
        }

        private static string AdaptLocationQueryXPath(string query)
        {
            var xpathQuery = new StringBuilder();

            var queryParts = new List<string>();
            string queryPart;
            int length = query.Length;
            bool quoteEncountered = false;
            var quoteCharacter = '\0';

            char character;
            var queryPartBuilder = new StringBuilder();

            for (var index = 0; index < length; index++)
            {
                character = query[index];

                if (!quoteEncountered)
                {
                    switch (character)
                    {
                    case '/':
                    {
                        // Each '/' ends the current step, even an empty one, so '//' yields an
                        // empty step that turns back into '//' when rejoined.
                        queryParts.Add(queryPartBuilder.ToString());
                        queryPartBuilder.Length = 0;
                    }

                        break;

                    case '"':
                    case '\'': // Quote
                    {
                        // Quote characters are kept, and splitting is suspended until the same
                        // quote closes, so a '/' inside a literal stays in its step.
                        queryPartBuilder.Append(character);

                        quoteCharacter = character;
                        quoteEncountered = true;
                    }
                        break;

                    default:
                    {
                        queryPartBuilder.Append(character);
                    }
                        break;
                    }
                }
                else
                {
                    queryPartBuilder.Append(character);

                    if (character.Equals(quoteCharacter))
                    {
                        quoteEncountered = false;
                    }
                }
            }

            // A trailing empty step is not added, so a final '/' is dropped from the result.
            if (0 < queryPartBuilder.Length)
            {
                queryParts.Add(queryPartBuilder.ToString());
            }

            int partCount = queryParts.Count;

            Match m;

            int offset = 0;

            for (var i = 0; i < partCount; i++)
            {
                if (0 < i)
                {
                    // The separator is written before each step after the first, including empty
                    // ones.
                    xpathQuery.Append('/');
                }

                // Trimming removes spaces around '/', so a / b becomes a/b.
                queryPart = queryParts[i].Trim();
                length = queryPart.Length;

                if (0 < length)
                {
                    offset = 0;
                    quoteEncountered = false;

                    if ((m = RegexXPathTagAttribute.Match(queryPart)).Success)
                    {
                        // Only a step that begins with a letter has its name lower-cased; steps
                        // such as *, .. or ( pass through unchanged.
                        queryPart = string.Format(CultureInfo.InvariantCulture, "{0}{1}", m.Groups[1].ToString().ToLowerInvariant(), m.Groups[2]);
                    }

                    while (offset < length)
                    {
                        character = queryPart[offset++];
                        xpathQuery.Append(character);

                        if (!quoteEncountered)
                        {
                            switch (character)
                            {
                            case '@':

                                // After '@', the attribute name is appended lower-cased and
                                // skipped, so the loop resumes after it.
                                if (offset < length)
                                {
                                    var temp = queryPart.Substring(offset, length - offset);
                                    m = RegexXPathTagAttribute.Match(temp, 0, temp.Length);

                                    if (m.Success)
                                    {
                                        var key = m.Groups[1].ToString();

                                        xpathQuery.Append(key.ToLowerInvariant());
                                        offset = offset + key.Length;
                                    }
                                }
                                break;

                            case '"':
                            case '\'': // Quote

                                // Inside a quoted literal '@' has no effect, so text like 'a@b' is
                                // copied as is.
                                quoteCharacter = character;
                                quoteEncountered = true;
                                break;
                            }
                        }
                        else if (character.Equals(quoteCharacter))
                        {
                            quoteEncountered = false;
                        }
                    }
                }
            }

            return xpathQuery.ToString();
        }

        /// <summary>
        /// Converts a small subset of CSS selectors to XPath. A first pass splits on '&gt;' outside
        /// quotes. Each part then goes through the id (tag#id), class (tag.class with optional
        /// [attrs]), attribute (tag[...]), pseudo-class (tag:nth-child(n) and similar) and plain
        /// tag forms, and the first form that matches decides the output. Example: table &gt;
        /// tr:nth-child(2) gives //table/tr[2].
        /// </summary>
        private static string AdaptLocationQueryCSS(string query)
        {
            // ************************************************************
            // CSS Conversion could be superior to one-off handling of each
            // type of query specified in PageBuilder user manual
            // ************************************************************

            var xpathQuery = new StringBuilder();
            // development collects the characters of the part currently being read.
            var development = new StringBuilder();

            string key;
            string value;

            var attributes = new List<KeyValuePair<string, string>>();
            var parts = new List<string>();
            // descendants[i] says whether part i is joined with '//' (true) or '/' (false). Once a
            // part is stored, this list runs one entry ahead of parts: the first part is marked
            // true, and each stored part adds a false for the part that follows.
            var descendants = new List<bool>();

            int count = query.Length;
            int index;

            var quoteCharacter = '\0';
            char character = '\0';

            var quoteEncountered = false;

            for (index = 0; index < count; index++)
            {
                character = query[index];

                if (!quoteEncountered)
                {
                    switch (character)
                    {
                    case '>':
                    {
                        if (0 < development.Length)
                        {
                            if (0 == descendants.Count)
                            {
                                descendants.Add(true);
                            }

                            descendants.Add(false);
                            parts.Add(development.ToString().Trim());
                            development.Length = 0;
                        }
                        else if ((descendants.Count == (parts.Count + 1)))
                        {
                            // Descendant Condition True

                            descendants[descendants.Count - 1] = true;
                        }
                    }
                        break;

                    case '"':
                    case '\'': // Quote
                    {
                        development.Append(character);

                        quoteCharacter = character;
                        quoteEncountered = true;
                    }
                        break;

                    default:
                    {
                        // Whitespace is dropped only before a part starts; inside a part it is
                        // kept, so div span stays a single part.
                        if (0 < development.Length || !char.IsWhiteSpace(character))
                        {
                            development.Append(character);
                        }
                    }
                        break;
                    }
                }
                else
                {
                    development.Append(character);

                    if (character.Equals(quoteCharacter))
                    {
                        quoteEncountered = false;
                    }
                }
            }

            // The final part is stored the same way, but without trimming.
            if (0 < development.Length)
            {
                if (0 == descendants.Count)
                {
                    descendants.Add(true);
                }

                descendants.Add(false);
                parts.Add(development.ToString());
            }

            count = parts.Count;

            Match m;

            for (index = 0; index < count; index++)
            {
                var descendant = descendants[index];

                xpathQuery.Append(descendant ? @"//" : @"/");

                bool isvalue = false;

                var part = parts[index];

                attributes.Clear();

                // #12345

                m = RegexCssId.Match(part);

                if (m.Success)
                {
                    // An id match writes the tag or * followed by [@id=...]. If text is left after
                    // the id, isvalue is set so the class, attribute and pseudo-class branches put
                    // '/' before what they write.
                    key = m.Groups[1].ToString().ToLowerInvariant();
                    value = m.Groups[3].ToString().Trim();

                    if (!string.IsNullOrEmpty(key))
                    {
                        xpathQuery.Append(key);
                    }
                    else
                    {
                        xpathQuery.Append("*");
                    }

                    xpathQuery.AppendFormat(
                                            CultureInfo.InvariantCulture,
                                            "[@id={0}]",
                                            EscapeAttributeValue(value));

                    // Text after the id is kept for the matchers below; if nothing is left, the
                    // part is done.
                    part = part.Substring(m.Length).Trim();

                    if (0 == part.Length)
                    {
                        continue;
                    }

                    isvalue = true;
                }

                //.style20

                m = RegexCssTagClass.Match(part);

                if (m.Success)
                {
                    key = m.Groups[1].ToString().ToLowerInvariant();
                    value = m.Groups[3].ToString().Trim();
                    // Dots between class names become spaces and the comparison is an exact @class
                    // match, so td.a.b only matches class="a b" in that order.
                    value = value.Replace('.', ' ');

                    if (isvalue)
                    {
                        xpathQuery.Append(@"/");
                    }

                    // The predicate is left open so that bracketed attributes after the class can
                    // be added with 'and' before it is closed. Example: input.btn[type=submit]
                    // gives input[@class='btn' and @type='submit'].
                    xpathQuery.AppendFormat(
                                            CultureInfo.InvariantCulture,
                                            "{0}[@class={1}",
                                            key,
                                            EscapeAttributeValue(value));

                    part = part.Substring(m.Length);

                    // [@key=value and @key=value]

                    m = RegexCssArray.Match(part);

                    if (m.Success && ParseAttributes(attributes, m.Groups[2].ToString()))
                    {
                        foreach (var attribute in attributes)
                        {
                            key = attribute.Key;
                            value = attribute.Value;

                            // An attribute without '=' becomes a bare existence test such as
                            // @disabled.
                            if (null != value)
                            {
                                xpathQuery.AppendFormat(
                                                        CultureInfo.InvariantCulture,
                                                        " and @{0}={1}",
                                                        key,
                                                        EscapeAttributeValue(value));
                            }
                            else
                            {
                                xpathQuery.AppendFormat(
                                                        CultureInfo.InvariantCulture,
                                                        " and @{0}",
                                                        key);
                            }
                        }
                    }

                    // The class predicate is closed whether or not attributes followed.
                    xpathQuery.Append("]");
                    continue;
                }

                // table[cellpadding="5" summary="formatting table"]

                m = RegexCssTagAttributes.Match(part);

                if (m.Success)
                {
                    key = m.Groups[1].ToString().ToLowerInvariant();
                    value = m.Groups[3].ToString().Trim();

                    if (isvalue)
                    {
                        xpathQuery.Append(@"/");
                    }

                    xpathQuery.Append(key);

                    // Check if it's a simple integer. If so attach the value without the for loop.

                    if (RegexInteger.Match(value).Success)
                    {
                        // A purely numeric bracket is copied unchanged as an XPath position, so
                        // tr[2] stays tr[2].
                        xpathQuery.AppendFormat(CultureInfo.InvariantCulture, "[{0}]", value);
                    }
                    else if (ParseAttributes(attributes, m.Groups[3].ToString().Trim()))
                    {
                        xpathQuery.Append("[");

                        int count2 = 0;

                        foreach (var attribute in attributes)
                        {
                            key = attribute.Key;
                            value = attribute.Value;

                            if (null != value)
                            {
                                xpathQuery.AppendFormat(
                                                        CultureInfo.InvariantCulture,
                                                        "{0}@{1}={2}",
                                                        count2++ > 0 ? " and " : string.Empty,
                                                        key,
                                                        EscapeAttributeValue(value));
                            }
                            else
                            {
                                xpathQuery.AppendFormat(
                                                        CultureInfo.InvariantCulture,
                                                        "{0}@{1}",
                                                        count2++ > 0 ? " and " : string.Empty,
                                                        key);
                            }
                        }

                        xpathQuery.Append("]");
                    }

                    // Any text after the closing bracket in this part is not used.
                    continue;

                }

                // tag:pseudo-class

                m = RegexCssTagPseudoClass.Match(part);

                if (m.Success)
                {
                    key = m.Groups[1].ToString().ToLowerInvariant();
                    value = m.Groups[3].ToString().Trim();

                    if (isvalue)
                    {
                        xpathQuery.Append(@"/");
                    }

                    xpathQuery.Append(key);

                    var method = value;
                    var arguments = string.Empty;
                    var argument = 0;

                    // A token with parentheses is split into a lower-cased method and its
                    // argument; a token without them, such as first-child, is used as the method
                    // directly.
                    m = RegexCssTagPseudoClassMethod.Match(value);

                    if (m.Success)
                    {
                        method = m.Groups[1].ToString().Trim().ToLowerInvariant();
                        arguments = m.Groups[3].ToString().Trim();

                        // Only a plain integer argument is read. Anything else, like odd, leaves
                        // argument at 0, and so does a number too large for int, because TryParse
                        // fails; nth-child then writes [0].
                        if (RegexInteger.Match(arguments).Success)
                        {
                            int.TryParse(arguments, out argument);
                        }
                    }

                    // Unrecognised pseudo-classes add no predicate, so only the tag is written.
                    switch (method)
                    {
                    case @"nth-child":
                        xpathQuery.AppendFormat(CultureInfo.InvariantCulture, "[{0}]", argument);
                        break;
                    case @"nth-last-child":
                        // For nth-last-child one less than the argument is subtracted from last().
                        // Example: "tr:nth-last-child(2)" gives "tr[last()-1]".
                        xpathQuery.AppendFormat(CultureInfo.InvariantCulture, "[last()-{0}]", argument - 1);
                        break;
                    case @"first-child":
                        // first-child emits the literal position 1.
                        xpathQuery.Append("[1]");
                        break;
                    case @"last-child":
                        xpathQuery.Append("[last()]");
                        break;
                    }

                    continue;
                }

                // tag

                m = RegexCssTag.Match(part);

                if (m.Success)
                {
                    // Plain tag: only the leading name is written; any further text in the part,
                    // such as the second word of div span, is not used.
                    key = m.Groups[1].ToString().ToLowerInvariant();

                    xpathQuery.Append(key);
                }
            }

            return xpathQuery.ToString();
        }

        /// <summary>
        /// Converts the text after 'document.' into XPath. Array access such as forms[0],
        /// images['logo'] or links[1] maps to tag names: a zero-based index becomes a one-based
        /// position, and any other name is matched against id and name. getElementById,
        /// getElementByName and getElementByTagName calls are handled in the second branch.
        /// Unrecognised arrays or methods give an empty string.
        /// </summary>
        private static string AdaptLocationQueryDOM(string query)
        {
            var xpathQuery = new StringBuilder();
            Match m = RegexDomElementArray.Match(query);

            string key;
            string value;

            if (m.Success)
            {
                key = m.Groups[1].ToString().ToLowerInvariant();
                value = m.Groups[3].ToString();

                switch (key)
                {
                case DomArrayForms:
                {
                    AdaptLocationQueryDOMElementArray(xpathQuery, value, true, "form");

                    query = query.Substring(m.Length);
                    // isNext needs at least one character after the dot.
                    bool isNext = (1 < query.Length) && query[0].Equals('.');

                    if (isNext)
                    {
                        // Regex.Match over the range after the dot treats that range as the whole
                        // input, so the element-array pattern is anchored just after the dot.
                        m = RegexDomElementArray.Match(query, 1, query.Length - 1);

                        if (m.Success)
                        {
                            key = m.Groups[1].ToString().ToLowerInvariant();
                            value = m.Groups[3].ToString();

                            // Only elements is accepted as a second-level array; any other name
                            // adds nothing.
                            if (string.Equals(key, DomArrayFormsElements, StringComparison.OrdinalIgnoreCase))
                            {
                                AdaptLocationQueryDOMElementArray(xpathQuery, value, false, "*");
                            }
                        }
                        else
                        {
                            // When the text after the form is not an array access, the whole
                            // remaining text, as it stands, is matched against the id or name of a
                            // child of the form.
                            xpathQuery.AppendFormat(CultureInfo.InvariantCulture, "/*[@id={0} or @name={0}]", EscapeAttributeValue(query));
                        }
                    }
                }
                    break;

                case DomArrayAll:
                {
                    AdaptLocationQueryDOMElementArray(xpathQuery, value, true, "*");
                }
                    break;

                case DomArrayEmbeds:
                {
                    AdaptLocationQueryDOMElementArray(xpathQuery, value, true, "embed");
                }
                    break;

                case DomArrayLinks:
                {
                    // "document.links[...]" becomes an XPath over elements named "a" and
                    // "area".
                    AdaptLocationQueryDOMElementArray(xpathQuery, value, true, "a", "area");
                }
                    break;

                case DomArrayImages:
                {
                    AdaptLocationQueryDOMElementArray(xpathQuery, value, true, "img");
                }
                    break;

                case DomArrayFrames:
                {
                    AdaptLocationQueryDOMElementArray(xpathQuery, value, true, "frameset//frame", "body//iframe");
                }
                    break;

                case DomArrayScripts:
                {
                    AdaptLocationQueryDOMElementArray(xpathQuery, value, true, "script");
                }
                    break;

                case DomArrayApplets:
                {
                    AdaptLocationQueryDOMElementArray(xpathQuery, value, true, "applet");
                }
                    break;

                default:
                {
                    // N/A - Technically speaking you can get CSS values from Document Object Model :)
                }
                    break;
                }
            }
            else
            {
                // Evaluate method attached to document...

                m = RegexDomMethod.Match(query);

                if (m.Success)
                {
                    key = m.Groups[1].ToString().ToLowerInvariant();
                    // The argument is unquoted by ParseAttributeValue, so getElementById('x') and
                    // getElementById(x) both give x; query keeps only what follows the call, for
                    // the optional [index].
                    value = ParseAttributeValue(m.Groups[3].ToString());
                    query = query.Substring(m.Length);

                    switch (key)
                    {
                    case DomMethodGetElementById:
                        xpathQuery.Append(AdaptLocationQueryId(value, true));
                        break;

                    case DomMethodGetElementByName:
                        xpathQuery.AppendFormat(CultureInfo.InvariantCulture, "//*[@name={0}]", EscapeAttributeValue(value));
                        AdaptLocationQueryDOMArray(xpathQuery, query);
                        break;

                    case DomMethodGetElementByTagName:
                        // The tag argument is inserted as is, neither lower-cased nor escaped.
                        xpathQuery.AppendFormat(CultureInfo.InvariantCulture, "//{0}", value);
                        AdaptLocationQueryDOMArray(xpathQuery, query);
                        break;
                    }
                }
            }

            return xpathQuery.ToString();
        }

        private static void AdaptLocationQueryDOMElementArray(StringBuilder s, string value, bool useRootStart, string tag)
        {
            var start = useRootStart ? @"//" : @"/";
            value = ParseAttributeValue(value);

            // A numeric zero-based index is converted to a one-based XPath position. Any other
            // value is matched against id or name.
            if (RegexInteger.Match(value).Success)
            {
                // long.Parse accepts the whitespace that RegexInteger allows. A digit string too
                // large for a long makes it throw OverflowException, and nothing here catches it.
                s.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}[{2}]", start, tag, long.Parse(value, CultureInfo.InvariantCulture) + 1);
            }
            else
            {
                s.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}[@id={2} or @name={2}]", start, tag, EscapeAttributeValue(value));
            }
        }

        /// <summary>
        /// Two-tag form used for links (a and area) and for frames (frame under frameset, iframe
        /// under body).
        /// </summary>
        private static void AdaptLocationQueryDOMElementArray(StringBuilder s, string value, bool useRootStart, string tag1, string tag2)
        {
            var start = useRootStart ? @"//" : @"/";
            value = ParseAttributeValue(value);

            if (RegexInteger.Match(value).Success)
            {
                // When the index is numeric, both tag branches are unioned and parenthesised so
                // that the one-based position applies to the combined node set in document order.
                // Without the parentheses it would apply to each branch separately. Example:
                // index 1 gives "(//a | //area)[2]".
                s.AppendFormat(CultureInfo.InvariantCulture, "({0}{1} | {0}{2})[{3}]", start, tag1, tag2, long.Parse(value, CultureInfo.InvariantCulture) + 1);
            }
            else
            {
                // When the value is not numeric, the union is matched by id or name and then
                // filtered with the literal position 1.
                s.AppendFormat(CultureInfo.InvariantCulture, "({0}{1}[@id={3} or @name={3}] | {0}{2}[@id={3} or @name={3}])[1]", start, tag1, tag2, EscapeAttributeValue(value));
            }
        }

        /// <summary>
        /// Appends the optional [index] that follows a getElementBy... call, using the same rules:
        /// digits become a one-based position, and other text becomes an id/name test.
        /// </summary>
        private static void AdaptLocationQueryDOMArray(StringBuilder s, string query)
        {
            Match m = RegexDomArray.Match(query);

            if (m.Success)
            {
                var value = ParseAttributeValue(m.Groups[2].ToString());

                if (RegexInteger.Match(value).Success)
                {
                    s.AppendFormat(CultureInfo.InvariantCulture, "[{0}]", long.Parse(value, CultureInfo.InvariantCulture) + 1);
                }
                else
                {
                    s.AppendFormat(CultureInfo.InvariantCulture, "[@id={0} or @name={0}]", EscapeAttributeValue(value));
                }
            }
            else
            {
                // When no array suffix is given, getElementByName and getElementByTagName append
                // the literal position 1.
                s.Append("[1]");
            }
        }

        private static string AdaptLocationQueryId(string query, bool skipParse)
        {
            var xpathQuery = string.Empty;

            if (!skipParse)
            {
                var attributes = new List<KeyValuePair<string, string>>();

                if (ParseAttributes(attributes, query))
                {
                    query = attributes[0].Key;
                }
                else
                {
                    query = string.Empty;
                }
            }

            if (!string.IsNullOrEmpty(query))
            {
                xpathQuery = string.Format(CultureInfo.InvariantCulture, "//*[@id={0}]", EscapeAttributeValue(query));
            }

            return xpathQuery;
        }

        /// <summary>
        /// Same as AdaptLocationQueryId, but the value is matched against either id or name; this
        /// is the form used when a locator has no prefix.
        /// </summary>
        private static string AdaptLocationQueryIdentifier(string query, bool skipParse)
        {
            var xpathQuery = string.Empty;

            if (!skipParse)
            {
                var attributes = new List<KeyValuePair<string, string>>();

                if (ParseAttributes(attributes, query))
                {
                    query = attributes[0].Key;
                }
                else
                {
                    query = string.Empty;
                }
            }

            if (!string.IsNullOrEmpty(query))
            {
                xpathQuery = string.Format(CultureInfo.InvariantCulture, "//*[@id={0} or @name={0}]", EscapeAttributeValue(query));
            }

            return xpathQuery;
        }

        private static string AdaptLocationQueryName(string query)
        {
            var attributes = new List<KeyValuePair<string, string>>();
            var xpathQuery = new StringBuilder();

            string key;
            string value;

            if (ParseAttributes(attributes, query))
            {
                xpathQuery.AppendFormat(CultureInfo.InvariantCulture, "//*[@name={0}", EscapeAttributeValue(attributes[0].Key));

                for (var i = 1; i < attributes.Count; i++)
                {
                    KeyValuePair<string, string> attribute = attributes[i];
                    key = attribute.Key;
                    value = attribute.Value;

                    if (!string.IsNullOrEmpty(value))
                    {
                        xpathQuery.AppendFormat(CultureInfo.InvariantCulture, " and @{0}={1}", key, EscapeAttributeValue(value));
                    }
                    else
                    {
                        xpathQuery.AppendFormat(CultureInfo.InvariantCulture, " and @value={0}", EscapeAttributeValue(key));
                    }
                }

                xpathQuery.Append("]");
            }

            return xpathQuery.ToString();
        }

        #endregion
    }
}
