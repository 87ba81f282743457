/*
 * Parses a limited XPath-style path into a tree of XPathSegment nodes and can print that tree back
 * as text. TryParse passes the string to ParseInternal, which scans it one character at a time.
 * Each "/" or "//" step becomes a segment that PopulateSegment fills from its tag and bracket
 * text, and each "( ... )" becomes a group segment whose contents are parsed recursively into its
 * Child list. Bracket text becomes an array index, an attribute name and value, or a LogicNode
 * expression whose variable operands are validated and bound to attribute names or XPathFunction
 * objects. Segments at one level are joined by Next/Previous, and ResetTemporaryMembers walks the
 * same links to clear GroupIndex.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    /// <summary>
    /// One node of a parsed path: either a plain step ("/tag", "//tag", "/..") or a group whose
    /// inner steps hang from Child. Steps at the same level form a Next/Previous list, and only the
    /// head of each list stores _parent.
    /// </summary>
    public class XPathSegment
    {
        #region Constants
        /// <summary>
        /// Step text that refers to the parent node. It is accepted only after a single '/', never
        /// after "//".
        /// </summary>
        private const string ParentTag                          = "..";
        #endregion

        #region Fields
        // General
        private bool                        _isAnyDepth         = false;
        /// <summary>
        /// True for groups written as "( ... )" in the source text and for groups that
        /// PopulateSegment builds for a trailing index such as "[last()][1]".
        /// </summary>
        private bool                        _isGroup            = false;
        /// <summary>
        /// Set for "/.." steps. ToString then prints only "/.." and ignores the tag and any
        /// brackets.
        /// </summary>
        private bool                        _useParentNode      = false;
        // XPath "/[]" related
        private Exception                   _exceptionFromLogicNode;
        /// <summary>
        /// Set only when the brackets hold digits alone. "[0]" is stored as 1, and digits too large
        /// for int leave it null.
        /// </summary>
        private int?                        _arrayIndex         = null;
        /// <summary>
        /// Parsing never sets this. It is exposed through GroupIndex and set back to 0 by
        /// ResetTemporaryMembers.
        /// </summary>
        private int                         _groupIndex         = 0;
        /// <summary>
        /// Built only for bracket text that is neither an index nor an attribute test, and kept
        /// only if every leaf operand passes ValidateLogicOperand.
        /// </summary>
        private LogicNode                   _logic              = null;
        private string                      _attributeName      = null;
        private string                      _attributeValue     = null;
        private string                      _bracketParameters  = null;
        private string                      _tagName            = null;
        // XPath doubly linked list
        private XPathSegment                _child              = null;
        /// <summary>
        /// _next and _previous are kept in step by the Next setter, and _child and _parent by the
        /// Child setter.
        /// </summary>
        private XPathSegment                _next               = null;
        private XPathSegment                _parent             = null;
        private XPathSegment                _previous           = null;
        #endregion

        #region Static Fields
        /// <summary>
        /// Bracket text made only of digits, with optional surrounding whitespace, e.g. " 3 ".
        /// </summary>
        private static Regex RegexArrayIndexOnly                = new Regex(@"^\s*(\d+)\s*$",                               RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex RegexAttributeOnly                 = new Regex(@"^\s*\@\s*([a-z]\w*)\s*$",                     RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex RegexAttributeInvalid              = new Regex(@"^\s*\@\s*on\w+\s*",                           RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// The value is a single- or double-quoted run that does not contain its own quote
        /// character, or a run of non-space characters. Any quotes are captured along with the
        /// value.
        /// </summary>
        private static Regex RegexAttributeWithValue            = new Regex(@"^\s*\@\s*([a-z]\w*)\s*=\s*((?:'[^']+'|""[^""]+""|\S+))$",        RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex RegexGroupSectionWithSquareBrackets= new Regex(@"^\s*\[(.+)\]\s*$",                            RegexOptions.Compiled);
        /// <summary>
        /// The greedy (.+) runs to the last ']', so "div[last()][1]" captures "last()][1", which
        /// RegexTrailingGroupSection then splits.
        /// </summary>
        private static Regex RegexSectionWithTagAndSquareBrackets=new Regex(@"^\s*(\*|[a-z]\w*)\s*\[(.+)\]\s*$",            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex RegexSectionWithTagOnly            = new Regex(@"^\s*(\*|[a-z]\w*)\s*$",                       RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Splits "last()][1" into "last()" and "1". The "1" becomes the array index of a wrapping
        /// group.
        /// </summary>
        private static Regex RegexTrailingGroupSection          = new Regex(@"^(.+)\s*\]\s*\[\s*(\d+)\s*$",                 RegexOptions.IgnoreCase | RegexOptions.Compiled);
        #endregion

        #region Properties
        public int? ArrayIndex                  { get { return _arrayIndex; }           }
        public string AttributeName             { get { return _attributeName; }        }
        public string AttributeValue            { get { return _attributeValue; }       }
        public string BracketParameters         { get { return _bracketParameters; }    }
        /// <summary>
        /// Setting null or the segment itself clears the link. Otherwise the new child's _parent
        /// points back here, which Parent depends on.
        /// </summary>
        public XPathSegment Child               { get { return _child; }
                                                  private set
                                                  {
                                                      if (null == value || value == this) _child = null;
                                                      else
                                                      {
                                                          _child = value;
                                                          _child._parent = this;
                                                      }
                                                  }
        }
        /// <summary>
        /// Holds whatever LogicNode.Parse threw for this segment's bracket text. Parsing carries
        /// on, and TryParse can still return true.
        /// </summary>
        public Exception ExceptionFromLogicNode { get { return _exceptionFromLogicNode; }}
        /// <summary>
        /// Follows Previous links back to the head of the same-level list; for "/a/b/c", First of c
        /// is a.
        /// </summary>
        public XPathSegment First               { get { return null != _previous ? _previous.First : this; }}
        public int GroupIndex                   { get { return _groupIndex; }
                                                  set { _groupIndex = value; }
        }
        public bool HasArrayIndex               { get { return _arrayIndex.HasValue; }}
        public bool HasAttributeName            { get { return !string.IsNullOrEmpty(_attributeName); }}
        public bool HasAttributeValue           { get { return !string.IsNullOrEmpty(_attributeValue); }}
        public bool HasBracketParameters        { get { return !string.IsNullOrEmpty(_bracketParameters); }}
        public bool HasBracketParametersWithoutLogicNode
                                                { get { return HasBracketParameters && !HasLogicNode; }}
        /// <summary>
        /// Checks this segment, then its Child subtree, then the segments after it, and stops at
        /// the first one whose bracket text produced no LogicNode.
        /// </summary>
        public bool HasBracketParametersWithoutLogicNodeAny
                                                { get
                                                  {
                                                      bool hasAnyChild =         HasBracketParametersWithoutLogicNode;
                                                      if (!hasAnyChild && null !=_child) hasAnyChild = _child.HasBracketParametersWithoutLogicNodeAny;
                                                      if (!hasAnyChild && null !=_next)  hasAnyChild = _next.HasBracketParametersWithoutLogicNodeAny;
                                                      return hasAnyChild;
                                                  }
        }
        public bool HasLogicNode                { get { return null != _logic; }}
        public bool HasTagName                  { get { return !string.IsNullOrEmpty(_tagName); }}
        public bool IsAnyDepth                  { get { return _isAnyDepth; }}
        /// <summary>
        /// True only for the literal "*" tag, compared ordinally.
        /// </summary>
        public bool IsAnyTag                    { get { return string.Equals(_tagName, "*", StringComparison.Ordinal); }}
        public bool IsGroup                     { get { return _isGroup; }}
        public LogicNode Logic                  { get { return _logic; }}
        /// <summary>
        /// Setting a segment also sets that segment's _previous back to this one. Setting null or
        /// the segment itself clears _next.
        /// </summary>
        public XPathSegment Next                { get { return _next; }
                                                  set
                                                  {
                                                      if (null == value || value == this) _next = null;
                                                      else
                                                      {
                                                          _next = value;
                                                          _next._previous = this;
                                                      }
                                                  }
        }
        /// <summary>
        /// Only list heads store _parent, so a later segment asks its predecessor until the head
        /// answers. Top-level segments yield null.
        /// </summary>
        public XPathSegment Parent              { get { return null != _parent ? _parent : null != _previous ? _previous.Parent : default(XPathSegment); }}
        public XPathSegment Previous            { get { return _previous; }}
        public string TagName                   { get { return _tagName; }
                                                  set { _tagName = value; }
        }
        public bool UseParentNode               { get { return _useParentNode; }}
        #endregion

        #region Constructor & Destructor
        public XPathSegment()
        {
        }


        public XPathSegment(bool isGroup)
        {
            _isGroup = isGroup;
        }


        public XPathSegment(string tagName)
        {
            _tagName = tagName;
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// On failure, root can still hold a partly built tree, because ParseInternal links each
        /// segment as soon as it creates it.
        /// </summary>
        public static bool TryParse(string xpath, out XPathSegment root)
        {
            root = null;
            int index = 0;
            return ParseInternal(xpath, ref index, ref root);
        }


        public static bool TryParseAttributeName(string parameter, out string attributeName)
        {
            Match match = RegexAttributeOnly.Match(parameter ?? string.Empty);
            bool isAttributeName = match.Success;
            if (isAttributeName) attributeName = match.Groups[1].ToString();
            else attributeName = null;

            return isAttributeName;
        }


        /// <summary>
        /// Builds one segment for each "/" or "//" step and one for each "( ... )" group, linking
        /// each into parent through AssignLinkedSegments; when parent is null, the first segment
        /// becomes it. Returns false for empty text, a '(' whose end cannot be found, a step
        /// PopulateSegment rejects, or any other character between steps.
        /// </summary>
        internal static bool ParseInternal(string xpath, ref int index, ref XPathSegment parent)
        {
            xpath = xpath?.Trim();
            if (string.IsNullOrEmpty(xpath)) return false;

            bool success = true;
            char c;
            int nStart, nEnd = default(int);
            int len = xpath.Length;
            XPathSegment current = null;
            XPathSegment segmentPrev = null;
            StringBuilder segmentContent = new StringBuilder();
            
            while (success && index < len)
            {
                // Kept so the segment created in this pass can be chained after the one from the
                // previous pass.
                segmentPrev = current;
                c = xpath[index++];
                if ('(' == c)
                {
                    // Process as group (which may include other segments)
                    nStart = index;
                    // On success, nEnd marks the end of the group's text. That text is parsed
                    // recursively with the group as parent, so its first step becomes the group's
                    // Child.
                    if (StringUtility.FindEndOfString(xpath, '(', ')', ref index, ref nEnd))
                    {
                        segmentContent.Length = 0;
                        segmentContent.Append(xpath.Substring(nStart, nEnd - nStart).Trim());
                        
                        // Create the group segment
                        current = new XPathSegment(true);
                        current.AssignLinkedSegments(ref parent, segmentPrev);

                        // Parse the group content
                        nStart = 0;
                        // Starts at 0 because the group content is a separate string.
                        success = ParseInternal(segmentContent.ToString(), ref nStart, ref current);
                        if (success)
                        {
                            nStart = index;
                            // The text after the group, up to the next '/' or the end, can hold
                            // brackets for the whole group; "(//a)[2]" gives the group ArrayIndex
                            // 2.
                            if (StringUtility.FindEndOfString(xpath, '\0', '/', ref index, ref nEnd))
                                index = nEnd;
                            else    nEnd = len;
                            segmentContent.Length = 0;
                            segmentContent.Append(xpath.Substring(nStart, nEnd - nStart));

                            Match matchGroup = RegexGroupSectionWithSquareBrackets.Match(segmentContent.ToString());
                            if (matchGroup.Success)
                                current.PopulateArrayIndexOrBracketParameters(matchGroup.Groups[1].ToString().Trim());
                        }
                    }
                    else
                    {
                        success = false;
                    }
                }
                else if ('/' == c && index < len)
                {
                    // Create the segment
                    current = new XPathSegment();
                    current.AssignLinkedSegments(ref parent, segmentPrev);

                    // A second '/' makes the new step search at any depth.
                    c = xpath[index];
                    if ('/' == c)   
                    {
                        if (++index < len) current._isAnyDepth = true;
                        else
                        {
                            // End of the XPath
                            break;
                        }
                    }

                    nStart = index;
                    // The step text runs to the boundary FindEndOfString reports, or to the end of
                    // the string when it reports none. index then rests on that boundary for the
                    // next pass.
                    if (StringUtility.FindEndOfString(xpath, '\0', '/', ref index, ref nEnd))
                        index = nEnd;
                    else    nEnd = len;

                    // Populate the segment
                    success = current.PopulateSegment(xpath.Substring(nStart, nEnd - nStart), ref parent, ref current);
                }
                else if (char.IsWhiteSpace(c))
                {
                    continue;   // Just accept white-spaces, not to affect the result business
                }
                else    // Unknown character
                {
                    success = false;
                    break;
                }
            }

            return success;
        }


        /// <summary>
        /// Rebuilds the text for this segment and, through Next, for every segment after it. A
        /// group prints its child chain in parentheses followed only by its array index. A plain
        /// step writes one bracket, chosen in this order: attribute with value, attribute name,
        /// array index, raw text. For example, "//div[0]/span" prints back as "//div[1]/span"
        /// because 0 is stored as 1.
        /// </summary>
        public override string ToString()
        {
            StringBuilder xpath = new StringBuilder();

            if (_useParentNode)
            {
                xpath.Append("/");
                xpath.Append(ParentTag);
            }
            else if (_isGroup)
            {
                xpath.Append("(");
                if (null != _child)     xpath.Append(_child.ToString());
                xpath.Append(")");

                if (HasArrayIndex) xpath.AppendFormat(CultureInfo.InvariantCulture, "[{0}]", _arrayIndex.Value);
            }
            else
            {
                xpath.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}",  _isAnyDepth ? "//" : "/", _tagName);

                if (HasAttributeName)
                {
                    if (HasAttributeValue)
                    {
                        xpath.AppendFormat(CultureInfo.InvariantCulture, "[@{0}={1}]", _attributeName, _attributeValue.EscapeViaBackslash ('\''));
                    }
                    else
                    {
                        xpath.AppendFormat(CultureInfo.InvariantCulture, "[@{0}]", _attributeName);
                    }
                }
                else if (HasArrayIndex) xpath.AppendFormat(CultureInfo.InvariantCulture, "[{0}]", _arrayIndex.Value);
                else if (HasBracketParameters) xpath.AppendFormat(CultureInfo.InvariantCulture, "[{0}]", _bracketParameters);
            }
            if (null != _next) xpath.Append(_next.ToString());

            return xpath.ToString();
        }


        /// <summary>
        /// Clears GroupIndex here, in the Child subtree and in all following segments. Parsed data
        /// is left unchanged.
        /// </summary>
        public void ResetTemporaryMembers()
        {
            // No reason to reset _logic as it gets created on fly, only based on _bracketParameters
            // which is not meant to reset as well.
            _groupIndex = 0;

            if (null != _child) _child.ResetTemporaryMembers();
            if (null != _next) _next.ResetTemporaryMembers();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// With no parent yet, this segment becomes the root through the ref argument. Otherwise it
        /// follows segmentPrev in the same list, or becomes parent's first Child when nothing has
        /// been built at this level yet.
        /// </summary>
        private void AssignLinkedSegments(ref XPathSegment parent, XPathSegment segmentPrev)
        {
            if (null != parent)
            {
                if (null != segmentPrev) segmentPrev.Next = this;
                else if (null == parent.Child) parent.Child = this;
            }
            else parent = this;
        }

        
        /// <summary>
        /// Accepts "tag[...]" (the tag may be "*"), a plain "tag", or ".." after a single '/'.
        /// Empty or other text returns false and stops the whole parse.
        /// </summary>
        private bool PopulateSegment(string segment, ref XPathSegment parent, ref XPathSegment current)
        {
            segment = segment?.Trim();
            if (string.IsNullOrEmpty(segment)) return false;

            bool success = false;
            Match match = RegexSectionWithTagAndSquareBrackets.Match(segment);
            string paramters;
            string trailingArrayIndex = null;
            if (match.Success)
            {
                success = true;
                _tagName = match.Groups[1].ToString();
                paramters = match.Groups[2].ToString().Trim();

                // Check trailing array index capture, e.g., [last()][1]
                match = RegexTrailingGroupSection.Match(paramters);
                // For example, "div[last()][1]" arrives here as "last()][1". This step keeps
                // "last()", and the whole chain built so far, this step included, moves under a
                // new group with ArrayIndex 1, as if written "(.../div[last()])[1]".
                if (match.Success)
                {
                    // Break down into two segments: a group containing [last()], followed by [1]
                    paramters = match.Groups[1].ToString().Trim();
                    trailingArrayIndex = match.Groups[2].ToString();

                    // Build and link a group segment accordingly
                    XPathSegment group = new XPathSegment(true);
                    group.PopulateArrayIndexOrBracketParameters(trailingArrayIndex);

                    // The group takes the list head's place, becoming the root when the list is
                    // top level or its owner's Child otherwise. The old list then becomes the
                    // group's Child.
                    XPathSegment firstSegment = First;
                    XPathSegment firstParent = firstSegment.Parent;
                    if (null == firstParent) parent = group;
                    else firstParent.Child = group;
                    // current is replaced so that later steps chain after the group rather than
                    // inside it.
                    current = group;
                    group.Child = firstSegment;
                }
                PopulateArrayIndexOrBracketParameters(paramters);
            }
            else
            {
                match = RegexSectionWithTagOnly.Match(segment);
                if (match.Success)
                {
                    _tagName = match.Groups[1].ToString();
                    success = true;
                }
                else if (segment.Equals(ParentTag) && !IsAnyDepth)
                {
                    // Special case for dealing with "/.." syntax
                    _useParentNode = true;
                    success = true;
                }
            }

            return success;
        }


        private void PopulateArrayIndexOrBracketParameters(string parameters)
        {
            if (!string.IsNullOrEmpty(parameters))
            {
                int nIndex;
                Match match = RegexAttributeWithValue.Match(parameters);
                if (match.Success)
                {
                    if (!RegexAttributeInvalid.Match(parameters).Success)
                    {
                        _attributeName = match.Groups[1].ToString();
                        // The value is trimmed and unescaped for both quote characters, and
                        // ToString escapes it again for single quotes.
                        _attributeValue = match.Groups[2].ToString().Trim().UnescapeViaBackslash('"', '\'');
                    }
                    else
                    {
                        _bracketParameters = parameters;
                    }
                }
                else if (TryParseAttributeName(parameters, out _attributeName))
                {
                    if (RegexAttributeInvalid.Match(parameters).Success)
                    {
                        _attributeName = null;
                        _bracketParameters = parameters;
                    }
                }
                else if ((match = RegexArrayIndexOnly.Match(parameters)).Success)
                {
                    // "0" is stored as 1 and other values as written. Digits that overflow int
                    // fail TryParse and leave no index.
                    if (int.TryParse(match.Groups[1].ToString(), out nIndex))
                    {
                        if (0 < nIndex) _arrayIndex = nIndex;
                        else if (0 == nIndex) _arrayIndex = 1;
                    }
                }
                else
                {
                    try
                    {
                        // _bracketParameters is set before CreateLogic so the raw text survives
                        // for ToString and HasBracketParametersWithoutLogicNode even when parsing
                        // throws or validation drops the LogicNode. The exception is stored, not
                        // thrown, so the step still counts as parsed.
                        _bracketParameters = parameters;
                        CreateLogic();
                    }
                    catch (Exception exp)
                    {
                        _exceptionFromLogicNode = exp;
                    }
                }
            }
        }


        /// <summary>
        /// LogicNode.Parse can throw, and the caller catches it. A parsed tree that fails
        /// validation is discarded, leaving _logic null.
        /// </summary>
        private void CreateLogic()
        {
            _logic = LogicNode.Parse(_bracketParameters, null, true);
            if (!ValidateLogic(_logic)) _logic = null;
        }


        /// <summary>
        /// Recurses into nodes that have children and checks the left and right operands only on
        /// leaves. One failing operand rejects the whole tree.
        /// </summary>
        private bool ValidateLogic(LogicNode node)
        {
            if (0 < node.CountChildNodes)
            {
                List<LogicNode> childNodes = node.ChildNodes;
                foreach (LogicNode child in childNodes)
                {
                    if (!ValidateLogic(child)) return false;
                }
            }
            else
            {
                if (!ValidateLogicOperand(node.OperandLeft)) return false;
                if (!ValidateLogicOperand(node.OperandRight)) return false;
            }

            return true;
        }


        private bool ValidateLogicOperand(LogicNodeOperand nodeOperand)
        {
            bool result = true;
            string variableName;
            string functionName = null;
            string[] functionParameters = null;
            if (null != nodeOperand && LogicNodeOperand.OperandType.Variable == nodeOperand.Operand)
            {
                variableName = nodeOperand.VariableName;
                Match match = RegexAttributeOnly.Match(variableName);
                if (result = match.Success && !RegexAttributeInvalid.Match(variableName).Success)
                {
                    nodeOperand.AssociatedObject = match.Groups[1].ToString();
                }
                else if (string.Equals(variableName, "."))
                {
                    // Special case of processing "." without "text()". Add the artificial function here
                    result = true;
                    // A bare "." is treated as text() with no parameters.
                    nodeOperand.AssociatedObject = new XPathFunction ( XPathFunction.FunctionText, null );
                }
                else if (StringUtility.TryParseFunctionNameAndParameters(variableName, ref functionName, ref functionParameters))
                {
                    // Lowercased because IsValid looks names up case-sensitively; "Contains(...)"
                    // is therefore accepted as "contains".
                    functionName = functionName.ToLowerInvariant();
                    if (result = XPathFunction.IsValid(functionName))
                    {
                        nodeOperand.AssociatedObject = new XPathFunction ( functionName, functionParameters );
                    }
                }
            }

            return result;
        }
        #endregion
    }


    /// <summary>
    /// A function named in a bracket expression, with its parameters as parsed. Only the four names
    /// in ValidFunctions pass IsValid.
    /// </summary>
    public class XPathFunction
    {
        #region Constants
        internal const string FunctionContains      = "contains";
        internal const string FunctionEndsWith      = "ends-with";
        internal const string FunctionStartsWith    = "starts-with";
        internal const string FunctionText          = "text";

        #endregion

        #region Static Fields
        private static readonly string[] ValidFunctions
                                                    = new string[]
                                                    {
                                                        FunctionContains,
                                                        FunctionEndsWith,
                                                        FunctionStartsWith,
                                                        FunctionText
                                                    };
        /// <summary>
        /// Filled once by the static constructor from ValidFunctions. Lookups use the default
        /// case-sensitive comparer.
        /// </summary>
        private static readonly Dictionary<string, bool> ValidFunctionsDictionary
                                                    = new Dictionary<string, bool>(7);
        #endregion

        #region Fields
        private string _name;
        private string[] _parameters;
        #endregion

        #region Properties
        public string Name              { get { return _name; } }
        public string[] Parameters      { get { return _parameters; } }
        #endregion

        #region Constructor & Destructor
        static XPathFunction()
        {
            foreach (string functionName in ValidFunctions)
            {
                ValidFunctionsDictionary[functionName] = true;
            }
        }


        public XPathFunction(string name, string[] parameters)
        {
            _name = name;
            _parameters = parameters;
        }
        #endregion

        #region Methods
        public static bool IsValid(string functionName)
        {
            return ValidFunctionsDictionary.ContainsKey(functionName);
        }


        /// <summary>
        /// Needs at least two inputs and compares inputs[0] against inputs[1], ignoring any further
        /// inputs. "text" and unknown names return false. For example, contains with ("abc", "b")
        /// is true, and starts-with with ("abc", "b") is false.
        /// </summary>
        public bool GetResult(params string[] inputs)
        {
            bool result = false;
            int len = inputs?.Length ?? 0;

            if (2 <= len)       // Must have two parameters to do the comparison
            {
                switch (_name)
                {
                    case FunctionContains:
                        // String.Contains compares ordinally, while the StartsWith and EndsWith
                        // overloads that take a string compare using the current culture.
                        result = inputs[0].Contains(inputs[1]);
                        break;
                    case FunctionEndsWith:
                        result = inputs[0].EndsWith(inputs[1]);
                        break;
                    case FunctionStartsWith:
                        result = inputs[0].StartsWith(inputs[1]);
                        break;
                }
            }
            
            return result;
        }
        #endregion
    }
}
