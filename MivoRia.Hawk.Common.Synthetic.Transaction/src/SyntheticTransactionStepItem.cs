/*
 * Represents one line of a synthetic transaction script: a native verb or a Selenium verb, plus
 * its parameters held in three lists (raw, prepared and extracted). Raw text is split into
 * prepared tokens lazily by PrepareParameters, which most getters run first.
 * PrepareTagAttributeData then parses the first locator, and for drag-to-object the second, into
 * XPath segment and tag attribute data. ConvertToSelenium rewrites a native item into Selenium
 * form through GetSections and SeleniumUtility, and ToString renders either form back to script
 * text. Extracted values, pushed in from outside, take precedence over prepared ones when the
 * first and second parameters are read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using MivoRia.Common.Core.Utility;
using MivoRia.Common.Shared.SafeRegex;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
	/// <summary>
	/// Only FirstParameter, SecondParameter, ThirdParameter, Verb and VerbSelenium are data
	/// members. The three parameter setters do nothing, so deserialization restores the verbs but
	/// no parameters.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	public class SyntheticTransactionStepItem : ICloneable
	{
		/// <summary>
		/// When this is not Unknown, most classification properties judge the item by it instead of
		/// by the native verb. PrepareParameters resets it to Unknown whenever it rebuilds the
		/// prepared list.
		/// </summary>
		private SeleniumVerb _verbSelenium;
		/// <summary>
		/// A native verb other than Unknown makes ToString, GetSections and Add treat the item in
		/// its native form. ConvertToSelenium sets it back to Unknown once a Selenium mapping
		/// exists.
		/// </summary>
		private SyntheticTransactionVerb _verb;
		private bool _isImplicit;
		/// <summary>
		/// Marks a Selenium verb with the "AndWait" variant. The Selenium constructor drops it for
		/// verbs that cannot take it, but the IsSeleniumAndWait setter does not check.
		/// </summary>
		private bool _isSeleniumAndWait;
		/// <summary>
		/// Timing values that callers keep here. They are not serialized and the copy constructor
		/// does not carry them over.
		/// </summary>
		private long _perfCounterStartWaitCurrent;
		private long _perfCounterStartWaitFirst;
		/// <summary>
		/// Set through the out parameter of AdaptLocationQuery whenever an XPath parameter is
		/// added. When it is set, ToString writes the first argument as a link=regexp locator
		/// instead of the prepared text.
		/// </summary>
		private Regex _regexLink;
		private Regex _regexSearchPattern;
		/// <summary>
		/// The owning step, assigned from inside the assembly. Neither the copy constructor nor
		/// Clone carries it over.
		/// </summary>
		private SyntheticTransactionStep _step;
		/// <summary>
		/// Cached result of PrepareTagAttributeData. A null value means the data was never computed
		/// or could not be created, and in either case the next preparation tries again.
		/// </summary>
		private SyntheticTransactionStepItemTagAttributeData _tagAttributeDataFirst;
		private SyntheticTransactionStepItemTagAttributeData _tagAttributeDataSecond;
		/// <summary>
		/// XPath parses of the first and second locators, rebuilt only when PrepareTagAttributeData
		/// does not return early.
		/// </summary>
		private XPathSegment _xpathSegmentFirst;
		private XPathSegment _xpathSegmentSecond;

		#region Properties

		/// <summary>
		/// The raw list holds parameters as added for native verbs. The prepared list holds the
		/// tokenised or adapted values that rendering and conversion use. Selenium items add to the
		/// prepared list only, so their raw list stays empty.
		/// </summary>
		private readonly List<string> _listParameters = new List<string>();
		private readonly List<string> _listParametersPrepared = new List<string>();

		/// <summary>
		/// Filled only through AddParameterExtracted. Clear empties it, but ClearParameters,
		/// AssignFirstParameterFull and the copy constructor leave it alone or do not copy it.
		/// </summary>
		private readonly List<string> _listParametersExtracted = new List<string>();

		/// <summary>
		/// Counts the raw list, so an item built with a Selenium verb reports 0 here even when
		/// CountParametersPrepared is not 0.
		/// </summary>
		public int CountParameters
		{
			get { return _listParameters.Count; }
		}

		public int CountParametersExtracted
		{
			get { return _listParametersExtracted.Count; }
		}

		public int CountParametersPrepared
		{
			get { return _listParametersPrepared.Count; }
		}

		public bool IsComment
		{
			get { return _verb == SyntheticTransactionVerb.Comment; }
		}

		public bool IsStartNewStep
		{
			get { return _verb == SyntheticTransactionVerb.StartNewStep; }
		}

		/// <summary>
		/// The getter has side effects: it tokenises raw parameters and computes locator data
		/// before reading.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string FirstParameter
		{
			get
			{
				PrepareParameters();
				PrepareTagAttributeData();
				// A non-null extracted value wins. Otherwise the first prepared token is returned,
				// or null if there is none.
				return this.FirstParameterExtracted ?? (0 < _listParametersPrepared.Count ? _listParametersPrepared[0] : null);
			}
			set { }
		}

		public string FirstParameterExtracted
		{
			get { return 0 >= _listParametersExtracted.Count ? null : _listParametersExtracted[0]; }
		}

		/// <summary>
		/// Joins every raw token with single spaces, for example ["a", "b c"] gives "a b c".
		/// Returns null when the raw list is empty, which is always so for Selenium items built
		/// through Add.
		/// </summary>
		public string FirstParameterFull
		{
			get
			{
				string result = null;
				if (0 < _listParameters.Count)
				{
					result = string.Join(" ", _listParameters.ToArray());
				}

				return result;
			}
		}

		public bool HasRegexLink
		{
			get { return _regexLink != null; }
		}

		public bool HasRegexSearchPattern
		{
			get { return _regexSearchPattern != null; }
		}

		/// <summary>
		/// The Selenium verb is consulted first when set, and the native verb is used only when it
		/// is Unknown.
		/// </summary>
		public bool IsAllowedToOccurBackToBack
		{
			get
			{
				bool result = false;

				if (_verbSelenium != SeleniumVerb.Unknown)
				{
					result = SyntheticTransactionUtility.IsVerbAllowedToOccurBackToBack(_verbSelenium);
				}
				else
				{
					result = SyntheticTransactionUtility.IsVerbAllowedToOccurBackToBack(_verb);
				}

				return result;
			}
		}

		/// <summary>
		/// True for the listed Assert, Verify and WaitFor Selenium verbs. For native verbs only
		/// WaitForUrl counts.
		/// </summary>
		public bool IsAssertVerifyOrWait
		{
			get
			{
				bool result = false;

				if (_verbSelenium != SeleniumVerb.Unknown)
				{
					switch (_verbSelenium)
					{
						case SeleniumVerb.AssertAlert:
						case SeleniumVerb.AssertBodyText:
						case SeleniumVerb.AssertChecked:
						case SeleniumVerb.AssertConfirmation:
						case SeleniumVerb.AssertEditable:
						case SeleniumVerb.AssertElementNotPresent:
						case SeleniumVerb.AssertElementPresent:
						case SeleniumVerb.AssertHtmlSource:
						case SeleniumVerb.AssertLocation:
						case SeleniumVerb.AssertNotAlert:
						case SeleniumVerb.AssertNotBodyText:
						case SeleniumVerb.AssertNotChecked:
						case SeleniumVerb.AssertNotConfirmation:
						case SeleniumVerb.AssertNotEditable:
						case SeleniumVerb.AssertNotHtmlSource:
						case SeleniumVerb.AssertNotLocation:
						case SeleniumVerb.AssertNotOrderedSelection:
						case SeleniumVerb.AssertNotPrompt:
						case SeleniumVerb.AssertNotSelectedId:
						case SeleniumVerb.AssertNotSelectedIndex:
						case SeleniumVerb.AssertNotSelectedLabel:
						case SeleniumVerb.AssertNotSelectedValue:
						case SeleniumVerb.AssertNotText:
						case SeleniumVerb.AssertNotTitle:
						case SeleniumVerb.AssertNotValue:
						case SeleniumVerb.AssertNotVisible:
						case SeleniumVerb.AssertOrderedSelection:
						case SeleniumVerb.AssertPrompt:
						case SeleniumVerb.AssertSelectedId:
						case SeleniumVerb.AssertSelectedIndex:
						case SeleniumVerb.AssertSelectedLabel:
						case SeleniumVerb.AssertSelectedValue:
						case SeleniumVerb.AssertText:
						case SeleniumVerb.AssertTitle:
						case SeleniumVerb.AssertValue:
						case SeleniumVerb.AssertVisible:
						case SeleniumVerb.VerifyAlert:
						case SeleniumVerb.VerifyBodyText:
						case SeleniumVerb.VerifyChecked:
						case SeleniumVerb.VerifyConfirmation:
						case SeleniumVerb.VerifyEditable:
						case SeleniumVerb.VerifyElementNotPresent:
						case SeleniumVerb.VerifyElementPresent:
						case SeleniumVerb.VerifyHtmlSource:
						case SeleniumVerb.VerifyLocation:
						case SeleniumVerb.VerifyNotAlert:
						case SeleniumVerb.VerifyNotBodyText:
						case SeleniumVerb.VerifyNotChecked:
						case SeleniumVerb.VerifyNotConfirmation:
						case SeleniumVerb.VerifyNotEditable:
						case SeleniumVerb.VerifyNotHtmlSource:
						case SeleniumVerb.VerifyNotLocation:
						case SeleniumVerb.VerifyNotOrderedSelection:
						case SeleniumVerb.VerifyNotPrompt:
						case SeleniumVerb.VerifyNotSelectedId:
						case SeleniumVerb.VerifyNotSelectedIndex:
						case SeleniumVerb.VerifyNotSelectedLabel:
						case SeleniumVerb.VerifyNotSelectedValue:
						case SeleniumVerb.VerifyNotText:
						case SeleniumVerb.VerifyNotTitle:
						case SeleniumVerb.VerifyNotValue:
						case SeleniumVerb.VerifyNotVisible:
						case SeleniumVerb.VerifyOrderedSelection:
						case SeleniumVerb.VerifyPrompt:
						case SeleniumVerb.VerifySelectedId:
						case SeleniumVerb.VerifySelectedIndex:
						case SeleniumVerb.VerifySelectedLabel:
						case SeleniumVerb.VerifySelectedValue:
						case SeleniumVerb.VerifyText:
						case SeleniumVerb.VerifyTitle:
						case SeleniumVerb.VerifyValue:
						case SeleniumVerb.VerifyVisible:
						case SeleniumVerb.WaitForAlert:
						case SeleniumVerb.WaitForBodyText:
						case SeleniumVerb.WaitForChecked:
						case SeleniumVerb.WaitForConfirmation:
						case SeleniumVerb.WaitForEditable:
						case SeleniumVerb.WaitForElementNotPresent:
						case SeleniumVerb.WaitForElementPresent:
						case SeleniumVerb.WaitForHtmlSource:
						case SeleniumVerb.WaitForLocation:
						case SeleniumVerb.WaitForNotAlert:
						case SeleniumVerb.WaitForNotBodyText:
						case SeleniumVerb.WaitForNotChecked:
						case SeleniumVerb.WaitForNotConfirmation:
						case SeleniumVerb.WaitForNotEditable:
						case SeleniumVerb.WaitForNotHtmlSource:
						case SeleniumVerb.WaitForNotLocation:
						case SeleniumVerb.WaitForNotOrderedSelection:
						case SeleniumVerb.WaitForNotPrompt:
						case SeleniumVerb.WaitForNotSelectedId:
						case SeleniumVerb.WaitForNotSelectedIndex:
						case SeleniumVerb.WaitForNotSelectedLabel:
						case SeleniumVerb.WaitForNotSelectedValue:
						case SeleniumVerb.WaitForNotText:
						case SeleniumVerb.WaitForNotTitle:
						case SeleniumVerb.WaitForNotValue:
						case SeleniumVerb.WaitForNotVisible:
						case SeleniumVerb.WaitForOrderedSelection:
						case SeleniumVerb.WaitForPrompt:
						case SeleniumVerb.WaitForSelectedId:
						case SeleniumVerb.WaitForSelectedIndex:
						case SeleniumVerb.WaitForSelectedLabel:
						case SeleniumVerb.WaitForSelectedValue:
						case SeleniumVerb.WaitForText:
						case SeleniumVerb.WaitForTitle:
						case SeleniumVerb.WaitForValue:
						case SeleniumVerb.WaitForVisible:
							result = true;
							break;
					}
				}
				else
				{
					switch (_verb)
					{
						case SyntheticTransactionVerb.WaitForUrl:
							result = true;
							break;
					}
				}

				return result;
			}
		}

		public bool IsPassive
		{
			get
			{
				bool result = false;

				if (_verbSelenium != SeleniumVerb.Unknown)
				{
					result = SyntheticTransactionUtility.IsVerbPassive(_verbSelenium);
				}
				else
				{
					result = SyntheticTransactionUtility.IsVerbPassive(_verb);
				}

				return result;
			}
		}

		/// <summary>
		/// Looks only at the native verb, so Selenium items are never store items.
		/// </summary>
		public bool IsStoreVariable
		{
			get
			{
				return (_verb == SyntheticTransactionVerb.StoreGlobalVariable ||
				        _verb == SyntheticTransactionVerb.StoreScriptVariable ||
				        _verb == SyntheticTransactionVerb.StoreVariable ||
				        _verb == SyntheticTransactionVerb.Var);
			}
		}

		/// <summary>
		/// Store verbs always count. Any other item counts when its rendered text contains both
		/// "${" and "}" anywhere, for example "type(id=x, ${user})". The order of the two markers
		/// is not checked.
		/// </summary>
		public bool HasDynamicMacroUsage
		{
			get
			{
				var result = this.IsStoreVariable;
				if (result == false)
				{
					// ToString can itself call FirstParameter or SecondParameter, which prepare
					// parameters and locator data as a side effect.
					var itemText = this.ToString();
					result = (itemText.Contains("${") && itemText.Contains('}'));
				}

				return result;
			}
		}

		/// <summary>
		/// Selenium verbs in this list take an element locator as their first parameter. For native
		/// verbs only the two form-postback waits count, and all other native verbs return false.
		/// </summary>
		public bool HasXPathLocator
		{
			get
			{
				bool result = false;

				if (_verbSelenium != SeleniumVerb.Unknown)
				{
					switch (_verbSelenium)
					{
						case SeleniumVerb.AddSelection:
						case SeleniumVerb.AssertBodyText:
						case SeleniumVerb.AssertChecked:
						case SeleniumVerb.AssertElementPresent:
						case SeleniumVerb.AssertElementNotPresent:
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
						case SeleniumVerb.VerifyElementPresent:
						case SeleniumVerb.VerifyElementNotPresent:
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
						case SeleniumVerb.WaitForElementPresent:
						case SeleniumVerb.WaitForElementNotPresent:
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
							result = true;
							break;
					}
				}
				else
				{
					switch (_verb)
					{
						case SyntheticTransactionVerb.WaitForFormPostBackComplete:
						case SyntheticTransactionVerb.WaitForFormPostBackCompleteFirstSeen:
							result = true;
							break;
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Reads the cached fields without preparing them, so the result depends on
		/// PrepareTagAttributeData having run. It is true when the locator gave neither tag
		/// attribute data nor a link regex.
		/// </summary>
		public bool HasXPathLocatorComplex
		{
			get { return _tagAttributeDataFirst == null && _regexLink == null && this.HasXPathLocator; }
		}

		/// <summary>
		/// Requires an XPath segment with bracket parameters that lack any logic node, as reported
		/// by XPathSegment, and no link regex.
		/// </summary>
		public bool HasXPathLocatorComplexViaXPathSegment
		{
			get
			{
				return (_regexLink == null && _xpathSegmentFirst != null && _xpathSegmentFirst.HasBracketParametersWithoutLogicNodeAny && this.HasXPathLocator);
			}
		}

		/// <summary>
		/// Only DragAndDropToObject carries a second locator, which is why PrepareTagAttributeData
		/// parses the second parameter for that verb alone.
		/// </summary>
		public bool HasXPathLocatorSecondary
		{
			get
			{
				var result = false;

				if (_verbSelenium == SeleniumVerb.DragAndDropToObject)
				{
					result = true;
				}

				return result;
			}
		}

		/// <summary>
		/// Compares string values, not references. Raw "${x}" with extracted "42" gives true, raw
		/// "42" with extracted "42" gives false, and an empty raw list gives false even if an
		/// extracted value exists.
		/// </summary>
		public bool IsFirstParameterExtracted
		{
			get
			{
				var parameterRaw = _listParameters != null && 0 < _listParameters.Count
					? _listParameters[0]
					: null;
				var parameterExtracted = parameterRaw != null ? this.FirstParameterExtracted : null;
				var result = (parameterExtracted != null && parameterRaw != parameterExtracted);

				return result;
			}
		}

		/// <summary>
		/// Same rule as IsFirstParameterExtracted, applied to index 1 of the raw and extracted
		/// lists.
		/// </summary>
		public bool IsSecondParameterExtracted
		{
			get
			{
				var parameterRaw = _listParameters != null && 1 < _listParameters.Count
					? _listParameters[1]
					: null;
				var parameterExtracted = parameterRaw != null ? this.SecondParameterExtracted : null;
				var result = (parameterExtracted != null && parameterRaw != parameterExtracted);

				return result;
			}
		}

		public bool IsImplicit
		{
			get { return _isImplicit; }
			set { _isImplicit = value; }
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		public bool IsSeleniumAndWait
		{
			get { return _isSeleniumAndWait; }
			set { _isSeleniumAndWait = value; }
		}

		/// <summary>
		/// Unlike the other classifiers, the native verb is checked first here. A Selenium item
		/// starts a step when it is an AndWait variant, Open or Submit.
		/// </summary>
		public bool IsStartOfStep
		{
			get
			{
				bool result = false;

				if (_verb != SyntheticTransactionVerb.Unknown)
				{
					switch (_verb)
					{
						case SyntheticTransactionVerb.Navigate:
						case SyntheticTransactionVerb.ClickAndWait:
						case SyntheticTransactionVerb.ExecAndWait:
						case SyntheticTransactionVerb.SendClickAndWait:
						case SyntheticTransactionVerb.SendCommandAndWait:
						case SyntheticTransactionVerb.SendDataAndWait:
						case SyntheticTransactionVerb.SendKeyDownAndWait:
						case SyntheticTransactionVerb.SendKeyPressAndWait:
						case SyntheticTransactionVerb.SendKeyUpAndWait:
						case SyntheticTransactionVerb.SendMouseDownAndWait:
						case SyntheticTransactionVerb.SendMouseUpAndWait:
						case SyntheticTransactionVerb.OpenWhile:
						case SyntheticTransactionVerb.StartNewStep:
						case SyntheticTransactionVerb.SubmitForm:
							result = true;
							break;
					}
				}
				else if (_verbSelenium != SeleniumVerb.Unknown)
				{
					result = _isSeleniumAndWait;
					if (result == false)
					{
						switch (_verbSelenium)
						{
							case SeleniumVerb.Open:
							case SeleniumVerb.Submit:
								result = true;
								break;
						}
					}
				}

				return result;
			}
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		public long PerformanceCounterStartWaitCurrent
		{
			get { return _perfCounterStartWaitCurrent; }
			set { _perfCounterStartWaitCurrent = value; }
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		public long PerformanceCounterStartWaitFirst
		{
			get { return _perfCounterStartWaitFirst; }
			set { _perfCounterStartWaitFirst = value; }
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		public Regex RegexLink
		{
			get { return _regexLink; }
			set { _regexLink = value; }
		}

		[System.Runtime.Serialization.IgnoreDataMember]
		public Regex RegexSearchPattern
		{
			get { return _regexSearchPattern; }
			set { _regexSearchPattern = value; }
		}

		/// <summary>
		/// Unlike FirstParameter, this getter prepares parameters but not locator data.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string SecondParameter
		{
			get
			{
				PrepareParameters();
				return this.SecondParameterExtracted ?? (1 < _listParametersPrepared.Count ? _listParametersPrepared[1] : null);
			}
			set { }
		}

		public string SecondParameterExtracted
		{
			get { return 1 >= _listParametersExtracted.Count ? null : _listParametersExtracted[1]; }
		}

		/// <summary>
		/// When at least two extracted values exist, they take precedence and are joined from index
		/// 1 onward. Otherwise raw tokens from index 1 on are joined, for example ["a", "b", "c"]
		/// gives "b c". Null when neither list reaches two entries.
		/// </summary>
		public string SecondParameterFull
		{
			get
			{
				string result = this.SecondParameterFullExtracted;
				if ((result == null) && (1 < _listParameters.Count))
				{
					result = string.Join(" ", _listParameters.ToArray(), 1, _listParameters.Count - 1);
				}

				return result;
			}
		}

		public string SecondParameterFullExtracted
		{
			get
			{
				string result = null;
				if (1 < _listParametersExtracted.Count)
				{
					result = string.Join(" ", _listParametersExtracted.ToArray(), 1, _listParametersExtracted.Count - 1);
				}

				return result;
			}
		}

		public SyntheticTransactionStep Step
		{
			get { return _step; }
			internal set { _step = value; }
		}

		public SyntheticTransactionStepItemTagAttributeData TagAttributeDataFirst
		{
			get { return _tagAttributeDataFirst; }
		}

		public SyntheticTransactionStepItemTagAttributeData TagAttributeDataSecond
		{
			get { return _tagAttributeDataSecond; }
		}

		/// <summary>
		/// Reads the prepared list only; no extracted value can override the third parameter.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string ThirdParameter
		{
			get
			{
				PrepareParameters();
				return 2 < _listParametersPrepared.Count ? _listParametersPrepared[2] : null;
			}
			set { }
		}

		/// <summary>
		/// Returns the live prepared list rather than a copy, so edits through it change this item
		/// directly.
		/// </summary>
		public IList<string> ListParameters
		{
			get
			{
				PrepareParameters();
				return (_listParametersPrepared);
			}
		}

		[System.Runtime.Serialization.DataMember]
		public SyntheticTransactionVerb Verb
		{
			get { return _verb; }
			set { _verb = value; }
		}

		[System.Runtime.Serialization.DataMember]
		public SeleniumVerb VerbSelenium
		{
			get { return _verbSelenium; }
			set { _verbSelenium = value; }
		}

		public XPathSegment XPathSegmentFirst
		{
			get { return _xpathSegmentFirst; }
		}

		public XPathSegment XPathSegmentSecond
		{
			get { return _xpathSegmentSecond; }
		}

		#endregion Properties

		/// <summary>
		/// Both verbs start as Unknown, so Add discards every parameter until Verb or VerbSelenium
		/// is set.
		/// </summary>
		public SyntheticTransactionStepItem()
		{
		}

		public SyntheticTransactionStepItem(SyntheticTransactionVerb verb)
		{
			_verb = verb;
		}

		/// <summary>
		/// AndWait is kept only when SyntheticTransactionUtility.CanSeleniumVerbHaveAndWait accepts
		/// the verb.
		/// </summary>
		public SyntheticTransactionStepItem(SeleniumVerb verb, bool isAndWait)
		{
			_verbSelenium = verb;

			_isSeleniumAndWait = isAndWait;
			if (_isSeleniumAndWait && !SyntheticTransactionUtility.CanSeleniumVerbHaveAndWait(verb))
			{
				_isSeleniumAndWait = false;
			}
		}

		public SyntheticTransactionStepItem(SyntheticTransactionStepItem copyFrom)
			: this(copyFrom, false, false)
		{
		}



		/// <summary>
		/// With isImplicit false this copies the verbs, flags, search regex and both parameter
		/// lists. With isImplicit true it builds a WaitForElementPresent item from one locator and
		/// leaves the native verb Unknown. The extracted list, cached tag data, timings and Step
		/// are never copied; tag data is recomputed at the end.
		/// </summary>
		public SyntheticTransactionStepItem(SyntheticTransactionStepItem copyFrom, bool isImplicit,
		                                    bool ifIsImplicitUseSecondParameter)
		{
			int loop;

			int iStart = 0;
			int iCountParams = copyFrom._listParameters.Count;
			int iCountParamsPrepared = copyFrom._listParametersPrepared.Count;

			// The link regex is shared in both modes, because the implicit wait targets the same
			// locator.
			_regexLink = copyFrom._regexLink;

			if (isImplicit == false)
			{
				_verb = copyFrom._verb;
				_verbSelenium = copyFrom._verbSelenium;
				_isImplicit = copyFrom._isImplicit;
				_isSeleniumAndWait = copyFrom._isSeleniumAndWait;
				_regexSearchPattern = copyFrom._regexSearchPattern;
			}
			else
			{
				_verbSelenium = SeleniumVerb.WaitForElementPresent;
				_isImplicit = true;
				// Takes the first prepared token, or the second when asked. For example, prepared
				// ["id=a", "id=b"] with the second chosen keeps only "id=b", because iStart is 1
				// and the count is capped at 2.
				if (ifIsImplicitUseSecondParameter == false)
				{
					iCountParams = Math.Min(1, iCountParams);
					iCountParamsPrepared = Math.Min(1, iCountParamsPrepared);
				}
				else
				{
					iCountParams = Math.Min(2, iCountParams);
					iCountParamsPrepared = Math.Min(2, iCountParamsPrepared);
					iStart = 1;
				}
			}

			for (loop = iStart; loop < iCountParamsPrepared; loop++)
			{
				_listParametersPrepared.Add(copyFrom._listParametersPrepared[loop]);
			}

			// In implicit mode the verb was just set to WaitForElementPresent, so this takes the
			// else branch and appends the default implicit wait in milliseconds as the timeout
			// argument.
			if (isImplicit == false || _verbSelenium == SeleniumVerb.Pause)
			{
				for (loop = iStart; loop < iCountParams; loop++)
				{
					_listParameters.Add(copyFrom._listParameters[loop]);
				}
			}
			else
			{
				_listParametersPrepared.Add(
					SyntheticTransactionUtility.DefaultWaitSleepMSecImplicit.ToString(CultureInfo.InvariantCulture));
			}

			// Run after the prepared list is filled, because locator parsing reads it.
			this.PrepareTagAttributeData();
		}

		public override string ToString()
		{
			return (this.ToString(SyntheticTransactionUtility.StandardizeTransaction));
		}

		/// <summary>
		/// With standardizeAllVerbs, or for any Selenium item, output uses call syntax over the
		/// prepared list. Otherwise a native verb is written followed by its raw tokens separated
		/// by spaces.
		/// </summary>
		public string ToString(bool standardizeAllVerbs)
		{
			StringBuilder result = new StringBuilder();

			string sVerb = (_verb != SyntheticTransactionVerb.Unknown
				? SyntheticTransactionUtility.ConvertToString(_verb)
				: SyntheticTransactionUtility.ConvertToString(_verbSelenium,
				                                              _isSeleniumAndWait));

			bool isVerbRecognized = standardizeAllVerbs ||
			                        _verb == SyntheticTransactionVerb.Unknown;

			switch (_verb)
			{
				case SyntheticTransactionVerb.Comment:
					{
						result.Append("//");
						// The comment text is read from the raw list, which the count comes from.
						int iCount = _listParameters.Count;
						if (0 < iCount)
						{
							result.AppendFormat(CultureInfo.InvariantCulture, " {0}", _listParameters[0]);
						}
					}
					break;

				// The standardized form passes both values through EscapeViaBackslash for the
				// double quote. The plain form writes them separated by spaces, and both forms
				// read through getters that prepare parameters first.
				case SyntheticTransactionVerb.ConfigOverride:
					{
						result.Append(sVerb);
						if (standardizeAllVerbs)
						{
							result.AppendFormat(CultureInfo.InvariantCulture, "({0}, {1})",
							                    StringUtility.EscapeViaBackslash(this.FirstParameter, '"'),
							                    StringUtility.EscapeViaBackslash(this.SecondParameter, '"'));
						}
						else
						{
							result.AppendFormat(CultureInfo.InvariantCulture, " {0} {1}",
							                    this.FirstParameter,
							                    this.SecondParameter);
						}
					}
					break;

				case SyntheticTransactionVerb.IgnoreDocComplete:
				case SyntheticTransactionVerb.NoLog:
					{
						result.Append(sVerb);
						if (standardizeAllVerbs)
						{
							result.Append("()");
						}
					}

					break;

				// In standardized form, two or more prepared values print the first two. Otherwise
				// the whole raw text becomes the single argument.
				case SyntheticTransactionVerb.SetNavigatePostData:
					{
						result.Append(sVerb);
						if (standardizeAllVerbs)
						{
							if (1 < _listParametersPrepared.Count)
							{
								result.AppendFormat(CultureInfo.InvariantCulture, "({0}, {1})",
								                    StringUtility.EscapeViaBackslash(_listParametersPrepared[0], '"'),
								                    StringUtility.EscapeViaBackslash(_listParametersPrepared[1], '"'));
							}
							else
							{
								result.AppendFormat(CultureInfo.InvariantCulture, "({0})",
								                    StringUtility.EscapeViaBackslash(this.FirstParameterFull, '"'));
							}
						}
						else
						{
							result.AppendFormat(CultureInfo.InvariantCulture, " {0}", this.FirstParameterFull);
						}
					}
					break;

				case SyntheticTransactionVerb.SetStepName:
					result.AppendFormat(CultureInfo.InvariantCulture, "{0}({1})", sVerb,
					                    StringUtility.EscapeViaBackslash(this.FirstParameterFull, '"'));
					break;

				case SyntheticTransactionVerb.StartNewStep:
					{
						result.AppendFormat(CultureInfo.InvariantCulture, "{0}()", sVerb);
					}
					break;

				// OpenWhile prints at most three arguments and the store verbs at most two, so
				// extra prepared values are dropped from the output. For example, StoreVariable
				// with ["a", "b", "c"] prints only a and b.
				case SyntheticTransactionVerb.OpenWhile:
				case SyntheticTransactionVerb.StoreGlobalVariable:
				case SyntheticTransactionVerb.StoreScriptVariable:
				case SyntheticTransactionVerb.StoreVariable:
					{
						result.AppendFormat(CultureInfo.InvariantCulture, "{0}(", sVerb);
						int count = _listParametersPrepared.Count;
						int maxParams = _verb == SyntheticTransactionVerb.OpenWhile ? 3 : 2;
						for (int loop = 0; loop < count && loop < maxParams; loop++)
						{
							if (0 < loop)
							{
								result.Append(", ");
							}

							result.Append(StringUtility.EscapeViaBackslash(_listParametersPrepared[loop], '"'));
						}

						result.Append(")");
					}
					break;

				// Renders as a declaration such as "var a = b;". With fewer than two prepared
				// values only the line break is written.
				case SyntheticTransactionVerb.Var:
					{
						int count = _listParametersPrepared.Count;
						if (2 <= count)
						{
							result.AppendFormat(CultureInfo.InvariantCulture, "var {0} = {1};",
							                    _listParametersPrepared[0], _listParametersPrepared[1]);
						}
					}
					break;

				default:
					{
						// The raw list is used only for the unrecognized case below. Inside the
						// call-syntax loop, elements are always indexed from the prepared list.
						IList<string> iList = isVerbRecognized ? _listParametersPrepared : _listParameters;

						int count = iList.Count;
						result.Append(sVerb);
						if (isVerbRecognized)
						{
							result.Append("(");
							for (int loop = 0; loop < count; loop++)
							{
								if (0 < loop)
								{
									result.Append(", ");
								}

								if (standardizeAllVerbs)
								{
									// The link regex replaces the first argument, with an "i"
									// suffix when IgnoreCase is set. For example, a
									// case-insensitive pattern ^Next$ prints link=regexpi:^Next$.
									if (loop == 0 && _regexLink != null)
									{
										result.Append(StringUtility.EscapeViaBackslash(string.Format(CultureInfo.InvariantCulture,
											    "link=regexp{0}:{1}",
											    (((System.Text.RegularExpressions.Regex)_regexLink).Options & RegexOptions.IgnoreCase) == 0 ? string.Empty : "i", this._regexLink.ToString()), '"'));
									}
									else
									{
										result.Append(StringUtility.EscapeViaBackslash(_listParametersPrepared[loop], '"'));
									}
								}
								else
								{
									if (loop == 0)
									{
										if (_regexLink == null)
										{
											// Commas separate arguments, so the first argument is
											// escaped for commas and quotes only when more
											// arguments follow. Later arguments go through
											// Selenium attribute escaping instead.
											if (1 < count)
											{
												result.Append(StringUtility.EscapeViaBackslash(_listParametersPrepared[loop], ',', '"'));
											}
											else
											{
												result.Append(_listParametersPrepared[loop]);
											}
										}
										else
										{
											result.Append(string.Format(CultureInfo.InvariantCulture, "link=regexp{0}:{1}",
											                            (((System.Text.RegularExpressions.Regex)_regexLink).Options & RegexOptions.IgnoreCase) == 0 ? string.Empty : "i", _regexLink.ToString()));
										}
									}
									else
									{
										result.Append(SeleniumUtility.EscapeAttributeValue(_listParametersPrepared[loop]));
									}
								}
							}

							result.Append(")");
						}
						else
						{
							if (0 < count)
							{
								result.AppendFormat(CultureInfo.InvariantCulture, " {0}",
								                    string.Join(" ", _listParameters.ToArray()));
							}
						}
					}
					break;
			}

			// Every rendering ends with CRLF, including an empty Var item and a comment with no
			// text.
			result.AppendFormat("\r\n");

			return (result.ToString());
		}

		/// <summary>
		/// Uses the non-implicit copy constructor, so the clone has no extracted parameters, no
		/// Step and no timing values.
		/// </summary>
		public object Clone()
		{
			return (new SyntheticTransactionStepItem(this));
		}

		/// <summary>
		/// Reassembles prepared tokens that were split inside double quotes into whole sections and
		/// parses each one. A "&gt;" or "&gt;&gt;" token sets SearchAnyChildren on the section just
		/// before it: "&gt;" gives false and "&gt;&gt;" gives true. For example, ["\"a", "b\"",
		/// "&gt;&gt;", "c"] yields the sections "a b" and "c", with the first searching any
		/// children.
		/// </summary>
		public IList<SyntheticTransactionStepItemSection> GetSections()
		{
			this.PrepareParameters();
			this.PrepareTagAttributeData();

			var result = new List<SyntheticTransactionStepItemSection>();
			// Only native items are split into sections; Selenium items return an empty list.
			if (_verb == SyntheticTransactionVerb.Unknown)
			{
				return result;
			}

			var iCount = _listParametersPrepared.Count;
			bool isInString = false;
			var sb = new StringBuilder();
			SyntheticTransactionStepItemSection current = null;
			bool isCompleted = false;

			for (int i = 0; i < iCount; i++)
			{
				var param = _listParametersPrepared[i];

				var len = param.Length;
				if (len != 0)
				{
					var cFirst = (char) param[0];

					var cLast = 0 < len ? (char) param[len - 1] : '\0';

					if (isInString == false)
					{
						switch (cFirst)
						{
							case '"':
								{
									var endsWith = cLast.Equals('"');
									if (endsWith == false)
									{
										isInString = true;
										// Starts a quoted section: the leading quote is dropped
										// and a space is appended, standing in for the space lost
										// by splitting.
										sb.Append(param.Substring(1, len - 1)).Append(' ');
									}
									else
									{
										// A token of just "\"\"" or a lone quote adds nothing and
										// produces no section.
										if (2 < len)
										{
											sb.Append(param.Substring(1, len - 2));
											isCompleted = true;
										}
									}
								}

								break;

							// A ">" token with no current section, or any token longer than two
							// characters that begins with ">", changes nothing. In every case the
							// link to the current section is cleared.
							case '>':
								if (current != null)
								{
									switch (len)
									{
										case 1:
											current.SearchAnyChildren = false;
											break;

										case 2:
											if (cLast.Equals('>'))
											{
												current.SearchAnyChildren = true;
											}

											break;
									}

									current = null;
								}

								break;

							default:
								sb.Append(param);
								isCompleted = true;
								break;
						}
					}
					else
					{
						// Inside a quoted run, a token ending in a quote closes it. A run still
						// open when the tokens end produces no section.
						var endsWith = cLast.Equals('"') || (1 == len && cFirst.Equals('"'));
						if (endsWith)
						{
							isInString = false;
							sb.Append(param.Substring(0, len - 1));
							isCompleted = true;
						}
						else
						{
							sb.Append(param).Append(' ');
						}
					}

					if (isCompleted)
					{
						// Trim removes the trailing space left by the joins above. Text that Parse
						// rejects is skipped and does not become the current section.
						var section = sb.ToString().Trim();
						if (0 < section.Length)
						{
							var parsed = SyntheticTransactionStepItemSection.Parse(section);
							if (parsed != null)
							{
								result.Add(parsed);
								current = parsed;
							}
						}

						sb.Length = 0;
						isCompleted = false;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Resets verbs, lists, locator caches and regexes. XPath segments are not nulled here, but
		/// because tag data is cleared, the next PrepareTagAttributeData rebuilds them.
		/// _isImplicit, the timings and Step are kept.
		/// </summary>
		public void Clear()
		{
			_verb = SyntheticTransactionVerb.Unknown;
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
		/// The extracted list and the cached tag data survive. PrepareTagAttributeData returns
		/// early while first tag data exists, so the old locator data stays until Clear.
		/// </summary>
		public void ClearParameters()
		{
			_listParameters.Clear();
			_listParametersPrepared.Clear();
		}

		public void Add(string parameter)
		{
			Add(parameter, true, false, false);
		}

		public void Add(string parameter, bool applyToPrepared)
		{
			Add(parameter, applyToPrepared, false, false);
		}

		public void Add(string parameter, bool applyToPrepared, bool isXPath)
		{
			Add(parameter, applyToPrepared, isXPath, false);
		}

		/// <summary>
		/// A null parameter becomes an empty string, so this method never stores null. Native items
		/// always add to the raw list and add to the prepared list only when applyToPrepared is
		/// true. Selenium items add to the prepared list only, after adapting the value. With both
		/// verbs Unknown the parameter is dropped.
		/// </summary>
		public void Add(string parameter, bool applyToPrepared, bool isXPath, bool isSearchPattern)
		{
			if (parameter == null) parameter = string.Empty;

			if (_verb != SyntheticTransactionVerb.Unknown)
			{
				_listParameters.Add(parameter);

				// Once anything reaches the prepared list, PrepareParameters no longer re-splits
				// the raw text, because it runs only while the prepared list is empty.
				if (applyToPrepared)
				{
					_listParametersPrepared.Add(parameter);
				}
			}
			else if (_verbSelenium != SeleniumVerb.Unknown)
			{
				if (isXPath)
				{
					// The out argument always reassigns the link regex, so the last XPath
					// parameter added decides it.
					parameter = SeleniumUtility.AdaptLocationQuery(parameter, out _regexLink);
				}
				else
				{
					// Non-locator values go through UnescapeViaBackslash for both the single and
					// the double quote.
					parameter = StringUtility.UnescapeViaBackslash(parameter, '\'', '"');
				}

				_listParametersPrepared.Add(parameter);

				if (isSearchPattern)
				{
					CheckForSearchExpression(parameter);
				}
			}
		}

		/// <summary>
		/// Stores whatever regex SeleniumUtility derives from the pattern, replacing any earlier
		/// one.
		/// </summary>
		public void CheckForSearchExpression(string parameter)
		{
			SeleniumUtility.GetRegularExpressionFromPattern(parameter, out _regexSearchPattern);
		}

		/// <summary>
		/// Runs only while the prepared list is empty and raw tokens exist, which makes repeated
		/// calls cheap. It also resets the Selenium verb, so it returns a dual-verb item to native
		/// form. A Comment keeps an empty prepared list, so every call reaches the switch again and
		/// only repeats that reset.
		/// </summary>
		public void PrepareParameters()
		{
			int count = _listParameters.Count;
			string line;
			string[] split;
			int countSplit;

			if (_listParametersPrepared.Count == 0 && 0 < count)
			{
				_listParametersPrepared.Clear();
				_verbSelenium = SeleniumVerb.Unknown;
				_isSeleniumAndWait = false;

				switch (_verb)
				{
					// These waits keep just the first raw token and ignore the rest.
					case SyntheticTransactionVerb.WaitForChange:
					case SyntheticTransactionVerb.WaitForNotChange:
					case SyntheticTransactionVerb.WaitForTitle:
					case SyntheticTransactionVerb.WaitForNotTitle:
						_listParametersPrepared.Add(_listParameters[0]);
						break;

					case SyntheticTransactionVerb.Comment:
						break;

					case SyntheticTransactionVerb.LoadUrl:
					case SyntheticTransactionVerb.StartNewStep:
						line = string.Join(" ", _listParameters.ToArray());
						split = StringUtility.Split(line, ' ', '"', '\'', false, true);
						countSplit = split == null ? 0 : split.Length;

						if (0 < countSplit)
						{
							_listParametersPrepared.Add(split[0]);
							if (1 < countSplit)
							{
								_listParametersPrepared.Add(string.Join(" ", split.ToArray(), 1, countSplit - 1));
							}
						}

						break;

					// All other verbs keep every token that the split returns.
					default:
						{
							line = string.Join(" ", _listParameters.ToArray());
							split = StringUtility.Split(line, ' ', '"', '\'', false, true);
							countSplit = split == null ? 0 : split.Length;
							if (0 < countSplit)
							{
								_listParametersPrepared.AddRange(split);
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// Replaces both lists with one value, so later preparation keeps it whole instead of
		/// splitting it on spaces.
		/// </summary>
		public void AssignFirstParameterFull(string data)
		{
			_listParametersPrepared.Clear();
			_listParameters.Clear();
			_listParametersPrepared.Add(data);
			_listParameters.Add(data);
		}

		/// <summary>
		/// Computes at most once: it returns as soon as first tag data exists. It reads the
		/// prepared list, so callers prepare parameters before calling it.
		/// </summary>
		public void PrepareTagAttributeData()
		{
			if (_tagAttributeDataFirst != null) return;

			_tagAttributeDataFirst = null;
			_tagAttributeDataSecond = null;
			_xpathSegmentFirst = null;
			_xpathSegmentSecond = null;

			if (this.HasXPathLocator)
			{
				var locatorFirst = 0 < _listParametersPrepared.Count ? _listParametersPrepared[0] : null;
				if (string.IsNullOrEmpty(locatorFirst) == false)
				{
					// The XPath segment is parsed even when creating tag attribute data fails.
					XPathSegment.TryParse(locatorFirst, out _xpathSegmentFirst);

					if (SyntheticTransactionStepItemTagAttributeData.TryCreate(_listParametersPrepared[0],
					                                                           out _tagAttributeDataFirst) &&
					    this.HasXPathLocatorSecondary)
					{
						var locatorSecond = 1 < _listParametersPrepared.Count ? _listParametersPrepared[1] : null;
						if (string.IsNullOrEmpty(locatorSecond) == false)
						{
							XPathSegment.TryParse(locatorSecond, out _xpathSegmentSecond);

							SyntheticTransactionStepItemTagAttributeData.TryCreate(_listParametersPrepared[1],
							                                                       out _tagAttributeDataSecond);
						}
					}
				}
			}
		}

		/// <summary>
		/// Parameters and locator data are prepared first, because the locator rewrite below splits
		/// prepared tokens into sections. Verbs that have no case here leave the Selenium verb
		/// Unknown and stay native.
		/// </summary>
		public void ConvertToSelenium()
		{
			this.PrepareParameters();
			this.PrepareTagAttributeData();

			if (_verb == SyntheticTransactionVerb.Unknown)
			{
				return;
			}

			// Reset before the mapping, so verbs that do not set it end up without AndWait.
			_isSeleniumAndWait = false;

			switch (_verb)
			{
				case SyntheticTransactionVerb.Click:
				case SyntheticTransactionVerb.ClickAndWait:
					_verbSelenium = SeleniumVerb.Click;
					_isSeleniumAndWait = (_verb == SyntheticTransactionVerb.ClickAndWait);

					// Passing false rewrites every prepared token as locator text. Passing true,
					// as the value-carrying verbs below do, first sets aside the last token as the
					// value argument.
					ConvertSyntheticTransactionLocatorToSeleniumLocator(false);
					break;


				case SyntheticTransactionVerb.Exec:
				case SyntheticTransactionVerb.ExecAndWait:
					_verbSelenium = SeleniumVerb.RunScript;
					_isSeleniumAndWait = (_verb == SyntheticTransactionVerb.ExecAndWait);
					break;

				case SyntheticTransactionVerb.Navigate:
					_verbSelenium = SeleniumVerb.Open;
					break;

				case SyntheticTransactionVerb.SelectIndex:
					_verbSelenium = SeleniumVerb.Select;
					ConvertSyntheticTransactionLocatorToSeleniumLocator(true);
					// For example, ["id=list", "3"] becomes [locator, "3"] after the rewrite and
					// then [locator, "index=3"]. The guard is needed because a failed rewrite
					// leaves the list empty.
					if (_listParametersPrepared.Count >= 2)
					{
						_listParametersPrepared[1] = string.Format(CultureInfo.InvariantCulture, "index={0}",
						                                           _listParametersPrepared[1]);
					}

					break;

				case SyntheticTransactionVerb.SendClick:
				case SyntheticTransactionVerb.SendClickAndWait:
					_verbSelenium = SeleniumVerb.FireEvent;
					_isSeleniumAndWait = (_verb == SyntheticTransactionVerb.SendClickAndWait);
					ConvertSyntheticTransactionLocatorToSeleniumLocator(false);
					// Appends the event name as the second argument of FireEvent.
					_listParametersPrepared.Add("onclick");
					break;

				case SyntheticTransactionVerb.SendCommand:
				case SyntheticTransactionVerb.SendCommandAndWait:
					_verbSelenium = SeleniumVerb.FireEvent;
					_isSeleniumAndWait = (_verb == SyntheticTransactionVerb.SendCommandAndWait);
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

				case SyntheticTransactionVerb.Comment:
					break;

				case SyntheticTransactionVerb.ConfigOverride:
					break;

				case SyntheticTransactionVerb.DynamicStepOnNewPage:
					break;

				case SyntheticTransactionVerb.IgnoreDocComplete:
					break;

				case SyntheticTransactionVerb.IgnoreErrors:
					break;

				case SyntheticTransactionVerb.LoadUrl:
					break;

				case SyntheticTransactionVerb.NoLog:
					break;

				case SyntheticTransactionVerb.OpenWhile:
					break;

				case SyntheticTransactionVerb.SendData:
					break;

				case SyntheticTransactionVerb.SendDataAndWait:
					break;

				case SyntheticTransactionVerb.SendPing:
					break;

				case SyntheticTransactionVerb.SetHeader:
					break;

				case SyntheticTransactionVerb.SetHeaderAll:
					break;

				case SyntheticTransactionVerb.SetIndicator:
					break;

				case SyntheticTransactionVerb.SetInnerText:
					break;

				case SyntheticTransactionVerb.SetInnerHtml:
					break;

				case SyntheticTransactionVerb.SetNavigatePostData:
					break;

				case SyntheticTransactionVerb.SetResponseCode:
					break;

				case SyntheticTransactionVerb.SetResponseHeader:
					break;

				case SyntheticTransactionVerb.SetStepName:
					break;

				case SyntheticTransactionVerb.SetTracepoint:
					break;
			}

			// The native verb is cleared only after every step above has run, because GetSections
			// returns nothing once the native verb is Unknown.
			if (_verbSelenium != SeleniumVerb.Unknown)
			{
				_verb = SyntheticTransactionVerb.Unknown;
			}
		}

		/// <summary>
		/// Sets aside the last token only when at least two exist, builds sections from the rest,
		/// and replaces the prepared list with one Selenium locator plus the held value. For
		/// example, SetValue ["\"input", "name=q\"", "hello"] becomes [locator, "hello"]. When
		/// AdaptLocationQuery returns null, the prepared list stays empty and the value is lost.
		/// </summary>
		private void ConvertSyntheticTransactionLocatorToSeleniumLocator(bool excludeLastParameter)
		{
			var iCount = _listParametersPrepared.Count;
			string lastParameter = null;
			if (excludeLastParameter && 1 < iCount)
			{
				lastParameter = _listParametersPrepared[iCount - 1];
				_listParametersPrepared.RemoveAt(iCount - 1);
			}

			IList<SyntheticTransactionStepItemSection> iList = this.GetSections();
			_listParametersPrepared.Clear();

			// A submit whose first section does not check a tag is aimed at a form tag.
			if (_verb == SyntheticTransactionVerb.SubmitForm && 0 < iList.Count)
			{
				var section = iList[0];
				if (section.CheckTag == false)
				{
					section.TagName = "form";
				}
			}

			string loc = SeleniumUtility.AdaptLocationQuery(iList);

			if (loc != null)
			{
				_listParametersPrepared.Add(loc);
				if (lastParameter != null)
				{
					_listParametersPrepared.Add(lastParameter);
				}
			}
		}

		/// <summary>
		/// Stored as given. A null entry makes FirstParameter or SecondParameter fall back to the
		/// prepared value through the null-coalescing read.
		/// </summary>
		public void AddParameterExtracted(string param)
		{
			_listParametersExtracted.Add(param);
		}

		public void ClearParametersExtracted()
		{
			_listParametersExtracted.Clear();
		}
	}
}
