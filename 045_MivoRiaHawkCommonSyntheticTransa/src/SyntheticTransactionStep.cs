/*
 * Holds one step of a synthetic transaction: an ordered list of step items plus per-step state
 * built from them, such as config overrides, request and response headers, navigate post data and
 * step names. Add routes each incoming item by its verb, and it picks the transition item
 * (_firstItem) that GetNavigateUrl later turns into a concrete URL. That URL comes from an open
 * destination, a form found and filled in the parent page's HTML, or an anchor found in that HTML.
 * Steps are chained through _stepPrevious and _stepNext, and headers that apply to all steps live
 * only on the first step of the chain. Validate checks the assembled step, and _currentItemIndex
 * tracks how far execution has advanced through the items.
 */
#region Assemblies
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
#endregion // Assemblies

namespace MivoRia.Hawk.Common.Synthetic.Transaction {
	/// <summary>
	/// Only ListItems, NavigatePostData and NavigatePostDataFormatTypeValue carry DataMember;
	/// everything else here is derived state that Add fills in from the items.
	/// </summary>
	[DataContract]
	public class SyntheticTransactionStep: ICloneable {
		#region Public Constants

		/// <summary>
		/// The string configuration override key that indicates a customized value for "allow_time_too_long".
		/// </summary>
		public const string ConfigOverrideKeyAllowTimeTooLong = "allow_time_too_long";

		/// <summary>
		/// The string configuration override key that indicates a customized value for "max_time_meta_refresh".
		/// </summary>
		public const string ConfigOverrideKeyMaxMetaRefreshTimeMSec = "max_time_meta_refresh";

		/// <summary>
		/// The string configuration override key that indicates a customized value for "max_time_post_completion".
		/// The value serves as a replacement for "max_time_page" as the maximum amount of time that the transaction
		/// engine should spend between the "OnLoad" event at the end of the page's processing and asset 
		/// download as well as dynamic step activity. Beyond this time, a page is considered complete, even
		/// if all assets cannot yet be processed. Note that this value may be overridden by another configuration
		/// override for "max_time_meta_refresh".
		/// </summary>
		public const string ConfigOverrideKeyMaxPostCompletionTimeMSec = "max_time_post_completion";

		/// <summary>
		/// The string configuration override key that indicates a customized value for "max_time_post_interactive".
		/// The value serves as a replacement for "max_time_page" as the maximum amount of time that the transaction
		/// engine should spend between "Interactive" event at the end of the page's processing and asset download
		/// as well as dynamic step activity. One key feature of the value's use is that it overrides the global
		/// "max_time_page" when the page is already declared as "interactive", allowing a transaction to spend
		/// more time on asset download or dynamic step activity. Beyond this time, a page is considered complete,
		/// even if all assets cannot yet be processed. Note that this value may be overridden by another configuration
		/// override for "max_time_meta_refresh".
		/// </summary>
		public const string ConfigOverrideKeyMaxPostInteractiveTimeMSec = "max_time_post_interactive";

		/// <summary>
		/// The string configuration override key that indicates a customized value for "max_inactivity_time" or "max_time_post_interactive_inactivity" when
		/// "max_time_post_interactive" is present but "max_time_inactivity" is not.
		/// This value is the one that allows a transaction to spend more time on the inactivity or between-resource time
		/// for a page that has reached event "Interactive" but for any number of reasons, a resource to be downloaded has not yet been discovered and
		/// completed. Note that this value may be overridden by another configuration  override for "max_time_meta_refresh" which reflects
		/// extreme client-side operation activity that must be supported.
		/// </summary>
		public const string ConfigOverrideKeyMaxPostInteractiveWithInactivityTimeMSec = "max_time_post_interactive_inactivity";

		/// <summary>
		/// The string configuration override key that indicates a customized value for "max_time_inactivity",
		/// the maximum amount of time that the transaction engine should spend between resource downloads.
		/// Temporarily, the value should be supported, too, in cases where a browser freezes by the server's
		/// not delivering content. Note that this value may be overridden by a configuration  override for "max_time_post_interactive_inactivity"
		/// and by a configuration override for "max_time_meta_refresh" which reflects
		/// extreme client-side operation activity that must be supported.
		/// </summary>
		public const string ConfigOverrideKeyMaxInactivityTimeMSec = "max_time_inactivity";

		/// <summary>
		/// The string configuration override key that indicates a customized value for "min_time_test".
		/// The value indicates a minimum amount of time that the synthetic test is intended to run, that is, the
		/// amount of time that a page script is intended to be fully in place before the transaction (can?) end.
		/// </summary>
		public const string ConfigOverrideKeyMinTestTimeMSec = "min_time_test";
		#endregion

		#region Private Static Readonly Data
		/// <summary>
		/// Set of the accepted config override keys, filled by the static constructor. Add looks a
		/// key up here and drops ConfigOverride items whose key is not present; only the presence
		/// of a key matters, never its bool value.
		/// </summary>
		private static Dictionary<string, bool> DictionaryConfigOverrideKeys;
		#endregion

		#region Private Data

		/// <summary>
		/// Starts true; the first NoLog item clears it, and later NoLog items are not even added to
		/// the list.
		/// </summary>
		private bool _logData = true;
		/// <summary>
		/// Names from SetStepName items with their commas removed. Index 0 is StepName, and the
		/// later entries are handed out one by one by GetNextDynamicStepName.
		/// </summary>
		private List<string> _listStepNames = new List<string>();
		private AvailableTextFormatType _navigatePostDataFormatType;
		private List<SyntheticTransactionStepItem> _listItems = new List<SyntheticTransactionStepItem>();
		private bool _ignoreDocComplete;
		private bool _ignoreErrors;
		private bool _showErrorsButContinueScript;
		/// <summary>
		/// Maps a lower-cased override key to its parsed integer. A later ConfigOverride item with
		/// the same key overwrites the earlier value.
		/// </summary>
		private SortedDictionary<string, int> _dictionaryConfigOverrides = new SortedDictionary<string, int>();
		/// <summary>
		/// A ushort, which is why Validate rejects steps holding ushort.MaxValue items or more.
		/// </summary>
		private ushort _currentItemIndex = 0;
		private Dictionary<string, bool> _dictionaryRequestHeadersAll; // uses to trim redundant header keys
		/// <summary>
		/// Zero means unstarted; GetNextDynamicStepName moves it to 1 so the step's own name at
		/// index 0 is never returned as a dynamic name.
		/// </summary>
		private int _dynamicStepNamesIndex;
		/// <summary>
		/// These three header lists stay null until the first header of their kind arrives; the
		/// Count properties report 0 for null.
		/// </summary>
		private List<SyntheticTransactionStepItem> _listRequestHeaders;
		private List<SyntheticTransactionStepItem> _listRequestHeadersAll;
		private List<SyntheticTransactionStepItem> _listResponseHeaders;
		private string _navigatePostData;                           // set via setNavigatePostData item, the data as it's set from serialized data
		private string _navigatePostDataExtracted;                  // transformed post data; not otherwise serialized
		private SyntheticTransaction _transaction;
		private SyntheticTransactionStep _stepPrevious;
		private SyntheticTransactionStep _stepNext;
		/// <summary>
		/// The item that causes this step's page transition. Add inserts it ahead of any items that
		/// are not allowed before an open verb, and GetNavigateUrl resolves the URL from it.
		/// </summary>
		private SyntheticTransactionStepItem _firstItem;
		/// <summary>
		/// The first SetNavigatePostData item kept in _listItems; later such items are not listed
		/// but have their data merged into this one.
		/// </summary>
		private SyntheticTransactionStepItem _itemSetNavigatePostData;


		#endregion

		#region Public Properties
		/// <summary>
		/// True only when the override value is exactly 1, so a value of 2 or a missing key both
		/// give false.
		/// </summary>
		public bool ConfigOverrideAllowTimeTooLong {
			get {
				int? valueConfig = GetConfigOverrideValue(ConfigOverrideKeyAllowTimeTooLong);
				return valueConfig.HasValue && valueConfig.Value.Equals(1);
			}
		}

		public int? ConfigOverrideMaxMetaRefreshTimeMSec {
			get { return GetConfigOverrideValue(ConfigOverrideKeyMaxMetaRefreshTimeMSec); }
		}

		public int? ConfigOverrideMaxPostCompletionTimeMSec {
			get { return GetConfigOverrideValue(ConfigOverrideKeyMaxPostCompletionTimeMSec); }
		}

		public int? ConfigOverrideMaxPostInteractiveTimeMSec {
			get { return GetConfigOverrideValue(ConfigOverrideKeyMaxPostInteractiveTimeMSec); }
		}

		/// <summary>
		/// The max_time_inactivity key wins; the post-interactive inactivity key is used only when
		/// the first one is absent, and null comes back when neither is set.
		/// </summary>
		public int? ConfigOverrideMaxInactivityTimeMSec {
			get {
				int? valueConfig = GetConfigOverrideValue(ConfigOverrideKeyMaxInactivityTimeMSec);                // use this first ...
				if (!valueConfig.HasValue) valueConfig = GetConfigOverrideValue(ConfigOverrideKeyMaxPostInteractiveWithInactivityTimeMSec); // ... or this second
				return valueConfig;
			}
		}

