/*
 * Expands macro keywords in synthetic test text into concrete values such as location details,
 * random numbers, shared variables, credentials, URL parts and formatted timestamps. A ComposeData
 * overload builds a MacroData that carries the context for one composition and hands its
 * HandleMacro to StringUtility.ComposeMacroData as the handler. HandleMacro first expands nested
 * macros inside each parameter, then ConvertMacroKeywordToData selects a value by keyword. Time
 * keywords pick a date, which may be random within a range built by GetDateRangeOffset, and record
 * it in a reference dictionary keyed by order, so a later ref(n) can reuse it. Sequential lists
 * keep a rotation position per distinct value list across calls.
 */
using MivoRia.Common.Core.Exceptions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF0215;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

#nullable enable
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

public static class SyntheticNodeMacroUtility
{
    #region Class fields

    /// <summary>
    /// Default inclusive-looking bounds for RandomInteger, used whenever the parameters do not
    /// supply two distinct parseable numbers.
    /// </summary>
    public const int RandomDefaultMax = 999999999;
    public const int RandomDefaultMin = 100000001;

    /// <summary>
    /// Values returned by the IpAddressType keyword, chosen from the location's IsAllowedIPv6 flag.
    /// </summary>
    public const string IPV4 = "ipv4";
    public const string IPV6 = "ipv6";

    /// <summary>
    /// Threshold for numeric range parameters in GetDateRangeOffset: a number from -2000 up to but
    /// not including 2000 is a day offset, 2000 or more is parsed as a date string, and anything
    /// below -2000 leaves the date unchanged.
    /// </summary>
    private const int MaxTimeFormatRangeOffset = 2000;

    /// <summary>
    /// Maps each lowercase MacroKeyword name to its value; lookups lowercase the incoming keyword,
    /// so matching is case-insensitive.
    /// </summary>
    private static readonly Dictionary<string, MacroKeyword> _dictionaryMacroKeywords;
    /// <summary>
    /// Same lowercase-name mapping for MacroKeywordTimeFormat values.
    /// </summary>
    private static readonly Dictionary<string, MacroKeywordTimeFormat> _dictionaryMacroKeywordsTimeFormat;

    /// <summary>
    /// Matches a whole format of the form datetime(...); group 1 is handed to DateTime.ToString
    /// instead of the custom token parser.
    /// </summary>
    private static readonly Regex RegexTimeFormatByDateTime;
    /// <summary>
    /// Matches add(unit N), sub(unit N) or offset(unit N) followed by any remainder; group 3 is
    /// digits only, so direction comes from add or sub, and group 4 may start with '.' to chain
    /// another step.
    /// </summary>
    private static readonly Regex RegexTimeFormatOffsetParameter;
    /// <summary>
    /// Matches a trailing day adjustment such as "+0.5" or "- 2" after a ref or an offset chain.
    /// </summary>
    private static readonly Regex RegexTimeFormatPostRefParameters;
    /// <summary>
    /// Matches ref(n) plus a remainder; n is a key into the time reference dictionary filled by
    /// ConvertMacroKeywordTimeFormatToData.
    /// </summary>
    private static readonly Regex RegexTimeFormatRefParameter;

    #region class constructors

