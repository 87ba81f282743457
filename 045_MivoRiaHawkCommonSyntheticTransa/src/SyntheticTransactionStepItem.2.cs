/*
 * Models one command of a synthetic transaction script. The command is held either as a
 * synthetic-language verb or as a Selenium verb. Its arguments live in three lists: raw tokens as
 * added, a prepared list split from them on demand, and values extracted at run time, which win
 * when read. PrepareParameters fills the prepared list lazily and PrepareTagAttributeData parses
 * locator data from it. ConvertToSelenium uses both, plus GetSections, to rewrite a synthetic item
 * into Selenium form and then clear the synthetic verb. Most predicates check the Selenium verb
 * first and fall back to the synthetic verb, ToString renders the item back to script text, and
 * the copy constructor can also derive an implicit wait-for-element item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.Enums.Synthetic.Transaction;
using MivoRia.Hawk.Common.Interfaces.Synthetic.Transaction;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    /// <summary>
    /// Synthetic Transaction Step Item
    /// </summary>
    [DataContract]
    public class SyntheticTransactionStepItem : ICloneable
    {
        #region fields

        /// <summary>
        /// Selenium form of the command, Unknown while the item is still synthetic. Most predicates
        /// test this first and consult _verb only when it is Unknown. ConvertToSelenium sets it and
        /// then clears _verb, and PrepareParameters resets it whenever it rebuilds the prepared
        /// list.
        /// </summary>
        private SeleniumVerb _verbSelenium;
        /// <summary>
        /// Synthetic-language verb. While it is known, Add writes into the raw list. Once it is
        /// Unknown and a Selenium verb is set, Add writes straight into the prepared list instead.
        /// </summary>
        private SyntheticTransactionVerb _verb;
        private bool _isImplicit;
        /// <summary>
        /// Marks a Selenium verb as its AndWait variant. ToString passes it when naming the
        /// Selenium verb, and IsStartOfStep treats it as opening a step. The Selenium constructor
        /// drops it for verbs that can't take AndWait, and PrepareParameters and ConvertToSelenium
        /// both reset it.
        /// </summary>
        private bool _isSeleniumAndWait;
        /// <summary>
        /// Run-time timing marks for waits. They are excluded from serialization and the copy
        /// constructor does not carry them over, so a copy or clone starts with both at zero.
        /// </summary>
        private long _perfCounterStartWaitCurrent;
        private long _perfCounterStartWaitFirst;
        /// <summary>
        /// Filled through the out argument of AdaptLocationQuery when Add receives an XPath
        /// parameter. When present, ToString writes the first argument as link=regexp:pattern,
        /// adding an i after regexp when the regex ignores case, instead of the stored text. Copies
        /// share the same Regex instance.
        /// </summary>
        private Regex _regexLink;
        /// <summary>
        /// Replaced on each CheckForSearchExpression call. Only a non-implicit copy carries it
        /// over, and Clear resets it.
        /// </summary>
        private Regex _regexSearchPattern;

        /// <summary>
        /// Owning step. It is assigned through the internal setter, is not copied by the copy
        /// constructor, and survives Clear.
        /// </summary>
        private SyntheticTransactionStep _step;

        /// <summary>
        /// Raw tokens as added while a synthetic verb is set. Selenium-form Add never writes here.
        /// FirstParameterFull, the Comment rendering and the unconverted default rendering of
        /// ToString read this list directly.
        /// </summary>
        private List<string> _listParameters = new List<string>();

        /// <summary>
        /// Working argument list used by the predicates, GetSections, the Selenium conversion and
        /// most of ToString. Being empty is what triggers PrepareParameters. Once it holds anything
        /// the raw list is not re-split, so code that edits the raw list afterwards must clear this
        /// list too, as ClearParameters and AssignFirstParameterFull do.
        /// </summary>
        private List<string> _listParametersPrepared = new List<string>();

        /// <summary>
        /// Run-time values by position: index 0 overrides the first argument and index 1 the second
        /// when read through FirstParameter and SecondParameter. Clear empties it, but
        /// ClearParameters leaves it alone.
        /// </summary>
        private List<string> _listParametersExtracted = new List<string>();

        /// <summary>
        /// Parsed from the first and second prepared arguments by PrepareTagAttributeData. A
        /// non-null first value also serves as the marker that the parsing is done, since that
        /// method returns early while it is set.
        /// </summary>
        private SyntheticTransactionStepItemTagAttributeData _tagAttributeDataFirst;
        private SyntheticTransactionStepItemTagAttributeData _tagAttributeDataSecond;
        /// <summary>
        /// XPath segments parsed alongside the tag-attribute data. They are reset each time
        /// PrepareTagAttributeData gets past its guard.
        /// </summary>
        private XPathSegment _xpathSegmentFirst;
        private XPathSegment _xpathSegmentSecond;
        #endregion

        #region properties

        /// <summary>
        /// Get the count of parameters.
        /// </summary>
        public int CountParameters
        {
            // Counts the raw list, not the prepared one. A Selenium-form item built through Add
            // therefore reports zero here even when it has prepared arguments.
            get { return _listParameters.Count; }
        }

        /// <summary>
        /// Get the count of extracted parameters.
        /// </summary>
        public int CountParametersExtracted
        {
            get { return _listParametersExtracted.Count; }
        }

        /// <summary>
        /// Get the count of prepared parameters.
        /// </summary>
        public int CountParametersPrepared
        {
            get { return _listParametersPrepared.Count; }
        }

        /// <summary>
        /// Gets if comment
        /// </summary>
        public bool IsComment
        {
            get { return (_verb == SyntheticTransactionVerb.Comment); }
        }

        /// <summary>
        /// Compares only the synthetic verb, so it is false for an item that holds just a Selenium
        /// verb, such as one after ConvertToSelenium.
        /// </summary>
        public bool IsStartNewStep
        {
            get { return (_verb == SyntheticTransactionVerb.StartNewStep); }
        }

        /// <summary>
        /// Get the value of the first parameter.
        /// </summary>
        [DataMember]
        public string FirstParameter
        {
            get
            {
                // Reading this has side effects. It may fill the prepared list, which also resets
                // any Selenium verb, and it computes tag-attribute data. Because the property is a
                // DataMember, serializing the item triggers the same work.
                PrepareParameters();
                PrepareTagAttributeData();
                string value = FirstParameterExtracted;
                // An extracted value wins, then the first prepared entry, then null when both
                // lists are empty. Example: prepared ['${user}'] and extracted ['bob'] return
                // 'bob'.
                if (value == null) value = (0 < _listParametersPrepared.Count) ? _listParametersPrepared[0] : null;
                return value;
            }
            // The setter discards its value. The private lists are not DataMembers, so a
            // deserialized item gets no parameters back through this member.
            set
            {
                //hack: Silverlight throws exceptions on missing setter...
            }
        }

        /// <summary>
        /// Get the value of the first extracted parameter.
        /// </summary>
        public string FirstParameterExtracted
        {
            // Null when nothing has been extracted; callers such as FirstParameter use that null
            // to fall back to the prepared list.
            get { return (0 < _listParametersExtracted.Count) ? _listParametersExtracted[0] : null; }
        }

        /// <summary>
        /// Get the value of the first parameter.
        /// </summary>
        public string FirstParameterFull
        {
            get
            {
                string value = null;
                // Joins every raw entry, not only the first, with single spaces. Example: raw
                // ['Log', 'In now'] gives 'Log In now'. Returns null when the raw list is empty,
                // as for Selenium-form items whose arguments went only into the prepared list.
                if (0 < _listParameters.Count) value = string.Join(" ", _listParameters.ToArray());
                return value;
            }
        }

        /// <summary>
        /// Get if a regular expression has been compiled for a link.
        /// </summary>
        public bool HasRegexLink
        {
            get { return (_regexLink != null); }
        }

        /// <summary>
        /// Get if a regular expression has been compiled for a search pattern.
        /// </summary>
        public bool HasRegexSearchPattern
        {
            get { return (_regexSearchPattern != null); }
        }

        /// <summary>
        /// Gets if a verb is allowed to occur back-to-back with a similiar verb.
        /// </summary>
        public bool IsAllowedToOccurBackToBack
        {
            get
            {
                bool value = false;
                // Delegates to the utility overload matching whichever verb is active, with the
                // Selenium verb taking precedence when both are set.
                if (_verbSelenium != SeleniumVerb.Unknown) value = SyntheticTransactionUtility.IsVerbAllowedToOccurBackToBack(_verbSelenium);
                else value = SyntheticTransactionUtility.IsVerbAllowedToOccurBackToBack(_verb);
                return value;
            }
        }

        /// <summary>
        /// Gets if assert, verify, or wait.
        /// </summary>
        public bool IsAssertVerifyOrWait
        {
            get
            {
                bool value = false;
                // On the Selenium side this covers the Assert, Verify and WaitFor families listed
                // below. On the synthetic side only WaitForUrl counts. A set Selenium verb hides
                // the synthetic verb entirely, and Selenium verbs outside the list yield false.
                if (_verbSelenium != SeleniumVerb.Unknown)
                {
                    switch (_verbSelenium)
                    {
                        case SeleniumVerb.AssertBodyText:
                        case SeleniumVerb.AssertChecked:
                        case SeleniumVerb.AssertElementNotPresent:
                        case SeleniumVerb.AssertElementPresent:
                        case SeleniumVerb.AssertNotBodyText:
                        case SeleniumVerb.AssertNotChecked:
                        case SeleniumVerb.AssertNotSelectedId:
                        case SeleniumVerb.AssertNotSelectedIndex:
                        case SeleniumVerb.AssertNotSelectedLabel:
                        case SeleniumVerb.AssertNotSelectedValue:
                        case SeleniumVerb.AssertNotText:
                        case SeleniumVerb.AssertNotValue:
                        case SeleniumVerb.AssertNotVisible:
                        case SeleniumVerb.AssertSelectedId:
                        case SeleniumVerb.AssertSelectedIndex:
                        case SeleniumVerb.AssertSelectedLabel:
                        case SeleniumVerb.AssertSelectedValue:
                        case SeleniumVerb.AssertText:
                        case SeleniumVerb.AssertValue:
                        case SeleniumVerb.AssertVisible:
                        case SeleniumVerb.VerifyBodyText:
                        case SeleniumVerb.VerifyChecked:
                        case SeleniumVerb.VerifyElementNotPresent:
                        case SeleniumVerb.VerifyElementPresent:
                        case SeleniumVerb.VerifyNotBodyText:
                        case SeleniumVerb.VerifyNotChecked:
                        case SeleniumVerb.VerifyNotSelectedId:
                        case SeleniumVerb.VerifyNotSelectedIndex:
                        case SeleniumVerb.VerifyNotSelectedLabel:
                        case SeleniumVerb.VerifyNotSelectedValue:
                        case SeleniumVerb.VerifyNotText:
                        case SeleniumVerb.VerifyNotValue:
                        case SeleniumVerb.VerifyNotVisible:
                        case SeleniumVerb.VerifySelectedId:
                        case SeleniumVerb.VerifySelectedIndex:
                        case SeleniumVerb.VerifySelectedLabel:
                        case SeleniumVerb.VerifySelectedValue:
                        case SeleniumVerb.VerifyText:
                        case SeleniumVerb.VerifyValue:
                        case SeleniumVerb.VerifyVisible:
                        case SeleniumVerb.WaitForBodyText:
                        case SeleniumVerb.WaitForChecked:
                        case SeleniumVerb.WaitForElementNotPresent:
                        case SeleniumVerb.WaitForElementPresent:
                        case SeleniumVerb.WaitForNotBodyText:
                        case SeleniumVerb.WaitForNotChecked:
                        case SeleniumVerb.WaitForNotSelectedId:
                        case SeleniumVerb.WaitForNotSelectedIndex:
                        case SeleniumVerb.WaitForNotSelectedLabel:
                        case SeleniumVerb.WaitForNotSelectedValue:
                        case SeleniumVerb.WaitForNotText:
                        case SeleniumVerb.WaitForNotValue:
                        case SeleniumVerb.WaitForNotVisible:
                        case SeleniumVerb.WaitForSelectedId:
                        case SeleniumVerb.WaitForSelectedIndex:
                        case SeleniumVerb.WaitForSelectedLabel:
                        case SeleniumVerb.WaitForSelectedValue:
                        case SeleniumVerb.WaitForText:
                        case SeleniumVerb.WaitForValue:
                        case SeleniumVerb.WaitForVisible:
                            value = true;
                            break;
                    }
                }
                else
                {
                    switch (_verb)
                    {
                        case SyntheticTransactionVerb.WaitForUrl:
                            value = true;
                            break;
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// Gets if a passive verb.
        /// </summary>
        public bool IsPassive
        {
            get
            {
                bool value = false;
                // Same precedence as the other predicates: the Selenium verb decides when set,
                // otherwise the synthetic verb is passed to the utility.
                if (_verbSelenium != SeleniumVerb.Unknown) value = SyntheticTransactionUtility.IsVerbPassive(_verbSelenium);
                else value = SyntheticTransactionUtility.IsVerbPassive(_verb);
                return value;
            }
        }

        /// <summary>
        /// Gets if StoreVariable, StoreScriptVariable, StoreGlobalVariable, or Var
        /// </summary>
        public bool IsStoreVariable
        {
            // Checks only the synthetic verb, so Selenium-form items never count as variable
            // stores here.
            get { return (_verb == SyntheticTransactionVerb.StoreGlobalVariable || _verb == SyntheticTransactionVerb.StoreScriptVariable || _verb == SyntheticTransactionVerb.StoreVariable || _verb == SyntheticTransactionVerb.Var); }
        }

        /// <summary>
        /// Gets if has dynamic macro usage.
        /// </summary>
        public bool HasDynamicMacroUsage
        {
            get
            {
                // Store verbs count as macro usage whatever their text. Any other item is rendered
                // through ToString with the global standardize setting, and the whole line, verb
                // name included, is searched for both "${" and "}". Example: a rendered
                // "Click(${btn})" gives true.
                bool value = IsStoreVariable;
                if (!value)
                {
                    string action = ToString();
                    value = (action.Contains("${") && action.Contains("}"));
                }
                return value;
            }
        }

        /// <summary>
        /// Gets if has an xpath locator.
        /// </summary>
        public bool HasXPathLocator
        {
            get
            {
                bool value = false;
                // This predicate gates PrepareTagAttributeData: only items that pass here get
                // tag-attribute or XPath segment data. On the synthetic side only ClickAndWait and
                // SendClickAndWait qualify, so a synthetic Click gets no such data until it is
                // converted to Selenium form.
                if (_verbSelenium != SeleniumVerb.Unknown)
                {
                    // specially code Selenium verbs for performance
                    switch (_verbSelenium)
                    {
                        case SeleniumVerb.AddSelection:
                        case SeleniumVerb.AssertBodyText:
                        case SeleniumVerb.AssertChecked:
                        case SeleniumVerb.AssertElementNotPresent:
                        case SeleniumVerb.AssertElementPresent:
                        case SeleniumVerb.AssertNotBodyText:
                        case SeleniumVerb.AssertNotChecked:
                        case SeleniumVerb.AssertNotSelectedId:
                        case SeleniumVerb.AssertNotSelectedIndex:
                        case SeleniumVerb.AssertNotSelectedLabel:
                        case SeleniumVerb.AssertNotSelectedValue:
                        case SeleniumVerb.AssertNotText:
                        case SeleniumVerb.AssertNotValue:
                        case SeleniumVerb.AssertNotVisible:
                        case SeleniumVerb.AssertSelectedId:
                        case SeleniumVerb.AssertSelectedIndex:
                        case SeleniumVerb.AssertSelectedLabel:
                        case SeleniumVerb.AssertSelectedValue:
                        case SeleniumVerb.AssertText:
                        case SeleniumVerb.AssertValue:
                        case SeleniumVerb.AssertVisible:
                        case SeleniumVerb.Check:
                        case SeleniumVerb.Click:
                        case SeleniumVerb.ClickAt:
                        case SeleniumVerb.ClickMouse:
                        case SeleniumVerb.ClickMouseAt:
                        case SeleniumVerb.DoubleClick:
                        case SeleniumVerb.DoubleClickAt:
                        case SeleniumVerb.DragAndDrop:
                        case SeleniumVerb.DragAndDropToObject:
                        case SeleniumVerb.FireEvent:
                        case SeleniumVerb.Focus:
                        case SeleniumVerb.KeyDown:
                        case SeleniumVerb.KeyPress:
                        case SeleniumVerb.KeyUp:
                        case SeleniumVerb.MouseDown:
                        case SeleniumVerb.MouseDownAt:
                        case SeleniumVerb.MouseDownRight:
                        case SeleniumVerb.MouseDownRightAt:
                        case SeleniumVerb.MouseMove:
                        case SeleniumVerb.MouseMoveAt:
                        case SeleniumVerb.MouseOut:
                        case SeleniumVerb.MouseOver:
                        case SeleniumVerb.MouseUp:
                        case SeleniumVerb.MouseUpAt:
                        case SeleniumVerb.MouseUpRight:
                        case SeleniumVerb.MouseUpRightAt:
                        case SeleniumVerb.RemoveAllSelections:
                        case SeleniumVerb.RemoveSelection:
                        case SeleniumVerb.Select:
                        case SeleniumVerb.Submit:
                        case SeleniumVerb.Type:
                        case SeleniumVerb.TypeKeys:
                        case SeleniumVerb.Uncheck:
                        case SeleniumVerb.VerifyBodyText:
                        case SeleniumVerb.VerifyChecked:
                        case SeleniumVerb.VerifyElementNotPresent:
                        case SeleniumVerb.VerifyElementPresent:
                        case SeleniumVerb.VerifyNotBodyText:
                        case SeleniumVerb.VerifyNotChecked:
                        case SeleniumVerb.VerifyNotSelectedId:
                        case SeleniumVerb.VerifyNotSelectedIndex:
                        case SeleniumVerb.VerifyNotSelectedLabel:
                        case SeleniumVerb.VerifyNotSelectedValue:
                        case SeleniumVerb.VerifyNotText:
                        case SeleniumVerb.VerifyNotValue:
                        case SeleniumVerb.VerifyNotVisible:
                        case SeleniumVerb.VerifySelectedId:
                        case SeleniumVerb.VerifySelectedIndex:
                        case SeleniumVerb.VerifySelectedLabel:
                        case SeleniumVerb.VerifySelectedValue:
                        case SeleniumVerb.VerifyText:
                        case SeleniumVerb.VerifyValue:
                        case SeleniumVerb.VerifyVisible:
                        case SeleniumVerb.WaitForBodyText:
                        case SeleniumVerb.WaitForChecked:
                        case SeleniumVerb.WaitForElementNotPresent:
                        case SeleniumVerb.WaitForElementPresent:
                        case SeleniumVerb.WaitForNotBodyText:
                        case SeleniumVerb.WaitForNotChecked:
                        case SeleniumVerb.WaitForNotSelectedId:
                        case SeleniumVerb.WaitForNotSelectedIndex:
                        case SeleniumVerb.WaitForNotSelectedLabel:
                        case SeleniumVerb.WaitForNotSelectedValue:
                        case SeleniumVerb.WaitForNotText:
                        case SeleniumVerb.WaitForNotValue:
                        case SeleniumVerb.WaitForNotVisible:
                        case SeleniumVerb.WaitForSelectedId:
                        case SeleniumVerb.WaitForSelectedIndex:
                        case SeleniumVerb.WaitForSelectedLabel:
                        case SeleniumVerb.WaitForSelectedValue:
                        case SeleniumVerb.WaitForText:
                        case SeleniumVerb.WaitForValue:
                        case SeleniumVerb.WaitForVisible:
                            value = true;
                            break;
                    }
                }
                else
                {
                    switch (_verb)
                    {
                        case SyntheticTransactionVerb.ClickAndWait:
                        case SyntheticTransactionVerb.SendClickAndWait:
                            value = true;
                            break;
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// Gets if has an xpath locator that is "complex".
        /// </summary>
        public bool HasXPathLocatorComplex
        {
            // True for an XPath-bearing verb whose first argument yielded neither tag-attribute
            // data nor a link regex. Tag data is filled only by PrepareTagAttributeData, so before
            // that runs every XPath verb without a link regex reads as complex.
            get { return ((_tagAttributeDataFirst == null) && (_regexLink == null) && HasXPathLocator); }
        }

        /// <summary>
        /// Gets if has an xpath locator that is "complex" via xpath segment.
        /// </summary>
        public bool HasXPathLocatorComplexViaXPathSegment
        {
            // Requires a parsed first XPath segment reporting bracket parameters without logic
            // nodes, and no link regex. The segment exists only after PrepareTagAttributeData has
            // run for an XPath-bearing verb.
            get { return ((_regexLink == null) && (_xpathSegmentFirst != null && _xpathSegmentFirst.HasBracketParametersWithoutLogicNodeAny && HasXPathLocator)); }
        }

        /// <summary>
        /// Gets if has an xpath locator as second parameter.
        /// </summary>
        public bool HasXPathLocatorSecondary
        {
            get
            {
                bool value = false;
                // Only DragAndDropToObject takes an element locator as its second argument.
                // Synthetic verbs are not checked, so they yield false.
                switch (_verbSelenium)
                {
                    case SeleniumVerb.DragAndDropToObject:
                        value = true;
                        break;
                }
                return value;
            }
        }

        public bool IsFirstParameterExtracted
        {
            get
            {
                // True only when a raw first entry exists and an extracted first value differs
                // from it. Example: raw '${user}' with extracted 'bob' gives true. An equal
                // extracted value, or no extraction at all, gives false.
                string parameterBefore = (_listParameters != null && 0 < _listParameters.Count) ? _listParameters[0] : null;
                string parameterAfter = (parameterBefore != null) ? FirstParameterExtracted : null;
                return (parameterAfter != null && !string.Equals(parameterBefore, parameterAfter));
            }
        }

        public bool IsSecondParameterExtracted
        {
            get
            {
                // Same test at index 1. Example: raw ['#field', '${pin}'] with extracted
                // ['#field', '42'] gives true, while a raw list of one entry gives false.
                string parameterBefore = (_listParameters != null && 1 < _listParameters.Count) ? _listParameters[1] : null;
                string parameterAfter = (parameterBefore != null) ? SecondParameterExtracted : null;
                return (parameterAfter != null && !string.Equals(parameterBefore, parameterAfter));
            }
        }

        /// <summary>
        /// Set if "implicit".
        /// </summary>
        public bool IsImplicit
        {
            // Set by the implicit form of the copy constructor; Clear does not reset it.
            get
            {
                return _isImplicit;
            }
            set
            {
                _isImplicit = value;
            }
        }

        /// <summary>
        /// Set if "is selenium and wait".
        /// </summary>
        [IgnoreDataMember]
        public bool IsSeleniumAndWait
        {
            get
            {
                return _isSeleniumAndWait;
            }
            set
            {
                _isSeleniumAndWait = value;
            }
        }

        /// <summary>
        /// Get if a "start of step" verb.
        /// </summary>
        public bool IsStartOfStep
        {
            get
            {
                bool value = false;
                // Unlike the other predicates, this checks the synthetic verb first. A Selenium
                // item starts a step when flagged AndWait, or when it is Open or Submit. Example:
                // ClickAndWait converts to Click with the AndWait flag, so it counts before and
                // after conversion.
                if (_verb != SyntheticTransactionVerb.Unknown)
                {
                    switch (_verb)
                    {
                        case SyntheticTransactionVerb.ClickAndWait:
                        case SyntheticTransactionVerb.ExecAndWait:
                        case SyntheticTransactionVerb.Navigate:
                        case SyntheticTransactionVerb.OpenWhile:
                        case SyntheticTransactionVerb.SendClickAndWait:
                        case SyntheticTransactionVerb.SendCommandAndWait:
                        case SyntheticTransactionVerb.SendDataAndWait:
                        case SyntheticTransactionVerb.SendKeyDownAndWait:
                        case SyntheticTransactionVerb.SendKeyPressAndWait:
                        case SyntheticTransactionVerb.SendKeyUpAndWait:
                        case SyntheticTransactionVerb.SendMouseDownAndWait:
                        case SyntheticTransactionVerb.SendMouseUpAndWait:
                        case SyntheticTransactionVerb.StartNewStep:
                        case SyntheticTransactionVerb.SubmitForm:
                            value = true;
                            break;
                    }
                }
                else if (_verbSelenium != SeleniumVerb.Unknown)
                {
                    value = _isSeleniumAndWait;
                    if (!value)
                    {
                        switch (_verbSelenium)
                        {
                            case SeleniumVerb.Open:
                            case SeleniumVerb.Submit:
                                value = true;
                                break;
                        }
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// Gets and sets the perf counter at the start of a "wait" for the current attempt.
        /// </summary>
        [IgnoreDataMember]
        public long PerformanceCounterStartWaitCurrent
        {
            get
            {
                return _perfCounterStartWaitCurrent;
            }
            set
            {
                _perfCounterStartWaitCurrent = value;
            }
        }

        /// <summary>
        /// Gets and sets the perf counter at the start of a "wait" all attempts combined from the first attempt.
        /// </summary>
        [IgnoreDataMember]
        public long PerformanceCounterStartWaitFirst
        {
            get
            {
                return _perfCounterStartWaitFirst;
            }
            set
            {
                _perfCounterStartWaitFirst = value;
            }
        }

        /// <summary>
        /// Gets and sets the regular expression for a link.
        /// </summary>
        [IgnoreDataMember]
        public Regex RegexLink
        {
            get
            {
                return _regexLink;
            }
            set
            {
                _regexLink = value;
            }
        }

        /// <summary>
        /// Gets and sets the regular expression for a simple search pattern.
        /// </summary>
        [IgnoreDataMember]
        public Regex RegexSearchPattern
        {
            get
            {
                return _regexSearchPattern;
            }
            set
            {
                _regexSearchPattern = value;
            }
        }


        /// <summary>
        /// Get the value of the second parameter.
        /// </summary>
        [DataMember]
        public string SecondParameter
        {
            get
            {
                // Unlike FirstParameter, this prepares parameters but not tag-attribute data. The
                // fallback order is still extracted, then prepared, then null.
                PrepareParameters();
                string value = SecondParameterExtracted;
                if (value == null) value = (1 < _listParametersPrepared.Count) ? _listParametersPrepared[1] : null;
                return value;
            }
            set
            {
                //hack: Silverlight throws exceptions on missing setter...
            }
        }

        /// <summary>
        /// Get the value of the second extracted parameter.
        /// </summary>
        public string SecondParameterExtracted
        {
            get { return (1 < _listParametersExtracted.Count) ? _listParametersExtracted[1] : null; }
        }

        /// <summary>
        /// Get the value of the second parameter.
        /// </summary>
        public string SecondParameterFull
        {
            get
            {
                string value = SecondParameterFullExtracted;
                // An extracted tail wins; otherwise every raw entry from index 1 is joined.
                // Example: raw ['#q', 'hello', 'world'] gives 'hello world'. Returns null with
                // fewer than two entries in both lists.
                if ((value == null) && (1 < _listParameters.Count)) value = string.Join(" ", _listParameters.ToArray(), 1, (_listParameters.Count - 1));
                return value;
            }
        }

        /// <summary>
        /// Get the value of the second extracted parameter.
        /// </summary>
        public string SecondParameterFullExtracted
        {
            get
            {
                string value = null;
                // Joins extracted entries from index 1 on. Example: extracted ['#q', 'a', 'b']
                // gives 'a b'; with fewer than two entries it returns null.
                if (1 < _listParametersExtracted.Count) value = string.Join(" ", _listParametersExtracted.ToArray(), 1, (_listParametersExtracted.Count - 1));
                return value;
            }
        }

        /// <summary>
        /// Gets and sets the step to which the step item belongs.
        /// </summary>
        public SyntheticTransactionStep Step
        {
            get { return _step; }
            // The setter is internal, so only code in the same assembly attaches an item to its
            // step.
            internal set { _step = value; }
        }

        /// <summary>
        /// Gets the tag attribute data.
        /// </summary>
        public SyntheticTransactionStepItemTagAttributeData TagAttributeDataFirst
        {
            get { return _tagAttributeDataFirst; }
        }

        /// <summary>
        /// Gets the second tag attribute data.
        /// </summary>
        public SyntheticTransactionStepItemTagAttributeData TagAttributeDataSecond
        {
            get { return _tagAttributeDataSecond; }
        }

        /// <summary>
        /// Get the value of the third parameter.
        /// </summary>
        [DataMember]
        public string ThirdParameter
        {
            get
            {
                // There is no extracted lookup at this position, so the third argument always
                // comes from the prepared list, or is null when it has fewer than three entries.
                PrepareParameters();
                return (2 < _listParametersPrepared.Count) ? _listParametersPrepared[2] : null;
            }
            set
            {
                //hack: Silverlight throws exceptions on missing setter...
            }
        }

        /// <summary>
        /// Get the prepared list of parameters.
        /// </summary>
        public IList<string> ListParameters
        {
            get
            {
                // Returns the live prepared list itself, so changes made by callers act on the
                // item. If a caller empties it, the next preparation re-splits the raw list.
                PrepareParameters();
                return _listParametersPrepared;
            }
        }

        /// <summary>
        /// Gets and sets the verb for the step item.
        /// </summary>
        [DataMember]
        public SyntheticTransactionVerb Verb
        {
            get
            {
                return _verb;
            }
            set
            {
                _verb = value;
            }
        }

        /// <summary>
        /// Gets and sets the verb for the Selenium step item.
        /// </summary>
        [DataMember]
        public SeleniumVerb VerbSelenium
        {
            get
            {
                return _verbSelenium;
            }
            set
            {
                _verbSelenium = value;
            }
        }

        /// <summary>
        /// Gets the xpath segment data.
        /// </summary>
        public XPathSegment XPathSegmentFirst
        {
            get { return _xpathSegmentFirst; }
        }

        /// <summary>
        /// Gets the second xpath segment data.
        /// </summary>
        public XPathSegment XPathSegmentSecond
        {
            get { return _xpathSegmentSecond; }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SyntheticTransactionStepItem()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="verb">the synthetic transaction verb</param>
        public SyntheticTransactionStepItem(SyntheticTransactionVerb verb) : this()
        {
            // Builds a synthetic-form item; its Selenium verb stays Unknown until
            // ConvertToSelenium sets it.
            _verb = verb;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="verb">the selenium verb</param>
        /// <param name="isAndWait">is a wait verb</param>
        public SyntheticTransactionStepItem(SeleniumVerb verb, bool isAndWait) : this()
        {
            _verbSelenium = verb;
            _isSeleniumAndWait = isAndWait;
            // A requested AndWait is kept only when the utility accepts it for this verb. Example:
            // isAndWait true with a verb CanSeleniumVerbHaveAndWait rejects is stored as false.
            if (_isSeleniumAndWait && !SyntheticTransactionUtility.CanSeleniumVerbHaveAndWait(verb)) _isSeleniumAndWait = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="copyFrom">the source to copy</param>
        public SyntheticTransactionStepItem(SyntheticTransactionStepItem copyFrom)
            : this(copyFrom, false, false)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="copyFrom">the source to copy</param>
        /// <param name="isImplicit">set is implicit</param>
        /// <param name="ifIsImplicitUseSecondParameter">if is implicit use second parameter</param>
        public SyntheticTransactionStepItem(SyntheticTransactionStepItem copyFrom, bool isImplicit, bool ifIsImplicitUseSecondParameter)
            : this()
        {
            int loop;
            int lowerLoopBound = 0;
            // These counts bound how many entries each list copies. The implicit branch narrows
            // them further below.
            int countParams = copyFrom._listParameters.Count;
            int countParamsPrepared = copyFrom._listParametersPrepared.Count;
            // Copied in both modes, and the same Regex instance is shared with the source.
            _regexLink = copyFrom._regexLink;
            // A plain copy takes over the verbs, the flags, the search regex and, further down,
            // both parameter lists. Extracted values, timing marks and the owning step are not
            // copied.
            if (!isImplicit)
            {
                _verb = copyFrom._verb;
                _verbSelenium = copyFrom._verbSelenium;
                _isImplicit = copyFrom._isImplicit;
                _isSeleniumAndWait = copyFrom._isSeleniumAndWait;
                _regexSearchPattern = copyFrom._regexSearchPattern;
            }
            else
            {
                // The implicit form builds a wait-for-element item. Its synthetic verb stays
                // Unknown, so it is purely Selenium, whatever verb the source had.
                _verbSelenium = SeleniumVerb.WaitForElementPresent;
                _isImplicit = true;
                if (!ifIsImplicitUseSecondParameter)
                {
                    // Keeps only the first entry. Example: source prepared ['css=#a', 'x'] copies
                    // just 'css=#a'.
                    countParams = Math.Min(1, countParams);
                    countParamsPrepared = Math.Min(1, countParamsPrepared);
                }
                else
                {
                    // Starting the loop at 1 with a limit of 2 copies exactly the entry at index
                    // 1. Example: prepared ['#src', '#dst'] copies '#dst'. A one-entry source
                    // copies nothing before the timeout is added.
                    countParams = Math.Min(2, countParams);
                    countParamsPrepared = Math.Min(2, countParamsPrepared);
                    lowerLoopBound = 1;
                }
            }
            for (loop = lowerLoopBound; loop < countParamsPrepared; loop++)
            {
                _listParametersPrepared.Add(copyFrom._listParametersPrepared[loop]);
            }
            // A plain copy also takes over the raw list. In the implicit branch the raw list stays
            // empty and the default implicit wait, formatted with the invariant culture, is
            // appended as the last prepared argument.
            if (!isImplicit || (_verbSelenium == SeleniumVerb.Pause))
            {
                for (loop = lowerLoopBound; loop < countParams; loop++)
                {
                    _listParameters.Add(copyFrom._listParameters[loop]);
                }
            }
            else
            {                
                _listParametersPrepared.Add(SyntheticTransactionUtility.DefaultWaitSleepMSecImplicit.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            // Tag-attribute and XPath data are recomputed from the copied prepared list rather
            // than copied. For an implicit item this applies the WaitForElementPresent locator
            // rules.
            PrepareTagAttributeData();
        }

        #endregion

        #region methods

        /// <summary>
        /// Converts to string using the static setting to standardize all verbs or not.
        /// </summary>
        /// <returns>the string</returns>
        public override string ToString()
        {
            // The output depends on a static setting, so the same item can render differently when
            // that global changes.
            return ToString(SyntheticTransactionUtility.StandardizeTransaction);
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <param name="standardizeAllVerbs">standardize all verbs</param>
        /// <returns>the string</returns>
        public string ToString(bool standardizeAllVerbs)
        {
            StringBuilder builder = new StringBuilder();
            // Names the item by its synthetic verb when known. Otherwise the Selenium verb is
            // named, with its AndWait flag taken into account.
            string verb = ((_verb != SyntheticTransactionVerb.Unknown) ? SyntheticTransactionUtility.ConvertToString(_verb) : SyntheticTransactionUtility.ConvertToString(_verbSelenium, _isSeleniumAndWait));
            // Selenium-form items are always rendered in the parenthesized form; synthetic items
            // only when standardizing.
            bool convertToString = (standardizeAllVerbs || _verb == SyntheticTransactionVerb.Unknown);
            int countParameters;
            int loop;
            switch (_verb)
            {
                case SyntheticTransactionVerb.Comment:
                    // Renders as '//' followed by a space and the first raw entry. Example: raw
                    // ['check login'] gives '// check login'. With no parameters only '//' is
                    // written, and later raw entries are not written.
                    builder.Append("//");
                    countParameters = _listParameters.Count;
                    if (0 < countParameters)
                    {
                        // The comment text is read from the raw list, which the count comes from.
                        builder.AppendFormat(CultureInfo.InvariantCulture, " {0}", _listParameters[0] );
                    }
                    break;
                // Both values are read through FirstParameter and SecondParameter, so extracted
                // values replace the originals and the prepared list gets filled as a side effect.
                // The standardized form passes each value through EscapeViaBackslash with the
                // double quote, inside parentheses.
                case SyntheticTransactionVerb.ConfigOverride:
                    builder.Append(verb);
                    if (standardizeAllVerbs)
                    {
                        builder.AppendFormat(CultureInfo.InvariantCulture, "({0}, {1})", StringUtility.EscapeViaBackslash(FirstParameter, '"'), StringUtility.EscapeViaBackslash(SecondParameter, '"'));
                    }
                    else
                    {
                        builder.AppendFormat(CultureInfo.InvariantCulture, " {0} {1}", this.FirstParameter, this.SecondParameter);
                    }
                    break;
                case SyntheticTransactionVerb.SetNavigatePostData:
                    builder.Append(verb);
                    if (standardizeAllVerbs)
                    {
                        // With two or more prepared entries the first two are written. Otherwise
                        // the whole raw text is written as one argument. Unstandardized output is
                        // the verb and the raw text only.
                        if (1 < _listParametersPrepared.Count)
                        {
                            builder.AppendFormat(CultureInfo.InvariantCulture, "({0}, {1})", StringUtility.EscapeViaBackslash(_listParametersPrepared[0], '"'), StringUtility.EscapeViaBackslash(_listParametersPrepared[1], '"'));
                        }
                        else
                        {
                            builder.AppendFormat(CultureInfo.InvariantCulture, "({0})", StringUtility.EscapeViaBackslash(FirstParameterFull, '"'));
                        }
                    }
                    else
                    {
                        builder.AppendFormat(CultureInfo.InvariantCulture, " {0}", FirstParameterFull);
                    }
                    break;
                // These verbs take no arguments; empty parentheses are added only when
                // standardizing.
                case SyntheticTransactionVerb.IgnoreDocComplete:
                case SyntheticTransactionVerb.NoLog:
                    builder.Append(verb);
                    if (standardizeAllVerbs) builder.Append("()");
                    break;
                case SyntheticTransactionVerb.SetStepName:
                    // Always parenthesized, whatever the standardize setting, with the whole raw
                    // text as one escaped argument.
                    builder.AppendFormat(CultureInfo.InvariantCulture, "{0}({1})", verb, StringUtility.EscapeViaBackslash(FirstParameterFull, '"'));
                    break;
                case SyntheticTransactionVerb.StartNewStep:
                    builder.AppendFormat(CultureInfo.InvariantCulture, "{0}()", verb);
                    break;
                case SyntheticTransactionVerb.StoreGlobalVariable:
                case SyntheticTransactionVerb.StoreScriptVariable:
                case SyntheticTransactionVerb.StoreVariable:
                case SyntheticTransactionVerb.OpenWhile:
                    // Writes at most two prepared entries, or three for OpenWhile, and drops any
                    // extras. Example: StoreVariable with prepared ['name', 'v', 'x'] writes only
                    // the first two. Raw entries are not consulted here.
                    builder.AppendFormat(CultureInfo.InvariantCulture, "{0}(", verb);
                    countParameters = _listParametersPrepared.Count;
                    int maxParameters = ((_verb == SyntheticTransactionVerb.OpenWhile) ? 3 : 2);
                    for (loop = 0; ((loop < countParameters) && (loop < maxParameters)); loop++)
                    {
                        if (0 < loop) builder.Append(", ");
                        builder.Append(StringUtility.EscapeViaBackslash(_listParametersPrepared[loop], '"'));
                    }
                    builder.Append(")");
                    break;
                case SyntheticTransactionVerb.Var:
                    // Example: prepared ['count', '5'] renders 'var count = 5;' with the values
                    // unescaped. With fewer than two prepared entries only the line break is
                    // produced.
                    countParameters = _listParametersPrepared.Count;
                    if (2 <= countParameters)
                    {
                        builder.AppendFormat(CultureInfo.InvariantCulture, "var {0} = {1};", _listParametersPrepared[0], _listParametersPrepared[1]);
                    }
                    break;
                default:
                    // This branch reads the prepared list as it stands and does not call
                    // PrepareParameters itself. For a synthetic item that was never prepared, the
                    // standardized output is just the verb with empty parentheses.
                    IList<string> parameters = ((convertToString) ? _listParametersPrepared : _listParameters);
                    countParameters = parameters.Count;
                    builder.Append(verb);
                    // When not converting, which means an unstandardized synthetic item, only the
                    // verb and the space-joined raw list are written. No parentheses or escaping
                    // are applied.
                    if (convertToString)
                    {
                        builder.Append("(");
                        for (loop = 0; loop < countParameters; loop++)
                        {
                            if (0 < loop) builder.Append(", ");
                            if (standardizeAllVerbs)
                            {
                                // The link regex, when present, replaces whatever text the first
                                // prepared entry holds.
                                if ((0 == loop) && (_regexLink != null))
                                {
                                    builder.Append(StringUtility.EscapeViaBackslash(string.Format(CultureInfo.InvariantCulture, "link=regexp{0}:{1}", ((_regexLink.Options & RegexOptions.IgnoreCase) == 0) ? string.Empty : "i", _regexLink.ToString()), '"'));
                                }
                                else
                                {
                                    builder.Append(StringUtility.EscapeViaBackslash(_listParametersPrepared[loop], '"'));
                                }
                            }
                            else
                            {
                                // Unstandardized Selenium output applies two escapes. The first
                                // argument gets its commas and double quotes escaped only when
                                // further arguments follow it, and is written as is when alone.
                                // Later arguments go through EscapeAttributeValue.
                                if (0 == loop)
                                {
                                    if (_regexLink == null)
                                    {
                                        if (1 < countParameters)
                                            builder.Append(StringUtility.EscapeViaBackslash(_listParametersPrepared[loop], ',', '"'));
                                        else
                                            builder.Append(_listParametersPrepared[loop]);
                                    }
                                    else
                                    {
                                        builder.Append(string.Format(CultureInfo.InvariantCulture, "link=regexp{0}:{1}", ((_regexLink.Options & RegexOptions.IgnoreCase) == 0) ? string.Empty : "i", _regexLink.ToString()));
                                    }
                                }
                                else
                                {
                                    builder.Append(SeleniumUtility.EscapeAttributeValue(_listParametersPrepared[loop]));
                                }
                            }
                        }
                        builder.Append(")");
                    }
                    else if (0 < countParameters)
                    {
                        //Reconstructing the complete string particularly helps when "fire event" verb is in use with mouse events.
                        builder.AppendFormat(CultureInfo.InvariantCulture, " {0}", string.Join(" ", _listParameters.ToArray()));
                    }
                    break;
            }
            // Every rendering, including an empty Var line, ends with CR LF.
            builder.AppendFormat("\r\n");
            return builder.ToString();
        }

        /// <summary>
        /// Clone.
        /// </summary>
        /// <returns>the cloned object</returns>
        public object Clone()
        {
            // Makes a plain, non-implicit copy through the copy constructor, so extracted values,
            // timing marks and the owning step are not carried over.
            return new SyntheticTransactionStepItem(this);
        }

        /// <summary>
        /// Get the sections from the data which is usually the first parameter.
        /// </summary>
        /// <returns>the list of sections</returns>
        public IList<SyntheticTransactionStepItemSection> GetSections()
        {
            // Preparation runs first so the sections reflect the split arguments. Items with no
            // synthetic verb, including converted ones, get an empty list.
            PrepareParameters();
            PrepareTagAttributeData();
            List<SyntheticTransactionStepItemSection> value = new List<SyntheticTransactionStepItemSection>();
            if (_verb == SyntheticTransactionVerb.Unknown) return value;
            //add each section, skipping characters that are used to separate whitespace as one normal character
            int countParameters = _listParametersPrepared.Count;
            string parameter;
            int length;
            bool parsePath = false;
            char first, last;
            int loop;
            StringBuilder builder = new StringBuilder();
            SyntheticTransactionStepItemSection sectionItem = null;
            SyntheticTransactionStepItemSection sectionPrevious = null;
            bool appendSection = false;
            // Each prepared token either opens, continues or closes a quoted run, is a '>'
            // combinator, or is a section of its own.
            for (loop = 0; loop < countParameters; loop++)
            {
                parameter = _listParametersPrepared[loop];
                length = parameter.Length;
                // Empty tokens are skipped entirely, so they never open or close a run.
                if (0 == length) continue;
                first = parameter[0];
                last = ((0 < length) ? parameter[length - 1] : '\0');
                if (!parsePath)
                {
                    switch (first)
                    {
                        case '"':
                            if (!last.Equals('"'))
                            {
                                //string quoting is needed around parameters that contain whitespace
                                parsePath = true;
                                // The opening quote is dropped and a space is kept before the next
                                // token. Example: tokens '"Log' and 'In"' build 'Log In' as a
                                // single section.
                                builder.Append(parameter.Substring(1, length - 1)).Append(' ');
                            }
                            else if (2 < length)
                            {
                                // A token quoted on both sides is one section without its quotes.
                                // The length check makes '""' or a lone '"' add nothing here.
                                builder.Append(parameter.Substring(1, length - 2));
                                appendSection = true;
                            }
                            break;
                        case '>':
                            if (sectionPrevious != null)
                            {
                                // Sets how the section just before it searches: '>' for direct
                                // children only, '>>' for any descendant. Clearing sectionPrevious
                                // makes only the first combinator after a section count. Other
                                // tokens starting with '>' are ignored.
                                switch (length)
                                {
                                    case 1:
                                        sectionPrevious.SearchAnyChildren = false;
                                        break;
                                    case 2:
                                        if (last.Equals('>')) sectionPrevious.SearchAnyChildren = true;
                                        break;
                                }
                                sectionPrevious = null;
                            }
                            break;
                        default:
                            // An unquoted token is taken whole as one section.
                            builder.Append(parameter);
                            appendSection = true;
                            break;
                    }
                }
                else
                {
                    // Inside a run, a token ending with a quote closes it. Middle tokens are
                    // appended followed by a space.
                    if (last.Equals('"') || ((1 == length) && first.Equals('"')))
                    {
                        //ends with a double quote
                        parsePath = false;
                        builder.Append(parameter.Substring(0, length - 1));
                        appendSection = true;
                    }
                    else
                    {
                        builder.Append(parameter).Append(' ');
                    }
                }
                if (appendSection)
                {
                    // Text is trimmed before parsing, and whitespace-only text is dropped.
                    // Sections that Parse rejects are skipped and do not replace sectionPrevious,
                    // so a following '>' still applies to the last accepted section.
                    string sectionString = builder.ToString().Trim();
                    if (0 < sectionString.Length) 
                    {
                        sectionItem = SyntheticTransactionStepItemSection.Parse(sectionString);
                        if (sectionItem != null)
                        {
                            value.Add(sectionItem);
                            sectionPrevious = sectionItem;
                        }
                    }
                    // The builder resets only when a section is flushed. A quoted run still open
                    // after the last token is therefore discarded.
                    builder.Length = 0;
                    appendSection = false;
                }
            }
            return value;
        }

        /// <summary>
        /// Clear the existing data.
        /// </summary>
        public void Clear()
        {
            // Xpath segments and timing counters survive Clear. Only the verbs, parameter lists,
            // tag-attribute data and regexes are reset.
            _verb = SyntheticTransactionVerb.Unknown;
            // After Clear, PrepareTagAttributeData is no longer blocked by its guard. Its next run
            // resets the surviving XPath segments before reparsing.
            _verbSelenium = SeleniumVerb.Unknown;
            _isSeleniumAndWait = false;
            _listParameters.Clear();
            _listParametersPrepared.Clear();
            _tagAttributeDataFirst = null;
            _tagAttributeDataSecond = null;
            _regexLink = null;
            _regexSearchPattern = null;
            _listParametersExtracted.Clear();
        }

        /// <summary>
        /// Clear the existing parameters.
        /// </summary>
        public void ClearParameters()
        {
            // Extracted values, verbs and tag-attribute data survive. Since the first tag data
            // stays set, PrepareTagAttributeData returns early and will not reparse new
            // parameters.
            _listParameters.Clear();
            _listParametersPrepared.Clear();
        }

        /// <summary>
        /// Add a parameter to the existing data with default parameters.
        /// </summary>
        /// <param name="parameter">the parameter</param>
        public void Add(string parameter)
        {
            // The default adds to both the raw and prepared lists for a synthetic item, with no
            // XPath or search-pattern handling.
            Add(parameter, true, false, false);
        }

        /// <summary>   
        /// Add a parameter to the existing data with default parameters.
        /// </summary>
        /// <param name="parameter">the parameter</param>
        /// <param name="applyToPrepared">apply the parameter to a prepared list</param>
        public void Add(string parameter, bool applyToPrepared)
        {
            Add(parameter, applyToPrepared, false, false);
        }

        /// <summary>
        /// Add a parameter to the existing data with default parameters.
        /// </summary>
        /// <param name="parameter">the parameter</param>
        /// <param name="applyToPrepared">apply the parameter to a prepared list</param>
        /// <param name="isXPath">apply "IsXPath" logic</param>
        public void Add(string parameter, bool applyToPrepared, bool isXPath)
        {
            Add(parameter, applyToPrepared, isXPath, false);
        }

        /// <summary>
        /// Add a parameter to the existing data.
        /// </summary>
        /// <param name="parameter">the parameter</param>
        /// <param name="applyToPrepared">apply the parameter to a prepared list</param>
        /// <param name="isXPath">apply "IsXPath" logic</param>
        /// <param name="isSearchPattern">apply "IsSearchPattern" logic</param>
        public void Add(string parameter, bool applyToPrepared, bool isXPath, bool isSearchPattern)
        {
            // Null becomes an empty string, so the lists never hold nulls from this path.
            if (parameter == null) parameter = string.Empty;
            // A synthetic item keeps the token raw and optionally prepared. Adding with
            // applyToPrepared false while the prepared list is still empty lets PrepareParameters
            // rebuild it from the raw list later. When neither verb is set, the parameter is
            // dropped.
            if (_verb != SyntheticTransactionVerb.Unknown)
            {
                _listParameters.Add(parameter);
                if (applyToPrepared) _listParametersPrepared.Add(parameter);
            }
            else if (_verbSelenium != SeleniumVerb.Unknown)
            {
                // Selenium items write only to the prepared list and ignore applyToPrepared.
                // Because _regexLink is an out argument, every XPath Add replaces it. Non-XPath
                // values get backslash-unescaping for single and double quotes.
                if (isXPath) parameter = SeleniumUtility.AdaptLocationQuery(parameter, out _regexLink);
                else parameter = StringUtility.UnescapeViaBackslash(parameter, new char[] { '\'', '"' });
                _listParametersPrepared.Add(parameter);
                // Uses the already adapted or unescaped text.
                if (isSearchPattern) CheckForSearchExpression(parameter);
            }
        }

        /// <summary>
        /// Checks and sets a search pattern to be compiled as a regular expression.
        /// </summary>
        /// <param name="parameter">the parameter</param>
        public void CheckForSearchExpression(string parameter)
        {
            // Because the regex is an out argument, each call replaces the previous search regex
            // with whatever the utility assigns.
            SeleniumUtility.GetRegularExpressionFromPattern(parameter, out _regexSearchPattern);
        }

        /// <summary>
        /// Prepare the parameters.
        /// </summary>
        public void PrepareParameters()
        {
            // Runs only when the prepared list is empty and raw tokens exist. Once prepared,
            // further calls do nothing, and items with no raw tokens are left untouched.
            int countParameters = _listParameters.Count;
            if (_listParametersPrepared.Count == 0 && 0 < countParameters)
            {
                _listParametersPrepared.Clear();
                //reset "Selenium" info as these settings might conflict with the first and second parameters
                _verbSelenium = SeleniumVerb.Unknown;
                // Rebuilding the prepared list returns the item to synthetic form, so a previously
                // set Selenium verb and its AndWait flag are discarded here.
                _isSeleniumAndWait = false;
                switch (_verb)
                {
                    case SyntheticTransactionVerb.Comment:
                    case SyntheticTransactionVerb.StartNewStep:
                    case SyntheticTransactionVerb.Var:
                        // These verbs keep only the first raw entry. Example: raw ['hello',
                        // 'world'] prepares ['hello'].
                        _listParametersPrepared.Add(_listParameters[0]);
                        break;
                    case SyntheticTransactionVerb.ConfigOverride:
                    case SyntheticTransactionVerb.SetStepName:
                        {
                            // Keeps the first split token and rejoins the rest with single spaces.
                            // Example: if the split yields 'timeout', '30' and 'sec', the prepared
                            // list becomes ['timeout', '30 sec'].
                            string fullParameters = string.Join(" ", _listParameters.ToArray());
                            string[] splits = StringUtility.Split(fullParameters, ' ', '"', '\'', false, true);
                            int countSplits = ((splits != null) ? splits.Length : 0);
                            if (0 < countSplits)
                            {
                                _listParametersPrepared.Add(splits[0]);
                                if (1 < countSplits) _listParametersPrepared.Add(string.Join(" ", splits, 1, (countSplits - 1)));
                            }
                        }
                        break;
                    default:
                        {
                            // All split tokens become prepared arguments. When the split yields
                            // nothing the prepared list stays empty, so the next call tries again.
                            string fullParameters = string.Join(" ", _listParameters.ToArray());
                            string[] splits = StringUtility.Split(fullParameters, ' ', '"', '\'', false, true);
                            int countSplits = ((splits != null) ? splits.Length : 0);
                            if (0 < countSplits) _listParametersPrepared.AddRange(splits);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Assign the first parameter a full value, eg such as a new record.
        /// </summary>
        /// <param name="data">the data to assign</param>
        public void AssignFirstParameterFull(string data)
        {
            // Both lists end up with exactly this one entry. The prepared list is now non-empty,
            // so PrepareParameters will not split data containing spaces. Extracted values and tag
            // data are untouched.
            _listParametersPrepared.Clear();                
            _listParameters.Clear();
            _listParametersPrepared.Add(data);
            _listParameters.Add(data);
        }

        /// <summary>
        /// Prepare the tag attributes if first parameter is a locator.
        /// </summary>
        public void PrepareTagAttributeData()
        {
            // Returns early only once the first tag data exists. An item whose parse failed, or
            // whose verb has no XPath locator, is reprocessed on every call.
            if (_tagAttributeDataFirst != null) return;
            _tagAttributeDataFirst = null;
            _tagAttributeDataSecond = null;
            _xpathSegmentFirst = null;
            _xpathSegmentSecond = null;
            if (HasXPathLocator)
            {
                string data = ((0 < _listParametersPrepared.Count) ? _listParametersPrepared[0] : null);
                if (!string.IsNullOrEmpty(data))
                {
                    // The XPath segment is parsed whether or not tag-attribute data can be created
                    // from the same text.
                    XPathSegment.TryParse(data, out _xpathSegmentFirst);
                    if (SyntheticTransactionStepItemTagAttributeData.TryCreate(_listParametersPrepared[0], out _tagAttributeDataFirst))
                    {
                        // The second argument is parsed only when the first produced tag data and
                        // the verb takes a second element locator, which here means
                        // DragAndDropToObject.
                        if (HasXPathLocatorSecondary)
                        {
                            data = ((1 < _listParametersPrepared.Count) ? _listParametersPrepared[1] : null);
                            if (!string.IsNullOrEmpty(data))
                            {
                                XPathSegment.TryParse(data, out _xpathSegmentSecond);
                                SyntheticTransactionStepItemTagAttributeData.TryCreate(_listParametersPrepared[1], out _tagAttributeDataSecond);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convert from Mivoria Synthetic Language to Selenium.
        /// </summary>
        public void ConvertToSelenium()
        {
            // The order matters. Preparation comes first and may reset the Selenium verb. Locator
            // conversion then runs while _verb is still set, because GetSections returns nothing
            // without it.
            PrepareParameters();
            PrepareTagAttributeData();
            if (SyntheticTransactionVerb.Unknown == _verb) return;
            // Each mapping below sets the flag again only for its AndWait variants.
            _isSeleniumAndWait = false;
            switch (_verb)
            {
                case SyntheticTransactionVerb.Click:
                case SyntheticTransactionVerb.ClickAndWait:
                    _verbSelenium = SeleniumVerb.Click;
                    _isSeleniumAndWait = (_verb == SyntheticTransactionVerb.ClickAndWait);
                    // The whole argument list forms the locator. Example: ClickAndWait becomes
                    // Click flagged AndWait, with a Selenium location query as its only argument.
                    ConvertSyntheticTransactionLocatorToSeleniumLocator(false);
                    break;
                case SyntheticTransactionVerb.Exec:
                case SyntheticTransactionVerb.ExecAndWait:
                    // The script text is passed through unchanged, with no locator conversion.
                    _verbSelenium = SeleniumVerb.RunScript;
                    _isSeleniumAndWait = (_verb == SyntheticTransactionVerb.ExecAndWait);
                    break;
                case SyntheticTransactionVerb.Navigate:
                    // The URL stays as is. Open itself makes IsStartOfStep true, so no AndWait
                    // flag is needed.
                    _verbSelenium = SeleniumVerb.Open;
                    break;
                case SyntheticTransactionVerb.SelectIndex:
                    _verbSelenium = SeleniumVerb.Select;
                    ConvertSyntheticTransactionLocatorToSeleniumLocator(true);
                    // The trailing index is prefixed for Selenium. Example: prepared ['#list',
                    // '3'] becomes [query, 'index=3'].
                    if (2 <= _listParametersPrepared.Count)
                    {
                        _listParametersPrepared[1] = string.Format(CultureInfo.InvariantCulture, "index={0}", _listParametersPrepared[1]);
                    }
                    break;
                case SyntheticTransactionVerb.SendClick:
                case SyntheticTransactionVerb.SendClickAndWait:
                    _verbSelenium = SeleniumVerb.FireEvent;
                    _isSeleniumAndWait = (_verb == SyntheticTransactionVerb.SendClickAndWait);
                    ConvertSyntheticTransactionLocatorToSeleniumLocator(false);
                    // Every argument went into the locator, so 'onclick' becomes the only event
                    // argument after the query.
                    _listParametersPrepared.Add("onclick");
                    break;
                case SyntheticTransactionVerb.SendCommand:
                case SyntheticTransactionVerb.SendCommandAndWait:
                    _verbSelenium = SeleniumVerb.FireEvent;
                    _isSeleniumAndWait = (_verb == SyntheticTransactionVerb.SendCommandAndWait);
                    // The last argument is held back from the locator and restored after the
                    // query.
                    ConvertSyntheticTransactionLocatorToSeleniumLocator(true);
                    break;
                case SyntheticTransactionVerb.SendKeyDown:
                case SyntheticTransactionVerb.SendKeyDownAndWait:
                    _verbSelenium = SeleniumVerb.KeyDown;
                    _isSeleniumAndWait = (_verb == SyntheticTransactionVerb.SendKeyDownAndWait);
                    ConvertSyntheticTransactionLocatorToSeleniumLocator(true);
                    break;
                case SyntheticTransactionVerb.SendKeyPress:
                case SyntheticTransactionVerb.SendKeyPressAndWait:
                    _verbSelenium = SeleniumVerb.KeyPress;
                    _isSeleniumAndWait = (_verb == SyntheticTransactionVerb.SendKeyPressAndWait);
                    ConvertSyntheticTransactionLocatorToSeleniumLocator(true);
                    break;
                case SyntheticTransactionVerb.SendKeyUp:
                case SyntheticTransactionVerb.SendKeyUpAndWait:
                    _verbSelenium = SeleniumVerb.KeyUp;
                    _isSeleniumAndWait = (_verb == SyntheticTransactionVerb.SendKeyUpAndWait);
                    ConvertSyntheticTransactionLocatorToSeleniumLocator(true);
                    break;
                case SyntheticTransactionVerb.SendMouseDown:
                case SyntheticTransactionVerb.SendMouseDownAndWait:
                    _verbSelenium = SeleniumVerb.MouseDown;
                    _isSeleniumAndWait = (_verb == SyntheticTransactionVerb.SendMouseDownAndWait);
                    ConvertSyntheticTransactionLocatorToSeleniumLocator(false);
                    break;
                case SyntheticTransactionVerb.SendMouseUp:
                case SyntheticTransactionVerb.SendMouseUpAndWait:
                    _verbSelenium = SeleniumVerb.MouseUp;
                    _isSeleniumAndWait = (_verb == SyntheticTransactionVerb.SendMouseUpAndWait);
                    ConvertSyntheticTransactionLocatorToSeleniumLocator(false);
                    break;
                case SyntheticTransactionVerb.SetValue:
                    _verbSelenium = SeleniumVerb.Type;
                    ConvertSyntheticTransactionLocatorToSeleniumLocator(true);
                    break;
                case SyntheticTransactionVerb.Sleep:
                    _verbSelenium = SeleniumVerb.Pause;
                    break;
                case SyntheticTransactionVerb.SubmitForm:
                    _verbSelenium = SeleniumVerb.Submit;
                    ConvertSyntheticTransactionLocatorToSeleniumLocator(false);
                    break;
                //unexplicit
                case SyntheticTransactionVerb.Comment:
                // These verbs have no Selenium mapping. They leave the Selenium verb Unknown, so
                // the item stays in synthetic form.
                case SyntheticTransactionVerb.ConfigOverride:
                case SyntheticTransactionVerb.DynamicStepOnNewPage:
                case SyntheticTransactionVerb.IgnoreDocComplete:
                case SyntheticTransactionVerb.IgnoreErrors:
                case SyntheticTransactionVerb.LoadUrl:
                case SyntheticTransactionVerb.NoLog:
                case SyntheticTransactionVerb.OpenWhile:
                case SyntheticTransactionVerb.SendData:
                case SyntheticTransactionVerb.SendDataAndWait:
                case SyntheticTransactionVerb.SendPing:
                case SyntheticTransactionVerb.SetHeader:
                case SyntheticTransactionVerb.SetHeaderAll:
                case SyntheticTransactionVerb.SetIndicator:
                case SyntheticTransactionVerb.SetInnerText:
                case SyntheticTransactionVerb.SetInnerHtml:
                case SyntheticTransactionVerb.SetNavigatePostData:
                case SyntheticTransactionVerb.SetResponseCode:
                case SyntheticTransactionVerb.SetResponseHeader:
                case SyntheticTransactionVerb.SetStepName:
                case SyntheticTransactionVerb.SetTracepoint:
                    break;
            }
            // The synthetic verb is cleared only when a mapping happened. After that, synthetic
            // predicates are false, GetSections returns nothing, and a repeated call returns
            // early.
            if (_verbSelenium != SeleniumVerb.Unknown) _verb = SyntheticTransactionVerb.Unknown;
        }

        /// <summary>
        /// Convert the locator from the Synthetic Language to the format required by Selenium.
        /// </summary>
        /// <param name="excludeLastParameter">exclude the last parameter</param>
        private void ConvertSyntheticTransactionLocatorToSeleniumLocator(bool excludeLastParameter)
        {
            int countParameters = _listParametersPrepared.Count;
            string lastParameter = null;
            // With a single argument nothing is held back, so that argument becomes the locator.
            if (excludeLastParameter && 1 < countParameters)
            {
                lastParameter = _listParametersPrepared[countParameters - 1];
                _listParametersPrepared.RemoveAt(countParameters - 1);
            }
            // Example: prepared ['"Log', 'In"', 'hello'] with excludeLastParameter holds back
            // 'hello' and builds sections from the first two tokens. The list ends as [query,
            // 'hello'].
            IList<SyntheticTransactionStepItemSection> sections = GetSections();
            _listParametersPrepared.Clear();
            //add section for using Form element to determine the submit count
            if (_verb == SyntheticTransactionVerb.SubmitForm && 0 < sections.Count)
            {
                SyntheticTransactionStepItemSection sectionItem = sections[0];
                // A first section that does not check its tag is forced to match a form element.
                if (!sectionItem.CheckTag) sectionItem.TagName = "form";
            }
            //add location query
            string query = SeleniumUtility.AdaptLocationQuery(sections);
            // When no query is produced the prepared list stays empty, and the held-back argument
            // is not restored either.
            if (query != null)
            {
                _listParametersPrepared.Add(query);
                if (lastParameter != null) _listParametersPrepared.Add(lastParameter);
            }
        }

        /// <summary>
        /// Add a extracted parameter.
        /// </summary>
        /// <param name="param">the parameter</param>
        public void AddParameterExtracted(string param)
        {
            // Position matters: index 0 overrides the first argument and index 1 the second. A
            // null entry leaves that position reading as not extracted, so FirstParameter falls
            // back to the prepared value.
            _listParametersExtracted.Add(param);
        }

        /// <summary>
        /// Clear the existing extracted parameters.
        /// </summary>
        public void ClearParametersExtracted()
        {
            // After clearing, FirstParameter and SecondParameter fall back to the prepared values.
            _listParametersExtracted.Clear();
        }

        #endregion
    }
}