		public int? ConfigOverrideMinTestTimeMSec {
			get { return GetConfigOverrideValue(ConfigOverrideKeyMinTestTimeMSec); }
		}

		/// <summary>
		/// The number of additional request headers defined for this step of the transaction that should apply only to this step.
		/// </summary>
		public int CountHeaders {
			get { return null != _listRequestHeaders ? _listRequestHeaders.Count : 0; }
		}

		/// <summary>
		/// The number of request headers defined for this step of the transaction.
		/// </summary>
		public int CountHeadersAll {
			get { return null != _listRequestHeadersAll ? _listRequestHeadersAll.Count : 0; }
		}

		/// <summary>
		/// The number of response headers defined for this step of the transaction.
		/// </summary>
		public int CountResponseHeaders {
			get { return null != _listResponseHeaders ? _listResponseHeaders.Count : 0; }
		}

		public int CountItems { get { return _listItems.Count; } }

		/// <summary>
		/// Returns null rather than throwing once the index has reached or passed the item count,
		/// which is also how IsCurrentStepComplete reads.
		/// </summary>
		public SyntheticTransactionStepItem CurrentItem {
			get {
				SyntheticTransactionStepItem item = null;
				if (_currentItemIndex < _listItems.Count) item = _listItems[_currentItemIndex];
				return item;
			}
		}

		/// <summary>
		/// Math.Max keeps the result from going negative when the index was set past the end, e.g.
		/// 5 items with index 7 gives 0 rather than -2.
		/// </summary>
		public int CurrentStepItemsRemaining { get { return Math.Max(0, CountItems - _currentItemIndex); } }

		public ushort CurrentItemIndex {
			get { return _currentItemIndex; }
			set { _currentItemIndex = value; }
		}

		public SyntheticTransactionStepItem FirstItem { get { return _firstItem; } }

		/// <summary>
		/// Starts at index 1, skipping the item at index 0, and scans only the unbroken run of
		/// passive items that follows; the first non-passive item ends the search. The result is
		/// true only when a DynamicStepOnNewPage item in that run has a first parameter parsing to
		/// 1: "1" gives true, while "0", "yes" or an empty string give false.
		/// </summary>
		public bool HasImmediateDynamicStepOnNewPage {
			get {
				bool hasNewPage = false;

				int countItems = _listItems.Count;
				int i = 1;
				for (; !hasNewPage && i < countItems; i++) {
					SyntheticTransactionStepItem item = _listItems[i];
					if (!item.IsPassive) break;
					if (item.Verb == SyntheticTransactionVerb.DynamicStepOnNewPage) {
						int isNewPage;
						string parameter = item.FirstParameter;
						hasNewPage = !string.IsNullOrEmpty(parameter) && Int32.TryParse(parameter, out isNewPage) && 1 == isNewPage;
						break;
					}
				}
				return hasNewPage;
			}
		}

		/// <summary>
		/// Stops at the first item that reports dynamic macro usage; an empty step gives false.
		/// </summary>
		public bool HasDynamicMacroUsage {
			get {
				bool hasDynamicMacroUsage = false;

				foreach (SyntheticTransactionStepItem item in _listItems) {
					hasDynamicMacroUsage = item.HasDynamicMacroUsage;
					if (hasDynamicMacroUsage) {
						break;
					}
				}
				return hasDynamicMacroUsage;
			}
		}

		/// <summary>
		/// True as soon as any item of the step reports an XPath locator; the loop ends on the
		/// first hit.
		/// </summary>
		public bool HasXPathLocator {
			get {
				bool hasXPath = false;
				int countItems = this._listItems.Count;
				for (int i = 0; !hasXPath && i < countItems; i++) {
					hasXPath = _listItems[i].HasXPathLocator;
				}
				return hasXPath;
			}
		}

		public bool HasXPathLocatorComplex {
			get { return HasXPathLocatorComplexFromIndex(0, false); }
		}

		public bool HasXPathLocatorComplexViaXPathSegment {
			get { return HasXPathLocatorComplexFromIndex(0, true); }
		}

		/// <summary>
		/// These variants start at the current item index, so items already executed are skipped;
		/// with index 3 only items 3 onward are checked.
		/// </summary>
		public bool HasXPathLocatorComplexFromCurrentStepIndex {
			get { return HasXPathLocatorComplexFromIndex(Math.Max(0, (int)_currentItemIndex), false); }
		}

		public bool HasXPathLocatorComplexFromCurrentStepIndexViaXPathSegment {
			get { return HasXPathLocatorComplexFromIndex(Math.Max(0, (int)_currentItemIndex), true); }
		}

		public bool HasXPathLocatorFromCurrentStepIndex {
			get { return HasXPathLocatorFromIndex(Math.Max(0, (int)_currentItemIndex)); }
		}

		/// <summary>
		/// Returns a Boolean value that indicates whether the instance has any non-comment data whatsoever.
		/// </summary>
		public bool ContainsOnlyComments {
			// Looks for the first non-comment item; an empty step also counts as containing only
			// comments.
			get {
				SyntheticTransactionStepItem item = this._listItems.Where(x => !x.IsComment).FirstOrDefault();
				return null == item;
			}
		}

		public bool IgnoreDocComplete { get { return _ignoreDocComplete; } }

		[IgnoreDataMember()]
		public bool IgnoreErrors { get { return _ignoreErrors; } set { _ignoreErrors = value; } }

		[IgnoreDataMember()]
		public bool ShowErrorsButContinueScript { get { return _showErrorsButContinueScript; } set { _showErrorsButContinueScript = value; } }

		[IgnoreDataMember()]
		public bool IsCurrentStepComplete {
			get {
				return _currentItemIndex >= _listItems.Count;
			}
		}

		public SyntheticTransactionStepItem LastItem {
			get {
				return 0 < _listItems.Count ? _listItems[_listItems.Count - 1] : null;
			}
		}

		/// <summary>
		/// The setter discards its value, so assigning a list changes nothing; items enter only
		/// through Add or the copy constructor.
		/// </summary>
		[DataMember()]
		public IList<SyntheticTransactionStepItem> ListItems { get { return _listItems; } set { /* Serialization only */ } }

		/// <summary>
		/// List containing additional request headers applicable only to this step
		/// </summary>
		public IList<SyntheticTransactionStepItem> ListRequestHeaders {
			get { return _listRequestHeaders; }
		}

		/// <summary>
		/// List containing request headers for this step
		/// </summary>
		public IList<SyntheticTransactionStepItem> ListRequestHeadersAll {
			get { return _listRequestHeadersAll; }
		}

		/// <summary>
		/// List containing response headers for this step
		/// </summary>
		public IList<SyntheticTransactionStepItem> ListResponseHeaders {
			get { return _listResponseHeaders; }
		}

		public bool LogData {
			get { return _logData; }
			set { _logData = value; }
		}

		/// <summary>
		/// Reads prefer the extracted value, but writes go to the raw field only. Once
		/// NavigatePostDataExtracted is set, assigning this property does not change what it
		/// returns.
		/// </summary>
		[DataMember()]
		public string NavigatePostData {
			get { return _navigatePostDataExtracted ?? _navigatePostData; }
			set { _navigatePostData = value; }
		}

		public AvailableTextFormatType NavigatePostDataFormatType {
			get { return _navigatePostDataFormatType; }
			set { _navigatePostDataFormatType = value; }
		}

		/// <summary>
		/// For serialization purposes only. Use NavigatePostDataFormatType instead.
		/// </summary>
		[DataMember()]
		public byte NavigatePostDataFormatTypeValue {
			// The enum is carried as its byte value for serialization, and the setter casts the
			// byte straight back without range checking.
			get { return (byte)_navigatePostDataFormatType; }
			set { _navigatePostDataFormatType = (AvailableTextFormatType)value; }
		}

		public string NavigatePostDataExtracted {
			get { return _navigatePostDataExtracted; }
			set { _navigatePostDataExtracted = value; }
		}

		/// <summary>
		/// Walks the previous links back to the head of the chain; a step with no previous step
		/// returns itself. GetRequestHeaders relies on this to find the all-step headers.
		/// </summary>
		public SyntheticTransactionStep StepFirst {
			get {
				SyntheticTransactionStep step = this;
				while (step._stepPrevious != null) step = step._stepPrevious;
				return step;
			}
		}

		/// <summary>
		/// The first step name recorded by Add, or null when no SetStepName item was accepted.
		/// </summary>
		public string StepName {
			get { return 0 < _listStepNames.Count ? _listStepNames[0] : null; }
		}

		public SyntheticTransactionStep StepNext {
			get { return _stepNext; }
			internal set { _stepNext = value; }
		}

		public SyntheticTransactionStep StepPrevious {
			get { return _stepPrevious; }
			internal set { _stepPrevious = value; }
		}

		public SyntheticTransaction Transaction {
			get { return _transaction; }
			internal set { _transaction = value; }
		}
		#endregion

