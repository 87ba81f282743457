/*
 * Parses a compact selector string into a section holding an optional tag name, a tag index, an
 * attribute key, an attribute value and a match operator, then tests XML elements against it.
 * Callers first call Parse, then ValidateNode for each candidate element, which reads the key,
 * value and operator that Parse stored. The second class turns a narrow XPath form,
 * //tag[@attr=value], into tag and attribute data. It strips surrounding quotes, rejects attribute
 * names beginning with "on", and classifies the attribute as id, name or other.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    /// <summary>
    /// Tag name and attribute key are stored lower-cased, while the attribute value keeps its case;
    /// the Check properties report which parts Parse actually filled in.
    /// </summary>
    public class SyntheticTransactionStepItemSection
    {
        #region Fields

        /// <summary>
        /// For "input[2]:type=text" this captures "input", "[2]" and ":type=text"; the index must
        /// be one to three digits.
        /// </summary>
        private static readonly Regex RegexTagWithBrackets = new Regex(@"^([a-z]\w*)\s*(\[\s*\d{1,3}\s*\])(.*)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// For "div:class^menu" this captures "div" and "class^menu"; a colon and a
        /// key-operator-value tail are required.
        /// </summary>
        private static readonly Regex RegexTagWithoutBrackets = new Regex(@"^([a-z]\w*)\s*:\s*([a-z][\w\.]*\s*[=\^\<]\s*\S.*)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex RegexTagWithKey = new Regex(@"^([a-z]\w*)\s*\:\s*([a-z][\w\.]*)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Only one to three digits are allowed, so an index set through Parse lies between 0 and
        /// 999.
        /// </summary>
        private static readonly Regex RegexBrackets = new Regex(@"^\[\s*(\d{1,3})\s*\]$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// For "type=text" this captures key "type", operator '=' and value "text"; the value must
        /// start with a non-space character, so it is never empty.
        /// </summary>
        private static readonly Regex RegexKeyOperatorValue = new Regex(@"^([a-z][\w\.]*)\s*([=\^\<])\s*(\S.*)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private bool _searchAnyChildren;
        private int _tagIndex;
        private string _attributeKey;
        private string _attributeValue;
        private string _tagName;
        /// <summary>
        /// Parse assigns this only for '&lt;' and '^'; for '=' it keeps the enum's default value.
        /// </summary>
        private SyntheticTransactionStepItemSectionOperator _operator;
        #endregion
        #region Properties: Public

        public string AttributeKey
        {
            get
            {
                return _attributeKey;
            }
            set
            {
                if (value != null)
                {
                    // GetAttribute matches attribute names exactly, so a lower-cased key only
                    // matches lower-case attribute names on the node.
                    _attributeKey = value.ToLowerInvariant();
                }
                else
                {
                    _attributeKey = null;
                }
            }
        }
        public string AttributeValue
        {
            get
            {
                return _attributeValue;
            }
            set
            {
                _attributeValue = value;
            }
        }

        public bool CheckTag
        {
            get
            {
                return !string.IsNullOrEmpty(_tagName);
            }
        }
        public bool CheckTagIndex
        {
            get
            {
                // A zero index counts as no index, so "[0]" in a selector behaves like no
                // brackets.
                return 0 < _tagIndex;
            }
        }
        public bool CheckAttributeKey
        {
            get
            {
                return !string.IsNullOrEmpty(_attributeKey);
            }
        }
        public bool CheckAttributeValue
        {
            get
            {
                return !string.IsNullOrEmpty(_attributeValue);
            }
        }
        public bool CheckIdOrNameOnly
        {
            get
            {
                // True for a bare word such as "submitButton", which Parse stores as a value with
                // no tag or key; ValidateNode then tries it against id and name.
                return !string.IsNullOrEmpty(_attributeValue) && !CheckTag && !CheckAttributeKey;
            }
        }

        public SyntheticTransactionStepItemSectionOperator Operator
        {
            get
            {
                return _operator;
            }
            set
            {
                _operator = value;
            }
        }
        public bool SearchAnyChildren
        {
            get
            {
                return _searchAnyChildren;
            }
            set
            {
                _searchAnyChildren = value;
            }
        }
        public int TagIndex
        {
            get
            {
                return _tagIndex;
            }
            set
            {
                // Negative values are ignored and the previous index is kept rather than reset.
                if (0 <= value)
                {
                    _tagIndex = value;
                }
            }
        }
        public string TagName
        {
            get
            {
                return _tagName;
            }
            set
            {
                if (value != null)
                {
                    _tagName = value.ToLowerInvariant();
                }
                else
                {
                    _tagName = null;
                }
            }
        }
        #endregion
        #region Constructors

        public SyntheticTransactionStepItemSection()
            : base()
        {


        }

        /// <summary>
        /// Returns null for null or empty input; otherwise always returns a section, even when no
        /// pattern matches.
        /// </summary>
        public static SyntheticTransactionStepItemSection Parse(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            SyntheticTransactionStepItemSection result = new SyntheticTransactionStepItemSection();

            Match match = RegexTagWithBrackets.Match(data);
            int number;
            string tagIndex;
            // Starts as the whole input so that, when neither tag pattern matches, the
            // key-operator-value pattern is tried on the raw string.
            string content = data;

            if (match.Success)
            {
                result.TagName = match.Groups[1].ToString();
                tagIndex = match.Groups[2].ToString();
                // Whatever follows the brackets becomes the content, e.g. ":type=text" after
                // "input[2]".
                content = match.Groups[3].ToString().Trim();

                if (!string.IsNullOrEmpty(tagIndex))
                {
                    match = RegexBrackets.Match(tagIndex);

                    if (match.Success)
                    {
                        if (int.TryParse(match.Groups[1].ToString(), out number))
                        {
                            result.TagIndex = number;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(content))
                {
                    // Drops one leading colon, turning ":type=text" into "type=text" before the
                    // key pattern runs.
                    if (content[0].Equals(':'))
                    {
                        content = content.Substring(1).TrimStart();
                    }
                }
            }
            else
            {
                // Only reached without brackets; without a colon and operator tail this fails and
                // content stays the whole input.
                match = RegexTagWithoutBrackets.Match(data);

                if (match.Success)
                {
                    result.TagName = match.Groups[1].ToString();
                    content = match.Groups[2].ToString();
                }
            }

            // For "div:class^menu" the content "class^menu" yields key "class", Contains and value
            // "menu".
            match = RegexKeyOperatorValue.Match(content);

            if (match.Success)
            {
                result.AttributeKey = match.Groups[1].ToString();

                // The pattern allows only '=', '^' or '<', so the first character is the whole
                // operator.
                char operatorChar = match.Groups[2].ToString()[0];
                result.AttributeValue = match.Groups[3].ToString();

                switch (operatorChar)
                {
                    case '<':
                        result.Operator = SyntheticTransactionStepItemSectionOperator.Left;
                        break;

                    case '^':
                        result.Operator = SyntheticTransactionStepItemSectionOperator.Contains;
                        break;
                }

                // An existing tag from the bracket or colon pattern is never replaced here.
                if (!result.CheckTag)
                {
                    match = RegexTagWithKey.Match(result.AttributeKey);

                    if (match.Success)
                    {
                        result.TagName = match.Groups[1].ToString();
                        result.AttributeKey = match.Groups[2].ToString().Trim();
                    }
                }
            }
            else if (!result.CheckTag)
            {
                result.AttributeValue = data;
            }

            return result;
        }

        #endregion
        #region Methods

        /// <summary>
        /// With a key, the stored operator decides the test; without one, the node matches when its
        /// id or, failing that, its name equals the value exactly. Tag name and index are not
        /// checked here.
        /// </summary>
        public bool ValidateNode(XmlElement node)
        {
            bool result = false;

            if (CheckAttributeKey)
            {
                result = ValidateNodeAttribute(node, _attributeKey, _operator);
            }
            else
            {
                result = ValidateNodeAttribute(node, "id", SyntheticTransactionStepItemSectionOperator.Equals);

                if (!result)
                {
                    result = ValidateNodeAttribute(node, "name", SyntheticTransactionStepItemSectionOperator.Equals);
                }
            }

            return result;
        }

        /// <summary>
        /// GetAttribute returns an empty string for a missing attribute, so an absent attribute
        /// always yields false. Every comparison is ordinal and case-sensitive, and any operator
        /// other than the three cases gives false.
        /// </summary>
        public bool ValidateNodeAttribute(XmlElement node, string key, SyntheticTransactionStepItemSectionOperator op)
        {
            bool result = false;
            string value = node.GetAttribute(key);

            if (!string.IsNullOrEmpty(value))
            {
                switch (op)
                {
                    case SyntheticTransactionStepItemSectionOperator.Equals:
                        result = string.Equals(value, _attributeValue, StringComparison.Ordinal);
                        break;

                    case SyntheticTransactionStepItemSectionOperator.Left:
                        // Left means the attribute starts with the value: "menu-main" with value
                        // "menu" gives index 0 and passes.
                        result = (0 == value.IndexOf(_attributeValue, StringComparison.Ordinal));
                        break;

                    case SyntheticTransactionStepItemSectionOperator.Contains:
                        // Contains passes for any position, so "top-menu" with value "menu"
                        // passes.
                        result = (0 <= value.IndexOf(_attributeValue, StringComparison.Ordinal));
                        break;
                }
            }

            return result;
        }

        #endregion
    }

    /// <summary>
    /// Carries a tag, an attribute name and value, and a type that says whether the attribute is an
    /// id, a name or something else.
    /// </summary>
    public class SyntheticTransactionStepItemTagAttributeData
    {
        #region Fields

        private static readonly Regex RegexXPathTagWithAttribute = new Regex(@"^//(\*|[a-z]\w*)\[\@([a-z]\w*)=(\S[^\@\]]*)\]$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Any attribute name with this prefix, in any case, is rejected by TryCreate.
        /// </summary>
        private const string BadAttributeStartsWithOn = "on";

        private SyntheticTransactionStepItemTagAttributeType _tagAttributeType;
        private string _tag;
        private string _attributeName;
        private string _attributeValue;

        #endregion
        #region Properties: Public

        public string AttributeName
        {
            get
            {
                return _attributeName;
            }
            set
            {
                _attributeName = value;
            }
        }
        public string AttributeValue
        {
            get
            {
                return _attributeValue;
            }
            set
            {
                _attributeValue = value;
            }
        }
        public string Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }
        public SyntheticTransactionStepItemTagAttributeType TagAttributeType
        {
            get
            {
                return _tagAttributeType;
            }
            set
            {
                _tagAttributeType = value;
            }
        }

        #endregion
        #region Constructors

        public SyntheticTransactionStepItemTagAttributeData()
            : base()
        {
        }

        public SyntheticTransactionStepItemTagAttributeData(SyntheticTransactionStepItemTagAttributeType tagAttributeType, string tag, string attributeName, string attributeValue)
        {
            _tagAttributeType = tagAttributeType;
            _tag = tag;
            _attributeName = attributeName;
            _attributeValue = attributeValue;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Returns false and a null result when the input is null, does not fit the pattern, has an
        /// empty value after unquoting, or names an attribute starting with "on".
        /// </summary>
        public static bool TryCreate(string xpath, out SyntheticTransactionStepItemTagAttributeData tagAttributeData)
        {
            tagAttributeData = null;
            Match match = RegexXPathTagWithAttribute.Match(xpath ?? string.Empty);

            if (match.Success)
            {
                string tag = match.Groups[1].ToString();
                string attributeName = match.Groups[2].ToString();
                string attributeValue = match.Groups[3].ToString().Trim();

                // Quotes are stripped only when both ends hold the same quote character: "'user'"
                // becomes "user", while a lone "'" stays as it is.
                if (1 < attributeValue.Length)
                {
                    char firstChar = attributeValue[0];
                    char lastChar = attributeValue[attributeValue.Length - 1];

                    if (firstChar.Equals(lastChar))
                    {
                        if (firstChar.Equals('\'') || firstChar.Equals('"'))
                        {
                            attributeValue = attributeValue.Substring(1, attributeValue.Length - 2).Trim();
                        }
                    }
                }

                // An empty value such as "''" fails here, so TryCreate returns false.
                if (0 < attributeValue.Length && !attributeName.StartsWith(BadAttributeStartsWithOn, StringComparison.OrdinalIgnoreCase))
                {
                    tagAttributeData = new SyntheticTransactionStepItemTagAttributeData();
                    tagAttributeData._tag = tag;
                    tagAttributeData._attributeName = attributeName;
                    tagAttributeData._attributeValue = attributeValue;

                    // The name test ignores case, so "ID" is classified as TagId and "Name" as
                    // TagName; the stored name keeps its original case.
                    if (string.Equals("id", tagAttributeData._attributeName, StringComparison.OrdinalIgnoreCase))
                    {
                        tagAttributeData._tagAttributeType = SyntheticTransactionStepItemTagAttributeType.TagId;
                    }
                    else if (string.Equals("name", tagAttributeData._attributeName, StringComparison.OrdinalIgnoreCase))
                    {
                        tagAttributeData._tagAttributeType = SyntheticTransactionStepItemTagAttributeType.TagName;
                    }
                    else
                    {
                        tagAttributeData._tagAttributeType = SyntheticTransactionStepItemTagAttributeType.TagOther;
                    }
                }
            }

            return (tagAttributeData != null);
        }

        #endregion
    }
}
