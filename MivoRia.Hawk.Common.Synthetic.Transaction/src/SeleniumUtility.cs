using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using SafeRegex = MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    /// <summary>
    /// Selenium utility methods.
    /// </summary>

    public static class SeleniumUtility
    {
        #region Constants (location key)

        /// <summary>
        /// The 'css=' key.
        /// </summary>

        private const string LocationQueryKeyCss        = "css";

        /// <summary>
        /// The 'dom=' key.
        /// </summary>

        private const string LocationQueryKeyDom        = "dom";

        /// <summary>
        /// The 'id=' key.
        /// </summary>

        private const string LocationQueryKeyId         = "id";

        /// <summary>
        /// The 'identifier=' key.
        /// </summary>

        private const string LocationQueryKeyIdentifier = "identifier";

        /// <summary>
        /// The 'link=' key.
        /// </summary>

        private const string LocationQueryKeyLink       = "link";

        /// <summary>
        /// The 'name=' key.
        /// </summary>

        private const string LocationQueryKeyName       = "name";

        /// <summary>
        /// The 'xpath=' key.
        /// </summary>

        private const string LocationQueryKeyXPath      = "xpath";

        #endregion Constants (location key)

        #region Constants (location query type)

        /// <summary>
        /// Location query type.
        /// </summary>

        public enum LocationQueryType
        {
            /// <summary>
            /// Identifier (ID or name).
            /// </summary>

            Identifier,

            /// <summary>
            /// ID.
            /// </summary>

            Id,

            /// <summary>
            /// Name.
            /// </summary>

            Name,

            /// <summary>
            /// XPath.
            /// </summary>

            XPath,

            /// <summary>
            /// DOM.
            /// </summary>

            DOM,

            /// <summary>
            /// CSS.
            /// </summary>

            CSS,

            /// <summary>
            /// Link.
            /// </summary>

            Link
        }

        #endregion Constants (location query type)

        #region Constants (DOM element array)

        /// <summary>
        /// The 'all' DOM element array.
        /// </summary>

        private const string DomArrayAll       = "all";

        /// <summary>
        /// The 'applets' DOM element array.
        /// </summary>

        private const string DomArrayApplets   = "applets";

        /// <summary>
        /// The 'embeds' DOM element array.
        /// </summary>

        private const string DomArrayEmbeds    = "embeds";

        /// <summary>
        /// The 'forms' DOM element array.
        /// </summary>

        private const string DomArrayForms     = "forms";

        /// <summary>
        /// The 'elements' DOM element array.
        /// </summary>

        private const string DomArrayFormsElements = "elements";

        /// <summary>
        /// The 'frames' DOM element array.
        /// </summary>

        private const string DomArrayFrames    = "frames";

        /// <summary>
        /// The 'images' DOM element array.
        /// </summary>

        private const string DomArrayImages    = "images";

        /// <summary>
        /// The 'links' DOM element array.
        /// </summary>

        private const string DomArrayLinks     = "links";

        /// <summary>
        /// The 'scripts' DOM element array.
        /// </summary>

        private const string DomArrayScripts   = "scripts";
    
        #endregion Constants (DOM element array)

        #region Constants (DOM method)

        /// <summary>
        /// The 'getelementbyid()' DOM method.
        /// </summary>

        private const string DomMethodGetElementById     = "getelementbyid";

        /// <summary>
        /// The 'getelementbyname()' DOM method.
        /// </summary>

        private const string DomMethodGetElementByName   = "getelementbyname";

        /// <summary>
        /// The 'getelementbytagname()' DOM method.
        /// </summary>

        private const string DomMethodGetElementByTagName = "getelementbytagname";
    
        #endregion Constants (DOM method)

        #region Constants (handle pattern matching type)

        /// <summary>
        /// Selenium DSL string pattern matching type.
        /// </summary>

        public enum StringMatchPatternType
        {
            /// <summary>
            /// Glob.
            /// </summary>

            Glob,

            /// <summary>
            /// RegExp.
            /// </summary>

            Regexp,

            /// <summary>
            /// Case insensitive RegExp.
            /// </summary>

            Regexpi,

            /// <summary>
            /// Exact.
            /// </summary>

            Exact
        }

        /// <summary>
        /// Match pattern type query key 'glob'.
        /// </summary>

        private const string PatternTypeGlob    = "glob";

        /// <summary>
        /// Match pattern type query key 'regexp'.
        /// </summary>

        private const string PatternTypeRegexp  = "regexp";

        /// <summary>
        /// Match pattern type query key 'regexpi'.
        /// </summary>

        private const string PatternTypeRegexpi = "regexpi";

        /// <summary>
        /// Match pattern type query key 'exact'.
        /// </summary>

        private const string PatternTypeExact   = "exact";

        #endregion Constants (handle pattern matching type)

        #region Constants (regular expressions)

        /// <summary>
        /// Regular expression to handle attribute key.
        /// </summary>

        private static readonly SafeRegex.Regex RegexAttributeKey
            = new SafeRegex.Regex(@"^(\s*[a-z_][-\w]*\s*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle equals after an attribute key.
        /// </summary>

        private static readonly SafeRegex.Regex RegexAttributeEquals
            = new SafeRegex.Regex(@"^(=\s*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression for an attribute value that does not
        /// contain any quotes or whitespace.
        /// </summary>

        private static readonly SafeRegex.Regex RegexAttributeValueNoQuotes
            = new SafeRegex.Regex(@"^(\S+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to find the end of an attribute value using single quotes.
        /// </summary>

        private static readonly SafeRegex.Regex RegexAttributeValueEndSingleQuotes
            = new SafeRegex.Regex(@"^(.*?)'", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to find the end of an attribute value using double quotes.
        /// </summary>

        private static readonly SafeRegex.Regex RegexAttributeValueEndDoubleQuotes
            = new SafeRegex.Regex(@"^(.*?)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle location query key 'document.'.
        /// </summary>

        private static readonly SafeRegex.Regex RegexLocationQueryTypeDom
            = new SafeRegex.Regex(@"^(document\.)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle location queries using '=' key/value pairs.
        /// </summary>

        private static readonly SafeRegex.Regex RegexLocationQueryTypeUsingEquals
            = new SafeRegex.Regex(@"^(css|dom|id|identifier|name|xpath|link)\s*=\s*(\S.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle location query key '//' or '('.
        /// </summary>

        private static readonly SafeRegex.Regex RegexLocationQueryTypeXPath
            = new SafeRegex.Regex(@"^([\(\/])", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle an integer.
        /// </summary>

        private static readonly SafeRegex.Regex RegexInteger
            = new SafeRegex.Regex(@"^\s*\d+\s*$", RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle DOM element array.
        /// </summary>

        private static readonly SafeRegex.Regex RegexDomArray
            = new SafeRegex.Regex(@"^(\s*\[\s*)([^\]]+)(\])", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle DOM element array with tag name.
        /// </summary>

        private static readonly SafeRegex.Regex RegexDomElementArray
            = new SafeRegex.Regex(@"^([a-z]\w*)(\s*\[\s*)([^\]]+)(\])", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle DOM methods.
        /// </summary>

        private static readonly SafeRegex.Regex RegexDomMethod
            = new SafeRegex.Regex(@"^([a-z]\w*)(\s*\(\s*)([^\)]+)(\))", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to CSS array.
        /// </summary>

        private static readonly SafeRegex.Regex RegexCssArray
            = new SafeRegex.Regex(@"^(\s*\[\s*)([^\]]+)(\])", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle CSS ID.
        /// </summary>

        private static readonly SafeRegex.Regex RegexCssId
            = new SafeRegex.Regex(@"^([a-z]\w*)?(\s*#\s*)(\S+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to only handle CSS tag.
        /// </summary>

        private static readonly SafeRegex.Regex RegexCssTag
            = new SafeRegex.Regex(@"^([a-z]\w*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle CSS tag with class.
        /// </summary>

        private static readonly SafeRegex.Regex RegexCssTagClass
            = new SafeRegex.Regex(@"^([a-z]\w*)(\s*\.\s*)(\S[^\[\s]*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle CSS tag with attributes array.
        /// </summary>

        private static readonly SafeRegex.Regex RegexCssTagAttributes
            = new SafeRegex.Regex(@"^([a-z]\w*)(\s*\[\s*)([^\]]+)(\])", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle CSS tag with pseudo class.
        /// </summary>

        private static readonly SafeRegex.Regex RegexCssTagPseudoClass
            = new SafeRegex.Regex(@"^([a-z]\w*)(\s*:\s*)(\S+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle CSS tag with pseudo class that is a method.
        /// </summary>

        private static readonly SafeRegex.Regex RegexCssTagPseudoClassMethod
            = new SafeRegex.Regex(@"^([^\(]+)(\()([^\)]+)(\))", RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle XPath attributes.
        /// </summary>

        private static readonly SafeRegex.Regex RegexXPathTagAttribute
            = new SafeRegex.Regex(@"^([a-z][-\w]*)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Regular expression to handle pattern types when using an exact
        /// match with links. The '=' is not used in the source links.
        /// </summary>

        private static readonly SafeRegex.Regex RegexPatternType
            = new SafeRegex.Regex(@"^(glob|regexp|regexpi|exact)\s*:\s*(\S.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        #endregion Constants (regular expressions)

        #region Utility methods (public)

        /// <summary>
        /// Parse a string into key/value pair attribute items.
        /// </summary>
        /// <param name="listAttributeKeyValues">Empty list of some sort of object that supports directly adding a key and value pair item.</param>
        /// <param name="input">String to parse. Unparsed values will be added to the first key if there are no items in the list.</param>
        /// <returns>True if the list of parsed attribute key/value pairs is not empty, false if the mandatory parameters were not valid.</returns>

        public static bool ParseAttributes(IList<KeyValuePair<string, string>> listAttributeKeyValues, string input)
        {
            // Null or empty input returns false and leaves the list unchanged.
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }
    
            return ParseAttributes(listAttributeKeyValues, input, 0, input.Length, false);
        }

        /// <summary>
        /// Parse a string into key/value pair attribute items.
        /// </summary>
        /// <param name="listAttributeKeyValues">Empty list of some sort of object that supports directly adding a key and value pair item.</param>
        /// <param name="input">String to parse. Unparsed values will be added to the first key if there are no items in the list.</param>
        /// <param name="isHtmlBasedData">True if the attribute keys are case-insensitive.</param>
        /// <returns>True if the list of parsed attribute key/value pairs is not empty, false if the mandatory parameters were not valid.</returns>

        public static bool ParseAttributes(IList<KeyValuePair<string, string>> listAttributeKeyValues, string input, bool isHtmlBasedData)
        {
            // Null or empty input returns false and leaves the list unchanged.
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }
    
            return ParseAttributes(listAttributeKeyValues, input, 0, input.Length, isHtmlBasedData);
        }

        /// <summary>
        /// Parse a string into key/value pair attribute items.
        /// </summary>
        /// <param name="listAttributeKeyValues">Empty list of some sort of object that supports directly adding a key and value pair item.</param>
        /// <param name="input">String to parse. Unparsed values will be added to the first key if there are no items in the list.</param>
        /// <param name="index">Start index in string to check attribute items within the string.</param>
        /// <param name="indexEnd">End index in string to check attribute items within the string.</param>
        /// <param name="isHtmlBasedData">True if the attribute keys are case-insensitive.</param>
        /// <returns>True if the list of parsed attribute key/value pairs is not empty, false if the mandatory parameters were not valid.</returns>
        /// <remarks>None of the output values are quoted.</remarks>

        public static bool ParseAttributes(IList<KeyValuePair<string, string>> listAttributeKeyValues, string input, int index, int indexEnd, bool isHtmlBasedData)
        {
            string  attributeKey;
            string  attributeValue;
            Match   match;
            string  substring;
            int     substringIndex;

            // Each pass consumes one key with an optional "=value". A key without '=' is stored
            // with a null value.
            while (index < indexEnd)
            {
                // Find the attribute key.

                substringIndex = 0;
                substring      = input.Substring(index, indexEnd - index);
                match          = RegexAttributeKey.Match(substring, 0, substring.Length);

                if (match.Success)
                {
                    substringIndex = index;
                }

                // The key must start exactly at the current index. Since the substring begins at
                // index, this means the match must be at offset 0. Otherwise parsing stops and the
                // pairs found so far are kept.
                if (!match.Success
                    || index != match.Index + substringIndex
                )
                {
                    // No more key/value pairs.

                    break;
                }

                attributeKey = match.Groups[1].ToString();

                // Skip ahead to see if there is an equals and a value for
                // the attribute.

                index   += attributeKey.Length;
                // The key match includes its trailing whitespace, so index now sits at '=' or at
                // the next key.
                substring = input.Substring(index, indexEnd - index);
                match     = RegexAttributeEquals.Match(substring, 0, substring.Length);

                if (match.Success)
                {
                    // Skip the equals.

                    index += match.Groups[1].ToString().Length;

                    attributeValue = ParseAttributeValue(input, ref index, indexEnd);
                }
                else
                {
                    attributeValue = null;

                    // Check if the 'value' keyword is being used when there are
                    // no items in the list and the formatted string does not use
                    // any '=' and that only the attribute key exists.

                    if (   !isHtmlBasedData
                        && 1 == listAttributeKeyValues.Count
                        && -1 == input.IndexOf('=', index)
                    )
                    {
                        // Append the rest of the input to the value of the first item.

                        string key   = listAttributeKeyValues[0].Key;
                        string value = listAttributeKeyValues[0].Value;

                        // Rewinds to the start of this bare key so that it is included in the
                        // appended text.
                        index -= attributeKey.Length;

                        // A null first value formats as empty. For example, "foo bar" ends as the
                        // single item ("foo", " bar"), with a leading space.
                        value = string.Format(CultureInfo.InvariantCulture, "{0} {1}", value, input.Substring(index).Trim());

                        // Replaces the list with one item holding the merged value. Nothing after
                        // it is parsed.
                        listAttributeKeyValues.Clear();
                        listAttributeKeyValues.Add(new KeyValuePair<string, string>(key, value));
                        break;
                    }
                }

                attributeKey = attributeKey.Trim();

                // The key keeps its case only when it is the first item, has no value and the data
                // is not HTML. That bare leading word is what the id, identifier and name adapters
                // use as the searched value, so its case must survive. Every other key is
                // lowercased.
                if (    isHtmlBasedData
                    ||  0 < listAttributeKeyValues.Count
                    || !string.IsNullOrEmpty(attributeValue)
                )
                {
                    // Ignore case on the attribute key for all cases. Ignore case on the
                    // attribute value only if the first attribute does not use a value.

                    attributeKey = attributeKey.ToLowerInvariant();
                }

                listAttributeKeyValues.Add(new KeyValuePair<string, string>(attributeKey, attributeValue));
            }

            // False only when not even the first key could be read.
            return 0 < listAttributeKeyValues.Count;
        }

        /// <summary>
        /// Parse a string to get the value of an attribute, stopping at whitespace. This removes
        /// any outer quotes if possible and skips any escaped quotes. </summary>
        /// <param name="input">Entire string (begins at start index).</param>
        /// <returns>String, perhaps empty, otherwise null if the index is not less
        /// than the index end or the start of an unquoted value or quoted text was
        /// not found. if present.</returns>

        public static string ParseAttributeValue(string input)
        {
            // Null or empty input returns null.
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            int index = 0;

            return ParseAttributeValue(input, ref index, input.Length);
        }

        /// <summary>
        /// Parse a string to get the value of an attribute, stopping at whitespace. This removes
        /// any outer quotes if possible and skips any escaped quotes. </summary>
        /// <param name="input">Entire string.</param>
        /// <param name="index">Start index to check within the string.</param>
        /// <param name="indexEnd">End index to check within the string.</param>
        /// <returns>String, empty, otherwise null if the index is not less
        /// than the index end or the start of an unquoted value or quoted text was
        /// not found.</returns>
        /// <remarks>
        /// The quotes will always be removed, except if the text started with an
        /// unquoted text value or if it was not enclosed with both quotes.
        /// </remarks>
        
        public static string ParseAttributeValue(string input, ref int index, int indexEnd)
        {
            string attributeValue = null;

            // An index at or past the end returns null and leaves index unchanged.
            if (index < indexEnd)
            {
                char     quote = input[index];
                int      substringIndex;
                string   substring;
                Match    match;

                // The first character decides the form. A quote starts a quoted value read up to
                // the next matching quote (lazy match, so the first closing quote ends it).
                // Anything else is read up to the next whitespace.
                switch (quote)
                {
                    default:

                        // Unquoted value.

                        substringIndex = 0;
                        substring      = input.Substring(index, indexEnd - index);
                        match          = RegexAttributeValueNoQuotes.Match(substring, 0, substring.Length);

                        if (match.Success)
                        {
                            substringIndex = index;
                        }

                        if (match.Success
                            && index == match.Index + substringIndex
                        )
                        {
                            attributeValue = match.Groups[1].ToString();
                            index         += attributeValue.Length;
                        }
                        break;

                    case '\'':

                        // Search for ending single quote.

                        if (++index < indexEnd)
                        {
                            substringIndex = 0;
                            substring      = input.Substring(index, indexEnd - index);
                            match          = RegexAttributeValueEndSingleQuotes.Match(substring, 0, substring.Length);

                            if (match.Success)
                            {
                                substringIndex = index;
                            }

                            if (match.Success
                                && index == match.Index + substringIndex
                            )
                            {
                                attributeValue  = match.Groups[1].ToString();
                                // The +1 skips the closing quote, so the next parse starts right
                                // after it.
                                index          += attributeValue.Length + 1;
                            }
                        }
                        break;

                    case '"':
                
                        // Search for ending double quote

                        if (++index < indexEnd)
                        {
                            substringIndex = 0;
                            substring      = input.Substring(index, indexEnd - index);
                            match          = RegexAttributeValueEndDoubleQuotes.Match(substring, 0, substring.Length);

                            if (match.Success)
                            {
                                substringIndex = index;
                            }

                            if (match.Success
                                && index == match.Index + substringIndex
                            )
                            {
                                attributeValue = match.Groups[1].ToString();
                                // The +1 skips the closing quote.
                                index         += attributeValue.Length + 1;
                            }
                        }
                        break;
                }

                // Trimming happens after index has moved, so index still counts the untrimmed
                // characters. For example, "' a '" returns "a" and moves index by 5.
                if (null != attributeValue)
                {
                    attributeValue = attributeValue.Trim();
                }
            }

            return attributeValue;
        }

        /// <summary>
        /// Escape the attribute value (single or double quotes).
        /// </summary>
        /// <param name="value">Value to escape</param>
        /// <returns>
        /// An empty quoted string if the input is empty, otherwise the input
        /// value but wrapped using either single or double quotes.
        /// </returns>

        public static string EscapeAttributeValue(string value)
        {
            // Null or empty gives an empty quoted literal.
            if (string.IsNullOrEmpty(value))
            {
                return "''";
            }

            // Starts as the original text. When neither branch wraps, that text is returned
            // unchanged, without the extra backslash.
            string escapedValue = value;

            int indexQuote = value.IndexOf('"');
            int index;
            int length     = value.Length;

            // A trailing unescaped backslash gets a second backslash so it cannot combine with the
            // closing quote added below. length is taken before this step, so the quote position
            // checks below use the original length.
            if (StringUtility.HasUnescapedTrailingBackslash(value))
            {
                // The ending backslash needs to be escaped.

                value += '\\';
            }

            // If the text has a double quote, it is wrapped in single quotes and its single quotes
            // get a backslash. Text that starts with a double quote and ends with a single quote
            // is left as it is. For example, say "hi" becomes 'say "hi"'.
            if (0 <= indexQuote)
            {
                // The string contains a double quote.

                index = 0 == indexQuote && 1 < length ? value.LastIndexOf('\'') : -1;

                // Use single quotes if the first character is not a double quote
                // or if the last character is not a single quote.

                if (   0 < indexQuote
                    || index < length - 1
                )
                {
                    // Escape the single quotes (not the double quotes).

                    escapedValue = string.Format(CultureInfo.InvariantCulture, "'{0}'", value.Replace(new string('\'', 1), @"\'"));
                }
            }
            else
            {
                // With no double quote, a single quote selects double-quote wrapping, with no
                // escaping. For example, O'Brien becomes "O'Brien". Text that both starts and ends
                // with a single quote is left as it is.
                indexQuote = value.IndexOf('\'');

                if (0 <= indexQuote)
                {
                    // The string contains a single quote.

                    index = 0 == indexQuote && 1 < length ? value.LastIndexOf('\'') : -1;

                    // Use double quotes if the first character is not a single quote
                    // or if the last character is not a single quote.

                    if (   0 < indexQuote
                        || index < length - 1
                    )
                    {
                        // Wrap using double quotes without escaping.

                        escapedValue = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", value);
                    }
                }
                else
                {
                    // Text with no quotes at all is wrapped in single quotes.
                    escapedValue = string.Format(CultureInfo.InvariantCulture, "'{0}'", value);
                }
            }

            return escapedValue;
        }

        /// <summary>
        /// Escape the attribute value using single quotes.
        /// </summary>
        /// <param name="value">Value to escape</param>
        /// <returns>
        /// An empty quoted string if the input is empty, otherwise the input
        /// value but wrapped using single quotes with embedded quotes converted
        /// to double quotes.
        /// </returns>

        public static string EscapeAttributeValueSingleQuotes(string value)
        {
            // Null or empty gives an empty quoted literal.
            if (string.IsNullOrEmpty(value))
            {
                return "''";
            }

            // Single quotes are turned into double quotes rather than escaped, so the literal
            // always uses single quotes. For example, O'Brien becomes 'O"Brien'.
            string escapedValue = string.Format(CultureInfo.InvariantCulture, "'{0}'", value.Replace('\'', '"'));

            return escapedValue;
        }

        /// <summary>
        /// Adapt a Selenium-like query into a regular XPath query by passing the
        /// input to the overloaded method that also returns a regular expression.
        /// </summary>
        /// <param name="query">Input location query to adapt.</param>
        /// <returns>String, perhaps empty, otherwise null if an error occurred that
        /// prevented the inputted query adaption.</returns>

        public static string AdaptLocationQuery(string query)
        {
            SafeRegex.Regex regexLink;

            return AdaptLocationQuery(query, out regexLink);
        }

        /// <summary>
        /// Adapt a Selenium-like query into a regular XPath query if possible,
        /// also returning a regular expression if it was found in the query. If this
        /// method is not able to adapt the query using any mechanism, it will be
        /// treated as an XPath query without any changes.
        /// </summary>
        /// <param name="query">Input location query to adapt.</param>
        /// <param name="regexLink">If the input query was for a link, this is the null or valid
        /// regular expression filter.</param>
        /// <returns>String, perhaps empty, otherwise null if an error occurred that
        /// prevented the inputted query adaption.</returns>

        public static string AdaptLocationQuery(string query, out SafeRegex.Regex regexLink)
        {
            LocationQueryType   type = LocationQueryType.Identifier;

            regexLink = null;

            if (null != query)
            {
                query = query.Trim();
            }

            if (string.IsNullOrEmpty(query))
            {
                // Null, empty or whitespace-only input gives an empty string, not null.
                return string.Empty;
            }

            string  adaptedQuery = string.Empty;
            // The order of checks matters. An explicit "key=" prefix wins. After that comes a
            // "document." prefix for DOM, then a leading '/' or '(' for XPath. Anything else is
            // treated as an id-or-name identifier.
            Match   match        = RegexLocationQueryTypeUsingEquals.Match(query);

            if (match.Success)
            {
                // Lowercased because the prefix regex ignores case but the key constants are
                // lowercase.
                string type0 = match.Groups[1].ToString().ToLowerInvariant();

                query = match.Groups[2].ToString().Trim();

                switch (type0)
                {
                    case LocationQueryKeyXPath:
                    default:

                        type          = LocationQueryType.XPath;
                        adaptedQuery  = AdaptLocationQueryXPath(query);
                        break;

                    case LocationQueryKeyCss:

                        // CSS is not converted here. It is done after the switch, once the query
                        // is known to be non-empty.
                        type = LocationQueryType.CSS;
                        break;

                    case LocationQueryKeyDom:

                        type  = LocationQueryType.DOM;
                        // A dom= query must begin with "document.". Without it, the query is
                        // emptied, so the result stays empty.
                        match = RegexLocationQueryTypeDom.Match(query);

                        if (match.Success)
                        {
                            query = query.Substring(match.Groups[1].ToString().Length);
                        }
                        else
                        {
                            query = string.Empty;
                        }
                        break;

                    case LocationQueryKeyId:

                        type         = LocationQueryType.Id;
                        adaptedQuery = AdaptLocationQueryId(query, true);
                        break;

                    case LocationQueryKeyIdentifier:

                        type         = LocationQueryType.Identifier;
                        adaptedQuery = AdaptLocationQueryIdentifier(query, true);
                        break;

                    case LocationQueryKeyLink:

                        type = LocationQueryType.Link;
                        // Only link queries set regexLink. All others leave it null.
                        adaptedQuery = AdaptLocationQueryLink(query, out regexLink);
                        break;

                    case LocationQueryKeyName:

                        type         = LocationQueryType.Name;
                        adaptedQuery = AdaptLocationQueryName(query);
                        break;
                }
            }
            else
            {
                // Check if this is mean to be a DOM-based query.

                match = RegexLocationQueryTypeDom.Match(query);
                
                if (match.Success)
                {
                    type  = LocationQueryType.DOM;
                    // The "document." prefix is stripped and the rest is converted after the
                    // switch.
                    query = query.Substring(match.Groups[1].ToString().Length).Trim();
                }
                else
                {
                    // Check if this is mean to be an XPath-based query.

                    match = RegexLocationQueryTypeXPath.Match(query);
                
                    if (match.Success)
                    {
                        type         = LocationQueryType.XPath;
                        adaptedQuery = AdaptLocationQueryXPath(query.Trim());
                    }
                    else
                    {
                        // Assume the identifier.

                        type         = LocationQueryType.Identifier;
                        adaptedQuery = AdaptLocationQueryIdentifier(query, true);
                    }
                }
            }

            // Only DOM and CSS are converted here. Every other type has already set adaptedQuery
            // above.
            if (!string.IsNullOrEmpty(query))
            {
                switch (type)
                {
                    case LocationQueryType.DOM:

                        adaptedQuery = AdaptLocationQueryDOM(query);
                        break;

                    case LocationQueryType.CSS:

                        adaptedQuery = AdaptLocationQueryCSS(query);
                        break;
                }
            }

            return adaptedQuery;
        }

        /// <summary>
        /// Adapt a Selenium-like query into a regular XPath query.
        /// </summary>
        /// <param name="listSections">Input list of sections to convert into an XPath
        /// query. This method assumes that the incoming message is valid. An
        /// empty string will be returned if no sections are provided.</param>
        /// <returns>String, perhaps empty, otherwise null if an error occurred that
        /// prevented the inputted query adaption.</returns>

        public static string AdaptLocationQuery(IList<SyntheticTransactionStepItemSection> listSections)
        {
            StringBuilder   stringBuilder = new StringBuilder();
            int             count         = null != listSections ? listSections.Count : 0;

            SyntheticTransactionStepItemSection    section0 = null;
            SyntheticTransactionStepItemSection    section1 = null;

            for (int index = 0; index < count; index++)
            {
                // section1 holds the previous section. Its SearchAnyChildren flag decides whether
                // this step is joined with "//" (any descendant) or "/" (direct child). The first
                // step always starts with "//".
                section1 = section0;
                section0 = listSections[index];

                // A section that does not check its tag matches any element.
                string tagName    = section0.CheckTag ? section0.TagName.ToLowerInvariant() : "*";
                int    tagIndex   = section0.TagIndex;
                // Only a positive tag index adds a position, so index 0 means no position filter.
                bool   checkIndex = 0 < tagIndex;

                stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                    "{0}{1}",
                    0 == index || section1.SearchAnyChildren ? "//" : "/",
                    tagName
                );

                if (section0.CheckAttributeKey)
                {
                    switch (section0.Operator)
                    {
                        case SyntheticTransactionStepItemSectionOperator.Left:

                            stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                "[starts-with(@{0},{1})]",
                                section0.AttributeKey,
                                EscapeAttributeValueSingleQuotes(section0.AttributeValue)
                            );
                            break;

                        case SyntheticTransactionStepItemSectionOperator.Contains:

                            stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                "[contains(@{0},{1})]",
                                section0.AttributeKey,
                                EscapeAttributeValueSingleQuotes(section0.AttributeValue)
                            );
                            break;

                        default:

                            stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                "[@{0}={1}]",
                                section0.AttributeKey,
                                EscapeAttributeValueSingleQuotes(section0.AttributeValue)
                            );
                            break;
                    }
                }
                else
                {
                    // Without an attribute key, the value is tested against both id and name.
                    switch (section0.Operator)
                    {
                        case SyntheticTransactionStepItemSectionOperator.Left:

                            stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                "[starts-with(@id,{0}) or starts-with(@name,{0})]",
                                EscapeAttributeValueSingleQuotes(section0.AttributeValue)
                            );
                            break;

                        case SyntheticTransactionStepItemSectionOperator.Contains:

                            stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                "[contains(@id,{0}) or contains(@name,{0})]",
                                EscapeAttributeValueSingleQuotes(section0.AttributeValue)
                            );
                            break;

                        default:

                            if (section0.CheckAttributeValue)
                            {
                                stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                    "[@id={0} or @name={0}]",
                                    EscapeAttributeValueSingleQuotes(section0.AttributeValue)
                                );
                            }
                            else
                            {
                                stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                    "[{0}]",
                                    tagIndex + 1
                                );

                                checkIndex = false;
                            }
                            break;
                    }
                }

                // Wraps everything built so far, including earlier sections, in parentheses and
                // picks the n-th match of the whole path. For example, a 0-based tag index of 2
                // turns "//div[@id='a']" into "(//div[@id='a'])[3]". Later sections then append to
                // that parenthesized expression.
                if (checkIndex)
                {
                    string substring = stringBuilder.ToString();
                    stringBuilder.Length = 0;

                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                        "({0})[{1}]",
                        substring,
                        tagIndex + 1
                    );
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Adapt a Selenium-like query into a regular XPath query (links only).
        /// </summary>
        /// <param name="query">Input location query to adapt.</param>
        /// <param name="regexLink">If the input query was for a link, this is the null or valid
        /// regular expression filter.</param>
        /// <returns>String, perhaps empty, otherwise null if an error occurred that
        /// prevented the inputted query adaption.</returns>

        public static string AdaptLocationQueryLink(string query, out SafeRegex.Regex regexLink)
        {
            // Every link query becomes "//a". Link text is matched separately by the caller
            // through regexLink. If the pattern is empty or cannot be compiled, regexLink is null.
            string query0 = "//a";

            GetRegularExpressionFromPattern(query, out regexLink);

            return query0;
        }

        /// <summary>
        /// Convert pattern to a regular expression.
        /// </summary>
        /// <param name="pattern">Pattern to assign to the regular expression.</param>
        /// <param name="regexPattern">Resulting regular expression.</param>
        /// <returns>True if the regular expression was successfully created.</returns>

        public static bool GetRegularExpressionFromPattern(string pattern, out SafeRegex.Regex regexPattern)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                regexPattern = null;
                return false;
            }

            // A pattern without a "type:" prefix is treated as glob.
            string  type = PatternTypeGlob;
            Match   match = RegexPatternType.Match(pattern);

            try
            {
                if (match.Success)
                {
                    // The prefix regex ignores case, but the switch compares exactly. So a prefix
                    // written in another case, such as "REGEXP:", is handled as glob, with the
                    // prefix already removed.
                    type    = match.Groups[1].ToString();
                    pattern = match.Groups[2].ToString();
                }
        
                switch (type)
                {
                    default:
            
                        // Glob.

                        pattern = SafeRegex.Regex.Replace(pattern, @"([\^\.\+\[\]\(\)\$\\\=\<\>\{\}\|\#])", @"\$1");
                        pattern = pattern.Replace('?', '.').Replace("*", ".*");

                        regexPattern = StringUtility.OptimizeRegularExpression(pattern, RegexOptions.None, true);
                        break;

                    case PatternTypeRegexp:

                        regexPattern = StringUtility.OptimizeRegularExpression(pattern, RegexOptions.None, true);
                        break;

                    case PatternTypeRegexpi:

                        regexPattern = StringUtility.OptimizeRegularExpression(pattern, RegexOptions.IgnoreCase, true);
                        break;

                    case PatternTypeExact:
            
                        // Exact also escapes '?' and '*', and is anchored with ^ and $, so only
                        // the whole text matches.
                        pattern = SafeRegex.Regex.Replace(pattern, @"([\^\.\+\[\]\(\)\?\*\$\\\=\<\>\{\}\|\#])", @"\$1");
                        regexPattern = new SafeRegex.Regex("^" + pattern + "$");
                        break;
                }
            }
            catch (Exception e)
            {
                // Any failure while building the regex is logged. The method then returns false
                // with a null regex instead of throwing.
                regexPattern = null;
                LoggerSingleton.ILog?.Warn("{0}.GetRegularExpressionFromPattern - {1} - msg=\"{2}\", pattern=\"{3}\"",
                    nameof(SeleniumUtility),
                    e.GetType().Name,
                    e.Message,
                    pattern
                );
            }
    
            return null != regexPattern;

        }

        #endregion Utility methods (public)

        #region Utility methods (private)

        /// <summary>
        /// Adapt a Selenium XPath location query to a regular XPath query.
        /// </summary>
        /// <param name="query">Query portion of location query to check if it came from stream data.</param>
        /// <returns>String, perhaps empty, otherwise null if an error occurred that
        /// prevented the inputted query adaption.</returns>

        private static string AdaptLocationQueryXPath(string query)
        {
            StringBuilder       stringBuilder = new StringBuilder();
            List<string>        tags          = new List<string>();
            string              tag;
            int                 length        = query.Length;
            bool                inQuote       = false;
            char                quote         = '\0';
            char                c;
            StringBuilder       tagBuilder = new StringBuilder();
            int                 index3;
            int                 count;
            Match               match;
            int                 index0;
            string              part;

            // Split the query by tags that are identified using the '/'.

            for (int index = 0; index < length; index++)
            {
                c = query[index];

                if (!inQuote)
                {
                    switch (c)
                    {
                        case '/':   tags.Add(tagBuilder.ToString());
                                    tagBuilder.Length = 0;
                                    break;

                        case '"':
                        case '\'':  tagBuilder.Append(c);
                                    quote   = c;
                                    inQuote = true;
                                    break;

                        default:    tagBuilder.Append(c);
                                    break;
                    }
                }
                else
                {
                    tagBuilder.Append(c);

                    if (c.Equals(quote))
                    {
                        inQuote = false;
                    }
                }
            }

            // A trailing '/' adds no empty final segment.
            if (0 < tagBuilder.Length)
            {
                tags.Add(tagBuilder.ToString());
            }

            // Adapt each tag to be XPath (lowercase the tag and attributes).

            count = tags.Count;

            for (int index2 = 0; index2 < count; index2++)
            {
                if (0 < index2)
                {
                    stringBuilder.Append('/');
                }

                tag    = tags[index2].Trim();
                length = tag.Length;

                if (0 < length)
                {
                    // There is a tag.

                    index3  = 0;
                    // Quote state is reset for each segment, since the split already kept quotes
                    // inside one segment.
                    inQuote = false;
                    match   = RegexXPathTagAttribute.Match(tag);

                    // Only a segment that starts with a letter has its leading name lowercased.
                    // Segments starting with '(' or '*' keep their case.
                    if (match.Success)
                    {
                        // Lowercase the leading tag name.

                        tag = string.Format(CultureInfo.InvariantCulture,
                            "{0}{1}",
                            match.Groups[1].ToString().ToLowerInvariant(),
                            match.Groups[2]
                        );
                    }

                    do
                    {
                        c = tag[index3++];

                        stringBuilder.Append(c);

                        if (!inQuote)
                        {
                            switch (c)
                            {
                                case '@':

                                    // Adapt an attribute, otherwise the ending quote could be
                                    // incorrectly detected as the start of a quote.

                                    if (index3 < length)
                                    {
                                        index0 = 0;
                                        part   = tag.Substring(index3, length - index3);
                                        match  = RegexXPathTagAttribute.Match(part, 0, part.Length);

                                        if (match.Success)
                                        {
                                            index0 = index3;
                                        }

                                        if (!match.Success
                                            || index3 != match.Index + index0
                                        )
                                        {
                                            // Invalid.

                                            continue;
                                        }

                                        string attributeName = match.Groups[1].ToString();

                                        stringBuilder.Append(attributeName.ToLowerInvariant());
                                        index3 += attributeName.Length;
                                    }
                                    break;

                                case '"':
                                case '\'':

                                    quote   = c;
                                    inQuote = true;
                                    break;
                            }
                        }
                        else if (c.Equals(quote))
                        {
                            inQuote = false;
                        }
                    }
                    while (index3 < length);
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Adapt a Selenium CSS location query to a regular XPath query.
        /// </summary>
        /// <param name="query">Query portion of location query to check if it came from stream data.</param>
        /// <returns>String, perhaps empty, otherwise null if an error occurred that
        /// prevented the inputted query adaption.</returns>

        private static string AdaptLocationQueryCSS(string query)
        {
            StringBuilder       stringBuilder = new StringBuilder();
            StringBuilder       selectorBuilder = new StringBuilder();
            string              tag;
            string              attribute;
            string              value;
            List<KeyValuePair<string, string>> listAttributeKeyValues = new List<KeyValuePair<string, string>>();
            List<string>        selectors = new List<string>();
            List<bool>          rootStarts = new List<bool>();
            int                 length         = query.Length;
            int                 index;
            char                c              = '\0';
            char                quote          = '\0';
            int                 attributeCount;
            bool                inQuote        = false;
            bool                idTagFound;
            Match               match;

            // Split the query into tokens, but handle the exceptions where one
            // token can be more than one CSS selector.

            for (index = 0; index < length; index++)
            {
                c = query[index];

                if (!inQuote)
                {
                    switch (c)
                    {
                        case '\"':
                        case '\'':

                            selectorBuilder.Append(c);
                            quote   = c;
                            inQuote = true;
                            break;

                        case '>':

                            if (0 < selectorBuilder.Length)
                            {
                                // rootStarts has one more entry than selectors. The first entry is
                                // true, so the query starts with "//". Each following '>' adds
                                // false, meaning direct child "/".
                                if (0 == rootStarts.Count)
                                {
                                    rootStarts.Add(true);
                                }

                                rootStarts.Add(false);
                                selectors.Add(selectorBuilder.ToString().Trim());
                                selectorBuilder.Length = 0;
                            }
                            else if (rootStarts.Count == selectors.Count + 1)
                            {
                                rootStarts[rootStarts.Count - 1] = true;
                            }
                            break;

                        default:

                            if (0 < selectorBuilder.Length
                                || !char.IsWhiteSpace(c)
                            )
                            {
                                selectorBuilder.Append(c);
                            }
                            break;
                    }
                }
                else
                {
                    selectorBuilder.Append(c);

                    if (c.Equals(quote))
                    {
                        inQuote = false;
                    }
                }
            }

            if (0 < selectorBuilder.Length)
            {
                if (0 == rootStarts.Count)
                {
                    rootStarts.Add(true);
                }

                rootStarts.Add(false);
                selectors.Add(selectorBuilder.ToString());
            }

            // Adapt each token into an XPath.

            length = selectors.Count;

            for (index = 0; index < length; index++)
            {
                bool rootStart = rootStarts[index];

                stringBuilder.Append(rootStart ? "//" : "/");

                idTagFound  = false;

                listAttributeKeyValues.Clear();

                tag         = selectors[index];
                match       = RegexCssId.Match(tag);

                // An id part such as "input#user" gives "input[@id='user']", or "*[@id='user']"
                // when there is no tag. Whatever follows is converted as a child step, which is
                // why the later branches add "/" when idTagFound is set.
                if (match.Success)
                {
                    // Using an ID, presumably the whole token.

                    string id = match.Groups[1].ToString().ToLowerInvariant();
                    string value0 = match.Groups[3].ToString().Trim();

                    if (!string.IsNullOrEmpty(id))
                    {
                        stringBuilder.Append(id);
                    }
                    else
                    {
                        stringBuilder.Append("*");
                    }

                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "[@id={0}]", EscapeAttributeValue(value0));

                    // Continue with any remaining data.

                    tag = tag.Substring(match.Length).Trim();

                    if (0 == tag.Length)
                    {
                        continue;
                    }

                    idTagFound = true;
                }

                match      = RegexCssTagClass.Match(tag);

                if (match.Success)
                {
                    // Using embedded dots to signify class, which means that
                    // the whole token will be processed.

                    string tag0 = match.Groups[1].ToString().ToLowerInvariant();
                    string value0 = match.Groups[3].ToString().Trim();

                    // Split the classes into a list by converting
                    // the dots into spaces where the class has become
                    // a token in the XPath function.

                    value0 = value0.Replace('.', ' ');

                    if (idTagFound)
                    {
                        stringBuilder.Append("/");
                    }

                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                        "{0}[@class={1}",
                        tag0,
                        EscapeAttributeValue(value0)
                    );

                    tag = tag.Substring(match.Length); 

                    match = RegexCssArray.Match(tag);
                    
                    // Extra bracket attributes after the class join the same predicate. For
                    // example, "div.x[type=text]" becomes "div[@class='x' and @type='text']".
                    if (match.Success
                        &&  ParseAttributes(listAttributeKeyValues, match.Groups[2].ToString())
                    )
                    {
                        // Using an array of everything that could be compared
                        // with the tag's case-insensitive attributes, including
                        // the class that was already handled and forced into
                        // the XPath.

                        foreach (KeyValuePair<string, string> item in listAttributeKeyValues)
                        {
                            attribute = item.Key;
                            value     = item.Value;

                            if (null != value)
                            {
                                stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                    " and @{0}={1}",
                                    attribute,
                                    EscapeAttributeValue(value)
                                );
                            }
                            else
                            {
                                stringBuilder.AppendFormat(CultureInfo.InvariantCulture, " and @{0}", attribute);
                            }
                        }
                    }

                    stringBuilder.Append("]");

                    continue;
                }
                else
                {
                    // Assume the tag.

                    match = RegexCssTagAttributes.Match(tag);

                    if (match.Success)
                    {
                        string tag0 = match.Groups[1].ToString().ToLowerInvariant();
                        string value0 = match.Groups[3].ToString().Trim();

                        if (idTagFound)
                        {
                            stringBuilder.Append("/");
                        }

                        stringBuilder.Append(tag0);

                        // A plain integer in brackets is used as an XPath position. For example,
                        // "li[2]" becomes "li[2]".
                        if (RegexInteger.Match(value0).Success)
                        {
                            // Using a position, specifically the n-th element of the tag.

                            stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                "[{0}]",
                                value0
                            );
                        }
                        else if (ParseAttributes(listAttributeKeyValues, match.Groups[3].ToString().Trim()))
                        {
                            // Using an array of attributes with the case-insensitive keys and value for the tag.

                            stringBuilder.Append("[");
                            attributeCount = 0;

                            foreach (KeyValuePair<string, string> item in listAttributeKeyValues)
                            {
                                attribute = item.Key;
                                value     = item.Value;

                                if (null != value)
                                {
                                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                        "{0}@{1}={2}",
                                        attributeCount++ > 0 ? " and " : string.Empty,
                                        attribute,
                                        EscapeAttributeValue(value)
                                    );
                                }
                                else
                                {
                                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, 
                                        "{0}@{1}",
                                        attributeCount++ > 0 ? " and " : string.Empty,
                                        attribute
                                    );
                                }
                            }

                            stringBuilder.Append("]");
                        }
                        continue;
                    }
                    else
                    {
                        // Assume the tag.

                        match = RegexCssTagPseudoClass.Match(tag);

                        if (match.Success)
                        {
                            // Using a pseudo class with the case-insensitive tag's class.

                            string tag0 = match.Groups[1].ToString().ToLowerInvariant();
                            string value0 = match.Groups[3].ToString().Trim();

                            if (idTagFound)
                            {
                                stringBuilder.Append("/");
                            }

                            stringBuilder.Append(tag0);

                            string method     = value0;
                            string parameter  = string.Empty;
                            int    index0     = 0;
    
                            match = RegexCssTagPseudoClassMethod.Match(value0);
    
                            // index0 stays 0 when the argument is missing or not an integer.
                            if (match.Success)
                            {
                                method    = match.Groups[1].ToString().Trim().ToLowerInvariant();
                                parameter = match.Groups[3].ToString().Trim();

                                if (RegexInteger.Match(parameter).Success)
                                {
                                    int.TryParse(parameter, out index0);
                                }
                            }

                            // Handle the most common pseudo class methods. There are
                            // other methods but they are currently not handled.
                    
                            switch (method)
                            {
                                case "nth-child":

                                    // Using the n-th element from the beginning of the parent.

                                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "[{0}]", index0);
                                    break;

                                case "nth-last-child":

                                    // Using the n-th element from the end of the parent.

                                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "[last()-{0}]", index0 - 1);
                                    break;

                                case "first-child":

                                    // Using the first element of the parent.

                                    stringBuilder.Append("[1]");
                                    break;

                                case "last-child":

                                    // Using the last element of the parent.

                                    stringBuilder.Append("[last()]");
                                    break;
                            }
                            continue;
                        }
                        else
                        {
                            // Assume the tag.

                            match = RegexCssTag.Match(tag);

                            if (match.Success)
                            {
                                // Using the case-insensitive tag.

                                string tag0 = match.Groups[1].ToString().ToLowerInvariant();

                                if (idTagFound)
                                {
                                    stringBuilder.Append('/');
                                }

                                stringBuilder.Append(tag0);
                            }
                        }
                    }
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Adapt a Selenium DOM location query to a regular XPath query.
        /// </summary>
        /// <param name="query">Query portion of location query to adapt.</param>
        /// <returns>String, perhaps empty, otherwise null if an error occurred that
        /// prevented the inputted query adaption.</returns>

        private static string AdaptLocationQueryDOM(string query)
        {
            StringBuilder   stringBuilder = new StringBuilder();
            Match           match         = RegexDomElementArray.Match(query);
            string          type;
            string          value;

            if (match.Success)
            {
                // The array name is lowercased to match the constants. Unknown names produce an
                // empty query.
                type  = match.Groups[1].ToString().ToLowerInvariant();
                value = match.Groups[3].ToString();

                switch (type)
                {
                    case DomArrayApplets:

                        AdaptLocationQueryDOMElementArray(stringBuilder, value, true, "applet");
                        break;

                    case DomArrayEmbeds:

                        AdaptLocationQueryDOMElementArray(stringBuilder, value, true, "embed");
                        break;

                    case DomArrayForms:

                        AdaptLocationQueryDOMElementArray(stringBuilder, value, true, "form");

                        query = query.Substring(match.Length);

                        if (1 < query.Length && query[0].Equals('.'))
                        {
                            match = RegexDomElementArray.Match(query, 1, query.Length - 1);
                            
                            if (match.Success)
                            {
                                type  = match.Groups[1].ToString().ToLowerInvariant();
                                value = match.Groups[3].ToString();

                                if (!string.Equals(type, DomArrayFormsElements, StringComparison.OrdinalIgnoreCase))
                                {
                                    break;
                                }

                                AdaptLocationQueryDOMElementArray(stringBuilder, value, false, "*");
                            }
                            else
                            {
                                // When no array follows the dot, the remaining text is matched
                                // against id or name as it stands, including the leading dot.
                                stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                    "/*[@id={0} or @name={0}]",
                                    EscapeAttributeValue(query)
                                );
                            }
                        }
                        break;

                    case DomArrayFrames:

                        // Frames come from both frameset frames and body iframes, joined in one
                        // union. For example, "frames[1]" becomes "(//frameset//frame |
                        // //body//iframe)[2]".
                        AdaptLocationQueryDOMElementArray(stringBuilder, value, true, "frameset//frame", "body//iframe");
                        break;

                    case DomArrayImages:

                        AdaptLocationQueryDOMElementArray(stringBuilder, value, true, "img");
                        break;

                    case DomArrayLinks:

                        // Links cover both "a" and "area" elements.
                        AdaptLocationQueryDOMElementArray(stringBuilder, value, true, "a", "area");
                        break;

                    case DomArrayScripts:

                        AdaptLocationQueryDOMElementArray(stringBuilder, value, true, "script");
                        break;

                    case DomArrayAll:

                        AdaptLocationQueryDOMElementArray(stringBuilder, value, true, "*");
                        break;
                }
            }
            else
            {
                match = RegexDomMethod.Match(query);

                if (match.Success)
                {
                    type  = match.Groups[1].ToString().ToLowerInvariant();
                    // Quotes around the method argument are removed before use.
                    value = ParseAttributeValue(match.Groups[3].ToString());

                    query = query.Substring(match.Length);

                    switch (type)
                    {
                        case DomMethodGetElementById:
            
                            // For getElementById, anything after the call is ignored.
                            stringBuilder.Append(AdaptLocationQueryId(value, true));
                            break;

                        case DomMethodGetElementByName:

                            stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                "//*[@name={0}]",
                                EscapeAttributeValue(value)
                            );

                            AdaptLocationQueryDOMArray(stringBuilder, query);
                            
                            break;

                        case DomMethodGetElementByTagName:

                            stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "//{0}", value);

                            AdaptLocationQueryDOMArray(stringBuilder, query);
                            break;
                    }
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Adapt a Selenium DOM element array location query to a regular XPath query.
        /// </summary>
        /// <param name="s">String builder that accepts appended XPath query.</param>
        /// <param name="value">Value portion of location query to adapt.</param>
        /// <param name="useRootStart">True if starting at the root, false for immediate child of current
        /// node and all its children.</param>
        /// <param name="tag">Tag in case the value represents an element.</param>

        private static void AdaptLocationQueryDOMElementArray(StringBuilder s, string value, bool useRootStart, string tag)
        {
            string  start = useRootStart ? "//" : "/";

            value = ParseAttributeValue(value);

            // A zero-based integer index is used as a one-based position. Any other value is
            // compared with both id and name.
            if (RegexInteger.Match(value).Success)
            {
                s.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}[{2}]", start, tag, long.Parse(value, CultureInfo.InvariantCulture) + 1);
            }
            else
            {
                s.AppendFormat(CultureInfo.InvariantCulture,
                    "{0}{1}[@id={2} or @name={2}]",
                    start,
                    tag,
                    EscapeAttributeValue(value)
                );
            }
        }

        /// <summary>
        /// Adapt a Selenium DOM element array location query to a regular XPath query.
        /// </summary>
        /// <param name="s">String builder that accepts appended XPath query.</param>
        /// <param name="value">Value portion of location query to adapt.</param>
        /// <param name="useRootStart">True if starting at the root, false for immediate child of current
        /// node and all its children.</param>
        /// <param name="tag1">Tag in case the value represents an element.</param>
        /// <param name="tag2">Tag in case the value represents an element.</param>

        private static void AdaptLocationQueryDOMElementArray(StringBuilder s, string value, bool useRootStart, string tag1, string tag2)
        {
            string  start = useRootStart ? "//" : "/";

            value = ParseAttributeValue(value);

            // A zero-based integer index is used as a one-based position over the union of both
            // tags.
            if (RegexInteger.Match(value).Success)
            {
                s.AppendFormat(CultureInfo.InvariantCulture, "({0}{1} | {0}{2})[{3}]", start, tag1, tag2, long.Parse(value, CultureInfo.InvariantCulture) + 1);
            }
            else
            {
                s.AppendFormat(CultureInfo.InvariantCulture,
                    "({0}{1}[@id={3} or @name={3}] | {0}{2}[@id={3} or @name={3}])[1]",
                    start,
                    tag1,
                    tag2,
                    EscapeAttributeValue(value)
                );
            }
        }

        /// <summary>
        /// Adapt a Selenium DOM array location to a regular XPath query.
        /// </summary>
        /// <param name="s">String builder that accepts appended XPath query.</param>
        /// <param name="query">Value portion of location query to adapt.</param>

        private static void AdaptLocationQueryDOMArray(StringBuilder s, string query)
        {
            Match   match = RegexDomArray.Match(query);
            string  value;

            if (match.Success)
            {
                value = match.Groups[2].ToString();
                value = ParseAttributeValue(value);

                if (RegexInteger.Match(value).Success)
                {
                    // Selecting the n-th.
                
                    s.AppendFormat(CultureInfo.InvariantCulture, "[{0}]", long.Parse(value, CultureInfo.InvariantCulture) + 1);
                }
                else
                {
                    // Selecting a text pattern value.
                
                    s.AppendFormat(CultureInfo.InvariantCulture,
                        "[@id={0} or @name={0}]",
                        EscapeAttributeValue(value)
                    );
                }
            }
            else
            {
                // Assume the first if not specified.

                s.Append("[1]");
            }
        } 

        /// <summary>
        /// Adapt a Selenium ID into a regular XPath query.
        /// </summary>
        /// <param name="query">Query portion of location query to adapt.</param>
        /// <param name="skipParse">True to use the string as-is to find the ID string,
        /// false to parse the string to find the ID string.</param>
        /// <returns>Perhaps empty, otherwise null if an error occurred that
        /// prevented the inputted query adaption.</returns>

        private static string AdaptLocationQueryId(string query, bool skipParse)
        {
            string   xPath = string.Empty;

            // Every caller shown passes true, so the query is used as it is. When parsing is used,
            // the first parsed key becomes the id.
            if (!skipParse)
            {
                // Check if the query is in an HTML format string.

                List<KeyValuePair<string, string>> listAttributeKeyValues = new List<KeyValuePair<string, string>>();

                if (ParseAttributes(listAttributeKeyValues, query))
                {
                    query = listAttributeKeyValues[0].Key;
                }
                else
                {
                    query = string.Empty;
                }
            }

            // An empty id gives an empty query.
            if (!string.IsNullOrEmpty(query))
            {
                xPath = string.Format(CultureInfo.InvariantCulture,
                    "//*[@id={0}]",
                    EscapeAttributeValue(query)
                );
            }

            return xPath;
        }

        /// <summary>
        /// Adapt a Selenium identifier into a regular XPath query.
        /// </summary>
        /// <param name="query">Query portion of location query to adapt.</param>
        /// <param name="skipParse">True to use the string as-is to find the identifying string,
        /// false to parse the string to find the identifying string.</param>
        /// <returns>Perhaps empty, otherwise null if an error occurred that
        /// prevented the inputted query adaption.</returns>

        private static string AdaptLocationQueryIdentifier(string query, bool skipParse)
        {
            string xPath = string.Empty;

            // Every caller shown passes true, so the query is used as it is.
            if (!skipParse)
            {
                // Check if the query is in an HTML format string.

                List<KeyValuePair<string, string>> listAttributeKeyValues = new List<KeyValuePair<string, string>>();

                if (ParseAttributes(listAttributeKeyValues, query))
                {
                    query = listAttributeKeyValues[0].Key;
                }
                else
                {
                    query = string.Empty;
                }
            }

            if (!string.IsNullOrEmpty(query))
            {
                // Match either the ID or the name.

                xPath = string.Format(CultureInfo.InvariantCulture,
                    "//*[@id={0} or @name={0}]",
                    EscapeAttributeValue(query)
                );
            }

            return xPath;
        }

        /// <summary>
        /// Adapt a Selenium name identifier into a regular XPath query.
        /// </summary>
        /// <param name="query">Query portion of location query to adapt.</param>
        /// <returns>Perhaps empty, otherwise null if an error occurred that
        /// prevented the inputted query adaption.</returns>

        private static string AdaptLocationQueryName(string query)
        {
            List<KeyValuePair<string, string>> listAttributeKeyValues = new List<KeyValuePair<string, string>>();
            StringBuilder                      stringBuilder = new StringBuilder();

            if (ParseAttributes(listAttributeKeyValues, query))
            {
                stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                    "//*[@name={0}",
                    EscapeAttributeValue(listAttributeKeyValues[0].Key)
                );

                for (int index = 1; index < listAttributeKeyValues.Count; index++)
                {
                    KeyValuePair<string, string>  item = listAttributeKeyValues[index];
                    string attribute = item.Key;
                    string value     = item.Value;

                    // A later item without a value is compared as @value.
                    if (!string.IsNullOrEmpty(value))
                    {
                        stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                            " and @{0}={1}",
                            attribute,
                            EscapeAttributeValue(value)
                        );
                    }
                    else
                    {
                        stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                            " and @value={0}",
                            EscapeAttributeValue(attribute)
                        );
                    }
                }

                stringBuilder.Append("]");
            }

            // Input that cannot be parsed gives an empty string.
            return stringBuilder.ToString();
        }

        #endregion Utility methods (private)
    }
}