		#region Class Constructors

		/// <summary>
		/// Runs once per type and registers the seven recognised override keys; the capacity of 11
		/// is just headroom over those seven.
		/// </summary>
		static SyntheticTransactionStep() {
			DictionaryConfigOverrideKeys = new Dictionary<string, bool>(11);
			DictionaryConfigOverrideKeys[ConfigOverrideKeyMaxInactivityTimeMSec] = true;
			DictionaryConfigOverrideKeys[ConfigOverrideKeyMaxMetaRefreshTimeMSec] = true;
			DictionaryConfigOverrideKeys[ConfigOverrideKeyMaxPostCompletionTimeMSec] = true;
			DictionaryConfigOverrideKeys[ConfigOverrideKeyMaxPostInteractiveTimeMSec] = true;
			DictionaryConfigOverrideKeys[ConfigOverrideKeyMaxPostInteractiveWithInactivityTimeMSec] = true;
			DictionaryConfigOverrideKeys[ConfigOverrideKeyAllowTimeTooLong] = true;
			DictionaryConfigOverrideKeys[ConfigOverrideKeyMinTestTimeMSec] = true;
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SyntheticTransactionStep() {
		}

		/// <summary>
		/// Copies each source item through Add, so _firstItem, the overrides, the flags and the
		/// per-verb lists are rebuilt from the copies. The overrides, log flag and raw post data
		/// are then copied directly. Neighbor links, the owning transaction, the current index, the
		/// extracted post data and the IgnoreErrors and ShowErrorsButContinueScript flags are not
		/// copied, so the clone starts unlinked at index 0.
		/// </summary>
		public SyntheticTransactionStep(SyntheticTransactionStep copyFrom) {
			var count = copyFrom._listItems.Count;
			var i = 0;
			for (; i < count; i++) {
				this.Add(new SyntheticTransactionStepItem(copyFrom._listItems[i]));
			}

			foreach (var pair in copyFrom._dictionaryConfigOverrides) {
				_dictionaryConfigOverrides[pair.Key] = pair.Value;
			}

			_logData = copyFrom._logData;
			_navigatePostData = copyFrom._navigatePostData;

			// The header lists are rebuilt from the source's lists, replacing any list Add
			// created. This keeps headers that AddHeader put only into those lists and never into
			// _listItems; each copy is re-pointed at this step.
			count = copyFrom.CountHeaders;
			if (0 < count) {
				_listRequestHeaders = new List<SyntheticTransactionStepItem>(count);
				i = 0;
				for (; i < count; i++) {
					SyntheticTransactionStepItem item = new SyntheticTransactionStepItem(copyFrom._listRequestHeaders[i]);
					item.Step = this;
					_listRequestHeaders.Add(item);
				}
			}

			count = copyFrom.CountHeadersAll;
			if (0 < count) {
				_listRequestHeadersAll = new List<SyntheticTransactionStepItem>(count);
				i = 0;
				for (; i < count; i++) {
					SyntheticTransactionStepItem item = new SyntheticTransactionStepItem(copyFrom._listRequestHeadersAll[i]);
					item.Step = this;
					_listRequestHeadersAll.Add(item);
				}
			}

			var countResponse = copyFrom.CountResponseHeaders;
			if (0 < countResponse) {
				_listResponseHeaders = new List<SyntheticTransactionStepItem>(countResponse);
				i = 0;
				for (; i < countResponse; i++) {
					SyntheticTransactionStepItem item = new SyntheticTransactionStepItem(copyFrom._listResponseHeaders[i]);
					item.Step = this;
					_listResponseHeaders.Add(item);
				}
			}

			if (null != copyFrom._dictionaryRequestHeadersAll && 0 < copyFrom._dictionaryRequestHeadersAll.Count) {
				// Capacity is set to roughly twice the source count plus one before the key set is
				// copied.
				_dictionaryRequestHeadersAll = new Dictionary<string, bool>(1 + 2 * copyFrom._dictionaryRequestHeadersAll.Count);
				foreach (var pair in copyFrom._dictionaryRequestHeadersAll) {
					_dictionaryRequestHeadersAll[pair.Key] = pair.Value;
				}
			}
		}
		#endregion

		#region Private Static Methods

		/// <summary>
		/// Strips one leading quote, single or double, and the matching trailing quote if present.
		/// "'abc'" gives abc, "'abc" gives abc, "\"x'" gives x', and a lone "'" gives an empty
		/// string.
		/// </summary>
		private static string ValidateNameOrValueAttribute(string data) {
			string formatted = data;
			if (!string.IsNullOrEmpty(formatted)) {
				char c = formatted[0];
				if (c.Equals('\'') || c.Equals('"')) {
					char begin = c;
					formatted = formatted.Substring(1);
					if (0 < formatted.Length) {
						c = formatted[formatted.Length - 1];
						if (c.Equals(begin)) formatted = formatted.Substring(0, formatted.Length - 1);
					}
				}
			}
			return formatted;
		}

		private static string ValidateUrl(string url, string parentUrl) {
			if (string.IsNullOrEmpty(url)) return null;
			string navigateUrl = null;
			Uri uri;
			if (UrlUtility.SafeTryCreate(url, UriKind.RelativeOrAbsolute, out uri)) {
				if (uri.IsAbsoluteUri || null == parentUrl) navigateUrl = url;
				else if (null != parentUrl) navigateUrl = UrlUtility.ConvertRelativeToAbsoluteUrl(UrlUtility.GetUrlParentPath(parentUrl), url);
			}
			else {
				navigateUrl = url;
			}
			if (null != navigateUrl && 0 != navigateUrl.IndexOf("http://", StringComparison.OrdinalIgnoreCase) && 0 != navigateUrl.IndexOf("https://", StringComparison.OrdinalIgnoreCase)) {
				navigateUrl = string.Format(CultureInfo.InvariantCulture, "http://{0}", url);
			}
			return navigateUrl;
		}

		/// <summary>
		/// Returns true only when the form has a non-empty action. The method defaults to POST and
		/// becomes GET only for a method attribute equal to "get" in any case; a missing or unknown
		/// method stays POST.
		/// </summary>
		private static bool GetFormContent(XmlElement nodeForm, out string formAction, out bool isFormMethodPost) {
			formAction = nodeForm.GetAttribute("action");
			isFormMethodPost = true;
			bool add = !string.IsNullOrEmpty(formAction);
			if (add) {
				string formMethod = nodeForm.GetAttribute("method");
				if (!string.IsNullOrEmpty(formMethod) && formMethod.ToLowerInvariant().Equals("get")) isFormMethodPost = false;
			}
			return add;
		}

		/// <summary>
		/// Visits every descendant select, input and textarea in document order, keyed by its name
		/// attribute or else its id; controls with neither are skipped. Text, hidden and checked
		/// checkbox inputs accumulate in dictionaryLocal so that repeated names join as
		/// "a=1&amp;a=2". Radio, select and textarea entries go straight into dictionaryParameters,
		/// where the first entry for a name wins.
		/// </summary>
		private static void GetFormContentParameters(XmlNode nodeForm, IDictionary<string, string> dictionaryParameters) {
			string elementName, elementNameAttribute;
			Dictionary<string, string> dictionaryLocal = new Dictionary<string, string>();
			XmlNodeList nodesControl = nodeForm.SelectNodes(".//select | .//input | .//textarea");
			XmlElement element;
			var countNode = nodesControl.Count;
			for (var i = 0; i < countNode; i++) {
				element = nodesControl[i] as XmlElement;
				elementName = element.Name.ToLowerInvariant();
				elementNameAttribute = element.GetAttribute("name");
				if (string.IsNullOrEmpty(elementNameAttribute)) {
					elementNameAttribute = element.GetAttribute("id");
					if (string.IsNullOrEmpty(elementNameAttribute)) continue;
				}
				switch (elementName) {
					case "input":
						GetFormContentInputParameters(elementNameAttribute, element, dictionaryParameters, dictionaryLocal);
						break;
					case "select":
						GetFormContentSelectParameters(elementNameAttribute, element, dictionaryParameters);
						break;
					case "textarea":
						GetFormContentTextAreaParameters(elementNameAttribute, element, dictionaryParameters);
						break;
				}
			}

			// The accumulated input values are merged last, so they overwrite any radio, select or
			// textarea entry with the same name.
			if (0 < dictionaryLocal.Count) {
				foreach (KeyValuePair<string, string> pair in dictionaryLocal) {
					dictionaryParameters[pair.Key] = pair.Value;
				}
			}
		}

		/// <summary>
		/// Skips a name already present in dictionaryParameters. The type defaults to "text" and is
		/// matched case-sensitively after trimming, so "TEXT", "submit" or "password" add nothing.
		/// The value is trimmed and URL-encoded; two hidden inputs token=1 and token=2 end up as
		/// "token=1&amp;token=2".
		/// </summary>
		private static void GetFormContentInputParameters(string name, XmlElement nodeInput, IDictionary<string, string> dictionaryParameters, IDictionary<string, string> dictionaryLocal) {
			string dictionaryValue;
			if (dictionaryParameters.TryGetValue(name, out dictionaryValue)) return;
			string type = "text", startStr = nodeInput.GetAttribute("value"); if (startStr == null) startStr = string.Empty;
			string nameEncoded = UrlUtility.UrlEncodeData(name);
			string valueEncoded = UrlUtility.UrlEncodeData(startStr.Trim());
			string sType = nodeInput.GetAttribute("type");
			if (!string.IsNullOrEmpty(sType)) type = sType.Trim();
			switch (type) {
				case "radio":
					// Only a radio with a checked attribute, of any value, contributes, and once
					// one is stored later radios of that name return early.
					if (null != nodeInput.GetAttributeNode("checked")) {
						dictionaryParameters[name] = string.Format(CultureInfo.InvariantCulture, "{0}={1}", name, valueEncoded);
					}
					break;

				case "text":
				case "hidden":
					if (dictionaryLocal.TryGetValue(name, out dictionaryValue)) {
						dictionaryLocal[name] = string.Format(CultureInfo.InvariantCulture, "{0}&{1}={2}", dictionaryValue, nameEncoded, valueEncoded);
					}
					else {
						dictionaryLocal[name] = string.Format(CultureInfo.InvariantCulture, "{0}={1}", nameEncoded, valueEncoded);
					}
					break;

				case "checkbox":
					if (null != nodeInput.GetAttributeNode("checked")) {
						if (dictionaryLocal.TryGetValue(name, out dictionaryValue)) {
							dictionaryLocal[name] = string.Format(CultureInfo.InvariantCulture, "{0}&{1}={2}", dictionaryValue, nameEncoded, valueEncoded);
						}
						else {
							dictionaryLocal[name] = string.Format(CultureInfo.InvariantCulture, "{0}={1}", nameEncoded, valueEncoded);
						}
					}
					break;
			}
		}

		/// <summary>
		/// The first entry for a name wins. Only options carrying both selected and value
		/// attributes count, and a select without the multiple attribute takes at most the first of
		/// them. Empty option values are skipped, and option values have surrounding quotes
		/// stripped before encoding. With no qualifying option the entry is stored as an empty
		/// string.
		/// </summary>
		private static void GetFormContentSelectParameters(string name, XmlElement nodeSelect, IDictionary<string, string> dictionaryParameters) {
			string dictionaryValue;
			if (dictionaryParameters.TryGetValue(name, out dictionaryValue)) return;
			StringBuilder sb = new StringBuilder();
			string optionValue;
			bool isMultiple = (null != nodeSelect.GetAttributeNode("multiple"));
			string nameEncoded = UrlUtility.UrlEncodeData(name);
			XmlNodeList nodesOptionSelected = nodeSelect.SelectNodes("option[@selected and @value]");
			XmlElement element;
			
			int countNode = isMultiple ? nodesOptionSelected.Count : Math.Min(1, nodesOptionSelected.Count);
			for (var i = 0; i < countNode; i++) {
				element = nodesOptionSelected[i] as XmlElement;
				optionValue = element.GetAttribute("value");
				if (string.IsNullOrEmpty(optionValue)) {
				}
				else {
					if (0 < sb.Length) sb.Append("&");
					sb.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", nameEncoded, UrlUtility.UrlEncodeData(ValidateNameOrValueAttribute(optionValue)));
				}
			}
			dictionaryParameters[name] = sb.ToString();
		}

		/// <summary>
		/// Stores the trimmed inner text only when it is non-empty and the name has no entry yet,
		/// so an empty textarea leaves no parameter at all.
		/// </summary>
		private static void GetFormContentTextAreaParameters(string name, XmlElement nodeTextArea, IDictionary<string, string> dictionaryParameters) {
			string dictionaryValue;
			string innerText = nodeTextArea.InnerText.Trim();
			if (!string.IsNullOrEmpty(innerText) && !dictionaryParameters.TryGetValue(name, out dictionaryValue)) {
				dictionaryParameters[name] = string.Format(CultureInfo.InvariantCulture, "{0}={1}", UrlUtility.UrlEncodeData(name), UrlUtility.UrlEncodeData(innerText));
			}
		}

		/// <summary>
		/// Returns null for empty content. Any parse failure is rethrown as a
		/// SyntheticTransactionException with the link-not-found code, whichever navigation kind
		/// called it.
		/// </summary>
		private static XmlDocument LoadXml(string htmlContent) {
			if (string.IsNullOrEmpty(htmlContent)) return null;
			XmlDocument doc = null;
			try {
				doc = XmlUtility.ParseXmlRawUsingHtmlRules(htmlContent);
			}
			catch (Exception ex) {
				throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorLinkNotFound
					, "The HTML content could not get parsed successfully into an XML document, hence a 'clickAndWait' couldn't occur.", ex);
			}
			return doc;
		}

