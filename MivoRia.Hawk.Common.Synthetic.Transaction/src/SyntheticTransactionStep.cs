/*
 * Represents one step of a scripted synthetic transaction: an ordered list of verb items, headed
 * by a navigation item, plus side state built up as items arrive. Add is the single entry point
 * for items; it filters, deduplicates and positions each one and fills the side tables for request
 * headers, response headers, config overrides, step names and accumulated post data. Validate then
 * checks the finished list. At run time GetNavigateUrl converts items to their Selenium forms and
 * turns the step's first item into a URL, method, header block and post data, parsing the previous
 * page's HTML as XML for submit and click-and-wait steps. Steps form a doubly linked chain;
 * headers meant for every step are held only by the first step and read back through StepFirst,
 * while a cursor over the items tracks execution progress.
 */
namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Common.Shared.SafeRegex;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Only ListItems, NavigatePostData and NavigatePostDataFormatTypeValue are marked as data
    /// members here, so the rest of the state is rebuilt through Add or set by other code. Cloning
    /// goes through the copy constructor.
    /// </summary>
    [DataContract]
    public class SyntheticTransactionStep : ICloneable
    {
        /// <summary>
        /// These lowercase strings are the only keys a configOverride item may carry. Add
        /// lowercases the script's key before looking it up, so the match is case-insensitive, and
        /// the typed getters below read values back under the same keys.
        /// </summary>
        public const string ConfigOverrideKeyAllowTimeTooLong = "allow_time_too_long";
        public const string ConfigOverrideKeyMaxMetaRefreshTimeMSec = "max_time_meta_refresh";
        public const string ConfigOverrideKeyMaxPostCompletionTimeMSec = "max_time_post_completion";
        public const string ConfigOverrideKeyMaxPostInteractiveTimeMSec = "max_time_post_interactive";
        public const string ConfigOverrideKeyMaxPostInteractiveWithInactivityTimeMSec = "max_time_post_interactive_inactivity";
        public const string ConfigOverrideKeyMaxInactivityTimeMSec = "max_time_inactivity";
        public const string ConfigOverrideKeyMinTestTimeMSec = "min_time_test";

        /// <summary>
        /// Used as a set: only key presence matters and every value is true. Add rejects any
        /// configOverride whose lowercased key is absent from it.
        /// </summary>
        private static Dictionary<string, bool> DictionaryConfigOverrideKeys;
        /// <summary>
        /// Starts true, and a noLog item flips it to false. Add keeps only the first noLog item
        /// because of this flag.
        /// </summary>
        private bool _logData = true;
        private AvailableTextFormatType _navigatePostDataFormatType;
        /// <summary>
        /// Filled by setStepName items in script order with commas stripped. Index 0 is the primary
        /// name returned by StepName, and later entries are handed out one by one by
        /// GetNextDynamicStepName.
        /// </summary>
        private List<string> _listStepNames = new List<string>();
        private List<SyntheticTransactionStepItem> _listItems = new List<SyntheticTransactionStepItem>();
        /// <summary>
        /// Maps a lowercased override key to its integer value. A later configOverride with the
        /// same key overwrites the earlier value.
        /// </summary>
        private SortedDictionary<string, int> _dictionaryConfigOverrides = new SortedDictionary<string, int>();
        private bool _ignoreDocComplete = false;
        private bool _ignoreErrors = false;
        private bool _showErrorsButContinueScript = false;
        /// <summary>
        /// Execution cursor into _listItems. It is a ushort, which is why Validate caps the item
        /// count below ushort.MaxValue.
        /// </summary>
        private ushort _currentItemIndex = 0;
        private Dictionary<string, bool> _dictionaryRequestHeadersAll; // records "setHeaderAll" verbs (to avoid adding duplicates)
        /// <summary>
        /// Position of the next name to hand out from _listStepNames. Zero means not started;
        /// GetNextDynamicStepName then moves it to 1.
        /// </summary>
        private int _dynamicStepNamesIndex;
        /// <summary>
        /// These three header lists are created lazily and stay null until the first matching
        /// header arrives. The Count properties treat null as zero.
        /// </summary>
        private List<SyntheticTransactionStepItem> _listRequestHeaders;
        private List<SyntheticTransactionStepItem> _listRequestHeadersAll; // records all "setHeaderAll" verbs
        private List<SyntheticTransactionStepItem> _listResponseHeaders; // records all "setResponseHeader" verbs
        /// <summary>
        /// Raw post data accumulated from setNavigatePostData items. _navigatePostDataExtracted,
        /// when set by other code, takes precedence in the NavigatePostData getter.
        /// </summary>
        private string _navigatePostData = null;
        private string _navigatePostDataExtracted = null;
        /// <summary>
        /// Owning transaction and neighbours in the step chain; these are assigned only through the
        /// internal setters below.
        /// </summary>
        private SyntheticTransaction _transaction;
        private SyntheticTransactionStep _stepPrevious;
        private SyntheticTransactionStep _stepNext;
        private SyntheticTransactionStepItem _firstItem; // represents the navigation-related verb/action (the 1st item in the step)
        private SyntheticTransactionStepItem _itemSetNavigatePostData; // records the first "setNavigatePostData" verb (so that we can consolidate all these into one)

        /// <summary>
        /// Registers each accepted override key once per process. Add depends on this table before
        /// any instance can take a configOverride item.
        /// </summary>
        static SyntheticTransactionStep()
        {
            DictionaryConfigOverrideKeys = new Dictionary<string, bool>(11);
            DictionaryConfigOverrideKeys[ConfigOverrideKeyMaxInactivityTimeMSec] = true;
            DictionaryConfigOverrideKeys[ConfigOverrideKeyMaxMetaRefreshTimeMSec] = true;
            DictionaryConfigOverrideKeys[ConfigOverrideKeyMaxPostCompletionTimeMSec] = true;
            DictionaryConfigOverrideKeys[ConfigOverrideKeyMaxPostInteractiveTimeMSec] = true;
            DictionaryConfigOverrideKeys[ConfigOverrideKeyMaxPostInteractiveWithInactivityTimeMSec] = true;
            DictionaryConfigOverrideKeys[ConfigOverrideKeyAllowTimeTooLong] = true;
            DictionaryConfigOverrideKeys[ConfigOverrideKeyMinTestTimeMSec] = true;
        }

        public SyntheticTransactionStep()
        {
        }

        /// <summary>
        /// Replays every source item through Add instead of copying lists, so the first item, step
        /// names, flags and header lists are rebuilt by the same rules as the original. Each item
        /// is a new instance built from the source item.
        /// </summary>
        public SyntheticTransactionStep(SyntheticTransactionStep copyFrom)
        {
            int count = copyFrom._listItems.Count;
            for (int index = 0; index < count; index++)
            {
                Add(new SyntheticTransactionStepItem(copyFrom._listItems[index]));
            }

            // The override values are copied directly, so the copy holds the source's final values
            // whatever the replay produced.
            foreach (KeyValuePair<string, int> kvp in copyFrom._dictionaryConfigOverrides)
            {
                _dictionaryConfigOverrides[kvp.Key] = kvp.Value;
            }

            // Assigned after the replay, so the copy's raw post data equals the source's even when
            // the replay has already built some.
            _logData = copyFrom._logData;
            _navigatePostData = copyFrom._navigatePostData;

            SyntheticTransactionStepItem stepItem;
            // Header items are copied into new instances and re-pointed at this step, so the copy
            // never shares header items with the source.
            count = copyFrom.CountHeaders;
            if (0 < count)
            {
                _listRequestHeaders = new List<SyntheticTransactionStepItem>(count);
                for (int index = 0; index < count; index++)
                {
                    stepItem = new SyntheticTransactionStepItem(copyFrom._listRequestHeaders[index]);
                    stepItem.Step = this;
                    _listRequestHeaders.Add(stepItem);
                }
            }

            count = copyFrom.CountHeadersAll;
            if (0 < count)
            {
                _listRequestHeadersAll = new List<SyntheticTransactionStepItem>(count);
                for (int index = 0; index < count; index++)
                {
                    stepItem = new SyntheticTransactionStepItem(copyFrom._listRequestHeadersAll[index]);
                    stepItem.Step = this;
                    _listRequestHeadersAll.Add(stepItem);
                }
            }

            int countResponseHeaders = copyFrom.CountResponseHeaders;
            if (countResponseHeaders > 0)
            {
                _listResponseHeaders = new List<SyntheticTransactionStepItem>(countResponseHeaders);
                for (int index = 0; index < countResponseHeaders; index++)
                {
                    stepItem = new SyntheticTransactionStepItem(copyFrom._listResponseHeaders[index]);
                    stepItem.Step = this;
                    _listResponseHeaders.Add(stepItem);
                }
            }
            // The duplicate-key table for headers-all is copied only when the source has entries;
            // otherwise it stays null and TryAddToRequestHeadersAll creates it on demand.
            if ((null != copyFrom._dictionaryRequestHeadersAll) && (0 < copyFrom._dictionaryRequestHeadersAll.Count))
            {
                _dictionaryRequestHeadersAll = new Dictionary<string, bool>(1 + (2 * copyFrom._dictionaryRequestHeadersAll.Count));
                foreach (KeyValuePair<string, bool> kvp in copyFrom._dictionaryRequestHeadersAll)
                {
                    _dictionaryRequestHeadersAll[kvp.Key] = kvp.Value;
                }
            }
        }

        #region Properties

        /// <summary>
        /// True only when the stored override value is exactly 1. For example, 1 gives true, while
        /// 2, 0 or a missing key give false.
        /// </summary>
        public bool ConfigOverrideAllowTimeTooLong
        {
            get
            {
                int? valueAllowTimeTooLong = GetConfigOverrideValue(ConfigOverrideKeyAllowTimeTooLong);
                if (valueAllowTimeTooLong.HasValue)
                {
                    return valueAllowTimeTooLong.Value.Equals(1);
                }
                return false;
            }
        }

        public int? ConfigOverrideMaxMetaRefreshTimeMSec
        {
            get
            {
                return GetConfigOverrideValue(ConfigOverrideKeyMaxMetaRefreshTimeMSec);
            }
        }

        public int? ConfigOverrideMaxPostCompletionTimeMSec
        {
            get
            {
                return GetConfigOverrideValue(ConfigOverrideKeyMaxPostCompletionTimeMSec);
            }
        }

        public int? ConfigOverrideMaxPostInteractiveTimeMSec
        {
            get
            {
                return GetConfigOverrideValue(ConfigOverrideKeyMaxPostInteractiveTimeMSec);
            }
        }

        /// <summary>
        /// Falls back to the post-interactive-with-inactivity key when the plain inactivity key is
        /// absent. For example, with only max_time_post_interactive_inactivity set to 3000, this
        /// returns 3000.
        /// </summary>
        public int? ConfigOverrideMaxInactivityTimeMSec
        {
            get
            {
                int? value = GetConfigOverrideValue(ConfigOverrideKeyMaxInactivityTimeMSec);
                if (!value.HasValue)
                {
                    value = GetConfigOverrideValue(ConfigOverrideKeyMaxPostInteractiveWithInactivityTimeMSec);
                }
                return value;
            }
        }

        public int? ConfigOverrideMinTestTimeMSec
        {
            get
            {
                return GetConfigOverrideValue(ConfigOverrideKeyMinTestTimeMSec);
            }
        }

        public int CountHeaders
        {
            get
            {
                if (null == _listRequestHeaders)
                {
                    return 0;
                }

                return _listRequestHeaders.Count;
            }
        }

        public int CountHeadersAll
        {
            get
            {
                if (null == _listRequestHeadersAll)
                {
                    return 0;
                }

                return _listRequestHeadersAll.Count;
            }
        }

        public int CountResponseHeaders
        {
            get
            {
                if (null == _listResponseHeaders)
                {
                    return 0;
                }

                return _listResponseHeaders.Count;
            }
        }

        public int CountItems
        {
            get
            {
                return _listItems.Count;
            }
        }

        /// <summary>
        /// Returns null once the cursor has passed the last item, so callers can use null as the
        /// end-of-step signal.
        /// </summary>
        public SyntheticTransactionStepItem CurrentItem
        {
            get
            {
                SyntheticTransactionStepItem item = null;
                if (_currentItemIndex < _listItems.Count)
                {
                    item = _listItems[_currentItemIndex];
                }

                return item;
            }
        }

        /// <summary>
        /// The Math.Max keeps the result at zero when the public index setter has pushed the cursor
        /// beyond the item count. For example, 5 items with the cursor at 7 give 0, not -2.
        /// </summary>
        public int CurrentStepItemsRemaining
        {
            get
            {
                return Math.Max(0, this.CountItems - _currentItemIndex);
            }
        }

        /// <summary>
        /// No range check is made here; CurrentItem and IsCurrentStepComplete handle an index at or
        /// beyond the end.
        /// </summary>
        public ushort CurrentItemIndex
        {
            get
            {
                return _currentItemIndex;
            }
            set { _currentItemIndex = value; }
        }

        public SyntheticTransactionStepItem FirstItem
        {
            get
            {
                return _firstItem;
            }
        }

        /// <summary>
        /// Scans only the passive items that directly follow the navigation item and stops at the
        /// first active one. It is true only if a dynamicStepOnNewPage item appears in that run
        /// with a first parameter that parses to 1, so "1" gives true, while "2" or "yes" give
        /// false.
        /// </summary>
        public bool HasImmediateDynamicStepOnNewPage
        {
            get
            {
                bool result = false;
                string parameterFirst;
                int parameterValue;
                int count = _listItems.Count;
                for (int index = 1; !result && (index < count); index++) // NOTE: index starts at 1 (index 0 is reserved for navigation item)
                {
                    SyntheticTransactionStepItem item = _listItems[index];
                    if (!item.IsPassive)
                    {
                        break;
                    }

                    if (SyntheticTransactionVerb.DynamicStepOnNewPage == item.Verb)
                    {
                        parameterFirst = item.FirstParameter;
                        result = (!string.IsNullOrEmpty(parameterFirst) && int.TryParse(parameterFirst, out parameterValue) && (1 == parameterValue));
                        break;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Stops at the first item that reports dynamic macro usage; an empty step gives false.
        /// </summary>
        public bool HasDynamicMacroUsage
        {
            get
            {
                bool result = false;
                foreach (SyntheticTransactionStepItem item in _listItems)
                {
                    result = item.HasDynamicMacroUsage;
                    if (result)
                    {
                        break;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Same scan as HasXPathLocatorFromIndex starting at 0: the loop ends as soon as one item
        /// reports an XPath locator.
        /// </summary>
        public bool HasXPathLocator
        {
            get
            {
                bool hasXPathLocator = false;
                int count = _listItems.Count;
                for (int index = 0; !hasXPathLocator && (index < count); index++)
                {
                    hasXPathLocator = _listItems[index].HasXPathLocator;
                }

                return hasXPathLocator;
            }
        }

        /// <summary>
        /// The four complex-locator properties differ only in the start index (0 or the cursor) and
        /// in which item flag is tested; HasXPathLocatorComplexFromIndex does the scan.
        /// </summary>
        public bool HasXPathLocatorComplex
        {
            get
            {
                return this.HasXPathLocatorComplexFromIndex(0, false);
            }
        }

        public bool HasXPathLocatorComplexViaXPathSegment
        {
            get
            {
                return this.HasXPathLocatorComplexFromIndex(0, true);
            }
        }

        /// <summary>
        /// The cast and Math.Max turn the ushort cursor into a non-negative int start index. An
        /// index past the end makes the scan run zero times and return false.
        /// </summary>
        public bool HasXPathLocatorComplexFromCurrentStepIndex
        {
            get
            {
                return this.HasXPathLocatorComplexFromIndex(Math.Max(0, (int)_currentItemIndex), false);
            }
        }

        public bool HasXPathLocatorComplexFromCurrentStepIndexViaXPathSegment
        {
            get
            {
                return this.HasXPathLocatorComplexFromIndex(Math.Max(0, (int)_currentItemIndex), true);
            }
        }

        public bool HasXPathLocatorFromCurrentStepIndex
        {
            get
            {
                return this.HasXPathLocatorFromIndex(Math.Max(0, (int)_currentItemIndex));
            }
        }

        /// <summary>
        /// True when no item is a non-comment, which includes an empty step.
        /// </summary>
        public bool ContainsOnlyComments
        {
            get
            {
                SyntheticTransactionStepItem item = _listItems.Where(x => false == x.IsComment).FirstOrDefault();
                return (null == item);
            }
        }

        public bool IgnoreDocComplete
        {
            get
            {
                return _ignoreDocComplete;
            }
        }

        /// <summary>
        /// IgnoreErrors and ShowErrorsButContinueScript are excluded from serialization, and Clear
        /// resets both to false.
        /// </summary>
        [IgnoreDataMember]
        public bool IgnoreErrors
        {
            get
            {
                return _ignoreErrors;
            }
            set
            {
                _ignoreErrors = value;
            }
        }

        [IgnoreDataMember]
        public bool ShowErrorsButContinueScript
        {
            get
            {
                return _showErrorsButContinueScript;
            }
            set
            {
                _showErrorsButContinueScript = value;
            }
        }

        /// <summary>
        /// An empty step counts as complete because the cursor at 0 already equals the item count.
        /// </summary>
        [IgnoreDataMember]
        public bool IsCurrentStepComplete
        {
            get
            {
                return (_currentItemIndex >= _listItems.Count);
            }
        }

        /// <summary>
        /// Returns null for an empty step instead of throwing.
        /// </summary>
        public SyntheticTransactionStepItem LastItem
        {
            get
            {
                if (0 >= _listItems.Count)
                {
                    return null;
                }

                return _listItems[_listItems.Count - 1];
            }
        }

        /// <summary>
        /// The getter always returns the internal list, and the setter discards whatever it is
        /// given. Outside code can change the items only through the returned list or Add.
        /// </summary>
        [DataMember]
        public IList<SyntheticTransactionStepItem> ListItems
        {
            get
            {
                return _listItems;
            }
            set // do not remove this due to (then) breaking DataContract
            {
            }
        }

        /// <summary>
        /// These three lists may be null when no header of that kind was added, so callers must
        /// check for null or use the Count properties.
        /// </summary>
        public IList<SyntheticTransactionStepItem> ListRequestHeaders
        {
            get
            {
                return _listRequestHeaders;
            }
        }

        public IList<SyntheticTransactionStepItem> ListRequestHeadersAll
        {
            get
            {
                return _listRequestHeadersAll;
            }
        }

        public IList<SyntheticTransactionStepItem> ListResponseHeaders
        {
            get
            {
                return _listResponseHeaders;
            }
        }

        public bool LogData
        {
            get
            {
                return _logData;
            }
            set { _logData = value; }
        }

        /// <summary>
        /// Reads the extracted form first and falls back to the raw accumulated data. The setter
        /// writes only the raw field, so a stored extracted value still wins afterwards.
        /// </summary>
        [DataMember]
        public string NavigatePostData
        {
            get
            {
                return _navigatePostDataExtracted ?? _navigatePostData;
            }
            set
            {
                _navigatePostData = value;
            }
        }

        public AvailableTextFormatType NavigatePostDataFormatType
        {
            get { return _navigatePostDataFormatType; }
            set { _navigatePostDataFormatType = value; }
        }

        /// <summary>
        /// Serializes the enum as its underlying byte and casts it back on read, which keeps the
        /// data contract independent of the enum type.
        /// </summary>
        [DataMember]
        public byte NavigatePostDataFormatTypeValue
        {
            get { return (byte)_navigatePostDataFormatType; } // NOTE: needed for DataContract
            set { _navigatePostDataFormatType = (AvailableTextFormatType)value; } // NOTE: needed for DataContract
        }

        public string NavigatePostDataExtracted
        {
            get
            {
                return _navigatePostDataExtracted;
            }
            set
            {
                _navigatePostDataExtracted = value;
            }
        }

        /// <summary>
        /// Walks the previous links back to the head of the chain, so the cost grows with the
        /// step's position. GetRequestHeaders uses it to find the only step that holds headers-all.
        /// </summary>
        public SyntheticTransactionStep StepFirst
        {
            get
            {
                SyntheticTransactionStep stepFirst = this;
                while (null != stepFirst._stepPrevious)
                {
                    stepFirst = stepFirst._stepPrevious;
                }

                return stepFirst;
            }
        }

        /// <summary>
        /// Returns null when no setStepName item was accepted.
        /// </summary>
        public string StepName
        {
            get
            {
                if (_listStepNames.Count <= 0)
                {
                    return null;
                }

                return _listStepNames[0]; // the 1st name in the list is the primary name for the step
            }
        }

        /// <summary>
        /// The links are set only from inside the assembly. Add and AddHeader treat a non-null
        /// previous link as meaning this is not the first step.
        /// </summary>
        public SyntheticTransactionStep StepNext
        {
            get
            {
                return _stepNext;
            }
            internal set
            {
                _stepNext = value;
            }
        }

        public SyntheticTransactionStep StepPrevious
        {
            get
            {
                return _stepPrevious;
            }
            internal set
            {
                _stepPrevious = value;
            }
        }

        public SyntheticTransaction Transaction
        {
            get
            {
                return _transaction;
            }
            internal set
            {
                _transaction = value;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Strips one leading quote (single or double) and, if the remaining text ends with that
        /// same quote, the trailing one too. For example, "\"abc\"" gives abc, "'abc" gives abc,
        /// and "\"abc'" gives abc' because the closing quote differs.
        /// </summary>
        private static string ValidateNameOrValueAttribute(string data)
        {
            string ret = data;
            if (!string.IsNullOrEmpty(ret))
            {
                char firstCharacter = ret[0];
                if (firstCharacter.Equals('"') || firstCharacter.Equals('\''))
                {
                    char sentinel = firstCharacter;
                    ret = ret.Substring(1);
                    if (0 < ret.Length)
                    {
                        firstCharacter = ret[ret.Length - 1];
                        if (firstCharacter.Equals(sentinel))
                        {
                            ret = ret.Substring(0, ret.Length - 1);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns null only for null or empty input; any other input yields a non-null string. A
        /// parsed relative URL with a parent URL is resolved against the parent's path, while an
        /// absolute URL, or any URL with no parent, passes through unchanged.
        /// </summary>
        private static string ValidateUrl(string url, string parentUrl)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            string validatedUrl = null;

            if (UrlUtility.SafeTryCreate(url, UriKind.RelativeOrAbsolute, out Uri uri))
            {
                if (uri.IsAbsoluteUri || (null == parentUrl))
                {
                    validatedUrl = url;
                }
                else if (null != parentUrl)
                {
                    validatedUrl = UrlUtility.ConvertRelativeToAbsoluteUrl(UrlUtility.GetUrlParentPath(parentUrl), url);
                }
            }
            else
            {
                validatedUrl = url; // NOTE: this is used for URL data like "mailto:blah@mydomain.com?subject=mysubject" (and "data:text/plain;base64,SGVsbG8sIFdvcmxkIQ%3D%3D")
            }

            if (null != validatedUrl)
            {
                if ((0 != validatedUrl.IndexOf("http://", StringComparison.OrdinalIgnoreCase)) &&
                    (0 != validatedUrl.IndexOf("https://", StringComparison.OrdinalIgnoreCase)))
                {
                    // NOTE: we assume the user intended to specify 'http' if the protocol was missing
                    validatedUrl = string.Format(CultureInfo.InvariantCulture, "http://{0}", url);
                }
            }

            return validatedUrl;
        }

        /// <summary>
        /// Returns false when the form has no action, and callers then discard that form. The
        /// method is read only when an action exists: "get" in any case selects GET, and any other
        /// value or no value keeps POST.
        /// </summary>
        private static bool GetFormContent(XmlElement nodeForm, out string formAction, out bool isFormMethodPost)
        {
            bool hasFormAction;
            formAction = nodeForm.GetAttribute("action"); // formAction can be a full URL or a path-only URL
            isFormMethodPost = true; // NOTE: default for HTML forms is GET (we assume POST unless explicitly stated otherwise)
            hasFormAction = !string.IsNullOrEmpty(formAction);
            if (hasFormAction)
            {
                string formMethod = nodeForm.GetAttribute("method"); // "get" or "post"
                if (!string.IsNullOrEmpty(formMethod))
                {
                    if (formMethod.ToLowerInvariant().Equals("get"))
                    {
                        isFormMethodPost = false;
                    }
                }
            }

            return hasFormAction;
        }

        /// <summary>
        /// Gathers one "name=value" query fragment per field name into dictionaryParameters. It
        /// uses the name attribute, falls back to id, and skips fields that have neither.
        /// </summary>
        private static void GetFormContentParameters(XmlNode nodeForm, IDictionary<string, string> dictionaryParameters)
        {
            string tagName;
            string variableName;
            var dictionaryRadio = new Dictionary<string, string>(); // prevents duplicate radio parameters from appearing in the URL's query portion

            // The union expression returns matching descendants in document order, so where two
            // fields share a name, the one earlier in the form is handled first.
            XmlNodeList listFormNodes = nodeForm.SelectNodes(".//select | .//input | .//textarea");
            XmlElement node;
            int count = listFormNodes.Count;
            for (int index = 0; index < count; index++)
            {
                node = listFormNodes[index] as XmlElement;
                tagName = node.Name.ToLowerInvariant();

                variableName = node.GetAttribute("name");
                if (string.IsNullOrEmpty(variableName))
                {
                    variableName = node.GetAttribute("id");
                    if (string.IsNullOrEmpty(variableName))
                    {
                        continue;
                    }
                }

                // Tags are compared in lower case. Input, select and textarea are the only
                // elements the XPath returns, so no default branch is needed.
                switch (tagName)
                {
                    case "input": GetFormContentInputParameters(variableName, node, dictionaryParameters, dictionaryRadio);
                        break;

                    case "select": GetFormContentSelectParameters(variableName, node, dictionaryParameters);
                        break;

                    case "textarea": GetFormContentTextAreaParameters(variableName, node, dictionaryParameters);
                        break;
                }
            }

            // Text, hidden and checkbox fragments collected in the local dictionary are merged
            // last and overwrite any same-named entry already in dictionaryParameters.
            if (0 < dictionaryRadio.Count)
            {
                foreach (KeyValuePair<string, string> kvp in dictionaryRadio)
                {
                    dictionaryParameters[kvp.Key] = kvp.Value;
                }
            }
        }

        /// <summary>
        /// Returns at once if the name is already in dictionaryParameters, for example from an
        /// earlier checked radio or a select. Radios write there directly, so the first checked
        /// radio of a group wins; text, hidden and checkbox fragments go to dictionaryLocal.
        /// </summary>
        private static void GetFormContentInputParameters(string name, XmlElement nodeInput, IDictionary<string, string> dictionaryParameters, IDictionary<string, string> dictionaryLocal)
        {
            string dataOriginal;
            if (dictionaryParameters.TryGetValue(name, out dataOriginal))
            {
                return;
            }

            string type = "text"; // NOTE: HTML's default is "text"
            string data = nodeInput.GetAttribute("value");
            if (null == data)
            {
                data = string.Empty;
            }

            string encodedParameterName = UrlUtility.UrlEncodeData(name);
            string encodedParameterValue = UrlUtility.UrlEncodeData(data.Trim());
            string attribute = nodeInput.GetAttribute("type");
            if (!string.IsNullOrEmpty(attribute)) // NOTE: HTML's default is "text"
            {
                type = attribute.Trim();
            }

            // The type is trimmed but matched case-sensitively, and unlisted types (such as submit
            // or password) add nothing.
            switch (type)
            {
                case "radio":
                    if (null != nodeInput.GetAttributeNode("checked"))
                    {
                        dictionaryParameters[name] = string.Format(CultureInfo.InvariantCulture, "{0}={1}", encodedParameterName, encodedParameterValue);
                    }
                    break;

                // Repeated names are chained with '&'. For example, two hidden inputs named a with
                // values 1 and 2 produce "a=1&a=2".
                case "text":
                case "hidden":
                    if (!dictionaryLocal.TryGetValue(name, out dataOriginal))
                    {
                        dictionaryLocal[name] = string.Format(CultureInfo.InvariantCulture, "{0}={1}", encodedParameterName, encodedParameterValue);
                    }
                    else
                    {
                        dictionaryLocal[name] = string.Format(CultureInfo.InvariantCulture, "{0}&{1}={2}", dataOriginal, encodedParameterName, encodedParameterValue);
                    }
                    break;

                // Only checked boxes contribute. Presence of the checked attribute is enough,
                // whatever its value.
                case "checkbox":
                    if (null != nodeInput.GetAttributeNode("checked"))
                    {
                        if (!dictionaryLocal.TryGetValue(name, out dataOriginal))
                        {
                            dictionaryLocal[name] = string.Format(CultureInfo.InvariantCulture, "{0}={1}", encodedParameterName, encodedParameterValue);
                        }
                        else
                        {
                            dictionaryLocal[name] = string.Format(CultureInfo.InvariantCulture, "{0}&{1}={2}", dataOriginal, encodedParameterName, encodedParameterValue);
                        }
                    }
                    break;

                default: break;
            }
        }

        /// <summary>
        /// Returns at once if the name is already taken. Only direct option children that have both
        /// selected and value attributes are read; a non-multiple select uses just the first such
        /// option.
        /// </summary>
        private static void GetFormContentSelectParameters(string name, XmlElement nodeSelect, IDictionary<string, string> dictionaryParameters)
        {
            string dataOriginal;
            if (dictionaryParameters.TryGetValue(name, out dataOriginal))
            {
                return;
            }

            StringBuilder data = new StringBuilder();
            bool isMultiple = (null != nodeSelect.GetAttributeNode("multiple"));
            string variableName = UrlUtility.UrlEncodeData(name);
            XmlNodeList listOptionSelected = nodeSelect.SelectNodes("option[@selected and @value]");
            XmlElement nodeOption;
            string dataOption;
            // Math.Min(1, count) gives 0 or 1, so a single select with three selected options
            // still contributes one.
            int count = (isMultiple) ? listOptionSelected.Count : Math.Min(1, listOptionSelected.Count);
            for (int index = 0; index < count; index++)
            {
                nodeOption = listOptionSelected[index] as XmlElement;
                dataOption = nodeOption.GetAttribute("value");
                if (!string.IsNullOrEmpty(dataOption))
                {
                    if (0 < data.Length)
                    {
                        data.Append("&");
                    }

                    data.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", variableName, UrlUtility.UrlEncodeData(ValidateNameOrValueAttribute(dataOption)));
                }
            }

            // An empty string is stored when no option qualifies, which also keeps later fields of
            // the same name from being added.
            dictionaryParameters[name] = data.ToString();
        }

        /// <summary>
        /// Added only when the trimmed text is non-empty and the name is not already taken.
        /// </summary>
        private static void GetFormContentTextAreaParameters(string name, XmlElement nodeTextArea, IDictionary<string, string> dictionaryParameters)
        {
            string dataOriginal;
            string data = nodeTextArea.InnerText.Trim();
            if (!string.IsNullOrEmpty(data))
            {
                if (!dictionaryParameters.TryGetValue(name, out dataOriginal))
                {
                    dictionaryParameters[name] = string.Format(CultureInfo.InvariantCulture, "{0}={1}", UrlUtility.UrlEncodeData(name), UrlUtility.UrlEncodeData(data));
                }
            }
        }

        /// <summary>
        /// Returns null for empty content. Any parse failure is rethrown as a
        /// SyntheticTransactionException with the original exception kept as the inner one.
        /// </summary>
        private static XmlDocument LoadXml(string htmlContent)
        {
            if (string.IsNullOrEmpty(htmlContent))
            {
                return null;
            }

            XmlDocument documentXml = null;
            try
            {
                documentXml = XmlUtility.ParseXmlRawUsingHtmlRules(htmlContent);
            }
            catch (Exception exception)
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.TransactionImpactingErrorClickAndWaitError, "The HTML content could not get parsed successfully into an XML document, hence a 'clickAndWait' couldn't occur.", exception);
            }

            return documentXml;
        }

        /// <summary>
        /// Without a regex, the first node matching the XPath is taken. With a regex, the first
        /// match whose inner text satisfies it is taken. Either way an href is read only if that
        /// node is an element named "a" (any case); otherwise the result is null.
        /// </summary>
        private static string GetAnchorHRefForClickAndWait(XmlElement nodeParent, string xpath, Regex regexLink)
        {
            string hRef = null;

            if (!string.IsNullOrEmpty(xpath))
            {
                XmlElement nodeAnchor = null;

                if (null == regexLink)
                {
                    nodeAnchor = nodeParent.SelectSingleNode(xpath) as XmlElement;
                }
                else
                {
                    XmlNodeList listXPathResults = nodeParent.SelectNodes(xpath);
                    if (null != listXPathResults)
                    {
                        XmlNode nodeCurrent;
                        int countResults = listXPathResults.Count;
                        string nodeValue;
                        for (int index = 0; index < countResults; index++)
                        {
                            nodeCurrent = listXPathResults.Item(index);
                            nodeValue = nodeCurrent.InnerText;
                            if (!string.IsNullOrEmpty(nodeValue))
                            {
                                if (regexLink.Match(nodeValue).Success)
                                {
                                    nodeAnchor = nodeCurrent as XmlElement;
                                    break;
                                }
                            }
                        }
                    }
                }

                if ((null != nodeAnchor) && string.Equals(nodeAnchor.Name, "a", StringComparison.OrdinalIgnoreCase))
                {
                    hRef = nodeAnchor.GetAttribute("href"); // NOTE: might be blank/white space or contain an error message
                }
            }

            return hRef;
        }

        /// <summary>
        /// Matches exactly "cookie" or any key beginning with "cookie:" (any case). For example,
        /// "Cookie" and "Cookie:{0}" match, but "Cookies" does not.
        /// </summary>
        private static bool IsHeaderKeyCookie(string key)
        {
            if (null == key)
            {
                return false;
            }

            // NOTE: support the syntax "setHeaderAll(Cookie, ...)" and "setHeaderAll(Cookie:{0}, ...)" for dealing with cookies in each of a transaction's steps
            bool isCookie = string.Equals(key, "cookie", StringComparison.OrdinalIgnoreCase) ||
                ((key.Length > 6) && (0 == key.IndexOf("cookie:", 0, StringComparison.OrdinalIgnoreCase)));
            return isCookie;
        }

        /// <summary>
        /// Out-of-range and negative indexes return null instead of throwing.
        /// </summary>
        public SyntheticTransactionStepItem this[int index]
        {
            get
            {
                SyntheticTransactionStepItem item = null;
                if ((index >= 0) && (index < _listItems.Count))
                {
                    item = _listItems[index];
                }

                return item;
            }
        }

        /// <summary>
        /// Returns the script line used for this step.
        /// </summary>
        public override string ToString()
        {
            // Uses the configured standardization setting; the overload below lets the caller
            // choose.
            return this.ToString(SyntheticTransactionUtility.StandardizeTransaction);
        }

        /// <summary>
        /// The 'standardizeAllVerbs' parameter specifies that Selenium-based aliases will be converted to their PageTest
        /// equivalent counterparts when 'StandardizeTransaction' via the configuration is false. This is useful in situations
        /// where going through a 'SyntheticTransaction' instance is not possible/convenient (i.e.: custom executables/utility).
        /// </summary>
        public string ToString(bool standardizeAllVerbs)
        {
            StringBuilder data = new StringBuilder();
            int count = _listItems.Count;
            SyntheticTransactionStepItem item;
            for (int index = 0; index < count; index++)
            {
                item = _listItems[index];
                // Concatenates each item's own script text in list order with no separator, so any
                // line breaks must come from the items.
                data.Append(item.ToString(standardizeAllVerbs));
            }

            return data.ToString();
        }

        /// <summary>
        /// Returns a deep copy built by the copy constructor.
        /// </summary>
        public object Clone()
        {
            return new SyntheticTransactionStep(this);
        }

        /// <summary>
        /// True only when the first item is openWhile and its extracted second parameter is "true"
        /// in any case.
        /// </summary>
        public bool CheckStayInOpenWhile()
        {
            bool isStayInOpenWhile = false;
            SyntheticTransactionStepItem firstItem = this.FirstItem;
            if ((null != firstItem) &&
                (SyntheticTransactionVerb.OpenWhile == firstItem.Verb) &&
                string.Equals("true", firstItem.SecondParameterExtracted, StringComparison.OrdinalIgnoreCase))
            {
                isStayInOpenWhile = true;
            }

            return isStayInOpenWhile;
        }

        public string GetNavigateUrl(string parentUrl, string parentUrlHtmlContent, out string headers, out string postData, out string method)
        {
            return this.GetNavigateUrl(parentUrl, parentUrlHtmlContent, out headers, out postData, out method, out AvailableTextFormatType notUsed);
        }

        /// <summary>
        /// The method falls back to "GET", and postDataFormatType falls back to Text. Only the open
        /// and openWhile branches can set a different method, from their optional method parameter.
        /// </summary>
        public string GetNavigateUrl(string parentUrl, string parentUrlHtmlContent, out string headers, out string postData, out string method, out AvailableTextFormatType postDataFormatType)
        {
            // Converts every item first, because the branch below switches on VerbSelenium.
            ConvertToSelenium();

            string navigateUrl = null;
            string navigateMethod = null;
            SyntheticTransactionStepItem lastItem;

            bool useUrlEncodingForPostData = true;
            lastItem = this.FirstItem;
            if (null == lastItem)
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.NavigationDestinationNotSpecified, "The transaction step has no navigation destination.");
            }

            postData = null;
            postDataFormatType = AvailableTextFormatType.Text;
            method = "GET"; // NOTE: default request method

            // Request headers are built before the post data, since their Content-Type decides
            // whether post data is URL-encoded.
            headers = this.GetRequestHeaders();
            if (!string.IsNullOrEmpty(headers))
            {
                string headerContentType = HttpHeaderUtility.GetHeader("Content-Type:", headers);
                if (!string.IsNullOrEmpty(headerContentType))
                {
                    // The Substring(13) skips the 13 characters of "Content-Type:". For example,
                    // "Content-Type: application/json" leaves "application/json", which switches
                    // URL encoding off; a missing Content-Type keeps it on.
                    useUrlEncodingForPostData = string.Equals(headerContentType.Substring(13).Trim(), "application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
                }
            }

            switch (lastItem.VerbSelenium)
            {
                case SeleniumVerb.Open:
                    navigateUrl = this.GetNavigateUrlForNavigate(lastItem, null, useUrlEncodingForPostData, out postData, out postDataFormatType);
                    if (null != navigateUrl)
                    {
                        navigateMethod = lastItem.SecondParameter; // NOTE: this element is optional
                    }
                    break;

                case SeleniumVerb.Submit:
                    // postData is still null at this point, and stays null unless the form uses
                    // POST and has fields.
                    navigateUrl = this.GetNavigateUrlForSubmitForm(lastItem, parentUrl, parentUrlHtmlContent, ref postData);
                    break;

                case SeleniumVerb.Click:
                    // A click produces a navigation only when that item starts the step; otherwise
                    // navigateUrl stays null and the throw below fires.
                    if (lastItem.IsStartOfStep)
                    {
                        navigateUrl = this.GetNavigateUrlForClickAndWait(lastItem, parentUrl, parentUrlHtmlContent);
                    }
                    break;

                // Verbs with no Selenium mapping are routed by their native verb; openWhile takes
                // its method from the third parameter rather than the second.
                default:
                    switch (lastItem.Verb)
                    {
                        case SyntheticTransactionVerb.OpenWhile:
                            navigateUrl = this.GetNavigateUrlForNavigate(lastItem, null, useUrlEncodingForPostData, out postData, out postDataFormatType);
                            if (null != navigateUrl)
                            {
                                navigateMethod = lastItem.ThirdParameter; // NOTE: this element is optional
                            }
                            break;
                    }
                    break;
            }

            // This single check covers every branch that left the URL unset, including an
            // openWhile with an empty destination.
            if (null == navigateUrl)
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.NavigationDestinationNotSpecified, "The transaction step has no navigation destination.");
            }

            if (null != navigateMethod)
            {
                method = navigateMethod;
            }

            return navigateUrl;
        }

        /// <summary>
        /// Builds a CRLF-separated block of "Name: value" lines and returns null when there are
        /// none. This step's own headers come first; headers-all come from the first step in the
        /// chain, and any whose key this step already set is skipped.
        /// </summary>
        public string GetRequestHeaders()
        {
            var headers = new StringBuilder();

            /*<get-all set-headers (do not append duplicates)>*/
            SyntheticTransactionStepItem stepItem;
            var stepFirst = this.StepFirst;
            var headersAll = stepFirst._listRequestHeadersAll;
            var countRequestHeadersAll = (null != headersAll) ? headersAll.Count : 0;
            var countRequestHeaders = (null != _listRequestHeaders) ? _listRequestHeaders.Count : 0;
            Dictionary<string, bool> dictionaryHeaders = null;
            string key;
            // The key table is built only when headers-all exist, since it serves only to skip
            // those duplicates. Keys compare case-sensitively, so "accept" does not hide "Accept".
            if (0 < countRequestHeaders)
            {
                if (0 < countRequestHeadersAll)
                {
                    dictionaryHeaders = new Dictionary<string, bool>();
                }

                for (int index = 0; index < countRequestHeaders; index++)
                {
                    stepItem = _listRequestHeaders[index];
                    key = stepItem.FirstParameter;
                    if (null != dictionaryHeaders)
                    {
                        dictionaryHeaders[key] = true;
                    }

                    if (0 < headers.Length)
                    {
                        headers.Append("\r\n");
                    }
                    headers.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1}", key, stepItem.SecondParameterFull);
                }
            }

            /*<get-all set-headers-all>*/
            if (0 < countRequestHeadersAll)
            {
                // For example, if this step sets "Accept: a" and the first step holds headers-all
                // "Accept: b" and "X-Id: 1", the result is "Accept: a\r\nX-Id: 1".
                for (int index = 0; index < countRequestHeadersAll; index++)
                {
                    stepItem = headersAll[index];
                    key = stepItem.FirstParameter;
                    if ((null == dictionaryHeaders || !dictionaryHeaders.ContainsKey(key)))
                    {
                        if (0 < headers.Length)
                        {
                            headers.Append("\r\n");
                        }
                        headers.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1}", key, stepItem.SecondParameterFull);
                    }
                }
            }

            if (0 >= headers.Length)
            {
                return null;
            }

            return headers.ToString();
        }
        /// <summary>
        /// Lists are emptied in place, so references already handed out through ListItems or
        /// ListRequestHeaders stay valid but become empty.
        /// </summary>
        public void Clear()
        {
            _logData = true;
            if (null != _listRequestHeaders)
            {
                _listRequestHeaders.Clear(); // NOTE: no separate memory was allocated
            }
            _listItems.Clear(); // NOTE: doing a 'null' then 'new List()' was not effectively garbage collected
            _dictionaryConfigOverrides.Clear(); // NOTE: doing a 'null' then 'new Dictionary()' was not effectively garbage collected
            _navigatePostData = null;
            _itemSetNavigatePostData = null;
            _listStepNames.Clear();
            _dynamicStepNamesIndex = 0;
            if (null != _listRequestHeadersAll)
            {
                _listRequestHeadersAll.Clear();
            }
            if (null != _dictionaryRequestHeadersAll)
            {
                _dictionaryRequestHeadersAll.Clear();
            }
            _firstItem = null;
            _ignoreDocComplete = false;
            _ignoreErrors = false;
            _showErrorsButContinueScript = false;
        }

        /// <summary>
        /// Adds a header without adding an item to _listItems, so it is used in requests but does
        /// not appear in ToString output. Headers-all are accepted only on the first step, and a
        /// duplicate key is dropped.
        /// </summary>
        public void AddHeader(string key, string value, bool applyToAll)
        {
            if (applyToAll && (null != _stepPrevious))
            {
                return;
            }

            List<SyntheticTransactionStepItem> listHeaders;
            SyntheticTransactionVerb headerVerb;
            if (false == applyToAll)
            {
                headerVerb = SyntheticTransactionVerb.SetHeader;
                if (null == _listRequestHeaders)
                {
                    _listRequestHeaders = new List<SyntheticTransactionStepItem>();
                }
                listHeaders = _listRequestHeaders;
            }
            else
            {
                // Recording the key before the list is created means a rejected duplicate leaves
                // no trace in either collection.
                if (!TryAddToRequestHeadersAll(key))
                {
                    return;
                }

                headerVerb = SyntheticTransactionVerb.SetHeaderAll;
                if (null == _listRequestHeadersAll)
                {
                    _listRequestHeadersAll = new List<SyntheticTransactionStepItem>();
                }
                listHeaders = _listRequestHeadersAll;
            }

            SyntheticTransactionStepItem item = new SyntheticTransactionStepItem(headerVerb);
            item.Step = this;
            item.Add(key, true); // NOTE: we've already surrounded 'key' with appropriate quotes
            item.Add(value, true); // NOTE: we've already surrounded 'value' with appropriate quotes
            listHeaders.Add(item);
        }

        /// <summary>
        /// Routes an item according to its verb. Items that may occur back to back are either
        /// handled by a verb-specific rule or positioned as navigation items; other items are kept
        /// only when the latest active item allows a follower. Each accepted item gets this step as
        /// its owner.
        /// </summary>
        public void Add(SyntheticTransactionStepItem item)
        {
            bool isAllowedToOccurBackToBack;
            int index_remove = 0;
            int count, index;
            string tempParameter;
            SyntheticTransactionStepItem stepItem;

            SyntheticTransactionVerb verb = item.Verb;
            SeleniumVerb verbSelenium = item.VerbSelenium;

            if (null == item)
            {
                throw new ArgumentNullException("item");
            }

            // Ownership is set before any filtering, so even items that are then dropped refer to
            // this step.
            item.Step = this;

            bool shouldPassiveVerbBeBlocked;
            if (true == item.IsAllowedToOccurBackToBack)
            {
                // NOTE: for all other verbs not listed below, we assume that back-to-back is allowed
                switch (verb)
                {
                    // Navigation and action verbs leave the switch and reach the positioning logic
                    // after it.
                    case SyntheticTransactionVerb.Click:
                    case SyntheticTransactionVerb.ClickAndWait:
                    case SyntheticTransactionVerb.DynamicStepOnNewPage:
                    case SyntheticTransactionVerb.Exec:
                    case SyntheticTransactionVerb.ExecAndWait:
                    case SyntheticTransactionVerb.IgnoreErrors:
                    case SyntheticTransactionVerb.LoadUrl:
                    case SyntheticTransactionVerb.Navigate:
                    case SyntheticTransactionVerb.OpenWhile:
                    case SyntheticTransactionVerb.SubmitForm:
                    case SyntheticTransactionVerb.UploadFile:
                        break; // fall-through

                    // An assertion with no parameter is dropped. Otherwise its first parameter
                    // goes to CheckForSearchExpression after the item has been added.
                    case SyntheticTransactionVerb.Assert:
                    case SyntheticTransactionVerb.AssertData:
                    case SyntheticTransactionVerb.AssertHttpResponseCode:
                    case SyntheticTransactionVerb.AssertNotHttpResponseCode:
                    case SyntheticTransactionVerb.Verify:
                    case SyntheticTransactionVerb.VerifyHttpResponseCode:
                    case SyntheticTransactionVerb.VerifyNotHttpResponseCode:
                        if (1 > item.CountParameters)
                        {
                            return;
                        }
                        _listItems.Add(item);
                        item.CheckForSearchExpression(item.FirstParameter);
                        return;

                    // A header assertion needs at least a header name. The search expression, when
                    // present, is its second parameter, so a one-parameter item is kept without
                    // that check.
                    case SyntheticTransactionVerb.AssertHttpResponseHeader:
                    case SyntheticTransactionVerb.AssertNotHttpResponseHeader:
                    case SyntheticTransactionVerb.VerifyHttpResponseHeader:
                    case SyntheticTransactionVerb.VerifyNotHttpResponseHeader:
                        if (1 > item.CountParameters)
                        {
                            return;
                        }
                        _listItems.Add(item);
                        if (2 > item.CountParameters)
                        {
                            return;
                        }
                        item.CheckForSearchExpression(item.SecondParameter);
                        return;

                    #region Passive and Allowed Back To Back Verbs/Together With Bespoke Behaviour

                    case SyntheticTransactionVerb.Comment:
                        _listItems.Add(item);
                        return;

                    // Three checks must pass, or the item is dropped without error: at least two
                    // parameters, a known key and an integer value. For example,
                    // (MAX_TIME_INACTIVITY, 5000) stores 5000 under max_time_inactivity, while
                    // (max_time_inactivity, 5s) is ignored.
                    case SyntheticTransactionVerb.ConfigOverride:
                        {
                            if (2 > item.CountParameters)
                            {
                                return;
                            }

                            string key = item.FirstParameter.ToLowerInvariant();
                            bool isValidKey = DictionaryConfigOverrideKeys.TryGetValue(key, out bool dummy);
                            if (!isValidKey)
                            {
                                return;
                            }

                            int value;
                            bool isValidValue = int.TryParse(item.SecondParameter, out value);
                            if (!isValidValue)
                            {
                                return;
                            }

                            _dictionaryConfigOverrides[key] = value;

                            _listItems.Add(item);
                        }
                        return;

                    // Only the first ignoreDocComplete is kept; repeats are dropped because the
                    // flag is already set.
                    case SyntheticTransactionVerb.IgnoreDocComplete:
                        if (true == _ignoreDocComplete)
                        {
                            return;
                        }
                        _ignoreDocComplete = true;
                        _listItems.Add(item);
                        return;

                    case SyntheticTransactionVerb.NoLog:
                        if (false == _logData)
                        {
                            return;
                        }
                        _logData = false;
                        _listItems.Add(item);
                        return;

                    // Kept both in the header list used by GetRequestHeaders and in the item list,
                    // so it also appears in ToString output.
                    case SyntheticTransactionVerb.SetHeader:
                        if (null == _listRequestHeaders)
                        {
                            _listRequestHeaders = new List<SyntheticTransactionStepItem>();
                        }
                        _listRequestHeaders.Add(item);
                        _listItems.Add(item);
                        return;

                    // Rejected on any step after the first and for a key already registered, so
                    // the first step holds each headers-all key at most once.
                    case SyntheticTransactionVerb.SetHeaderAll:
                        if (null != _stepPrevious)
                        {
                            return;
                        }
                        if (!TryAddToRequestHeadersAll(item.FirstParameter))
                        {
                            return;
                        }
                        if (null == _listRequestHeadersAll)
                        {
                            _listRequestHeadersAll = new List<SyntheticTransactionStepItem>();
                        }
                        _listRequestHeadersAll.Add(item);
                        _listItems.Add(item);
                        return;

                    case SyntheticTransactionVerb.SetResponseHeader:
                        if (null == _listResponseHeaders)
                        {
                            _listResponseHeaders = new List<SyntheticTransactionStepItem>();
                        }
                        _listResponseHeaders.Add(item);
                        _listItems.Add(item);
                        return;

                    case SyntheticTransactionVerb.SetNavigatePostData:
                        {
                            // A format parameter is honoured only when no post data has
                            // accumulated yet. With exactly two prepared parameters, "text", "hex"
                            // or "base64" (any case) sets the format and uses FirstParameter,
                            // while an unknown format falls back to FirstParameterFull.
                            if (true == String.IsNullOrEmpty(_navigatePostData))
                            {
                                _navigatePostDataFormatType = AvailableTextFormatType.Text; // default (pre-existing behaviour)
                                if (2 == item.CountParametersPrepared)
                                {
                                    string dataFormatType = item.ListParameters[1];
                                    switch (dataFormatType.ToLowerInvariant())
                                    {
                                        case "text": tempParameter = item.FirstParameter; break;
                                        case "hex": tempParameter = item.FirstParameter; _navigatePostDataFormatType = AvailableTextFormatType.Hex; break;
                                        case "base64": tempParameter = item.FirstParameter; _navigatePostDataFormatType = AvailableTextFormatType.Base64; break;
                                        default: tempParameter = item.FirstParameterFull; break;
                                    }
                                }
                                else
                                {
                                    tempParameter = item.FirstParameterFull;
                                }
                            }
                            else
                            {
                                tempParameter = item.FirstParameterFull;
                            }

                            // An empty fragment adds nothing and the item is dropped.
                            if (String.IsNullOrEmpty(tempParameter))
                            {
                                return;
                            }

                            // Fragments are joined with '&' unless one already starts with it. For
                            // example, "a=1", then "b=2", then "&c=3" give "a=1&b=2&c=3".
                            if (string.IsNullOrEmpty(_navigatePostData))
                            {
                                _navigatePostData = tempParameter;
                            }
                            else if (tempParameter[0].Equals('&'))
                            {
                                _navigatePostData += tempParameter;
                            }
                            else
                            {
                                _navigatePostData = _navigatePostData + "&" + tempParameter;
                            }

                            // Only the first setNavigatePostData item enters the list. Later ones
                            // rewrite its full first parameter with the combined data, so the
                            // script text keeps a single consolidated item.
                            if (null == _itemSetNavigatePostData) // NOTE: the first occurrence begins the tracked set
                            {
                                _itemSetNavigatePostData = item;
                                _listItems.Add(item);
                            }
                            else // NOTE: additional occurrences are appended to the tracked set
                            {
                                _itemSetNavigatePostData.AssignFirstParameterFull(_navigatePostData);
                            }
                        }
                        return;

                    // Every comma is removed before the name is stored, so "Login, page" becomes
                    // "Login page". A name made only of commas is dropped.
                    case SyntheticTransactionVerb.SetStepName:
                        tempParameter = item.FirstParameterFull;
                        if (string.IsNullOrEmpty(tempParameter))
                        {
                            return;
                        }
                        // NOTE: we need to remove all commas from the step name so that we preserve our use of the comma separator
                        //       for SetHeader verb
                        while (!string.IsNullOrEmpty(tempParameter))
                        {
                            int index_comma = tempParameter.IndexOf(',');
                            if (-1 == index_comma)
                            {
                                break;
                            }
                            tempParameter = tempParameter.Remove(index_comma, 1);
                        }
                        if (string.IsNullOrEmpty(tempParameter))
                        {
                            return;
                        }
                        _listStepNames.Add(tempParameter);
                        _listItems.Add(item);
                        return;

                    // Variable verbs need at least a name and a value; shorter items are dropped.
                    case SyntheticTransactionVerb.StoreGlobalVariable:
                    case SyntheticTransactionVerb.StoreScriptVariable:
                    case SyntheticTransactionVerb.StoreVariable:
                    case SyntheticTransactionVerb.Var:
                        if (2 <= item.CountParameters)
                        {
                            _listItems.Add(item);
                        }
                        return;

                    // Verbs with no rule of their own fall through to the positioning logic.
                    default: break; // fall-through (to ensure allowed "back to back" verbs are logic in some manner added)

                        #endregion Passive and Allowed Back To Back Verbs/Together With Bespoke Behaviour
                }

                // the 'onNavigate' action to be the 1st item in a step
                if ((null == _stepPrevious) && ((SeleniumVerb.Open == verbSelenium) || (SyntheticTransactionVerb.StartNewStep == verb) || (SyntheticTransactionVerb.Navigate == verb)))
                {
                    // On the first step, open, startNewStep and navigate always become the first
                    // item, even if one was set earlier. The item is inserted after the leading
                    // run of items allowed before an open. For example, [comment, setHeader,
                    // click] with the first two allowed places it at index 2.
                    _firstItem = item;
                    count = _listItems.Count;
                    index_remove = 0;
                    for (; index_remove < count; index_remove++)
                    {
                        if (!SyntheticTransactionUtility.IsVerbAllowedBeforeOpenVerb(_listItems[index_remove].Verb))
                        {
                            break;
                        }
                    }
                    _listItems.Insert(index_remove, item); // the "open" verb must be the 1st item prior to other actions
                }
                else
                {
                    // On later steps, or for other verbs, only the first item that starts a step
                    // becomes the navigation item and gets the same insertion. Every other item is
                    // appended.
                    if ((null == _firstItem) && (item.IsStartOfStep))
                    {
                        _firstItem = item;
                        count = _listItems.Count;
                        index_remove = 0;
                        for (; index_remove < count; index_remove++)
                        {
                            if (!SyntheticTransactionUtility.IsVerbAllowedBeforeOpenVerb(_listItems[index_remove].Verb))
                            {
                                break;
                            }
                        }
                        _listItems.Insert(index_remove, item); // the "open" verb must be the 1st item prior to other actions
                    }
                    else
                    {
                        _listItems.Add(item);
                    }
                }
            }
            else // NOTE: when not allowed to occur back to back, then only add if the latest active item (if any) allows back to back usage
            {
                // Scans backwards for the latest active item. If that item also disallows
                // back-to-back use, the new item is dropped; if it allows it, or there is no
                // active item, the new item is appended. For example, two consecutive items that
                // both disallow back-to-back use keep only the first.
                count = _listItems.Count;
                shouldPassiveVerbBeBlocked = true;
                for (index = (count - 1); index >= 0; index--)
                {
                    stepItem = _listItems[index];
                    if (!stepItem.IsPassive)
                    {
                        if (stepItem.IsAllowedToOccurBackToBack)
                        {
                            break;
                        }

                        shouldPassiveVerbBeBlocked = false;
                        break;
                    }
                }

                if (true == shouldPassiveVerbBeBlocked)
                {
                    _listItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Checks the finished step: the item count must leave ushort.MaxValue free for the cursor,
        /// a navigation item must exist, and post data requires an open or openWhile navigation. It
        /// then trims duplicate step names.
        /// </summary>
        public void Validate(AvailableMonitorType monitorType)
        {
            if ((null != _listItems) && (_listItems.Count >= ushort.MaxValue))
            {
                // NOTE: we must leave the last item index to signal an out-of-bounds condition, this is done via ushort.MaxValue (so, the limit on verbs is ushort.MaxValue - 1)
                throw new SyntheticTransactionException(WinHttpErrorCode.TransactionAStepDoesNotIncludeANavigationVerb, string.Format(CultureInfo.InvariantCulture, "Transaction step item count exceeds maximum allowed number of step items of {0}", ushort.MaxValue));
            }

            if (null == _firstItem)
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.TransactionAStepDoesNotIncludeANavigationVerb, "Each transaction step must have a verb that causes a page transition (e.g.: 'open', 'clickAndWait', etc...).");
            }

            // Post data is sent only through GetNavigateUrlForNavigate, which only the open and
            // openWhile branches reach.
            if ((false == string.IsNullOrEmpty(_navigatePostData)) && (SeleniumVerb.Open != _firstItem.VerbSelenium) && (SyntheticTransactionVerb.OpenWhile != _firstItem.Verb))
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.PostDataIndicatedWhereOpenVerbIsMissing, "A transaction step that uses the 'setNavigatePostData' verb must also use the 'open' or 'openWhile' verb.");
            }

            this.FilterDuplicateSetStepNames(monitorType);
        }

        /// <summary>
        /// Delegates to each item; GetNavigateUrl calls this before reading VerbSelenium.
        /// </summary>
        public void ConvertToSelenium()
        {
            int count = _listItems.Count;
            for (int index = 0; index < count; index++)
            {
                _listItems[index].ConvertToSelenium();
            }
        }

        /// <summary>
        /// Hands out the secondary step names in order, skipping the primary one. For example,
        /// names [A, B, C] yield B, then C, then null on every later call until Clear resets the
        /// index.
        /// </summary>
        public string GetNextDynamicStepName()
        {
            string dynamicStepName = null;

            if (0 >= _dynamicStepNamesIndex)
            {
                _dynamicStepNamesIndex = 1; // NOTE: index 0 is the default name (i.e.: based on step number), so we skip over this one by default
            }

            if (_dynamicStepNamesIndex < _listStepNames.Count)
            {
                dynamicStepName = _listStepNames[_dynamicStepNamesIndex++];
            }

            return dynamicStepName;
        }

        /// <summary>
        /// Adds this step's indicators and tracepoints to the caller's dictionaries, creating them
        /// if null. It returns true only when this call added at least one entry, and a name
        /// already present, from this step or from earlier calls, is never overwritten.
        /// </summary>
        public bool GetInsightData(ref Dictionary<string, double> dictionaryIndicators, ref Dictionary<string, string> dictionaryTracepoints)
        {
            bool hasIndicatorsOrTracepoints = false;

            string name;
            string data;
            double dataAsFloatingPoint;
            foreach (SyntheticTransactionStepItem item in _listItems)
            {
                switch (item.Verb)
                {
                    case SyntheticTransactionVerb.SetIndicator:
                        // Only items whose second parameter was extracted are read, so items with
                        // no extracted data are skipped.
                        if (item.IsSecondParameterExtracted) // NOTE: this check is to prevent legacy indicators with a blank name and no data from appearing
                        {
                            name = item.FirstParameterExtracted;
                            data = item.SecondParameterExtracted;
                            // Indicator data must parse as a double, using the current culture
                            // because no culture is passed; non-numeric data such as "fast" skips
                            // the item.
                            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(data) && double.TryParse(data, out dataAsFloatingPoint))
                            {
                                name = name.ToLowerInvariant(); // NOTE: we store the name in all lower case because in a few areas this is essential to ensure no duplicates occur (i.e.: dictionaries are NOT case sensitive)
                                if (null == dictionaryIndicators)
                                {
                                    dictionaryIndicators = new Dictionary<string, double>();
                                }
                                if (!dictionaryIndicators.ContainsKey(name)) // NOTE: only the 1st occurrence of any name is used (others, if any, are ignored)
                                {
                                    dictionaryIndicators[name] = dataAsFloatingPoint;
                                    hasIndicatorsOrTracepoints = true;
                                }
                            }
                        }
                        break;

                    case SyntheticTransactionVerb.SetTracepoint:
                        if (item.IsSecondParameterExtracted) // NOTE: this check is to prevent legacy tracepoints with a blank name and no data from appearing
                        {
                            name = item.FirstParameterExtracted;
                            data = item.SecondParameterExtracted;
                            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(data))
                            {
                                name = name.ToLowerInvariant(); // NOTE: we store the name in all lower case because in a few areas this is essential to ensure no duplicates occur (i.e.: dictionaries are NOT case sensitive)
                                if (null == dictionaryTracepoints)
                                {
                                    dictionaryTracepoints = new Dictionary<string, string>();
                                }
                                if (!dictionaryTracepoints.ContainsKey(name)) // NOTE: only the 1st occurrence of any name is used (others, if any, are ignored)
                                {
                                    dictionaryTracepoints[name] = data;
                                    hasIndicatorsOrTracepoints = true;
                                }
                            }
                        }
                        break;
                }
            }

            return hasIndicatorsOrTracepoints;
        }

        /// <summary>
        /// Returns null when the key was never set, so callers can tell "not set" from zero.
        /// </summary>
        private int? GetConfigOverrideValue(string key)
        {
            int? value = null;
            int data;
            if (_dictionaryConfigOverrides.TryGetValue(key, out data))
            {
                value = data;
            }

            return value;
        }

        private string GetNavigateUrlForNavigate(SyntheticTransactionStepItem lastItem, string parentUrl, bool useUrlEncodingForPostData, out string postData, out AvailableTextFormatType postDataFormatType)
        {
            string verbNavigateUrl = lastItem.FirstParameter;
            string navigateUrl = ValidateUrl(verbNavigateUrl, parentUrl);
            // An empty destination throws here for open. For openWhile the null URL is returned,
            // and the null check in GetNavigateUrl then raises the error.
            if (string.IsNullOrEmpty(navigateUrl))
            {
                if (SyntheticTransactionVerb.OpenWhile != lastItem.Verb)
                {
                    throw new SyntheticTransactionException(WinHttpErrorCode.NavigationDestinationNotSpecified, string.Format(CultureInfo.InvariantCulture, @"The transaction step has an invalid navigation destination ""{0}"".", verbNavigateUrl));
                }
            }

            // Post data is URL-encoded only when the Content-Type allows it and the format is
            // Text; hex and base64 data pass through as stored.
            if (useUrlEncodingForPostData && (this._navigatePostDataFormatType == AvailableTextFormatType.Text))
            {
                postData = UrlUtility.UrlEncodeData(this.NavigatePostData);
            }
            else
            {
                postData = this.NavigatePostData;
            }

            // A format is reported only when there is data to send; otherwise Text is returned,
            // whatever setNavigatePostData chose.
            if (!string.IsNullOrEmpty(postData))
            {
                postDataFormatType = _navigatePostDataFormatType;
            }
            else
            {
                postDataFormatType = AvailableTextFormatType.Text;
            }

            return navigateUrl;
        }

        /// <summary>
        /// Passed as a callback to GetSelectIndexByOptionLocator. For each option it builds a
        /// dictionary of value, label (inner text) and id, using null for a missing attribute so
        /// that an absent value differs from an empty one.
        /// </summary>
        public List<Dictionary<string, string>> GetListOptionElementAttributeDictionaries(object xmlNodeListObject)
        {
            var xmlNodeList = xmlNodeListObject as XmlNodeList;
            var optionElementAttributeDictionaries = new List<Dictionary<string, string>>(xmlNodeList.Count);
            Dictionary<string, string> dictionaryOptionElements;
            foreach (XmlElement option in xmlNodeList)
            {
                dictionaryOptionElements = new Dictionary<string, string>();
                dictionaryOptionElements.Add("value", (option.HasAttribute("value") ? option.GetAttribute("value") : null));
                dictionaryOptionElements.Add("label", option.InnerText);
                dictionaryOptionElements.Add("id", (option.HasAttribute("id") ? option.GetAttribute("id") : null));
                optionElementAttributeDictionaries.Add(dictionaryOptionElements);
            }
            return optionElementAttributeDictionaries;
        }

        /// <summary>
        /// Finds the form on the previous page and replays the previous step's type and select
        /// items into the parsed copy. It then collects the form fields and returns the action URL,
        /// putting the fields into postDataUrlEncoded for POST or appending them to the URL for
        /// GET.
        /// </summary>
        private string GetNavigateUrlForSubmitForm(SyntheticTransactionStepItem lastItem, string parentUrl, string parentUrlHtmlContent, ref string postDataUrlEncoded)
        {
            if (string.IsNullOrEmpty(parentUrlHtmlContent))
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.TransactionImpactingErrorSubmitFormError, "No data was detected upon which to do a 'submitForm'.", lastItem, false);
            }

            string navigateUrl = null;

            // LoadXml throws on unparseable HTML and returns null for empty content, though empty
            // content has already been rejected above.
            XmlDocument documentXml = LoadXml(parentUrlHtmlContent);
            var rootElementXml = documentXml?.DocumentElement;

            XmlElement formRoot = null;
            string formXPath;
            string formAction = null;
            string query;
            bool isFormMethodPost = true;
            if (null != rootElementXml)
            {
                // get target formXPath from script
                formXPath = SeleniumUtility.AdaptLocationQuery(lastItem.FirstParameter);
                // The script's locator is adapted to XPath. A matching form counts only if it has
                // an action; otherwise the fallback below is tried.
                if (!string.IsNullOrEmpty(formXPath))
                {
                    formRoot = rootElementXml.SelectSingleNode(formXPath) as XmlElement; // NOTE: this can result in an exception if 'formXPath' is invalid for the HTML content present
                    if (null != formRoot)
                    {
                        if (!GetFormContent(formRoot, out formAction, out isFormMethodPost))
                        {
                            // NOTE: we failed to get an action and/or method for the form indicated
                            formRoot = null;
                        }
                    }
                }

                // Fallback: the first form with an action attribute anywhere in the document.
                if (null == formRoot)
                {
                    formXPath = "//form[@action]";
                    formRoot = rootElementXml.SelectSingleNode(formXPath) as XmlElement;
                    if (null != formRoot)
                    {
                        if (!GetFormContent(formRoot, out formAction, out isFormMethodPost))
                        {
                            // NOTE: we failed to get an action and/or method for the form indicated
                            formRoot = null;
                        }
                    }
                }
            }

            if (null == formRoot)
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.TransactionImpactingErrorSubmitFormError, "No 'FORM' element was detected upon which to do a 'submit'.", lastItem, false);
            }

            // The action is resolved against the parent URL, so a relative action such as "login"
            // becomes absolute.
            navigateUrl = ValidateUrl(formAction, parentUrl);
            if (null == navigateUrl)
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.TransactionImpactingErrorSubmitFormError, string.Format(CultureInfo.InvariantCulture, @"An invalid action was detected in the 'FORM' element upon which to do a 'submit' (action=""{0}"").", formAction), lastItem, false);
            }

            // gather form variable and default setting for overrides
            IDictionary<string, string> dictionaryParameters = new SortedDictionary<string, string>();

            // apply any pre-process step items that will have impact on the form parsed; e.g.: "type(//form//input[@name='to'], some value)"
            var prevStepItems = _stepPrevious?._listItems;
            // Yields zero when there is no previous step, so the loop does not run for the first
            // step.
            int prevStepItemsCount = prevStepItems?.Count ?? default;
            SyntheticTransactionStepItem stepItem;
            string key;
            string value;

            StringBuilder sb = new StringBuilder();

            // Field values are applied by editing the parsed document in memory, so
            // GetFormContentParameters later reads them as if the user had entered them. Locators
            // are evaluated from the document root, not from the chosen form.
            for (int index = 0; index < prevStepItemsCount; ++index)
            {
                stepItem = prevStepItems[index];
                // The previous step's navigation item is skipped, as are items without a first
                // parameter.
                if (stepItem.IsStartOfStep)
                {
                    continue;
                }

                key = stepItem.FirstParameter;
                value = stepItem.SecondParameter ?? string.Empty;
                if (null == key)
                {
                    continue;
                }

                switch (stepItem.VerbSelenium)
                {
                    // A select locator that misses, or that hits a non-select element, is ignored
                    // without error.
                    case SeleniumVerb.Select:
                        // select, html element path (from the form detected), setting is from script (value)
                        XmlElement selectField = rootElementXml.SelectSingleNode(key) as XmlElement;

                        if (null != selectField && String.Equals("select", selectField.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            XmlNodeList optionElements = selectField.SelectNodes("option");
                            int optionIndex = 0;

                            int optionCount = optionElements.Count;
                            XmlElement option;
                            if (null != value)
                            {
                                // value is never null here because of the ?? above. A result of -1
                                // means no option matched the locator.
                                optionIndex = SyntheticTransactionUtility.GetSelectIndexByOptionLocator(value, GetListOptionElementAttributeDictionaries, optionElements);
                            }

                            if (0 < optionCount)
                            {
                                // A single select first has every selected flag removed, so only
                                // the chosen option stays selected; a multiple select keeps its
                                // existing selections.
                                if (null == selectField.GetAttributeNode("multiple"))
                                {
                                    for (int i = 0; i < optionCount; i++)
                                    {
                                        option = optionElements[i] as XmlElement;
                                        option.RemoveAttribute("selected");
                                    }
                                }

                                // The index is checked only when the select has options; a select
                                // with no options is left as it is.
                                if (-1 == optionIndex || optionCount <= optionIndex)
                                {
                                    throw new SyntheticTransactionException(WinHttpErrorCode.TransactionAStepDoesNotIncludeANavigationVerb, "The 'select' verb did not execute successfullly.", stepItem, true);
                                }
                                else
                                {
                                    option = optionElements[optionIndex] as XmlElement;
                                    option.SetAttribute("selected", "");
                                }
                            }
                        }

                        break;

                    // Unlike select, a type item whose locator finds nothing throws, which fails
                    // the whole submit.
                    case SeleniumVerb.Type:
                        var formField = rootElementXml.SelectSingleNode(key) as XmlElement;
                        if (null != formField)
                        {
                            switch (formField.Name.ToLowerInvariant())
                            {
                                case "textarea":
                                    formField.InnerText = value;
                                    break;

                                // The option whose value equals the typed text ignoring case is
                                // selected. If none matches, a single select ends with nothing
                                // selected.
                                case "select":
                                    // select, html element path (from the form detected), the option whose value matches the script's value
                                    XmlNodeList selectElements = formField.SelectNodes("option");
                                    int selectCount = selectElements.Count;
                                    XmlElement selectOption;
                                    if (0 < selectCount)
                                    {
                                        if (null == formField.GetAttributeNode("multiple"))
                                        {
                                            for (int i = 0; i < selectCount; i++)
                                            {
                                                selectOption = selectElements[i] as XmlElement;
                                                selectOption.RemoveAttribute("selected");
                                            }
                                        }

                                        for (int i = 0; i < selectCount; i++)
                                        {
                                            selectOption = selectElements[i] as XmlElement;
                                            if (string.Equals(selectOption.GetAttribute("value"), value, StringComparison.OrdinalIgnoreCase))
                                            {
                                                selectOption.SetAttribute("selected", string.Empty);
                                                break;
                                            }
                                        }
                                    }

                                    break;

                                // Setting the value attribute is what
                                // GetFormContentInputParameters reads back. Checkbox and radio
                                // states are not changed by a type item.
                                default: // <input type="text" .../> or default for any fields
                                    formField.SetAttribute("value", value);
                                    break;
                            }
                        }
                        else
                        {
                            throw new SyntheticTransactionException(WinHttpErrorCode.TransactionAStepDoesNotIncludeANavigationVerb, "The 'type' verb did not execute successfully.", stepItem, true);
                        }
                        break;
                }
            }

            // populate required fields by default
            GetFormContentParameters(formRoot, dictionaryParameters);

            // format overrides and container of all form
            if (0 < dictionaryParameters.Count)
            {
                // The sorted dictionary orders fragments by field name, so the query is
                // alphabetical by name, not in form order. For example, fields b and a yield
                // "a=...&b=...".
                foreach (KeyValuePair<string, string> kvp in dictionaryParameters)
                {
                    if (0 < sb.Length)
                    {
                        sb.Append('&');
                    }
                    sb.Append(kvp.Value); // NOTE: Will concatenate the different form fields and prepare the query: e.g.: "firstname=john&lastname=smith"
                }

                query = sb.ToString();
                // When the form has no fields, neither the post data nor the URL changes.
                if (isFormMethodPost)
                {
                    postDataUrlEncoded = query;
                }
                else
                {
                    // NOTE: for the 'GET' method, the form data is sent through the query portion of the URL
                    int indexQueryBegin = navigateUrl.LastIndexOf('?');
                    if (-1 == indexQueryBegin)
                    {
                        // NOTE: the URL has no query part, append question mark
                        navigateUrl = string.Format(CultureInfo.InvariantCulture, "{0}?{1}", navigateUrl, query);
                    }
                    else if (indexQueryBegin == (navigateUrl.Length - 1))
                    {
                        // NOTE: the URL ends with the query indicator (question mark), append query as is
                        navigateUrl = string.Format(CultureInfo.InvariantCulture, "{0}{1}", navigateUrl, query);
                    }
                    else
                    {
                        // NOTE: the URL has a query part, append ampersand
                        navigateUrl = string.Format(CultureInfo.InvariantCulture, "{0}&{1}", navigateUrl, query);
                    }
                }
            }

            return navigateUrl;
        }

        /// <summary>
        /// Resolves the link that a click-and-wait item targets on the previous page into an
        /// absolute URL, throwing if no anchor with a non-empty href is found.
        /// </summary>
        private string GetNavigateUrlForClickAndWait(SyntheticTransactionStepItem lastItem, string parentUrl, string parentUrlHtmlContent)
        {
            string navigateUrl = null;
            string hRef = null;

            // Empty content makes LoadXml return null, which leaves the href null and leads to the
            // throw below.
            XmlDocument documentXml = LoadXml(parentUrlHtmlContent);
            var rootElementXml = documentXml?.DocumentElement;

            if (null != rootElementXml)
            {
                hRef = GetAnchorHRefForClickAndWait(rootElementXml, lastItem.FirstParameter, lastItem.RegexLink);
            }

            if (string.IsNullOrEmpty(hRef))
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.TransactionImpactingErrorClickAndWaitError, "No 'A' element was detected upon which to do a 'clickAndWait'.", lastItem, false);
            }

            navigateUrl = ValidateUrl(hRef, parentUrl);
            if (null == navigateUrl)
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.TransactionImpactingErrorClickAndWaitError, string.Format(CultureInfo.InvariantCulture, @"An invalid location was detected in the 'A' element upon which to do a 'clickAndWait' (href=""{0}"").", hRef), lastItem, false);
            }

            return navigateUrl;
        }

        /// <summary>
        /// Registers a headers-all key and returns false if it is already present. Keys are
        /// compared case-sensitively, so "Accept" and "accept" both get through.
        /// </summary>
        private bool TryAddToRequestHeadersAll(string key)
        {
            bool canAdd = true;
            if (null == _dictionaryRequestHeadersAll)
            {
                _dictionaryRequestHeadersAll = new Dictionary<string, bool>();
            }
            else if (_dictionaryRequestHeadersAll.ContainsKey(key))
            {
                canAdd = false;
            }
            if (canAdd)
            {
                _dictionaryRequestHeadersAll[key] = true;
            }

            return canAdd;
        }

        /// <summary>
        /// Starts at indexStart and stops at the first item that reports an XPath locator; a start
        /// at or past the end gives false.
        /// </summary>
        private bool HasXPathLocatorFromIndex(int indexStart)
        {
            bool hasXPathLocator = false;
            int count = _listItems.Count;
            for (int index = indexStart; !hasXPathLocator && (index < count); index++)
            {
                hasXPathLocator = _listItems[index].HasXPathLocator;
            }

            return hasXPathLocator;
        }

        /// <summary>
        /// The flag decides which item property is tested; the scan stops at the first true result.
        /// </summary>
        private bool HasXPathLocatorComplexFromIndex(int indexStart, bool useXPathSegment)
        {
            bool hasXPathLocatorComplex = false;
            int count = _listItems.Count;
            for (int index = indexStart; !hasXPathLocatorComplex && (index < count); index++)
            {
                if (useXPathSegment)
                {
                    hasXPathLocatorComplex = _listItems[index].HasXPathLocatorComplexViaXPathSegment;
                }
                else
                {
                    hasXPathLocatorComplex = _listItems[index].HasXPathLocatorComplex;
                }
            }

            return hasXPathLocatorComplex;
        }

        /// <summary>
        /// Legacy and None monitor types keep every step name. Any other type keeps only the
        /// primary name and the first setStepName item, which also disables GetNextDynamicStepName.
        /// </summary>
        private void FilterDuplicateSetStepNames(AvailableMonitorType monitorType)
        {
            switch (monitorType)
            {
                case AvailableMonitorType.None:
                case AvailableMonitorType.LegacyWebRecorderBrowserReplay:
                case AvailableMonitorType.LegacyHtmlReplay319:
                    break; // NO CHANGE, persist existing "StepName(...,...,...)" entries as is

                default:
                    if (1 < _listStepNames.Count)
                    {
                        _listStepNames.RemoveRange(1, _listStepNames.Count - 1);
                        int countItems = _listItems.Count;
                        int countSetStepNames = 0;
                        for (int localIndex = 0; localIndex < countItems; localIndex++)
                        {
                            // The first setStepName found is kept. Each later one is removed, and
                            // the index is stepped back so the item that moves into its slot is
                            // examined too; for example, three setStepName items leave only the
                            // first.
                            if (_listItems[localIndex].Verb == SyntheticTransactionVerb.SetStepName)
                            {
                                if (0 < countSetStepNames++)
                                {
                                    _listItems.RemoveAt(localIndex--);
                                    countItems--;
                                }
                            }
                        }
                    }
                    break;
            }
        }

        #endregion Methods
    }
}