    static SyntheticNodeMacroUtility()
    {
        RegexTimeFormatByDateTime = new Regex(@"^datetime\s*\((.+)\)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        RegexTimeFormatOffsetParameter = new Regex(@"^(add|sub|offset)\s*\(\s*([a-z]+)\s*(\d+)\s*\)(.*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        RegexTimeFormatPostRefParameters = new Regex(@"^([+-])\s*(\d+\.?\d*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        RegexTimeFormatRefParameter = new Regex(@"^ref\s*\(\s*(\d+)\s*\)(.*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        var types = Enum.GetValues(typeof(MacroKeyword));
        // Capacity is one more than the number of enum values; the indexer is used instead of Add
        // so a repeated name overwrites rather than throws.
        _dictionaryMacroKeywords = new Dictionary<string, MacroKeyword>(1 + types.Length);
        foreach (MacroKeyword type in types) _dictionaryMacroKeywords[type.ToString().ToLowerInvariant()] = type;

        types = Enum.GetValues(typeof(MacroKeywordTimeFormat));
        _dictionaryMacroKeywordsTimeFormat = new Dictionary<string, MacroKeywordTimeFormat>(1 + types.Length);
        foreach (MacroKeywordTimeFormat type in types) _dictionaryMacroKeywordsTimeFormat[type.ToString().ToLowerInvariant()] = type;
    }

    #endregion class constructors

    #endregion Class fields

    #region SequentialListData class

    /// <summary>
    /// Round-robin cursor over a fixed array of values; each instance keeps its own position,
    /// starting at the first element.
    /// </summary>
    public class SequentialListData
    {
        #region Properties

        private string[] _data;

        public string[] Data
        {
            get
            {
                return _data;
            }
            set
            {
                // Replacing Data does not reset the cursor; Rotate wraps back to the start on its
                // next call if the new array is shorter.
                if (value == null) throw new ArgumentException("The 'Data' value must not be null.");
                _data = value;
            }
        }

        #endregion Properties

        #region Instance data

        /// <summary>
        /// Position of the next value Rotate returns; it can equal the array length, and Rotate
        /// resets it before reading.
        /// </summary>
        private int _index;

        #endregion Instance data

        #region constructors

        public SequentialListData(string[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            _data = data;
        }

        #endregion constructors

        #region Methods

        /// <summary>
        /// Returns the current value and advances, wrapping to the start. For {"a","b","c"}
        /// successive calls return a, b, c, a. An empty array makes the read throw
        /// IndexOutOfRangeException.
        /// </summary>
        public string Rotate()
        {
            if (_index >= _data.Length) _index = 0;
            return _data[_index++];
        }

        #endregion Methods
    }

    #endregion SequentialListData class

    #region SequentialListDictionary class

    /// <summary>
    /// Holds one SequentialListData per distinct value list, keyed by the joined values, so the
    /// same list appearing in several macros shares one rotation.
    /// </summary>
    public class SequentialListDictionary : ICloneable
    {
        #region Class data

        private Dictionary<string, SequentialListData> _dictionary = new Dictionary<string, SequentialListData>();

        #endregion Class data

        #region Properties

        public int Count
        {
            get
            {
                return _dictionary.Count;
            }
        }

        #endregion Properties

        #region Constructors

        public SequentialListDictionary()
        {
        }
        /// <summary>
        /// Copies wrap the same Data arrays in new SequentialListData objects, so the copy shares
        /// the value arrays but every rotation restarts at the first value.
        /// </summary>
        public SequentialListDictionary(SequentialListDictionary copyFrom)
        {
            foreach (KeyValuePair<string, SequentialListData> kvp in copyFrom._dictionary)
            {
                _dictionary.Add(kvp.Key, new SequentialListData(kvp.Value.Data));
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Rebuilds the macro text for a sequential list: "${", the enum name, the key in
        /// parentheses, and "}". Merge returns this when it has no value to give, so the macro
        /// stays in the text.
        /// </summary>
        public static string GetSequentialListCommand(string key)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}({2}){3}",
                "${", MacroKeyword.SequentialList,
                key, '}');
        }

        #endregion Methods

        #region ICloneable Members

        /// <summary>
        /// Clone goes through the copy constructor, so cloned rotations start over rather than
        /// continuing where the source left off.
        /// </summary>
        public object Clone()
        {
            return new SequentialListDictionary(this);
        }

        #endregion ICloneable Members

        #region IMergeable Members

        public void Clear()
        {
            _dictionary.Clear();
        }

        /// <summary>
        /// The key is built from data joined with commas and quote characters, so equal lists in
        /// equal order map to one entry. With populate true the list is registered if new and the
        /// macro text is returned unchanged; with populate false a registered list yields its next
        /// rotated value, and an unregistered one again yields the macro text.
        /// </summary>
        public string Merge(
            string[] data, bool populate)
        {
            string? ret = null;
            string key = StringUtility.Join(data, ',', '"', true, false);

            if (populate)
            {
                if (!_dictionary.TryGetValue(key, out _)) _dictionary.Add(key, new SequentialListData(data));
            }
            else if (_dictionary.TryGetValue(key, out SequentialListData? sequentialListData))
            {
                ret = sequentialListData.Rotate();
            }

            if (ret == null) ret = GetSequentialListCommand(key);
            return ret;
        }

        #endregion IMergeable Members
    }

    #endregion SequentialListDictionary class

    #region MacroData class

    /// <summary>
    /// Per-composition context passed as a callback: it carries the time, test, location,
    /// sequential lists, child URL and switches that decide which keywords resolve.
    /// </summary>
    internal class MacroData
    {
        #region Properties

        /// <summary>
        /// Three-way switch: true resolves only the authentication and SequentialList keywords;
        /// false resolves everything except the authentication keywords, which report status false;
        /// null resolves everything.
        /// </summary>
        private bool? AllowUserNamePasswordOnly
        {
            get;
            set;
        }
        private bool AllowIfSwitch
        {
            get;
            set;
        }
        private bool ApplyUrlEncode
        {
            get;
            set;
        }
        private string? ChildUrl
        {
            get;
            set;
        }
        /// <summary>
        /// Read back by callers after conversion, because a time conversion can create a new
        /// dictionary when none was passed in.
        /// </summary>
        internal IDictionary<int, DateTime>? DicitonaryTimeFormatReferences => _dictionaryTimeFormatReferences;
        private bool PopulateSequentialListDictionary
        {
            get;
            set;
        }
        private short SyntheticLocationId
        {
            get;
            set;
        }
        private SequentialListDictionary? SequentialListDictionary
        {
            get;
            set;
        }
        private SyntheticNodeTest? Test
        {
            get;
            set;
        }
        private DateTime? UtcNow
        {
            get;
            set;
        }

        #endregion Properties

        #region Instance data

        /// <summary>
        /// Times recorded by earlier time macros in this composition, passed by ref so a newly
        /// created dictionary is kept for later macros.
        /// </summary>
        private IDictionary<int, DateTime>? _dictionaryTimeFormatReferences = null;

        #endregion Instance data

        #region Constructors

        internal MacroData(DateTime? utcNow, SyntheticNodeTest? test,
            short syntheticLocationId, SequentialListDictionary? sequentialListDictionary,
            bool populateSequentialListDictionary, string? childUrl, bool? allowUserNamePasswordOnly,
            bool applyUrlEncode, IDictionary<int, DateTime>? dictionaryTimeFormatReferences = null, bool allowIfSwitch = false)
        {
            UtcNow = utcNow;
            Test = test;
            SyntheticLocationId = syntheticLocationId;
            SequentialListDictionary = sequentialListDictionary;
            PopulateSequentialListDictionary = populateSequentialListDictionary;
            ChildUrl = childUrl;
            AllowUserNamePasswordOnly = allowUserNamePasswordOnly;
            ApplyUrlEncode = applyUrlEncode;
            _dictionaryTimeFormatReferences = dictionaryTimeFormatReferences;
            AllowIfSwitch = allowIfSwitch;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Unknown keywords return false with a null result. For a known keyword each parameter is
        /// first expanded in place with this same handler, so inner macros are resolved before the
        /// outer one uses their text.
        /// </summary>
        internal bool HandleMacro(string keyword, string[] parameters, out string? result)
        {
            result = null;
            string keyWord = keyword.ToLowerInvariant();
            bool status = _dictionaryMacroKeywords.TryGetValue(keyWord, out MacroKeyword macroKeyword);
            if (status)
            {
                int count = parameters != null ? parameters.Length : 0;
                if (0 < count)
                {
                    // Handle nested macros.
                    for (int i = 0; i < count; i++)
                    {
                        parameters[i] = StringUtility.ComposeMacroData(parameters[i], HandleMacro);
                    }
                }
                // The conversion can set status to false when the keyword is known but cannot be
                // resolved in this context.
                result = ConvertMacroKeywordToData(keyword, macroKeyword, parameters, ref status);
            }
            return status;
        }

        /// <summary>
        /// Starts from an empty string, so location keywords whose id is not positive or whose
        /// location is not found yield an empty value while status stays true. Keywords that cannot
        /// apply here set status to false instead.
        /// </summary>
        internal string ConvertMacroKeywordToData(string keyword, MacroKeyword macroKeyword,
            string[] parameters, ref bool status)
        {
            string ret = string.Empty;
            long[]? parametersLongs = null;
            FeederSyntheticLocation? feederSyntheticLocation;
            // Null and false both take the full switch; true takes the restricted switch below.
            if (!AllowUserNamePasswordOnly.GetValueOrDefault())
            {
                switch (macroKeyword)
                {
                    case MacroKeyword.ASN:
                        if (0 < SyntheticLocationId)
                        {
                            // Each location keyword looks the location up again through
                            // FeederSyntheticLocationJob.Find.
                            feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (feederSyntheticLocation != null)
                                ret = feederSyntheticLocation.AsnName ?? string.Empty;
                        }
                        break;
                    case MacroKeyword.ASNValue:
                        if (0 < SyntheticLocationId)
                        {
                            feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (feederSyntheticLocation != null && feederSyntheticLocation.AsnValue.HasValue)
                                ret = $"{feederSyntheticLocation.AsnValue.Value}";
                        }
                        break;
                    case MacroKeyword.CityId:
                        if (0 < SyntheticLocationId)
                        {
                            feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (feederSyntheticLocation != null) ret = $"{feederSyntheticLocation.GeographyCityId}";
                        }
                        break;
                    case MacroKeyword.CityName:
                        if (0 < SyntheticLocationId)
                        {
                            feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (feederSyntheticLocation != null)
                                ret = feederSyntheticLocation.GeographyCityName ?? string.Empty;
                        }
                        break;
                    case MacroKeyword.ContinentName:
                        if (0 < SyntheticLocationId)
                        {
                            feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (feederSyntheticLocation != null) ret = feederSyntheticLocation.ContinentName ?? string.Empty;
                        }
                        break;
                    case MacroKeyword.CountryName:
                        if (0 < SyntheticLocationId)
                        {
                            feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (feederSyntheticLocation != null) ret = feederSyntheticLocation.CountryName ?? string.Empty;
                        }
                        break;
                    case MacroKeyword.SharedVariable:
                        // Needs a test, a cache instance and at least one parameter; the first
                        // parameter is looked up as a variable of the test's division.
                        if (Test != null && DivisionGlobalVariableDataCacheJob.Instance != null && parameters != null && 0 < parameters.Length)
                        {
                            DivisionGlobalVariableDataCacheJob.Instance.Lookup(Test.DivisionId, parameters[0], out ret);
                        }
                        else
                        {
                            status = false;
                        }
                        break;
                    case MacroKeyword.ChildUrlAuthority:
                        // The ChildUrl keywords resolve only when a child URL was supplied, as in
                        // the ComposeData(data, childUrl) overload; otherwise status is false.
                        if (!string.IsNullOrEmpty(ChildUrl)) ret = UrlUtility.GetAuthorityFromUrl(ChildUrl);
                        else status = false;
                        break;
                    case MacroKeyword.ChildUrlHost:
                        if (!string.IsNullOrEmpty(ChildUrl)) ret = UrlUtility.GetHostFromUrl(ChildUrl);
                        else status = false;
                        break;
                    case MacroKeyword.ChildUrlPath:
                        if (!string.IsNullOrEmpty(ChildUrl)) ret = UrlUtility.GetPathFromUrl(ChildUrl);
                        else status = false;
                        break;
                    case MacroKeyword.ChildUrlPathAndQuery:
                        if (!string.IsNullOrEmpty(ChildUrl)) ret = UrlUtility.GetPathAndQueryFromUrl(ChildUrl);
                        else status = false;
                        break;
                    case MacroKeyword.ChildUrlQuery:
                        if (!string.IsNullOrEmpty(ChildUrl)) ret = UrlUtility.GetQueryFromUrl(ChildUrl);
                        else status = false;
                        break;
                    case MacroKeyword.ChildUrlAuthorityPathAndQuery:
                        if (!string.IsNullOrEmpty(ChildUrl)) ret = UrlUtility.GetAuthorityPathAndQueryFromUrl(ChildUrl);
                        else status = false;
                        break;
                    case MacroKeyword.If:
                        // If and Switch resolve only when AllowIfSwitch is set, and pass
                        // HandleMacro on to LogicNode so macros in the branches expand with the
                        // same context.
                        if (AllowIfSwitch)
                        {
                            ret = LogicNode.HandleMacroUsingIf(parameters, HandleMacro, false, false);
                        }
                        else
                        {
                            status = false;
                        }
                        break;
                    case MacroKeyword.IpAddressType:
                        if (0 < SyntheticLocationId)
                        {
                            feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (feederSyntheticLocation != null)
                                ret = feederSyntheticLocation.IsAllowedIPv6 ? IPV6 : IPV4;
                        }
                        break;
                    case MacroKeyword.IspId:
                        feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                        if (feederSyntheticLocation != null) ret = $"{feederSyntheticLocation.InternetServiceProviderId}";
                        break;
                    case MacroKeyword.IspName:
                        feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                        if (feederSyntheticLocation != null)
                            ret = feederSyntheticLocation.InternetServiceProviderName ?? string.Empty;
                        break;
                    case MacroKeyword.LocationId:
                        if (0 < SyntheticLocationId) ret = $"{SyntheticLocationId}";
                        break;
                    case MacroKeyword.LocationIpAddress:
                        // Taken from the test itself rather than from the location lookup.
                        if (Test != null && !string.IsNullOrEmpty(Test.SyntheticLocationIpAddress))
                            ret = Test.SyntheticLocationIpAddress;
                        break;
                    case MacroKeyword.LocationLatitude:
                        if (0 < SyntheticLocationId)
                        {
                            feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (feederSyntheticLocation != null && feederSyntheticLocation.GeographyCityLatitude.HasValue)
                                ret = $"{feederSyntheticLocation.GeographyCityLatitude.Value}";
                        }
                        break;
                    case MacroKeyword.LocationLongitude:
                        if (0 < SyntheticLocationId)
                        {
                            feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (feederSyntheticLocation != null && feederSyntheticLocation.GeographyCityLongitude.HasValue)
                                ret = $"{feederSyntheticLocation.GeographyCityLongitude.Value}";
                        }
                        break;
                    case MacroKeyword.LocationName:
                        if (0 < SyntheticLocationId)
                        {
                            feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (feederSyntheticLocation != null) ret = feederSyntheticLocation.Name;
                        }
                        break;
                    case MacroKeyword.LocationNetworkType:
                        if (0 < SyntheticLocationId)
                        {
                            feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (feederSyntheticLocation != null)
                                ret = $"{(AvailableSyntheticNetworkType)feederSyntheticLocation.SyntheticNetworkTypeId}";
                        }
                        break;
                    case MacroKeyword.RandomInteger:
                        // Unparseable entries are dropped, so "5, x, 10" gives {5, 10} and a
                        // random long from that pair; "7, 7" or a single number falls back to the
                        // default range.
                        if (parameters != null)
                            parametersLongs = ConvertParametersToLongs(parameters);
                        if (parametersLongs == null || 2 != parametersLongs.Length || parametersLongs[0] == parametersLongs[1])
                        {
                            ret = $"{RandomizeUtility.RandomInt(RandomDefaultMin, RandomDefaultMax, true)}";
                        }
                        else
                        {
                            ret = $"{RandomizeUtility.RandomLong(parametersLongs[0], parametersLongs[1], true)}";
                        }
                        break;
                    case MacroKeyword.RandomUuidV4:
                        ret = Guid.NewGuid().ToString();
                        break;
                    case MacroKeyword.RandomValue:
                        if (parameters != null)
                        {
                            // Null entries become empty strings; an empty parameter array gives
                            // null here and the result stays empty.
                            parameters = FilterStringParameters(parameters);
                            if (parameters != null)
                            {
                                // With several values one is picked at random by index; a single
                                // value is returned as is.
                                if (1 < parameters.Length) ret = parameters[RandomizeUtility.RandomInt(0, parameters.Length, false)];
                                else ret = parameters[0];
                            }
                        }
                        break;
                    case MacroKeyword.StateName:
                        if (0 < SyntheticLocationId)
                        {
                            feederSyntheticLocation = FeederSyntheticLocationJob.Find(SyntheticLocationId);
                            if (feederSyntheticLocation != null) ret = feederSyntheticLocation.StateName ?? string.Empty;
                        }
                        break;
                    case MacroKeyword.AuthenticationUserName:
                        if (!AllowUserNamePasswordOnly.HasValue) TryGetAuthentication(Test, parameters, AvailableAuthenticationType.HttpClientCredential, false, out ret);
                        else status = false;
                        break;
                    case MacroKeyword.SequentialList:
                        if (parameters != null)
                        {
                            // Without a dictionary status is false so the macro text stays; with
                            // one, Merge either registers the list or returns its next value
                            // depending on PopulateSequentialListDictionary.
                            if (SequentialListDictionary != null) ret = SequentialListDictionary.Merge(parameters, PopulateSequentialListDictionary);
                            else status = false;
                        }
                        break;
                    case MacroKeyword.WindowCX:
                        if (parameters != null)
                        {
                            parameters = FilterStringParameters(parameters);
                            if (parameters != null)
                            {
                                // Picks by (SortedNodeIndex + RunIntervalOfWeekIndex) modulo the
                                // value count. With 3 values, node index 1 and interval index 4: 5
                                // % 3 = 2, the third value. Without a test, or with one value, the
                                // first is used.
                                if (1 < parameters.Length && Test != null)
                                    ret = parameters[(Test.SortedNodeIndex + Test.RunIntervalOfWeekIndex) % parameters.Length];
                                else ret = parameters[0];
                            }
                        }
                        break;
                    case MacroKeyword.WindowX:
                        if (parameters != null)
                        {
                            parameters = FilterStringParameters(parameters);
                            if (parameters != null)
                            {
                                // Like WindowCX but the interval index is scaled by the nodes per
                                // window. With 4 values, node index 1, interval index 2 and 3
                                // nodes: (1 + 2 * 3) % 4 = 3, the fourth value.
                                if (1 < parameters.Length && Test != null)
                                    ret = parameters[
                                        (Test.SortedNodeIndex + Test.RunIntervalOfWeekIndex *
                                         Test.CountTargetedNodesPerScheduleWindow) % parameters.Length];
                                else ret = parameters[0];
                            }
                        }
                        break;
                    case MacroKeyword.Switch:
                        if (AllowIfSwitch)
                        {
                            ret = LogicNode.HandleMacroUsingSwitch(parameters, HandleMacro, false, false);
                        }
                        else
                        {
                            status = false;
                        }
                        break;
                    case MacroKeyword.SyntheticTestId:
                        if (Test != null) ret = $"{Test.TestId}";
                        break;
                    case MacroKeyword.TimestampHumanReadableUtc:
                        // Timestamp keywords produce an empty string when no current time was
                        // given, as in the child URL overload.
                        if (UtcNow.HasValue)
                            ret = DateTimeUtility.GetString(UtcNow.Value,
                                DateTimeUtility.Format.H315_SpaceHourMinuteSecondMillisecond);
                        break;
                    case MacroKeyword.TimestampIsoUtc:
                        if (UtcNow.HasValue) ret = DateTimeUtility.GetEpochTimeString(UtcNow.Value, 0);
                        break;
                    case MacroKeyword.TimestampUnix:
                    case MacroKeyword.TimestampUnixTimeFormat:
                    case MacroKeyword.TimestampUnixTimeFormatTrim:
                        if (UtcNow.HasValue)
                        {
                            // Without parameters the three Unix keywords all give the plain
                            // Unix-epoch form; with parameters the keyword only selects the
                            // TimeType.
                            if (parameters == null || 0 == parameters.Length)
                            {
                                ret = DateTimeUtility.GetString(UtcNow.Value, DateTimeUtility.Format.H320_UnixAfterEpoch);
                            }
                            else
                            {
                                SyntheticNodeMacroUtility.TimeType timeType = macroKeyword switch
                                {
                                    MacroKeyword.TimestampUnixTimeFormat => TimeType.TimeFormat,
                                    MacroKeyword.TimestampUnixTimeFormatTrim => TimeType.TimeTrim,
                                    _ => TimeType.Time,
                                };
                                // The reference field is passed by ref, so the chosen time is
                                // recorded for later ref(n) use within this MacroData.
                                ret = ConvertMacroKeywordTimeFormatToData(UtcNow.Value, parameters, timeType, ref _dictionaryTimeFormatReferences);
                            }
                        }
                        break;
                    case MacroKeyword.AuthenticationToken:
                        if (!AllowUserNamePasswordOnly.HasValue) TryGetAuthentication(Test, parameters, AvailableAuthenticationType.HttpClientAcceptToken, true, out ret);
                        else status = false;
                        break;
                    case MacroKeyword.UrlEncode:
                        if (ApplyUrlEncode)
                        {
                            // Encodes the first parameter after nested expansion; with no
                            // parameters the result is empty. When ApplyUrlEncode is off status is
                            // false and the macro text is left in place.
                            if (0 < (parameters != null ? parameters.Length : 0))
                                ret = HttpUtility.UrlEncode(parameters![0] ?? string.Empty);
                        }
                        else
                        {
                            status = false;
                        }
                        break;
                    case MacroKeyword.AuthenticationPassword:
                        if (!AllowUserNamePasswordOnly.HasValue) TryGetAuthentication(Test, parameters, AvailableAuthenticationType.HttpClientCredential, true, out ret);
                        else status = false;
                        break;
                    // Keywords known to the dictionary but not handled here report status false.
                    default:
                        status = false;
                        break;
                }
            }
            else
            {
                // Restricted mode: only credentials and sequential lists resolve, and credentials
                // are resolved without the HasValue check used above.
                switch (macroKeyword)
                {
                    case MacroKeyword.AuthenticationUserName:
                        TryGetAuthentication(Test, parameters, AvailableAuthenticationType.HttpClientCredential,
                            false, out ret);
                        break;
                    case MacroKeyword.SequentialList:
                        if (parameters != null)
                        {
                            if (SequentialListDictionary != null) ret = SequentialListDictionary.Merge(parameters, PopulateSequentialListDictionary);
                            else status = false;
                        }
                        break;
                    case MacroKeyword.AuthenticationToken:
                        TryGetAuthentication(Test, parameters, AvailableAuthenticationType.HttpClientAcceptToken,
                            true, out ret);
                        break;
                    case MacroKeyword.AuthenticationPassword:
                        TryGetAuthentication(Test, parameters, AvailableAuthenticationType.HttpClientCredential,
                            true, out ret);
                        break;
                    default:
                        status = false;
                        break;
                }
            }
            return ret;
        }
        #endregion Methods
    }

    #endregion MacroData class

    #region TimeFormat class

    /// <summary>
    /// Selects how a time macro behaves: TimeFormat turns a single range parameter into a random
    /// time between it and now, and TimeTrim drops zero padding in the custom format.
    /// </summary>
    public enum TimeType
    {
        Time,
        TimeFormat,
        TimeTrim,
    }

    #endregion MacroData class

    #region Methods

    /// <summary>
    /// Lowercases the keyword before lookup, so any casing of a keyword name matches.
    /// </summary>
    public static bool TryCreate(string keyword, out MacroKeyword macroKeyword)
    {
        return _dictionaryMacroKeywords.TryGetValue(keyword.ToLowerInvariant(), out macroKeyword);
    }

    /// <summary>
    /// Trims each entry and keeps only those that parse, so {" 4", "x", null, "9"} gives {4, 9};
    /// returns null when nothing parses.
    /// </summary>
    public static int[]? ConvertParametersToIntegers(string[] parameters)
    {
        List<int> list = new List<int>();
        foreach (string? o in parameters)
        {
            if (o != null && int.TryParse(o.Trim(), out int i)) list.Add(i);
        }
        return 0 < list.Count ? list.ToArray() : null;
    }

    /// <summary>
    /// Same as ConvertParametersToIntegers but for long values, which RandomInteger uses so its
    /// bounds can exceed the int range.
    /// </summary>
    public static long[]? ConvertParametersToLongs(string[] parameters)
    {
        List<long> list = new List<long>();
        foreach (string? o in parameters)
        {
            if (o != null && long.TryParse(o.Trim(), out long l)) list.Add(l);
        }
        return 0 < list.Count ? list.ToArray() : null;
    }

    /// <summary>
    /// Keeps the length and replaces null entries with empty strings; returns null only for an
    /// empty array, which callers treat as no value.
    /// </summary>
    public static string[]? FilterStringParameters(string[] parameters)
    {
        List<string> list = new List<string>();
        for (int i = 0, count = parameters.Length; i < count; i++) list.Add(parameters[i] ?? string.Empty);
        return 0 < list.Count ? list.ToArray() : null;
    }

    /// <summary>
    /// Without a reference dictionary a ref(n) parameter never resolves and the date stays at
    /// utcNow.
    /// </summary>
    public static DateTime GetDateRangeOffset(DateTime utcNow, string parameter)
    {
        return GetDateRangeOffset(utcNow, parameter, null);
    }

    /// <summary>
    /// Turns one range parameter into a date. A number is a day offset or a date string; ref(n)
    /// starts from a recorded time; otherwise add/sub/offset steps chain with '.', and a trailing
    /// +/- days may follow. Example "add(d 1).sub(h 6) +0.5": plus one day, minus six hours, then
    /// plus half a day, giving utcNow plus 30 hours. Anything unmatched leaves utcNow.
    /// </summary>
    public static DateTime GetDateRangeOffset(DateTime utcNow, string parameter, IDictionary<int, DateTime>? dictionaryTimeFormatReferences)
    {
        var ret= utcNow;
        if (parameter != null) parameter = parameter.Trim();
        else parameter = string.Empty;
        string? parameterPostRef = null;
        if (!string.IsNullOrEmpty(parameter))
        {
            // Numbers below -2000 skip this branch and also match neither regex below, so they
            // leave utcNow unchanged.
            if (double.TryParse(parameter, out double doubleValue) && -MaxTimeFormatRangeOffset <= doubleValue)
            {
                try
                {
                    // A number of 2000 or more is handed to
                    // DateTimeUtility.ConvertStringToDateTimeUtc as date text; if it throws, ret
                    // stays utcNow.
                    if (MaxTimeFormatRangeOffset <= doubleValue)
                    {
                        ret = DateTimeUtility.ConvertStringToDateTimeUtc(parameter, true);
                    }
                    else
                    {
                        // Fractional offsets are allowed, so -1.5 moves back 36 hours.
                        ret=utcNow.AddDays(doubleValue);
                    }
                }
                catch (Exception)
                {
                    // empty
                }
            }
            else
            {
                int intValue;
                Match match = RegexTimeFormatRefParameter.Match(parameter);
                if (match.Success)
                {
                    // The ref path succeeds only if n parses and is already recorded; otherwise
                    // ret stays utcNow and the trailing +/- part is ignored, since
                    // parameterPostRef stays null.
                    if ((int.TryParse(match.Groups[1].ToString(), out intValue)) && (dictionaryTimeFormatReferences != null) &&
                        dictionaryTimeFormatReferences.TryGetValue(intValue, out DateTime dateTimeResult))
                    {
                        ret = dateTimeResult;
                        parameterPostRef = match.Groups[2].ToString().Trim();
                    }
                }
                else
                {
                    // Each pass applies one step to the running result, so steps build on each
                    // other from left to right.
                    while (true)
                    {
                        match = RegexTimeFormatOffsetParameter.Match(parameter);
                        if (!match.Success)
                        {
                            break;
                        }

                        var function = match.Groups[1].ToString().ToLowerInvariant();
                        // The unit keeps its original case, while the unit switches compare
                        // lowercase strings, so an uppercase unit matches the regex but changes
                        // nothing.
                        var offsetType = match.Groups[2].ToString();
                        // Digit strings too long for an int fail to parse; that step is skipped
                        // but the chain continues.
                        if (int.TryParse(match.Groups[3].ToString(), out intValue))
                        {
                            try
                            {
                                switch (function)
                                {
                                    case "offset":
                                        ret = HandleOffset(ret, offsetType, intValue);
                                        break;
                                    case "add":
                                        ret = HandleAddSubtract(ret, offsetType, intValue, true);
                                        break;
                                    case "sub":
                                        ret = HandleAddSubtract(ret, offsetType, intValue, false);
                                        break;
                                }
                            }
                            catch (Exception)
                            {
                                // Ignored.
                            }
                        }

                        // A remainder starting with '.' is stripped and parsed as the next step;
                        // any other remainder ends the loop and is tried as a trailing +/-
                        // adjustment.
                        parameterPostRef = match.Groups[4].ToString().Trim();
                        //Allow periodic chaining for multiple offset functions separted by '.'.
                        if (0 < parameterPostRef.Length && parameterPostRef[0].Equals('.'))
                        {
                            parameter = parameterPostRef.Substring(1).Trim();
                            parameterPostRef = parameter;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // A remainder that does not match the +/- form, such as leftover text, is ignored.
                if (!string.IsNullOrEmpty(parameterPostRef))
                {
                    match = RegexTimeFormatPostRefParameters.Match(parameterPostRef);
                    if (match.Success && double.TryParse(match.Groups[2].ToString(), out doubleValue))
                    {
                        if (match.Groups[1].ToString().Equals("-")) doubleValue = -doubleValue;
                        try
                        {
                            ret = ret.AddDays(doubleValue);
                        }
                        catch (Exception)
                        {
                            // empty
                        }
                    }
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Full composition with a test and location; allowUserNamePasswordOnly defaults to false,
    /// which leaves the authentication keywords unresolved unless null or true is passed.
    /// </summary>
    public static string? ComposeData(string data, DateTime utcNow, SyntheticNodeTest test, short syntheticLocationId, bool? allowUserNamePasswordOnly = false, bool applyUrlEncode = true, bool allowIfSwitch = false)
    {
        return ComposeData(data, utcNow, test, syntheticLocationId, null, true, null, allowUserNamePasswordOnly, applyUrlEncode, allowIfSwitch);
    }

    /// <summary>
    /// Child-URL-only composition: no time, test or location, so the ChildUrl and random keywords
    /// resolve while timestamp and location keywords give empty values.
    /// </summary>
    public static string? ComposeData(string data, string childUrl)
    {
        return ComposeData(data, null, null, 0, null, false, childUrl, false, true);
    }

    /// <summary>
    /// Composition that also feeds or reads a sequential list dictionary; it uses the false switch,
    /// so authentication keywords stay unresolved.
    /// </summary>
    public static string ComposeData(
        string data,
        DateTime utcNow, SyntheticNodeTest test, short syntheticLocationId,
        SequentialListDictionary sequentialListDictionary,
        bool populateSequentialListDictionary)
    {
        return ComposeData(data, utcNow, test, syntheticLocationId,
            sequentialListDictionary, populateSequentialListDictionary, null, false, true);
    }

    /// <summary>
    /// Builds a fresh MacroData with no reference dictionary, so ref(n) numbering starts at 0 for
    /// every call.
    /// </summary>
    public static string ComposeData(
        string data, DateTime? utcNow, SyntheticNodeTest? test, short syntheticLocationId,
        SequentialListDictionary? sequentialListDictionary,
        bool populateSequentialListDictionary, string? childUrl, bool? allowUserNamePasswordOnly,
        bool applyUrlEncode, bool allowIfSwitch = false)
    {
        MacroData macroData = new MacroData(
            utcNow, test, syntheticLocationId, sequentialListDictionary,
            populateSequentialListDictionary, childUrl, allowUserNamePasswordOnly,
            applyUrlEncode, null, allowIfSwitch);

        return StringUtility.ComposeMacroData(data, macroData.HandleMacro);
    }

    /// <summary>
    /// Converts one keyword directly: parameters are not expanded for nested macros and the status
    /// is discarded.
    /// </summary>
    public static string? ConvertMacroKeywordToData(MacroKeyword macroKeyword,
        DateTime utcNow, SyntheticNodeTest test, short syntheticLocationId, string[] parameters)
    {
        bool status = true;
        MacroData macroData = new MacroData(utcNow, test, syntheticLocationId, null, true, null, false, true, null);
        return macroData.ConvertMacroKeywordToData(macroKeyword.ToString(), macroKeyword, parameters, ref status);
    }

    /// <summary>
    /// Carries the time reference dictionary in and out, so ref(n) can point at times chosen by
    /// earlier separate calls.
    /// </summary>
    public static string? ConvertMacroKeywordToData(MacroKeyword macroKeyword,
        DateTime utcNow, SyntheticNodeTest test, short syntheticLocationId, string[] parameters,
        ref IDictionary<int, DateTime>? dictionaryTimeFormatReferences)
    {
        bool status = true;
        MacroData macroData = new MacroData(utcNow, test, syntheticLocationId, null, true, null, false, true, dictionaryTimeFormatReferences);
        string? ret = macroData.ConvertMacroKeywordToData(macroKeyword.ToString(), macroKeyword, parameters, ref status);
        dictionaryTimeFormatReferences = macroData.DicitonaryTimeFormatReferences;
        return ret;
    }

    public static string? ConvertMacroKeywordToData(MacroKeyword macroKeyword,
        DateTime utcNow, SyntheticNodeTest test, short syntheticLocationId, string[] parameters,
        SequentialListDictionary sequentialListDictionary, bool populateSequentialListDictionary)
    {
        bool status = true;
        MacroData macroData = new MacroData(utcNow, test, syntheticLocationId, sequentialListDictionary, populateSequentialListDictionary, null, false, true, null);
        return macroData.ConvertMacroKeywordToData(macroKeyword.ToString(), macroKeyword, parameters, ref status);
    }

    /// <summary>
    /// Most general single-keyword conversion: it exposes status and the updated reference
    /// dictionary to the caller.
    /// </summary>
    public static string ConvertMacroKeywordToData(string keyword, MacroKeyword macroKeyword,
        DateTime? utcNow, SyntheticNodeTest? test, short syntheticLocationId, string[] parameters,
        SequentialListDictionary? sequentialListDictionary, bool populateSequentialListDictionary,
        string? childUrl, ref IDictionary<int, DateTime>? dictionaryTimeFormatReferences,
        bool? allowUserNamePasswordOnly, bool applyUrlEncode, ref bool status, bool allowIfSwitch = false)
    {
        MacroData macroData = new MacroData(utcNow, test, syntheticLocationId, sequentialListDictionary,
            populateSequentialListDictionary, childUrl, allowUserNamePasswordOnly, applyUrlEncode, dictionaryTimeFormatReferences, allowIfSwitch);
        string ret = macroData.ConvertMacroKeywordToData(keyword, macroKeyword, parameters, ref status);
        dictionaryTimeFormatReferences = macroData.DicitonaryTimeFormatReferences;
        return ret;
    }

    /// <summary>
    /// parameters[0] is the format, [1] the range start and [2] the range end. Time with one range
    /// parameter uses that date exactly; TimeFormat with one, or any type with two, picks a random
    /// time in the range. Example TimeFormat {"dd", "-7"}: start is seven days ago, end is now, and
    /// a random moment between is formatted.
    /// </summary>
    public static string? ConvertMacroKeywordTimeFormatToData(DateTime utcNow, string[] parameters, TimeType timeType,
        ref IDictionary<int, DateTime>? dictionaryTimeFormatReferences)
    {
        int count = parameters != null ? parameters.Length : 0;
        if (0 == count) return string.Empty;

        string timeArg = parameters![0].Trim();
        // An empty format returns before recording, so it does not shift later ref(n) indexes.
        if (string.IsNullOrEmpty(timeArg)) return string.Empty;

        DateTime dateTimeNow = utcNow;
        if (1 < count)
        {
            DateTime rangeStart = GetDateRangeOffset(utcNow, parameters[1], dictionaryTimeFormatReferences);
            if (timeType == TimeType.TimeFormat || 2 < count)
            {
                // Both ends are computed from utcNow, not from each other; a missing end defaults
                // to now.
                DateTime rangeEnd = 2 < count ? GetDateRangeOffset(utcNow, parameters[2], dictionaryTimeFormatReferences) : utcNow;
                DateTimeUtility.VerifyDateRange(ref rangeStart, ref rangeEnd); // validate date range
                // The range goes through DateTimeUtility.VerifyDateRange first; a zero-length span
                // gives the start itself instead of calling the random generator.
                TimeSpan span = rangeEnd - rangeStart; // get interval in which to do random update
                if (!span.Equals(TimeSpan.Zero))
                    dateTimeNow = rangeStart.AddDays(RandomizeUtility.RandomDouble(0.0, span.TotalDays));
                else dateTimeNow = rangeStart;
            }
            else
            {
                dateTimeNow = rangeStart;
            }
        }

        // Keys follow insertion order: the first recorded time is 0 and the next is 1, so ref(0)
        // later returns the first one.
        if (dictionaryTimeFormatReferences == null) dictionaryTimeFormatReferences = new Dictionary<int, DateTime>();
        // _dictionaryTimeFormatReferences starts with 0 as key.
        dictionaryTimeFormatReferences[dictionaryTimeFormatReferences.Count] = dateTimeNow;
        return FormatTime(timeArg, dateTimeNow, timeType);
    }

    /// <summary>
    /// DateTime.MinValue means no timestamp and gives an empty string; with no parameters the given
    /// format is used, otherwise parameters[0] is formatted as a plain Time.
    /// </summary>
    public static string? HandleDateTime(DateTime timestamp, string[] parameters
        , DateTimeUtility.Format format = DateTimeUtility.Format.H320_UnixAfterEpoch)
    {
        string ret = string.Empty;
        if (!timestamp.Equals(DateTime.MinValue))
        {
           int count = parameters != null ? parameters.Length : 0;
            if (0 == count) ret = DateTimeUtility.GetString(timestamp, format);
            else ret = FormatTime(parameters![0], timestamp, TimeType.Time);
        }
        return ret;
    }

    /// <summary>
    /// A datetime(...) format uses .NET format strings; anything else goes through the lowercase
    /// token parser below.
    /// </summary>
    public static string FormatTime(string format, DateTime timestamp, TimeType timeType = TimeType.Time)
    {
        Match match = RegexTimeFormatByDateTime.Match(format);
        string ret;
        if (!match.Success)
        {
            ret = FormatTimeViaCustom(timestamp, format, timeType);
        }
        else
        {
            format = match.Groups[1].ToString().Trim();
            ret = FormatTimeViaDateTime(timestamp, format);
        }

        return ret;
    }

    /// <summary>
    /// Quote escapes are removed and the result formatted in the invariant culture; an invalid
    /// format throws inside and yields an empty string.
    /// </summary>
    public static string FormatTimeViaDateTime(DateTime timestamp, string format)
    {
        string ret = string.Empty;
        try
        {
            format = TextFile.UnescapeString(format, '"');
            ret=timestamp.ToString(format, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            // empty
        }

        return ret;
    }

    /// <summary>
    /// Tokens are matched case-insensitively: dd day, hh hour, mm month, mi minute, msc
    /// milliseconds, ss second, yyyy four-digit year, yy two-digit year. Other characters are
    /// copied in their original case. For day 5 and hour 7, "dd/hh" gives "05/07", or "5/7" with
    /// TimeTrim.
    /// </summary>
    public static string FormatTimeViaCustom(DateTime timestamp, string format, TimeType timeType)
    {
        string? unescapedFormat = TextFile.UnescapeString(format, '"');
        format = unescapedFormat.ToLowerInvariant();

        StringBuilder sb = new StringBuilder();
        char c;
        int count = format.Length;
        int i = 0;
        int j = 0;
        bool trim = timeType == TimeType.TimeTrim;
        while (i < count)
        {
            c = format[i++];
            j = i;
            switch (c)
            {
                case 'd':
                    if (i < count && format[i].Equals(c))
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, trim ? "{0}" : "{0:d2}", timestamp.Day);
                        i++;
                    }
                    break;
                case 'h':
                    if (i < count && format[i].Equals(c))
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, trim ? "{0}" : "{0:d2}", timestamp.Hour);
                        i++;
                    }
                    break;
                case 'm':
                    if (i < count)
                    {
                        switch (format[i])
                        {
                            case 'm':
                                sb.AppendFormat(CultureInfo.InvariantCulture, trim ? "{0}" : "{0:d2}", timestamp.Month);
                                i++;
                                break;
                            case 'i':
                                sb.AppendFormat(CultureInfo.InvariantCulture, trim ? "{0}" : "{0:d2}", timestamp.Minute);
                                i++;
                                break;
                            case 's':
                                if (i + 1 < count && format[i + 1].Equals('c'))
                                {
                                    sb.AppendFormat(CultureInfo.InvariantCulture, trim ? "{0}" : "{0:d3}", timestamp.Millisecond);
                                    i += 2;
                                }
                                break;
                        }
                    }
                    break;
                case 's':
                    if (i < count && format[i].Equals(c))
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, trim ? "{0}" : "{0:d2}", timestamp.Second);
                        i++;
                    }
                    break;
                case 'y':
                    // Four y's in a row give the full year; "yyy" gives the two-digit year
                    // followed by a literal 'y'.
                    if (i + 2 < count && i == format.IndexOf("yyy", i, StringComparison.Ordinal))
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, trim ? "{0}" : "{0:d4}", timestamp.Year);
                        i += 3;
                    }
                    else if (i < count && format[i].Equals(c))
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, trim ? "{0}" : "{0:d2}", timestamp.Year % 100);
                        i++;
                    }
                    break;
            }
            // When no token was consumed the character is copied from the unescaped text, keeping
            // its case, so a lone 'd' or an 'm' not followed by m, i or sc stays literal.
            if (i == j) sb.Append(unescapedFormat[j-1]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Span tokens: dd whole days, unpadded; hh, mi, ss the component padded to two digits, ms to
    /// three; ht, mit, st, mst floored total hours, minutes, seconds and milliseconds. For a span
    /// of one day, two hours and three minutes, "ht:mi" gives "26:03".
    /// </summary>
    public static string FormatTimeSpanViaCustom(TimeSpan span, string format, bool trim= false)
    {
        string? unescapedFormat = TextFile.UnescapeString(format, '"');
        format = unescapedFormat.ToLowerInvariant();

        StringBuilder sb = new StringBuilder();
        char c;
        int count = format.Length;
        int i = 0;
        int j = 0;
        while (i < count)
        {
            c = format[i++];
            j = i;
            switch (c)
            {
                case 'd':
                    if (i < count && format[i].Equals(c))
                    {
                        i++;
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", span.Days);
                    }
                    break;
                case 'h':
                    if (i < count)
                        switch (format[i])
                        {
                            case 'h':
                                i++;
                                sb.AppendFormat(CultureInfo.InvariantCulture, trim ? "{0}" : "{0:d2}", span.Hours);
                                break;
                            case 't':
                                i++;
                                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", (long)Math.Floor(span.TotalHours));
                                break;
                        }
                    break;
                case 'm':
                    if (i < count)
                        switch (format[i])
                        {
                            case 'i':
                                i++;
                                if (i < count && format[i].Equals('t'))
                                {
                                    i++;
                                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", (long)Math.Floor(span.TotalMinutes));
                                }
                                else
                                {
                                    sb.AppendFormat(CultureInfo.InvariantCulture, trim ? "{0}" : "{0:d2}", span.Minutes);
                                }

                                break;
                            case 's':
                                i++;
                                if (i < count && format[i].Equals('t'))
                                {
                                    i++;
                                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", (long)Math.Floor(span.TotalMilliseconds));
                                }
                                else
                                {
                                    sb.AppendFormat(CultureInfo.InvariantCulture, trim ? "{0}" : "{0:d3}", span.Milliseconds);
                                }

                                break;
                        }
                    break;
                case 's':
                    if (i < count)
                        switch (format[i])
                        {
                            case 's':
                                i++;
                                sb.AppendFormat(CultureInfo.InvariantCulture, trim ? "{0}" : "{0:d2}", span.Seconds);
                                break;
                            case 't':
                                i++;
                                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", (long)Math.Floor(span.TotalSeconds));
                                break;
                        }
                    break;
            }
            // Unmatched characters, including the 'm' of "mm", are copied in their original case.
            if (i == j) sb.Append(unescapedFormat[j - 1]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Sets one component to an absolute value rather than adding to it; values outside each unit's
    /// range leave the date unchanged. Unknown unit strings also leave it unchanged.
    /// </summary>
    static DateTime HandleOffset(DateTime dateTime, string offsetType, int offsetValue)
    {
        DateTime ret = dateTime;

        switch (offsetType)
        {
            case "dm":
                if (1 <= offsetValue && offsetValue <= 31)
                {
                    // Moves to day N; if N overshoots into the next month it steps back to that
                    // month's last day. From day 10 of a 30-day month, dm 31 gives day 1 of the
                    // next month, then day 30.
                    ret = ret.AddDays(offsetValue - ret.Day);
                    if (ret.Month > dateTime.Month)
                    {
                        ret = ret.AddDays(-ret.Day);
                    }
                }
                break;
            case "dw":
                // 1 is Sunday through 7 Saturday, since DayOfWeek counts Sunday as 0. From a
                // Wednesday, dw 1 moves back three days to Sunday.
                if (1 <= offsetValue && offsetValue <= 7) // Sunday = 0 ... Sat=6
                    ret = ret.AddDays(offsetValue - 1 - (int)ret.DayOfWeek);

                // If the move crossed into another month or year the result shifts a week the
                // other way to stay in the original month.
                if ((ret.Month > dateTime.Month && ret.Year >= dateTime.Year) || ret.Year > dateTime.Year) // Dec (old date) => Jan (new date due to day in new Range)
                {
                    ret = ret.AddDays(-7);
                }
                else if (ret.Month < dateTime.Month || ret.Year < dateTime.Year) // Jan (old date) => Dec (new date due to day in end of Old Date month)
                {
                    ret = ret.AddDays(7);
                }
                break;
            case "dy":
                if (1 <= offsetValue && offsetValue <= 366)
                {
                    // Moves to day-of-year N; 366 in a 365-day year lands on the first day of the
                    // next year and is pulled back one day to the last day of the original year.
                    ret = ret.AddDays(offsetValue - ret.DayOfYear);
                    if (ret.Year > dateTime.Year)
                    {
                        ret = ret.AddDays(-ret.Day);
                    }
                }
                break;
            case "my":
                if (1 <= offsetValue && offsetValue <= 12)
                    ret = ret.AddMonths(offsetValue - ret.Month);
                break;
            case "wm":
                if (1 <= offsetValue && offsetValue <= 5)
                {
                    // Week N is counted from the rounded week the current day falls in. From day
                    // 10, round(9 / 7) = 1, so wm 1 moves back 7 days to day 3. Overshooting
                    // forward clamps to the month's last day, backward to its first day.
                    ret = ret.AddDays(7 * (offsetValue - 1 - Math.Round((ret.Day - 1) / 7.0)));
                    if ((ret.Month > dateTime.Month && ret.Year >= dateTime.Year) || ret.Year > dateTime.Year) // Dec (old date) => Jan (new date due to day in new Range)
                    {
                        ret = ret.AddDays(-ret.Day);
                    }
                    else if (ret.Month < dateTime.Month || ret.Year < dateTime.Year) // Jan (old date) => Dec (new date due to day in end of Old Date month)
                    {
                        ret = ret.AddMonths(1);
                        ret = ret.AddDays(-(ret.Day - 1));
                    }
                }
                break;
            case "wy":
                if (1 <= offsetValue && offsetValue <= 52)
                {
                    // Same idea over the year with weeks 1 to 52; overshooting into the next year
                    // falls back to the last day of the previous month, and undershooting moves
                    // forward to the first day of the following month.
                    ret = ret.AddDays(7 * (offsetValue - 1 - Math.Round((ret.DayOfYear - 1) / 7.0)));
                    if (ret.Year > dateTime.Year)
                    {
                        ret = ret.AddDays(-ret.Day);
                    }
                    else if (ret.Year < dateTime.Year)
                    {
                        ret = ret.AddMonths(1);
                        ret = ret.AddDays(-(ret.Day - 1));
                    }
                }
                break;
            case "hd":
                if (0 <= offsetValue && offsetValue <= 23)
                    ret = ret.AddHours(offsetValue - ret.Hour);
                break;
            case "mh":
                if (0 <= offsetValue && offsetValue <= 59)
                    ret = ret.AddMinutes(offsetValue - ret.Minute);
                break;
            case "sh":
                if (0 <= offsetValue && offsetValue <= 59)
                    ret = ret.AddSeconds(offsetValue - ret.Second);
                break;
            case "y":
                if (1 <= offsetValue && offsetValue <= 9999)
                {
                    // Sets the year to N by adding the difference; years out of range throw, and
                    // GetDateRangeOffset catches that and keeps the previous value.
                    ret = ret.AddYears(offsetValue - dateTime.Year);
                }
                break;
        }
        return ret;
    }

    /// <summary>
    /// Adds or, for sub, subtracts a count of one unit: d, h, mo, mi, ms, s or y. Any other unit
    /// leaves the date unchanged.
    /// </summary>
    static DateTime HandleAddSubtract(DateTime dateTime, string offsetType, int offsetValue, bool add)
    {
        DateTime ret = dateTime;

        if (!add) offsetValue = -offsetValue;
        switch (offsetType)
        {
            case "d":
                ret = ret.AddDays(offsetValue);
                break;
            case "h":
                ret = ret.AddHours(offsetValue);
                break;
            case "mo":
                ret = ret.AddMonths(offsetValue);
                break;
            case "mi":
                ret = ret.AddMinutes(offsetValue);
                break;
            case "ms":
                ret = ret.AddMilliseconds(offsetValue);
                break;
            case "s":
                ret = ret.AddSeconds(offsetValue);
                break;
            case "y":
                ret = ret.AddYears(offsetValue);
                break;
        }
        return ret;
    }

    /// <summary>
    /// Returns false with an empty result when no test or no match is found; callers ignore the
    /// bool, so a failed lookup gives an empty string while status stays true.
    /// </summary>
    static bool TryGetAuthentication(SyntheticNodeTest? test, string[]? parameters, AvailableAuthenticationType authType, bool getPassword, out string ret)
    {
        ret = string.Empty;

        if (test == null) return false;

        var parametersFiltered = parameters != null ? FilterStringParameters(parameters) : null;
        bool parametersExist = 0 < (parametersFiltered?.Length ?? 0);

        // Without parameters, credential lookups try the test's default username or password first
        // and fall through to the dictionary only when that is empty.
        if ((AvailableAuthenticationType.HttpClientCredential == authType) && !parametersExist)
        {
            //If authentication name is not given, get the default username and password from AuthenticationUserName & AuthenticationPassword
            if (getPassword) ret = test.AuthenticationPasswordInternal ?? string.Empty;
            else ret = test.AuthenticationUserName ?? string.Empty;
            if (!string.IsNullOrEmpty(ret)) return true;
        }

        // Token lookups read the token dictionary and credential lookups the credential
        // dictionary; an empty or missing dictionary ends the search.
        Dictionary<string, FeederAuthentication>? dictionaryAuthentications = authType ==  AvailableAuthenticationType.HttpClientAcceptToken ? test.DictionaryAuthenticationTokens : test.DictionaryAuthentication;
        int count = dictionaryAuthentications?.Count ?? 0;
        if (0 == count) return false;

        FeederAuthentication? feederAuthentication = null;
        if (!parametersExist)
        {
            // Without a name, an entry is used only when the dictionary holds exactly one.
            if (1 == count) feederAuthentication = dictionaryAuthentications!.Values.First();
        }
        else
        {
            // The first parameter is lowercased before lookup.
            dictionaryAuthentications!.TryGetValue(parameters![0].ToLowerInvariant(), out feederAuthentication);
        }

        if (feederAuthentication == null) return false;

        // AuthenticationToken passes getPassword as true, so it reads the password field of the
        // matched token entry.
        ret = getPassword ? feederAuthentication.AuthenticationPasswordInternal : feederAuthentication.AuthenticationUsernameInternal;
        return true;
    }

    #endregion Methods
}