		/// <summary>
		/// With no regex, the first node matching the XPath is taken. With a regex, the first
		/// matching node whose inner text matches the pattern is taken. In both cases the href is
		/// returned only when that node is an "a" element; any other element gives null.
		/// </summary>
		private static string GetAnchorHRefForClickAndWait(XmlElement nodeParent, string xpath, Regex regexLink) {
			string href = null;
			if (!string.IsNullOrEmpty(xpath)) {
				XmlElement nodeHref = null;
				if (null == regexLink) { // with v1.3, the regex effectively guarantees an anchor and discourages a link to a div or a span, so ...
					nodeHref = nodeParent.SelectSingleNode(xpath) as XmlElement; // ... let's only test for an anchor when there's no regex ... come on!
				}
				else {
					XmlNodeList nodes = nodeParent.SelectNodes(xpath);
					if (null != nodes) {
						XmlNode node;
						int count = nodes.Count;
						string innerText;
						for (int i = 0; i < count; i++) {
							node = nodes.Item(i);
							innerText = node.InnerText;
							if (!string.IsNullOrEmpty(innerText) && regexLink.Match(innerText).Success) {
								nodeHref = node as XmlElement;
								break;
							}
						}
					}
				}
				if (null != nodeHref && string.Equals(nodeHref.Name, "a", StringComparison.OrdinalIgnoreCase)) {
					href = nodeHref.GetAttribute("href");
				}
			}
			return href;
		}

		private static bool IsHeaderKeyCookie(string key) {
			if (null == key) return false;
			// "cookie" matches exactly in any case, and otherwise the key must start with
			// "cookie:". "Cookie: a=b" is true, while "Cookies" and "setcookie" are false.
			bool isCookie = string.Equals(key, "cookie", StringComparison.OrdinalIgnoreCase) || ((key.Length > 6) && 0 == key.IndexOf("cookie:", 0, StringComparison.OrdinalIgnoreCase));
			return isCookie;
		}
		#endregion

		/// <summary>
		/// Out-of-range or negative indexes give null instead of an exception.
		/// </summary>
		public SyntheticTransactionStepItem this[int index] {
			get {
				SyntheticTransactionStepItem item = null;
				if (index >= 0 && index < _listItems.Count) item = _listItems[index];
				return item;
			}
		}

		#region Public Methods

		#region Overrides
		public override string ToString() {
			return ToString(SyntheticTransactionUtility.StandardizeTransaction);
		}
		
		/// <summary>
		/// Concatenates each item's own text in list order without adding separators; any line
		/// breaks come from the items themselves.
		/// </summary>
		public string ToString(bool standardizeAllVerbs) {
			StringBuilder sb = new StringBuilder();
			SyntheticTransactionStepItem item;
			int count = _listItems.Count;
			for (var i = 0; i < count; i++) {
				item = _listItems[i];
				sb.Append(item.ToString(standardizeAllVerbs));
			}
			return sb.ToString();
		}
		#endregion

		#region Interface Methods
		public object Clone() {
			return new SyntheticTransactionStep(this);
		}
		#endregion

		/// <summary>
		/// True only when the transition item is an OpenWhile whose extracted second parameter
		/// equals "true" in any case; a missing first item gives false.
		/// </summary>
		public bool CheckStayInOpenWhile() {

			bool navigateWhile = false;

			SyntheticTransactionStepItem item = FirstItem;

			if (null != item && item.Verb == SyntheticTransactionVerb.OpenWhile && string.Equals("true", item.SecondParameterExtracted, StringComparison.OrdinalIgnoreCase)) {
				navigateWhile = true;
			}

			return navigateWhile;
		}

		public string GetNavigateUrl(string parentUrl, string parentUrlHtmlContent, out string headers, out string postData, out string method) {
			AvailableTextFormatType postDataFormatType;
			return this.GetNavigateUrl(parentUrl, parentUrlHtmlContent, out headers, out postData, out method, out postDataFormatType);
		}

		/// <summary>
		/// Converts items to their Selenium verbs first because the switch below branches on
		/// VerbSelenium. The result defaults to GET with no post data and Text format. A missing
		/// transition item, or a branch that yields no URL, throws the URL-not-found exception.
		/// </summary>
		public string GetNavigateUrl(string parentUrl, string parentUrlHtmlContent, out string headers, out string postData, out string method, out AvailableTextFormatType postDataFormatType) {
			ConvertToSelenium();
			string navigateUrl = null;
			string pageMethod = null;
			bool urlEncodePostData = true;
			SyntheticTransactionStepItem lastItem = FirstItem;
			if (lastItem == null) throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorUrlNotFound, "The transaction step has no navigation destination.");
			postData = null;
			postDataFormatType = AvailableTextFormatType.Text;
			method = "GET";

			headers = this.GetRequestHeaders();
			if (!string.IsNullOrEmpty(headers)) {
				string contentType = HttpHeaderUtility.GetHeader("Content-Type:", headers);
				if (!string.IsNullOrEmpty(contentType)) {
					// Takes the header text after its first 13 characters, the length of
					// "Content-Type:". Only application/x-www-form-urlencoded keeps URL-encoding
					// on, so "Content-Type: application/json" sends post data unencoded; with no
					// Content-Type header encoding stays on.
					urlEncodePostData = string.Equals(contentType.Substring(13).Trim(), "application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
				}
			}

			switch (lastItem.VerbSelenium) {
				case SeleniumVerb.Open:
					// For open, the item's second parameter, when not null, replaces the default
					// GET method; for openWhile the third parameter does.
					navigateUrl = GetNavigateUrlForNavigate(lastItem, null, urlEncodePostData, ref postData, ref postDataFormatType);
					if (null != navigateUrl) pageMethod = lastItem.SecondParameter;
					break;
				case SeleniumVerb.Submit:
					navigateUrl = GetNavigateUrlForSubmitForm(lastItem, parentUrl, parentUrlHtmlContent, ref postData);
					break;
				case SeleniumVerb.Click:
					// A click produces a URL only when the item starts a step; otherwise
					// navigateUrl stays null and the exception below fires.
					if (lastItem.IsStartOfStep) navigateUrl = GetNavigateUrlForClickAndWait(lastItem, parentUrl, parentUrlHtmlContent);
					break;
				default: // Since we've eliminated everything that is not a StartNewStep item, the only thing left is SyntheticTransactionVerb.OpenWhile.
					SyntheticTransactionVerb vTemp = lastItem.Verb; 
					switch (vTemp) {
						case SyntheticTransactionVerb.OpenWhile:
							navigateUrl = GetNavigateUrlForNavigate(lastItem, null, urlEncodePostData, ref postData, ref postDataFormatType);
							if (null != navigateUrl) pageMethod = lastItem.ThirdParameter;
							break;
					}
					break;
			}
			if (null == navigateUrl) {
				throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorUrlNotFound, "The transaction step has no navigation destination.");
			}
			if (null != pageMethod) method = pageMethod;
			return navigateUrl;
		}

		/// <summary>
		/// Emits this step's own headers first, then the all-step headers held on the first step of
		/// the chain, skipping keys already given locally. Keys compare case-sensitively. Each
		/// header is written as "key: value" and lines are joined with CRLF; with a local Accept: a
		/// and all-step headers Accept: b and X: y the result is "Accept: a\r\nX: y". Returns null
		/// when there are no headers at all.
		/// </summary>
		public string GetRequestHeaders() {
			StringBuilder sb = new StringBuilder();
			SyntheticTransactionStepItem item;
			SyntheticTransactionStep step = this.StepFirst;
			List<SyntheticTransactionStepItem> listHeadersAll = step._listRequestHeadersAll;
			int countAll = null != listHeadersAll ? listHeadersAll.Count : 0;
			int countSpecific = null != _listRequestHeaders ? _listRequestHeaders.Count : 0;
			int i;
			string key;

			// Look at these item first ... they're local and should override any that are defined for all
			Dictionary<string, bool> dictionaryRequestHeaders = null;
			if (0 < countSpecific) {
				// The key set is built only when both kinds of headers exist, since no dedup is
				// needed otherwise.
				if (0 < countAll) dictionaryRequestHeaders = new Dictionary<string, bool>();
				for (i = 0; i < countSpecific; i++) {
					item = _listRequestHeaders[i];
					key = item.FirstParameter;
					if (null != dictionaryRequestHeaders) dictionaryRequestHeaders[key] = true;
					if (0 < sb.Length) sb.Append("\r\n");
					sb.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1}", key, item.SecondParameterFull);
				}
			}

			// Was there anything defined for all? -- that isn't redundant?
			if (0 < countAll) {
				for (i = 0; i < countAll; i++) {
					item = listHeadersAll[i];
					key = item.FirstParameter;
					if (null != dictionaryRequestHeaders && dictionaryRequestHeaders.ContainsKey(key)) continue;
					if (0 < sb.Length) sb.Append("\r\n");
					sb.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1}", key, item.SecondParameterFull);
				}
			}

			return 0 < sb.Length ? sb.ToString() : null;
		}

		/// <summary>
		/// Clear does not reset the response headers.
		/// </summary>
		public void Clear() {
			// Beyond the response headers, Clear also leaves the current item index, neighbor
			// links, extracted post data and post data format type untouched.
			_logData = true;
			if (null != _listRequestHeaders) _listRequestHeaders.Clear();
			_listItems.Clear();
			_dictionaryConfigOverrides.Clear();
			_navigatePostData = null;
			_itemSetNavigatePostData = null;
			_listStepNames.Clear();
			_dynamicStepNamesIndex = 0;
			if (null != _listRequestHeadersAll) _listRequestHeadersAll.Clear();
			if (null != _dictionaryRequestHeadersAll) _dictionaryRequestHeadersAll.Clear();
			_firstItem = null;
			_ignoreDocComplete = false;
			_ignoreErrors = false;
			_showErrorsButContinueScript = false;
		}

		/// <summary>
		/// All-step headers are accepted only on the first step of a chain, and a key already
		/// registered there is dropped. The new item goes into a header list only, not into
		/// _listItems, so it does not appear in ToString output.
		/// </summary>
		public void AddHeader(string key, string value, bool applyToAll) {
			if (applyToAll && null != _stepPrevious) return;
			List<SyntheticTransactionStepItem> listSelected;
			SyntheticTransactionVerb vSelected;
			if (!applyToAll) {
				vSelected = SyntheticTransactionVerb.SetHeader;
				if (null == _listRequestHeaders) _listRequestHeaders = new List<SyntheticTransactionStepItem>();
				listSelected = _listRequestHeaders;
			}
			else {
				if (!TryAddToRequestHeadersAll(key)) return;
				vSelected = SyntheticTransactionVerb.SetHeaderAll;
				if (null == _listRequestHeadersAll) _listRequestHeadersAll = new List<SyntheticTransactionStepItem>();
				listSelected = _listRequestHeadersAll;
			}
			SyntheticTransactionStepItem item = new SyntheticTransactionStepItem(vSelected);
			item.Step = this;
			item.Add(key, true);
			item.Add(value, true);
			listSelected.Add(item);
		}

		/// <summary>
		/// Items that may occur back to back are routed by verb, and some are silently dropped when
		/// they lack parameters or duplicate a one-time flag. Other items are appended only when
		/// the nearest non-passive item before them may occur back to back. Items taking that
		/// second path never become _firstItem.
		/// </summary>
		public void Add(SyntheticTransactionStepItem item) {
			bool boolTmp;
			int intTmp = 0;
			int count, i;
			string strTmp;
			SyntheticTransactionStepItem itemTmp;
			SyntheticTransactionVerb vItemTmp = item.Verb;
			SeleniumVerb svItemTmp = item.VerbSelenium;
			if (null == item) throw new ArgumentNullException("item");
			item.Step = this;
			bool canAdd;
			// Transaction steps are split only by verbs in which transition/navigation actually occurs. The 
			// SyntheticTransactionStepItem must consult its own internals to determine whether or not it may cause
			// transition.
			if (item.IsAllowedToOccurBackToBack) {
				// The first group, including the default label, covers transition-capable verbs
				// and any verb not listed elsewhere.
				switch (vItemTmp) { // A single case-label for ANY item that may cause actionable, un-splittable data.
					// Anything that is not flagrantly disallowed as a "transition verb" should fall into this catch-all.
					case SyntheticTransactionVerb.Click:
					case SyntheticTransactionVerb.ClickAndWait:
					case SyntheticTransactionVerb.DynamicStepOnNewPage:
					case SyntheticTransactionVerb.Exec:
					case SyntheticTransactionVerb.ExecAndWait:
					case SyntheticTransactionVerb.IgnoreErrors:
					case SyntheticTransactionVerb.LoadUrl:
					case SyntheticTransactionVerb.Navigate:
					case SyntheticTransactionVerb.SetIndicator:
					case SyntheticTransactionVerb.SetResponseCode:
					case SyntheticTransactionVerb.SetInnerText:
					case SyntheticTransactionVerb.SetInnerHtml:
					case SyntheticTransactionVerb.SetTracepoint:
					case SyntheticTransactionVerb.SetValue:
					case SyntheticTransactionVerb.Sleep:
					case SyntheticTransactionVerb.StartNewStep:
					case SyntheticTransactionVerb.StopTest:
					case SyntheticTransactionVerb.SubmitForm:
					case SyntheticTransactionVerb.UploadFile:
					default:
						// On the first step of a chain, every Open, StartNewStep or Navigate item
						// becomes _firstItem, replacing any earlier one. It is inserted rather
						// than appended.
						if (null == _stepPrevious && (SeleniumVerb.Open == svItemTmp || SyntheticTransactionVerb.StartNewStep == vItemTmp || SyntheticTransactionVerb.Navigate == vItemTmp)) {
							_firstItem = item;
							int iTmpCount = _listItems.Count;
							int iTmpIndex = 0;
							// The insertion point is the first item whose verb is not allowed
							// before an open verb. With existing items A and B allowed and C not,
							// the new item lands at index 2, between B and C; if all are allowed
							// it goes to the end.
							for (; iTmpIndex < iTmpCount; iTmpIndex++) {
								if (!SyntheticTransactionUtility.IsVerbAllowedBeforeOpenVerb(_listItems[iTmpIndex].Verb)) {
									break;
								}
							}
							_listItems.Insert(iTmpIndex, item);
						}
						else {
							// On later steps, only the first item that starts a step becomes
							// _firstItem and is inserted the same way; every other item is
							// appended.
							if (null == _firstItem && item.IsStartOfStep) {
								_firstItem = item;
								count = _listItems.Count;
								i = 0;
								for (; i < count; i++) {
									if (!SyntheticTransactionUtility.IsVerbAllowedBeforeOpenVerb(_listItems[i].Verb)) {
										break;
									}
								}
								_listItems.Insert(i, item);
							}
							else {
								_listItems.Add(item);
							}
						}
						break;

					case SyntheticTransactionVerb.Assert:
					case SyntheticTransactionVerb.AssertData:
					case SyntheticTransactionVerb.AssertHttpResponseCode:
					case SyntheticTransactionVerb.AssertNotHttpResponseCode:
					case SyntheticTransactionVerb.Verify:
					case SyntheticTransactionVerb.VerifyHttpResponseCode:
					case SyntheticTransactionVerb.VerifyNotHttpResponseCode:
						// Assertions and verifications without parameters are dropped. The first
						// parameter is checked for a search expression only after the item has
						// been added.
						if (1 > item.CountParameters) break;
						_listItems.Add(item);
						item.CheckForSearchExpression(item.FirstParameter);
						break;

					case SyntheticTransactionVerb.AssertHttpResponseHeader:
					case SyntheticTransactionVerb.AssertNotHttpResponseHeader:
					case SyntheticTransactionVerb.VerifyHttpResponseHeader:
					case SyntheticTransactionVerb.VerifyNotHttpResponseHeader:
						// Header assertions need the header name; the second parameter, the
						// expected value, is checked for a search expression only when present.
						if (1 > item.CountParameters) break;
						_listItems.Add(item);
						if (2 > item.CountParameters) break;
						item.CheckForSearchExpression(item.SecondParameter);
						break;

					case SyntheticTransactionVerb.Comment:
						_listItems.Add(item);
						break;

					case SyntheticTransactionVerb.ConfigOverride:
						// Needs a key and a value. The key is lower-cased and must be one of the
						// registered keys, and the value must parse as an int.
						// "MAX_TIME_INACTIVITY","30000" stores 30000 under max_time_inactivity,
						// while "30s" drops the item entirely.
						if (2 > item.CountParameters) break;
						strTmp = item.FirstParameter.ToLowerInvariant();
						if (DictionaryConfigOverrideKeys.TryGetValue(strTmp, out boolTmp) && Int32.TryParse(item.SecondParameter, out intTmp)) {
							_dictionaryConfigOverrides[strTmp] = intTmp;
							_listItems.Add(item);
						}
						break;

					// SetHeader items sit both in the step's header list and in the item list, so
					// they are replayed by GetRequestHeaders and also written out by ToString.
					case SyntheticTransactionVerb.SetHeader:
						if (null == _listRequestHeaders) _listRequestHeaders = new List<SyntheticTransactionStepItem>();
						_listRequestHeaders.Add(item);
						_listItems.Add(item);
						break;

					case SyntheticTransactionVerb.SetHeaderAll:
						// SetHeaderAll is ignored on any step but the first, and a key already
						// registered is dropped.
						if (null != _stepPrevious) break;
						// Note that this method will return true if there is no reference at all in the dictionary
						if (!TryAddToRequestHeadersAll(item.FirstParameter)) break;
						if (null == _listRequestHeadersAll) _listRequestHeadersAll = new List<SyntheticTransactionStepItem>();
						_listRequestHeadersAll.Add(item);
						_listItems.Add(item);
						break;

					// Only the first IgnoreDocComplete item sets the flag and is kept; repeats are
					// discarded.
					case SyntheticTransactionVerb.IgnoreDocComplete:
						if (!_ignoreDocComplete) {
							_ignoreDocComplete = true;
							_listItems.Add(item);
						}
						break;

					case SyntheticTransactionVerb.NoLog:
						if (_logData) {
							_logData = false;
							_listItems.Add(item);
						}
						break;

					case SyntheticTransactionVerb.SetNavigatePostData:
						// The format is chosen only while no post data is held yet. In that case
						// an item with exactly two prepared parameters and a second parameter of
						// text, hex or base64 uses its first parameter and that format. Any other
						// second parameter, or any other parameter count, uses the full first
						// parameter with Text format. Once data exists, later items always
						// contribute their full first parameter and leave the format unchanged.
						if (string.IsNullOrEmpty(_navigatePostData)) {

							_navigatePostDataFormatType = AvailableTextFormatType.Text;
							if (2 == item.CountParametersPrepared) {
								strTmp = item.ListParameters[1].ToLowerInvariant();
								switch (strTmp) {
									case "text":
										strTmp = item.FirstParameter;
										break;
									case "hex":
										strTmp = item.FirstParameter;
										_navigatePostDataFormatType = AvailableTextFormatType.Hex;
										break;
									case "base64":
										strTmp = item.FirstParameter;
										_navigatePostDataFormatType = AvailableTextFormatType.Base64;
										break;
									default:
										strTmp = item.FirstParameterFull;
										break;
								}
							}
							else {
								strTmp = item.FirstParameterFull;
							}
						}
						else {
							strTmp = item.FirstParameterFull;
						}
						// Pieces are joined with '&' unless the new piece already starts with one.
						// For example, "a=1" then "b=2" then "&c=3" gives "a=1&b=2&c=3". An empty
						// piece adds nothing.
						if (!string.IsNullOrEmpty(strTmp)) {
							if (string.IsNullOrEmpty(_navigatePostData)) _navigatePostData = strTmp;
							else if (strTmp[0].Equals('&')) _navigatePostData += strTmp;
							else _navigatePostData = _navigatePostData + "&" + strTmp;
							// Only the first post-data item is listed, and later merges are
							// written back into it so its text carries the combined data.
							if (null == _itemSetNavigatePostData) {
								_itemSetNavigatePostData = item;
								_listItems.Add(item);
							}
							else {
								_itemSetNavigatePostData.AssignFirstParameterFull(_navigatePostData);
							}
						}
						break;

					// Response headers are kept both in their own list and in the item list; Clear
					// does not empty their list.
					case SyntheticTransactionVerb.SetResponseHeader:
						if (null == _listResponseHeaders) _listResponseHeaders = new List<SyntheticTransactionStepItem>();
						_listResponseHeaders.Add(item);
						_listItems.Add(item);
						break;

					case SyntheticTransactionVerb.SetStepName:
						// Every comma is removed from the name, so "Home, Login" becomes "Home
						// Login". A name consisting only of commas ends up empty and is dropped
						// along with its item.
						strTmp = item.FirstParameterFull;
						if (!string.IsNullOrEmpty(strTmp)) {
							while (!string.IsNullOrEmpty(strTmp)) {
								int indexComma = strTmp.IndexOf(',');
								if (-1 == indexComma) {
									break;
								}
								else {
									strTmp = strTmp.Remove(indexComma, 1);
								}
							}
							if (!string.IsNullOrEmpty(strTmp)) {
								_listStepNames.Add(strTmp);
								_listItems.Add(item);
							}
						}
						break;

					case SyntheticTransactionVerb.StoreGlobalVariable:
					case SyntheticTransactionVerb.StoreScriptVariable:
					case SyntheticTransactionVerb.StoreVariable:
					case SyntheticTransactionVerb.Var:
						// Variable-setting verbs need at least a name and a value; with fewer
						// parameters the item is dropped.
						if (2 > item.CountParameters) break;
						_listItems.Add(item);
						break;
				}
			}
			else {
				// Scans backwards past passive items. If the nearest non-passive item also may not
				// occur back to back, the new item is silently dropped; otherwise, including an
				// empty or all-passive list, it is appended. Two such items separated only by
				// passive items therefore keep just the first.
				count = _listItems.Count;
				canAdd = true;
				for (i = count - 1; 0 <= i; i--) {
					itemTmp = _listItems[i];
					if (itemTmp.IsPassive) continue;
					if (itemTmp.IsAllowedToOccurBackToBack) break;
					canAdd = false;
					break;
				}
				if (canAdd) {
					_listItems.Add(item);
				}
			}
		}

		/// <summary>
		/// Enforces three rules in order: fewer than ushort.MaxValue items so the ushort index can
		/// reach every item, a transition item present, and post data only with an open or
		/// openWhile transition. It then trims step names according to the monitor type.
		/// </summary>
		public void Validate(AvailableMonitorType monitorType) {
			if (null != _listItems && _listItems.Count >= ushort.MaxValue) {
				throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorTooManyItemsInStep, string.Format(CultureInfo.InvariantCulture, "Transaction step item count exceeds maximum allowed number of step items of {0}", ushort.MaxValue));
			}
			if (null == _firstItem) {
				throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorTooManyItemsInStep, "Each transaction step must have a verb that causes a page transition (e.g.: 'open', 'clickAndWait', etc...).");
			}
			if (!string.IsNullOrEmpty(_navigatePostData) && SeleniumVerb.Open != _firstItem.VerbSelenium && SyntheticTransactionVerb.OpenWhile != _firstItem.Verb) {
				throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorBogusNavigatePostData, "A transaction step that uses the 'setNavigatePostData' verb must also use the 'open' or 'openWhile' verb.");
			}
			FilterDuplicateSetStepNames(monitorType);
		}

		/// <summary>
		/// Each item converts itself. GetNavigateUrl calls this on every call, so any conversion
		/// must be able to run more than once.
		/// </summary>
		public void ConvertToSelenium() {
			int count = _listItems.Count;
			for (var i = 0; i < count; i++) {
				_listItems[i].ConvertToSelenium();
			}
		}

		/// <summary>
		/// Returns the names after the first, one per call, then null. With names A, B and C, calls
		/// give B, C, null, null; only Clear resets the position.
		/// </summary>
		public string GetNextDynamicStepName() {
			string stepName = null;

			if (0 >= this._dynamicStepNamesIndex) this._dynamicStepNamesIndex = 1;

			if (this._dynamicStepNamesIndex < _listStepNames.Count) stepName = _listStepNames[_dynamicStepNamesIndex++];

			return stepName;
		}

		/// <summary>
		/// Looks only at indicator and tracepoint items whose second parameter has been extracted.
		/// Keys are lower-cased, and the first value for a key wins. Indicator values must parse as
		/// a double using the current culture. The dictionaries are created on demand, which is why
		/// they are passed by ref, and the result is true only when at least one new entry was
		/// added.
		/// </summary>
		public bool GetInsightData(ref Dictionary<string, double> dictionaryIndicators, ref Dictionary<string, string> dictionaryTracepoints) {
			bool hasInsight = false;
			double value;
			string key, valueStr;

			foreach (SyntheticTransactionStepItem item in _listItems) {
				switch (item.Verb) {
					case SyntheticTransactionVerb.SetIndicator:
						if (item.IsSecondParameterExtracted) {
							key = item.FirstParameterExtracted;
							valueStr = item.SecondParameterExtracted;
							if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(valueStr) && double.TryParse(valueStr, out value)) {
								key = key.ToLowerInvariant();
								if (null == dictionaryIndicators) dictionaryIndicators = new Dictionary<string, double>();
								if (!dictionaryIndicators.ContainsKey(key)) {
									dictionaryIndicators[key] = value;
									hasInsight = true;
								}
							}
						}
						break;

					case SyntheticTransactionVerb.SetTracepoint:
						if (item.IsSecondParameterExtracted) {
							key = item.FirstParameterExtracted;
							valueStr = item.SecondParameterExtracted;
							if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(valueStr)) {
								key = key.ToLowerInvariant();
								if (null == dictionaryTracepoints) dictionaryTracepoints = new Dictionary<string, string>();
								if (!dictionaryTracepoints.ContainsKey(key)) {
									dictionaryTracepoints[key] = valueStr;
									hasInsight = true;
								}
							}
						}
						break;
				}
			}
			return hasInsight;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Returns null when the key was never set; callers pass the lower-case constants, which
		/// match the lower-cased keys stored by Add.
		/// </summary>
		private int? GetConfigOverrideValue(string key) {
			int? valueConfig = null;
			int valueConfigRaw;
			if (_dictionaryConfigOverrides.TryGetValue(key, out valueConfigRaw)) valueConfig = valueConfigRaw;
			return valueConfig;
		}

		private string GetNavigateUrlForNavigate(SyntheticTransactionStepItem lastItem, string parentUrl, bool useUrlEncodingForPostData, ref string postData, ref AvailableTextFormatType postDataFormatType) {
			string navigateParam = lastItem.FirstParameter;
			string navigateUrl = ValidateUrl(navigateParam, parentUrl);
			if (string.IsNullOrEmpty(navigateUrl) && SyntheticTransactionVerb.OpenWhile != lastItem.Verb) {
				throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorUrlNotFound, string.Format(CultureInfo.InvariantCulture, "The transaction step has an invalid navigation destination \"{0}\".", navigateParam));
			}
			// Post data is URL-encoded only when the content type allows it and the format is
			// Text; hex and base64 data pass through unchanged. The format out value is updated
			// only when post data is non-empty.
			if (useUrlEncodingForPostData && this._navigatePostDataFormatType == AvailableTextFormatType.Text)
				postData = UrlUtility.UrlEncodeData(NavigatePostData);
			else
				postData = NavigatePostData;
			if (!string.IsNullOrEmpty(postData)) postDataFormatType = this._navigatePostDataFormatType;
			return navigateUrl;
		}

		/// <summary>
		/// Supplies GetSelectIndexByOptionLocator with one dictionary per option element. Value and
		/// id are null when the attribute is absent, and label is the option's inner text.
		/// </summary>
		public List<Dictionary<string, string>> GetListOptionElementAttributeDictionaries(Object xmlNodeListObject) {
			XmlNodeList nodes = xmlNodeListObject as XmlNodeList;
			List<Dictionary<string, string>> list = new List<Dictionary<string, string>>(nodes.Count);

			Dictionary<string, string> dic;
			foreach (XmlElement optionElement in nodes) {
				dic = new Dictionary<string, string>();
				dic.Add("value",
					optionElement.HasAttribute("value") ? optionElement.GetAttribute("value") : null);
				dic.Add("label",
					optionElement.InnerText);
				dic.Add("id",
					optionElement.HasAttribute("id") ? optionElement.GetAttribute("id") : null);
				list.Add(dic);
			}
			return list;
		}

		/// <summary>
		/// Parses the parent page and finds the form named by the item's locator, falling back to
		/// the first form with an action. It resolves the action against the parent URL and replays
		/// the previous step's type and select actions onto the parsed form. It then serialises the
		/// controls as POST data or as a GET query string. Missing HTML, a missing form or an
		/// unusable action each throw the form-not-found exception.
		/// </summary>
		private string GetNavigateUrlForSubmitForm(SyntheticTransactionStepItem lastItem, string parentUrl, string parentUrlHtmlContent, ref string postDataUrlEncoded) {
			if (string.IsNullOrEmpty(parentUrlHtmlContent)) throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorFormNotFound, "No data was detected upon which to do a 'submitForm'.", lastItem, false);
			string navigateUrl = null;
			XmlDocument xmlDocument = LoadXml(parentUrlHtmlContent);
			XmlElement xmlElementParent = null != xmlDocument ? xmlDocument.DocumentElement : null;
			XmlElement foundFormNode = null;
			string formLocationAttribute, formAction = null;
			string postData;
			bool isFormMethodPost = true;

			if (null != xmlElementParent) {
				// We will first search for a specific FORM node ...
				formLocationAttribute = SeleniumUtility.AdaptLocationQuery(lastItem.FirstParameter);
				if (!string.IsNullOrEmpty(formLocationAttribute)) {
					foundFormNode = xmlElementParent.SelectSingleNode(formLocationAttribute) as XmlElement;
					// A located form without an action is treated as not found, which sends the
					// search to the fallback.
					if (null != foundFormNode && !GetFormContent(foundFormNode, out formAction, out isFormMethodPost)) {
						foundFormNode = null;
					}
				}
				// ... and if a specific element, like non-existent e.g. "q", cannot be found, we'll resort to looking for any FORM node as a fall-back.
				if (null == foundFormNode) {
					formLocationAttribute = "//form[@action]";
					foundFormNode = xmlElementParent.SelectSingleNode(formLocationAttribute) as XmlElement;
					if (null != foundFormNode && !GetFormContent(foundFormNode, out formAction, out isFormMethodPost)) {
						foundFormNode = null;
					}
				}
			}
			if (null == foundFormNode) {
				throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorFormNotFound, "No 'FORM' element was detected upon which to do a 'submit'.", lastItem, false);
			}
			navigateUrl = ValidateUrl(formAction, parentUrl);
			if (null == navigateUrl) {
				throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorFormNotFound, string.Format(CultureInfo.InvariantCulture, "An invalid action was detected in the 'FORM' element upon which to do a 'submit' (action=\"{0}\").", formAction), lastItem, false);
			}

			// Get the FORM's existing content
			IDictionary<string, string> dictionaryParameters = new SortedDictionary<string, string>();
			// Field values come from the previous step's items, since typing and selecting happen
			// on the page before this transition; a first step has nothing to replay.
			List<SyntheticTransactionStepItem> listTSI = null != this._stepPrevious ? this._stepPrevious._listItems : null;
			int countTSI = null != listTSI ? listTSI.Count : 0;
			string parameter1, parameter2;
			SyntheticTransactionStepItem item;
			StringBuilder sb = new StringBuilder();
			XmlElement e;
			XmlNodeList subElemList;
			int countChildNode;
			for (var i = 0; i < countTSI; i++) {
				item = listTSI[i];
				if (item.IsStartOfStep) continue;
				parameter1 = item.FirstParameter;
				parameter2 = item.SecondParameter ?? string.Empty;
				if (null == parameter1) continue;
				switch (item.VerbSelenium) {
					case SeleniumVerb.Type:
						// A type target that cannot be found throws. For a textarea the text is
						// replaced, and other elements get their value attribute set.
						e = xmlElementParent.SelectSingleNode(parameter1) as XmlElement;
						if (null != e) {
							switch (e.Name.ToLowerInvariant()) {
								case "textarea":
									e.InnerText = parameter2;
									break;
								case "select":
									subElemList = e.SelectNodes("option");
									countChildNode = subElemList.Count;
									if (0 < countChildNode) {
										// A single-select first has every option unselected; then
										// the first option whose value matches the typed text
										// case-insensitively is marked. A multi-select only adds
										// the match, and no match leaves a single-select with
										// nothing selected.
										if (null == e.GetAttributeNode("multiple")) {
											var index = 0;
											for (; index < countChildNode; index++) {
												var elementy = subElemList[index] as XmlElement;
												elementy.RemoveAttribute("selected");
											}
										}
										var index2 = 0;
										for (; index2 < countChildNode; index2++) {
											var elementz = subElemList[index2] as XmlElement;
											if (string.Equals(elementz.GetAttribute("value"), parameter2, StringComparison.OrdinalIgnoreCase)) {
												elementz.SetAttribute("selected", string.Empty);
												break;
											}
										}
									}
									break;
								default:
									e.SetAttribute("value", parameter2);
									break;
							}
						}
						else {
							throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorTooManyItemsInStep, "The 'type' verb did not execute successfully.", item, true);
						}
						break;

					case SeleniumVerb.Select:
						// Select is ignored silently when the locator misses or hits a non-select
						// element. An index of -1 or past the last option throws, but a select
						// with no options changes nothing and does not throw.
						e = xmlElementParent.SelectSingleNode(parameter1) as XmlElement;
						if (null != e && string.Equals("select", e.Name, StringComparison.OrdinalIgnoreCase)) {
							subElemList = e.SelectNodes("option");
							int indexSelect = 0;
							countChildNode = subElemList.Count;
							if (null != parameter2) {
								indexSelect = SyntheticTransactionUtility.GetSelectIndexByOptionLocator(parameter2, GetListOptionElementAttributeDictionaries, subElemList);
							}
							if (0 < countChildNode) {
								if (null == e.GetAttributeNode("multiple")) {
									var index = 0;
									for (; index < countChildNode; index++) {
										var elementx = subElemList[index] as XmlElement;
										elementx.RemoveAttribute("selected");
									}
								}
								if (-1 == indexSelect || indexSelect > countChildNode-1) throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorTooManyItemsInStep, "The 'select' verb did not execute successfullly.", item, true);
								e = subElemList[indexSelect] as XmlElement; // zero based index, now points to element at that index
								e.SetAttribute("selected", "");
							}
						}
						break;
				}
			}
			// Parameters are collected only after the replay, so the serialised form reflects the
			// typed and selected values.
			GetFormContentParameters(foundFormNode, dictionaryParameters);
			if (0 < dictionaryParameters.Count) {
				// The SortedDictionary yields entries in key order, so keys q and lang serialise
				// as "lang=...&q=...", regardless of their order in the page.
				foreach (KeyValuePair<string, string> pair in dictionaryParameters) {
					if (0 < sb.Length) sb.Append('&');
					sb.Append(pair.Value);
				}
				postData = sb.ToString();
				if (isFormMethodPost) {
					postDataUrlEncoded = postData;
				}
				else {
					int indexQueryString = navigateUrl.LastIndexOf('?');
					if (-1 == indexQueryString) {
						navigateUrl = string.Format(CultureInfo.InvariantCulture, "{0}?{1}", navigateUrl, postData);
					}
					else if (indexQueryString == formAction.Length - 1) {
						navigateUrl = string.Format(CultureInfo.InvariantCulture, "{0}{1}", navigateUrl, postData);
					}
					else {
						navigateUrl = string.Format(CultureInfo.InvariantCulture, "{0}&{1}", navigateUrl, postData);
					}
				}
			}
			return navigateUrl;
		}

		private string GetNavigateUrlForClickAndWait(SyntheticTransactionStepItem lastItem, string parentUrl, string parentUrlHtmlContent) {
			string navigateUrl = null;
			string href = null;
			XmlDocument xmlDocument = LoadXml(parentUrlHtmlContent);
			XmlElement xmlElementParent = null != xmlDocument ? xmlDocument.DocumentElement : null;
			// Empty or unparseable-to-null HTML leaves href null, which falls into the
			// link-not-found exception just like a missing anchor.
			if (null != xmlElementParent) href = GetAnchorHRefForClickAndWait(xmlElementParent, lastItem.FirstParameter, lastItem.RegexLink);
			if (string.IsNullOrEmpty(href)) throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorLinkNotFound, "No 'A' element was detected upon which to do a 'clickAndWait'.", lastItem, false);
			navigateUrl = ValidateUrl(href, parentUrl);
			if (null == navigateUrl) {
				throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionErrorLinkNotFound, string.Format(CultureInfo.InvariantCulture, "An invalid location was detected in the 'A' element upon which to do a 'clickAndWait' (href=\"{0}\").", href), lastItem, false);
			}
			return navigateUrl;
		}

		/// <summary>
		/// Returns true and records the key the first time it is seen, and false for any repeat.
		/// Keys compare case-sensitively, so "Accept" and "accept" are both kept.
		/// </summary>
		private bool TryAddToRequestHeadersAll(string key) {
			bool add = true;
			if (null == _dictionaryRequestHeadersAll) _dictionaryRequestHeadersAll = new Dictionary<string, bool>();
			else if (_dictionaryRequestHeadersAll.ContainsKey(key)) add = false;
			if (add) _dictionaryRequestHeadersAll[key] = true;
			return add;
		}

		private bool HasXPathLocatorFromIndex(int indexStart) {
			bool hasXPath = false;
			int countItems = this._listItems.Count;
			for (int i = indexStart; !hasXPath && i < countItems; i++) {
				hasXPath = _listItems[i].HasXPathLocator;
			}
			return hasXPath;
		}

		/// <summary>
		/// The flag picks which of the item's complex-locator checks is used; the scan stops at the
		/// first item that reports true.
		/// </summary>
		private bool HasXPathLocatorComplexFromIndex(int indexStart, bool useXPathSegment) {
			bool hasXPathComplex = false;
			int countItems = this._listItems.Count;
			for (int i = indexStart; !hasXPathComplex && i < countItems; i++) {
				if (useXPathSegment) hasXPathComplex = _listItems[i].HasXPathLocatorComplexViaXPathSegment;
				else hasXPathComplex = _listItems[i].HasXPathLocatorComplex;
			}
			return hasXPathComplex;
		}

		/// <summary>
		/// Filters any duplicate "setStepName" instructions if they appear on back-to-back steps, causing a redundant naming.
		/// </summary>
		private void FilterDuplicateSetStepNames(AvailableMonitorType monitorType) {
			// Only the browser-based monitor types allow multiple names to be provided with setStepName
			switch (monitorType) {
				case AvailableMonitorType.Emulated:
				case AvailableMonitorType.Chrome:
				case AvailableMonitorType.Playwright:
					break;
				default:
					// For every other monitor type only the first step name survives, and every
					// SetStepName item after the first is removed from the item list.
					if (1 < _listStepNames.Count) {
						_listStepNames.RemoveRange(1, _listStepNames.Count - 1);

						int countItems = _listItems.Count;
						int lastStepNameIndex = 0;

						for (int i = 0; i < countItems; i++) {
							// Only the first step name is kept
							if (SyntheticTransactionVerb.SetStepName == _listItems[i].Verb && 0 < lastStepNameIndex++) {
								// The post-increment lets the first SetStepName item see 0 and
								// stay, while later ones see a positive count and are removed.
								// Decrementing i re-examines the item shifted into the freed slot;
								// with Open, SetStepName A, Comment, SetStepName B only the B item
								// is removed.
								_listItems.RemoveAt(i--);
								countItems--;
							}
						}
					}
					break;
			}
		}
		#endregion
	}
}
