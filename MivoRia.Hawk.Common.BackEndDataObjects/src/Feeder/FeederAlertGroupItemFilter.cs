/*
 * Holds one filter's settings (dimension type, flag bits, regex flags and the filter text), parses
 * the text into typed matchers, and answers whether record values pass. The matchers are an ID
 * set, doubles, IP ranges, label key/value sets, a bit mask, a boolean, or plain or compiled
 * string patterns. Assigning FilterValuesDenormalized, or reading JSON, runs UpdateFilterValues,
 * so type, flags and regex flags must be set before the text. Most IsFiltered and IsMatch members
 * find this filter's answer, invert it when FilterExclude is set, and on a pass ask NextFilter, so
 * a chain acts as a logical AND. The class also writes JSON, versioned binary and HTML/CSV monitor
 * rows, and Randomize builds sample instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using MivoRia.Common.Shared;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Only the DataMember settings are persisted. Every matcher built from the filter text is
	/// derived state that UpdateFilterValues rebuilds, and neither Write method stores it.
	/// </summary>
	[DataContract]
	public class FeederAlertGroupItemFilter : BaseVersionedData,
	                                          ICloneable,
	                                          IDataValidator,
	                                          IEquatable<FeederAlertGroupItemFilter>,
	                                          IIsActive,
	                                          IJsonReaderWriter,
	                                          IKey,
	                                          IMonitorHeaderContentFooterPivoted,
	                                          IMonitorHeaderPivoted,
	                                          IMonitorContentPivoted,
	                                          IName,
	                                          IRandomize
	{
		/// <summary>
		/// Newest version, returned by CurrentVersion and used by Randomize and
		/// GetVersionParameters. The binary Write and Read use fixed layouts for versions 0 to 3
		/// and BSON for any higher version.
		/// </summary>
		public const byte CurrentVersionValue = 5;

		private const string ClassName = nameof (FeederAlertGroupItemFilter);

		/// <summary>
		/// Keys under which a caller's parameter dictionary can replace the matching default
		/// RandomizeParameter declared below when Randomize runs.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
		public const string RandomizeIdKey = ClassName + ".Id";
		public const string RandomizeIsActiveKey = ClassName + ".IsActive";
		public const string RandomizeFilterAssociatedKeyKey = ClassName + ".FilterAssociatedKey";
		public const string RandomizeFilterAssociatedObjectIdKey = ClassName + ".FilterAssociatedObjectId";
		public const string RandomizeFilterFlagsKey = ClassName + ".FilterFlags";
		public const string RandomizeFilterTypeKey = ClassName + ".FilterType";
		public const string RandomizeFilterValuesCountKey = ClassName + ".FilterValuesCount";
		public const string RandomizeFilterValuesIdKey = ClassName + ".FilterValuesId";
		public const string RandomizeFilterValuesNameKey = ClassName + ".FilterValuesName";
		public const string RandomizeFilterValuesScreenDimensionsKey = ClassName + ".FilterValuesScreenDimensions";
		public const string RandomizeRegexFlagsKey = ClassName + ".RegexFlags";
		public const string RandomizeReportTypeFilterFlagsKey = ClassName + ".ReportTypeFilterFlags";

		/// <summary>
		/// Short property names shared by Write and Read. Renaming one means JSON already stored
		/// under the old name is no longer read back.
		/// </summary>
		private const string JsonKeyIsActive = "A";
		private const string JsonKeyFilterAssociatedKey = "FA";
		private const string JsonKeyFilterValuesDenormalized = "FV";
		private const string JsonKeyChangeDate = "CD";
		private const string JsonKeyId = "ID";
		private const string JsonKeyFilterAssociatedObjectId = "F";
		private const string JsonKeyRegexFlags = "RF";
		private const string JsonKeyFilterFlags = "FF";
		private const string JsonKeyFilterType = "FT";
		private const string JsonKeyReplacementFilterFlag = "R";
		private const string JsonKeyReportTypeFilterFlags = "RT";

		private bool _isActive;
		private string _filterAssociatedKey;
		private string _filterValuesDenormalized;

		private DateTime _changeDate;
		private int _id;
		private int? _filterAssociatedObjectId;
		/// <summary>
		/// Null means no regex flags. The dimension constructor stores 0 as null, and
		/// IsRegexCaseInsensitive treats null as false.
		/// </summary>
		private int? _regexFlags;

		private AvailableDataViewDimensionFlags _filterFlags;
		private AvailableLightCustomReportNonDateKey _filterType;
		private RegularExpressionUtility.ReplacementFilterType _replacementFilterType;

		/// <summary>
		/// Set by PopulateBitFlagFilterValues. It decides whether value 0 or value 1 maps to the
		/// lowest bit in IsBitFlagFiltered.
		/// </summary>
		private bool _startFromZero;

		/// <summary>
		/// True only after Read(BinaryReader). Equals compares base state only when both sides have
		/// it set.
		/// </summary>
		private bool _isReadFromBinary;

		/// <summary>
		/// Parsed matchers. Null means that kind of filter is absent, and the Has* properties test
		/// exactly these nulls.
		/// </summary>
		private bool? _booleanFilter;
		private Dictionary<double, bool> _dictionaryFilterDoubles;
		/// <summary>
		/// Next link of the chain. Most checks consult it only after this filter has passed.
		/// </summary>
		private FeederAlertGroupItemFilter _nextFilter;

		/// <summary>
		/// Only the keys matter. The populate code stores true for every key, and the ID checks
		/// test the keys alone.
		/// </summary>
		private IDictionary<long, bool> _dictionaryFilterIds;
		/// <summary>
		/// Rebuilt from the associated key each time FilterAssociatedKey is assigned.
		/// </summary>
		private JsonPath _jsonPath;
		private List<Regex> _listFilterPatternsRegex;
		private List<RestrictedIPData> _listFilterAddresses;
		private Dictionary<int, HashSet<int>> _dictionaryLabelKeyValues;
		private List<string> _listFilterPatterns;
		/// <summary>
		/// Raw mask from the filter text. Bit n stands for value n, or for value n+1 when
		/// _startFromZero is false.
		/// </summary>
		private long _bitFlagFilter;
		/// <summary>
		/// Values handed to UpdateFilterValues that GetDenormalizedFilterValues returns instead of
		/// splitting the text. The boolean and label parsers fall back to them only when the text
		/// is null.
		/// </summary>
		private string[] _denormalizedValuesOverride;
		/// <summary>
		/// Defaults read through RandomizeUtility in Randomize. A caller's dictionary can override
		/// each one under the key it was built with.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter (RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter (RandomizeChangeDateKey, 0, 100);
		private static readonly RandomizeParameter RandomizeId = new RandomizeParameter (RandomizeIdKey, 1, 10);
		private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter (RandomizeIsActiveKey, 1, 1, 1, 1, 0);

		private static readonly RandomizeParameter RandomizeFilterAssociatedKey =
			new EnglishStringRandomizeParameter (RandomizeFilterAssociatedKeyKey, RandomizeStringCase.Lower, 3, 8);

		private static readonly RandomizeParameter RandomizeFilterAssociatedObjectId = new RandomizeParameter (RandomizeFilterAssociatedObjectIdKey, 1, 100);
		private static readonly RandomizeParameter RandomizeFilterFlags = new RandomizeParameter (RandomizeFilterFlagsKey, 0, 0, 0, 0, 0, 0, 0, 2, 4, 6, 8, 10, 12, 14);

		private static readonly RandomizeParameter RandomizeFilterType =
			new RandomizeParameter (RandomizeFilterTypeKey, 7, 8, 9, 13, 14, 15, 21, 33, 34, 35, 39, 40, 41);

		private static readonly RandomizeParameter RandomizeFilterValuesCount = new RandomizeParameter (RandomizeFilterValuesCountKey, 1, 5);
		private static readonly RandomizeParameter RandomizeFilterValuesId = new RandomizeParameter (RandomizeFilterValuesIdKey, 1, 100);

		private static readonly RandomizeParameter RandomizeFilterValuesName =
			new EnglishStringRandomizeParameter (RandomizeFilterValuesNameKey, RandomizeStringCase.Lower, 4, 8);

		private static readonly RandomizeParameter RandomizeFilterValuesScreenDimensions = new RandomizeParameter (RandomizeFilterValuesScreenDimensionsKey, 600, 1440);
		private static readonly RandomizeParameter RandomizeRegexFlags = new RandomizeParameter (RandomizeRegexFlagsKey, 0, 6);
		private static readonly RandomizeParameter RandomizeReportTypeFilterFlags = new RandomizeParameter (RandomizeReportTypeFilterFlagsKey, 0, 2199023255552L);
		/// <summary>
		/// Lazy match of everything before the first '?'. For example, "/a/b?x=1" gives group 1
		/// "/a/b", while text without '?' does not match and is kept as is.
		/// </summary>
		private static readonly Regex RegexFilterQueryString = new Regex (@"^(.*?)\?", RegexOptions.Compiled);

		/// <summary>
		/// Builder handed to IReportDimensionData.GetDimensionKey by IsFiltered(record, ...) to
		/// produce the record's value for this filter.
		/// </summary>
		public delegate object GenerateObjectDelegate (object data, FeederAlertGroupItemFilter filter);
		[DataMember]
		public DateTime ChangeDate {
			get => _changeDate;
			set => _changeDate = value;
		}

		[DataMember]
		public int Id {
			get {
				return _id;
			}
			set{
				_id = value;
			}
		}

		[DataMember]
		public string FilterAssociatedKey {
			get{
				return _filterAssociatedKey;
			}
			set{
				ConfigParameter.SetMember(ref _filterAssociatedKey, value, 32, RandomizeFilterAssociatedKeyKey);
				// Keeps _jsonPath in step with the key. Constructors and readers assign through
				// this property rather than the field so the path is never stale.
				_jsonPath = JsonPath.Create (_filterAssociatedKey);
			}
		}

		[DataMember]
		public int? FilterAssociatedObjectId {
			get => _filterAssociatedObjectId;
			set => _filterAssociatedObjectId = value;
		}

		[DataMember]
		public AvailableDataViewDimensionFlags FilterFlags {
			get => _filterFlags;
			set => _filterFlags = value;
		}

		[DataMember]
		public AvailableLightCustomReportNonDateKey FilterType {
			get => _filterType;
			set => _filterType = value;
		}

		[DataMember]
		public string FilterValuesDenormalized {
			get{
				return _filterValuesDenormalized;
			}
			set{
				ConfigParameter.SetMember(ref _filterValuesDenormalized, value, 8192, ClassName + ".FilterValuesDenormalized");
				// Every assignment re-parses the matchers from the current _filterType,
				// _filterFlags and _regexFlags. Callers must set those first, or the parse uses
				// stale settings.
				UpdateFilterValues ();
			}
		}

		public bool IsRegexCaseInsensitive {
			get {
				// No flags means case-sensitive. UpdateFilterValues also reads this to add
				// IgnoreCase to compiled patterns and to lowercase plain patterns.
				if (!_regexFlags.HasValue) {
					return false;
				}
				return RegularExpressionUtility.HasRegexFlag (_regexFlags.Value, RegularExpressionUtility.RegexFlags.IgnoreCase);
			}
		}

		[DataMember]
		public int? RegexFlags {
			get => _regexFlags;
			set => _regexFlags = value;
		}

		[DataMember]
		public RegularExpressionUtility.ReplacementFilterType ReplacementFilterType {
			get => _replacementFilterType;
			set => _replacementFilterType = value;
		}

		[IgnoreDataMember]
		public bool AcceptNullFilter {
			// Decides the outcome for null or empty values in most checks, before any
			// FilterExclude inversion.
			get => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.AcceptNullFilter);
			set => FeederDataViewDimension.SetDimensionFlag (ref _filterFlags, AvailableDataViewDimensionFlags.AcceptNullFilter, value);
		}

		private bool AcceptNullFilterOrIsFilterExclude => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.AcceptNullFilter | AvailableDataViewDimensionFlags.FilterExclude);

		/// <summary>
		/// Copied from a dimension only. The copy constructor does not copy it, and neither Write
		/// method stores it.
		/// </summary>
		public byte? ApdexFieldIndex { get; set; }

		public bool? BooleanFilter => _booleanFilter;
		public long BitFlagFilter => _bitFlagFilter;

		public int CountIdFilters => _dictionaryFilterIds == null ? 0 : _dictionaryFilterIds.Count;
		public Dictionary<double, bool> DictionaryFilterDoubles => _dictionaryFilterDoubles;

		[IgnoreDataMember]
		public IDictionary<long, bool> DictionaryFilterIds {
			get{
				return _dictionaryFilterIds;
			}
			set{
				_dictionaryFilterIds = value;
			}
		}

		public Dictionary<int, HashSet<int>> DictionaryLabelKeyValues {
			get => _dictionaryLabelKeyValues;
			set => _dictionaryLabelKeyValues = value;
		}

		[IgnoreDataMember]
		public bool DisplayAsFullText
		{
			get { return FeederDataViewDimension.GetDimensionFlag(_filterFlags, AvailableDataViewDimensionFlags.DisplayAsFullText); }
			set { FeederDataViewDimension.SetDimensionFlag(ref _filterFlags, AvailableDataViewDimensionFlags.DisplayAsFullText, value); }
		}

		/// <summary>
		/// Text patterns count as address filters. An IP dimension whose values did not parse as
		/// addresses therefore still matches by string.
		/// </summary>
		public bool HasAddressFilters => _listFilterAddresses != null || HasStringFilters;
		public bool HasAddressFiltersOrAcceptNullFilter => HasAddressFilters || AcceptNullFilter;

		/// <summary>
		/// Only a positive mask counts. A mask of 0 (nothing parsed) or a negative value means no
		/// bit filter.
		/// </summary>
		public bool HasBitFlagFilter => 0 < _bitFlagFilter;

		public bool HasBooleanFilter => _booleanFilter != null;

		public bool HasDoubleFilters => _dictionaryFilterDoubles != null;

		public bool HasFlagSuppressSummaryOrTreatAsTimestamp => FeederDataViewDimension.GetDimensionFlag(_filterFlags, AvailableDataViewDimensionFlags.SuppressDashboardSummaryReport | AvailableDataViewDimensionFlags.TreatAsTimestamp);
		public bool HasFlagUsePrimaryRecord => FeederDataViewDimension.GetDimensionFlag(_filterFlags, AvailableDataViewDimensionFlags.UsePrimaryRecord);
		public bool HasFlagFilterToActiveRecords => FeederDataViewDimension.GetDimensionFlag(_filterFlags, AvailableDataViewDimensionFlags.IsFilterToActiveRecords);
		public bool HasFlagShowInactiveRecords => FeederDataViewDimension.GetDimensionFlag(_filterFlags, AvailableDataViewDimensionFlags.ShowInactiveRecords);

		/// <summary>
		/// The label and active-record parts widen this test even though IsMatchObject has no
		/// branch of its own for them.
		/// </summary>
		public bool HasFilters => HasIdFilters || HasStringFilters || HasAddressFilters || HasBitFlagFilter || HasBooleanFilter || HasDoubleFilters || HasLabelFilters || HasFlagFilterToActiveRecords;

		public bool HasFiltersOrAcceptNullFilter => HasFilters || AcceptNullFilter;

		public bool HasIdFilters => _dictionaryFilterIds != null;
		public bool HasIdFiltersOrAcceptNullFilter => HasIdFilters || AcceptNullFilter;
		public bool HasLabelFilters => _dictionaryLabelKeyValues != null;
		public bool HasNumericFilters => HasIdFilters || HasDoubleFilters;

		public bool HasStringFilters => _listFilterPatterns != null || _listFilterPatternsRegex != null;
		public bool HasStringFiltersOrAcceptNullFilter => HasStringFilters || AcceptNullFilter;
		public bool HasStringFiltersOrAcceptNullFilterOrQueryString => HasStringFiltersOrAcceptNullFilter || IsFilterQueryString;

		[IgnoreDataMember]
		public bool IsFilterExclude {
			get => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.FilterExclude);
			set => FeederDataViewDimension.SetDimensionFlag (ref _filterFlags, AvailableDataViewDimensionFlags.FilterExclude, value);
		}

		[IgnoreDataMember]
		public bool IsFilterJsonArray {
			get => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.FilterJsonArray);
			set => FeederDataViewDimension.SetDimensionFlag (ref _filterFlags, AvailableDataViewDimensionFlags.FilterJsonArray, value);
		}

		[IgnoreDataMember]
		public bool IsFilterOnly {
			get => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.IsFilterOnly);
			set => FeederDataViewDimension.SetDimensionFlag (ref _filterFlags, AvailableDataViewDimensionFlags.IsFilterOnly, value);
		}

		[IgnoreDataMember]
		public bool IsFilterCombineMultiValue {
			get => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.FilterCombineMultiValue);
			set => FeederDataViewDimension.SetDimensionFlag (ref _filterFlags, AvailableDataViewDimensionFlags.FilterCombineMultiValue, value);
		}

		[IgnoreDataMember]
		public bool IsFilterPrimary {
			get => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.IsFilterPrimary);
			set => FeederDataViewDimension.SetDimensionFlag (ref _filterFlags, AvailableDataViewDimensionFlags.IsFilterPrimary, value);
		}

		[IgnoreDataMember]
		public bool IsFilterQueryString {
			get => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.FilterQueryString);
			set => FeederDataViewDimension.SetDimensionFlag (ref _filterFlags, AvailableDataViewDimensionFlags.FilterQueryString, value);
		}

		[IgnoreDataMember]
		public bool IsFilterSingleRegex {
			get => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.FilterSingleRegex);
			set => FeederDataViewDimension.SetDimensionFlag (ref _filterFlags, AvailableDataViewDimensionFlags.FilterSingleRegex, value);
		}

		[IgnoreDataMember]
		public bool IsFilterTextBased {
			get => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.IsFilterTextBased);
			set => FeederDataViewDimension.SetDimensionFlag (ref _filterFlags, AvailableDataViewDimensionFlags.IsFilterTextBased, value);
		}

		public bool IsFilterTextBasedOrDisplayAsFullText => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.IsFilterTextBased | AvailableDataViewDimensionFlags.DisplayAsFullText);

		public JsonPath JsonPathObject => _jsonPath;

		public List<RestrictedIPData> ListFilterAddresses => _listFilterAddresses;

		public List<string> ListFilterPatterns => _listFilterPatterns;

		public List<Regex> ListFilterPatternsRegex => _listFilterPatternsRegex;

		public FeederAlertGroupItemFilter NextFilter {
			get => _nextFilter;
			set => _nextFilter = value;
		}

		[IgnoreDataMember]
		public bool PreventFilterByParent {
			get => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.PreventFilterByParent);
			set => FeederDataViewDimension.SetDimensionFlag (ref _filterFlags, AvailableDataViewDimensionFlags.PreventFilterByParent, value);
		}

		[DataMember]
		public AvailablePartitionTestReportTypeFlags ReportTypeFilterFlags { get; set; }

		public bool StartFromZero => _startFromZero;

		[IgnoreDataMember]
		public bool TreatAsReplacementFilter {
			get => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.TreatAsReplacementFilter);
			set => FeederDataViewDimension.SetDimensionFlag (ref _filterFlags, AvailableDataViewDimensionFlags.TreatAsReplacementFilter, value);
		}

		[IgnoreDataMember]
		public bool TreatAsTimestamp {
			get => FeederDataViewDimension.GetDimensionFlag (_filterFlags, AvailableDataViewDimensionFlags.TreatAsTimestamp);
			set => FeederDataViewDimension.SetDimensionFlag (ref _filterFlags, AvailableDataViewDimensionFlags.TreatAsTimestamp, value);
		}

		[IgnoreDataMember]
		public LruCache<DateTime, string> DateStringCache { get; set; }

		[IgnoreDataMember]
		public object DimensionValue { get; set; }

		public override byte CurrentVersion => CurrentVersionValue;

		public override int DictionaryCapacity => 19;

		[DataMember]
		public bool IsActive
		{
			get => _isActive;
			set => _isActive = value;
		}

		/// <summary>
		/// The ID boxed as the key object.
		/// </summary>
		public object Key => _id;

		/// <summary>
		/// The raw filter text doubles as the display name.
		/// </summary>
		public string Name => _filterValuesDenormalized;

		public FeederAlertGroupItemFilter () {
		}

		public FeederAlertGroupItemFilter (int id)
		{
			_id = id;
		}

		public FeederAlertGroupItemFilter (AlertGroupItemFilter data)
		{
			_id = data.Id;
			// Status 0 is the only status treated as active.
			_isActive = data.StatusTypeId == 0;
			_filterAssociatedObjectId = data.FilterAssociatedObjectId;
			FilterAssociatedKey = data.FilterAssociatedKey;
			_filterType = (AvailableLightCustomReportNonDateKey) data.FilterTypeId;
			_regexFlags = data.RegexFlags;
			// A null FilterFlags becomes None.
			_filterFlags = (AvailableDataViewDimensionFlags) (data.FilterFlags ?? 0L);
			// Set after type, regex flags and flags so the parse sees them.
			FilterValuesDenormalized = data.FilterValuesDenormalized;
            _changeDate = data.ChangeDate;
			ReportTypeFilterFlags = AvailablePartitionTestReportTypeFlags.None;
		}

		/// <summary>
		/// Copies settings field by field. The key goes through its property so _jsonPath is
		/// rebuilt.
		/// </summary>
		public FeederAlertGroupItemFilter (
			FeederAlertGroupItemFilter copyFrom, 
			bool copyFiltersDirectly = false,
			bool copyDateStringCache = false
		) : base (copyFrom)
		{
			_changeDate = copyFrom._changeDate;
			FilterAssociatedKey = copyFrom._filterAssociatedKey;
			_filterAssociatedObjectId = copyFrom._filterAssociatedObjectId;
			_filterType = copyFrom._filterType;
			_regexFlags = copyFrom._regexFlags;
			_filterFlags = copyFrom._filterFlags;
			_replacementFilterType = copyFrom._replacementFilterType;
			_id = copyFrom._id;
			_isActive = copyFrom._isActive;

			// By default the matchers are rebuilt by re-parsing the text. With
			// copyFiltersDirectly, or when the source has no text, the parsed matchers are copied
			// instead: the outer collections are new, but the label dictionary's HashSet values
			// are the source's own instances.
			if (!copyFiltersDirectly && copyFrom._filterValuesDenormalized != null) {
				FilterValuesDenormalized = copyFrom._filterValuesDenormalized;
			} else {
				_filterValuesDenormalized = copyFrom._filterValuesDenormalized;
				if(copyFrom._dictionaryFilterIds != null) {
					_dictionaryFilterIds = new Dictionary<long, bool> (copyFrom._dictionaryFilterIds);
				}
				if(copyFrom._dictionaryFilterDoubles != null) {
					_dictionaryFilterDoubles = new Dictionary<double, bool> (copyFrom._dictionaryFilterDoubles);
				}
				if (copyFrom._dictionaryLabelKeyValues != null) {
					_dictionaryLabelKeyValues = new Dictionary<int, HashSet<int>> (copyFrom._dictionaryLabelKeyValues);
				}
				if(copyFrom._listFilterAddresses != null) {
					_listFilterAddresses = new List<RestrictedIPData> (copyFrom._listFilterAddresses);
				}
				if (copyFrom._listFilterPatterns != null) {
					_listFilterPatterns = new List<string> (copyFrom._listFilterPatterns);
				}
				if(copyFrom._listFilterPatternsRegex != null) {
					_listFilterPatternsRegex = new List<Regex> (copyFrom._listFilterPatternsRegex);
				}
				if (copyFrom._booleanFilter != null) {
					_booleanFilter = copyFrom.BooleanFilter;
				}
				_bitFlagFilter = copyFrom._bitFlagFilter;
				_startFromZero = copyFrom._startFromZero;
			}

			// Copies the whole chain recursively with default arguments. Later links therefore
			// always re-parse their text and never get DateStringCache, whatever flags this call
			// received.
			if (copyFrom._nextFilter != null) {
				_nextFilter = new FeederAlertGroupItemFilter (copyFrom._nextFilter);
			}

			if (copyDateStringCache) {
				DateStringCache = copyFrom.DateStringCache;
			}

			ReportTypeFilterFlags = copyFrom.ReportTypeFilterFlags;
		}

		public FeederAlertGroupItemFilter (FeederDataViewDimension dimension, IDictionary<long, bool> dictionaryFilterIds = null)
		{
			_filterType = dimension.DimensionType;
			_filterAssociatedObjectId = dimension.AssociatedId;
			_filterFlags = dimension.DimensionFlags;
			FilterAssociatedKey = dimension.AssociatedKey;
			ApdexFieldIndex = dimension.ApdexFieldIndex;

			// Zero is stored as null so an unflagged dimension writes and compares the same as a
			// filter with no regex flags.
			_regexFlags = (int) dimension.RegexFlags;
			if (_regexFlags == 0) {
				_regexFlags = null;
			}

			_replacementFilterType = dimension.ReplacmentFilterType;

			// Without filter text, the supplied ID dictionary is kept by reference, not copied.
			// Changes the caller makes to it later show up in this filter.
			if (dimension.HasFilter) {
				FilterValuesDenormalized = dimension.DenormalizedFilter;
			} else {
				_dictionaryFilterIds = dictionaryFilterIds;
			}
			ReportTypeFilterFlags = dimension.ReportTypeFilterFlags;
		}

		/// <summary>
		/// Delegates to RandomizeUtility with this class's current version and version key.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters (byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters (version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Widens boxed integral types by unboxing to their exact type. Any other value goes
		/// through ToString and long.TryParse, so ulong, decimal, double and strings are parsed as
		/// text.
		/// </summary>
		private static bool TryConvertObjectToLong(object data, out long value)
		{
			switch (data) {
				case int _:
					value = (int) data;
					return true;

				case long _:
					value = (long) data;
					return true;

				case uint _:
					value = (uint) data;
					return true;

				case byte _:
					value = (byte) data;
					return true;

				case short _:
					value = (short) data;
					return true;

				case ushort _:
					value = (ushort) data;
					return true;

				case sbyte _:
					value = (sbyte) data;
					return true;

				// For example, the string "42" gives 42, a boxed double 3.0 prints "3" and gives
				// 3, while 3.5 fails and returns false.
				default:
					return long.TryParse(data.ToString(), out value);
			}
		}

		public static string GetLabelFilter (int keyId, int valueId)
		{
			// Builds the "key:value" form that PopulateLabelBasedFilterValues parses. For example,
			// (4, 9) gives "4:9".
			return $"{keyId}{':'}{valueId}";
		}

		public static string GetLabelFilters (params (int labelKeyId, int labelValueId)[] items)
		{
			// Null or empty input gives an empty string. Two pairs (1,2),(3,4) give "1:2,3:4".
			int count = items?.Length ?? 0;
			if (count == 0) {
				return string.Empty;
			}
			if (count == 1) {
				return GetLabelFilter (items[0].labelKeyId, items[0].labelValueId);
			}

			return string.Join (
				",",
				items.Select (item => $"{item.labelKeyId}{':'}{item.labelValueId}"));
		}

		public object Clone ()
		{
			// Deep copy with defaults: matchers are re-parsed from the text, and DateStringCache
			// is not carried over.
			return new FeederAlertGroupItemFilter (this);
		}

		public bool IsDataValid ()
		{
			// Needs a positive ID, and an active filter also needs a set change date. Id 5, active
			// and MinValue fails; the same record inactive passes.
			return 0 < _id && (!_isActive || !_changeDate.Equals (DateTime.MinValue));
		}

		public void Write (out JsonObject w)
		{
			// Wraps the dictionary form in a JsonObject.
			var writer = new Dictionary<string, JsonObject> ();
			Write (writer);
			w = new JsonObject (writer);
		}

		public override void Write (IDictionary<string, JsonObject> writer)
		{
			// Stores only settings. Flags go out as int, the type as ushort and the replacement
			// type as byte, and these widths must match the getters in Read.
			new JsonSerializationBuilder (writer)
				.AddEntry (JsonKeyIsActive, _isActive)
				.AddEntry (JsonKeyFilterAssociatedKey, _filterAssociatedKey)
				.AddEntry (JsonKeyFilterValuesDenormalized, _filterValuesDenormalized)
				.AddEntry (JsonKeyChangeDate, _changeDate)
				.AddEntry (JsonKeyId, _id)
				.AddEntry (JsonKeyFilterAssociatedObjectId, _filterAssociatedObjectId)
				.AddEntry (JsonKeyRegexFlags, _regexFlags)
				.AddEntry (JsonKeyFilterFlags, (int) _filterFlags)
				.AddEntry (JsonKeyFilterType, (ushort) _filterType)
				.AddEntry (JsonKeyReplacementFilterFlag, (byte) _replacementFilterType)
				.AddEntry (JsonKeyReportTypeFilterFlags, (long) ReportTypeFilterFlags)
				;
		}

		public void Read (JsonObject reader)
		{
			// Input that is not a dictionary is ignored, leaving every other field unchanged.
			_isReadFromBinary = false;
			if (reader.IsDictionary) {
				Read (reader.DictionaryObject);
			}
		}

		public override void Read (IDictionary<string, JsonObject> reader)
		{
			_isReadFromBinary = false;
			var deserializer = new JsonDeserializer (reader);
			_isActive = deserializer.GetBool (JsonKeyIsActive);
			FilterAssociatedKey = deserializer.GetString (JsonKeyFilterAssociatedKey);
			// Assigned to the field, not the property, so parsing waits until UpdateFilterValues
			// at the end, after type, flags and regex flags are read.
			_filterValuesDenormalized = deserializer.GetString (JsonKeyFilterValuesDenormalized);
			_changeDate = deserializer.GetDateTime (JsonKeyChangeDate);
			_id = deserializer.GetInt (JsonKeyId);
			_filterAssociatedObjectId = deserializer.GetIntNullable (JsonKeyFilterAssociatedObjectId);
			_regexFlags = deserializer.GetIntNullable (JsonKeyRegexFlags);
			_filterFlags = (AvailableDataViewDimensionFlags) deserializer.GetInt (JsonKeyFilterFlags);
			_filterType = (AvailableLightCustomReportNonDateKey) deserializer.GetUShort (JsonKeyFilterType);
			_replacementFilterType = (RegularExpressionUtility.ReplacementFilterType) deserializer.GetByte (JsonKeyReplacementFilterFlag);
			ReportTypeFilterFlags = (AvailablePartitionTestReportTypeFlags) deserializer.GetLong (JsonKeyReportTypeFilterFlags);
			UpdateFilterValues ();
		}

		public override void Write (BinaryWriter writer)
		{
			base.Write (writer);
			// The base writes its own header first. Version then selects the field layout that
			// follows.
			var version = Version;
			switch (version) {
				// Versions 0 and 1 share one layout. Version 2 appends the flags as an int, and
				// version 3 also appends the associated key. The filter type is a single byte in
				// all three, so only values up to 255 survive.
				case 0:
				case 1:
					writer.Write (_id);
					writer.Write (_isActive);
					writer.Write ((byte) _filterType);
					BinaryFileUtility.WriteVarString2 (writer, _filterValuesDenormalized);
					BinaryFileUtility.WriteNullable (writer, _filterAssociatedObjectId);
					BinaryFileUtility.WriteNullable (writer, _regexFlags);
					BinaryFileUtility.WriteDateTime (writer, _changeDate);
					break;

				case 2:
					writer.Write (_id);
					writer.Write (_isActive);
					writer.Write ((byte) _filterType);
					BinaryFileUtility.WriteVarString2 (writer, _filterValuesDenormalized);
					BinaryFileUtility.WriteNullable (writer, _filterAssociatedObjectId);
					BinaryFileUtility.WriteNullable (writer, _regexFlags);
					BinaryFileUtility.WriteDateTime (writer, _changeDate);
					writer.Write ((int) _filterFlags);
					break;

				case 3:
					writer.Write (_id);
					writer.Write (_isActive);
					writer.Write ((byte) _filterType);
					BinaryFileUtility.WriteVarString2 (writer, _filterValuesDenormalized);
					BinaryFileUtility.WriteNullable (writer, _filterAssociatedObjectId);
					BinaryFileUtility.WriteNullable (writer, _regexFlags);
					BinaryFileUtility.WriteDateTime (writer, _changeDate);
					writer.Write ((int) _filterFlags);
					BinaryFileUtility.WriteVarString1 (writer, _filterAssociatedKey);
					break;
				// Any later version writes the whole object as BSON and returns before the
				// end-of-record marker the fixed layouts need.
				default:
					JsonObject.WriteBson (this, writer, true);
					return;
			}

			BinaryFileUtility.WriteEndOfRecord (writer);
		}

		/// <summary>
		/// In versions 0 and 1 the filter text is parsed as soon as it is read, before this version's
		/// flags and key are set, so it parses with the old flags. _isReadFromBinary turns on the base comparison in
		/// Equals.
		/// </summary>
		public override void Read (BinaryReader reader)
		{
			// Set first so Equals knows this side came from binary even if a later step throws.
			_isReadFromBinary = true;
			base.Read (reader);
			var version = Version;
			switch (version) {
				case 0:
				case 1:
					_id = reader.ReadInt32 ();
					_isActive = reader.ReadBoolean ();
					_filterType = (AvailableLightCustomReportNonDateKey) reader.ReadByte ();
					var filterValuesDenormalized = default (string);
					BinaryFileUtility.ReadVarString2 (reader, ref filterValuesDenormalized);
					FilterValuesDenormalized = filterValuesDenormalized;
					BinaryFileUtility.ReadNullable (reader, out _filterAssociatedObjectId);
					BinaryFileUtility.ReadNullable (reader, out _regexFlags);
					BinaryFileUtility.ReadDateTime (reader, ref _changeDate);
					// These layouts carry no flags or key, so both are reset; clearing the key
					// through its property also rebuilds _jsonPath.
					_filterFlags = AvailableDataViewDimensionFlags.None;
					FilterAssociatedKey = null;
					break;

				case 2:
					_id = reader.ReadInt32 ();
					_isActive = reader.ReadBoolean ();
					_filterType = (AvailableLightCustomReportNonDateKey) reader.ReadByte ();
					// The text is read into a local and assigned only after the flags, so the
					// parse uses this record's flags.
					filterValuesDenormalized = null;
					BinaryFileUtility.ReadVarString2 (reader, ref filterValuesDenormalized);
					BinaryFileUtility.ReadNullable (reader, out _filterAssociatedObjectId);
					BinaryFileUtility.ReadNullable (reader, out _regexFlags);
					BinaryFileUtility.ReadDateTime (reader, ref _changeDate);
					_filterFlags = (AvailableDataViewDimensionFlags) reader.ReadInt32 ();
					FilterValuesDenormalized = filterValuesDenormalized;
					// Layout 2 carries no key, so it is cleared through the property.
					FilterAssociatedKey = null;
					break;

				case 3:
					_id = reader.ReadInt32 ();
					_isActive = reader.ReadBoolean ();
					_filterType = (AvailableLightCustomReportNonDateKey) reader.ReadByte ();
					filterValuesDenormalized = null;
					BinaryFileUtility.ReadVarString2 (reader, ref filterValuesDenormalized);
					BinaryFileUtility.ReadNullable (reader, out _filterAssociatedObjectId);
					BinaryFileUtility.ReadNullable (reader, out _regexFlags);
					BinaryFileUtility.ReadDateTime (reader, ref _changeDate);
					_filterFlags = (AvailableDataViewDimensionFlags) reader.ReadInt32 ();
					FilterValuesDenormalized = filterValuesDenormalized;
					var filterAssociatedKey = default (string);
					BinaryFileUtility.ReadVarString1 (reader, ref filterAssociatedKey);
					FilterAssociatedKey = filterAssociatedKey;
					break;

				default:
					// BSON records carry no end-of-record marker, so the method returns before
					// reading one.
					JsonObject.ReadBson (this, reader, true);
					return;
			}
			BinaryFileUtility.ReadEndOfRecord (reader);
		}

		public override string GetMonitorContent (MonitorFormat format)
		{
			// One key/value row per setting. Empty flag sets and null regex flags show as "&nbsp;"
			// so the HTML cell is not left empty.
			var writer = new HtmlWriter ();
			writer.TableKeyValueRecord ("Version", Version);
			writer.TableKeyValueRecord (JsonKeyId, _id);
			writer.TableKeyValueRecord ("Is-Active?", _isActive);
			writer.TableKeyValueRecord ("Dimension-Type", _filterType);
			writer.TableKeyValueRecord ("Dimension-Flags", _filterFlags != 0 ? EnumerationUtility.GetBitFlagsString<AvailableDataViewDimensionFlags> ((long) _filterFlags, false, true) : "&nbsp;");
			writer.TableKeyValueRecord ("Associated-Object-ID", _filterAssociatedObjectId);
			writer.TableKeyValueRecord ("Associated-Key", _filterAssociatedKey);
			writer.TableKeyValueRecord ("Filter-Values-Denormalized", _filterValuesDenormalized);
			writer.TableKeyValueRecord ("Regex-Flags", _regexFlags == null ? "&nbsp;" : EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags> (_regexFlags.Value, false, true));
			writer.TableKeyValueRecord ("Report-Type-Filter-Flags", ReportTypeFilterFlags != AvailablePartitionTestReportTypeFlags.None ? EnumerationUtility.GetBitFlagsString<AvailablePartitionTestReportTypeFlags> ((long) ReportTypeFilterFlags, false, true) : "&nbsp;");
			writer.TableKeyValueRecord ("Change-Date (UTC)", DateTimeUtility.GetString (_changeDate, DateTimeUtility.Format.Standard));
			return writer.ToString ();
		}

		public string GetMonitorHeaderPivoted (MonitorFormat format)
		{
			// The CSV header and the HTML header list the same columns in the order
			// GetMonitorContentPivoted writes them.
			if (format == MonitorFormat.Csv) {
				return $"{JsonKeyId},{"Dimension-Type"},{"Dimension-Flags"},{"Associated-ID"},{"Associated-Key"},{"Filter-Values-Denormalized"},{"Regex-Flags"},Report-Type-Filter-Flags,Change-Date-UTC\r\n";
			}

			var writer = new HtmlWriter ();
			writer
				.Table ()
				.Tr ()
				.Th (JsonKeyId)
				.Th ("Dimension-Type")
				.Th ("Dimension<br/>Flags")
				.Th ("Associated<br/>ID")
				.Th ("Associated<br/>Key")
				.Th ("Filter-Values<br/>Denormalized")
				.Th ("Regex<br/>Flags")
				.Th ("Report-Type<br/>Filter-Flags")
				.Th ("Change-Date<br/>UTC")
				.TrEnd ();
			return writer.ToString ();
		}

		public string GetMonitorContentPivoted (MonitorFormat format)
		{
			if (format == MonitorFormat.Csv) {
				// Flag lists, regex flags and the filter text are quoted because they can contain
				// commas.
				return string.Format (
					CultureInfo.InvariantCulture,
					"{0},{1},\"{2}\",{3},{4},\"{5}\",\"{6}\",\"{7}\",{8}\r\n",
					_id,
					_filterType,
					EnumerationUtility.GetBitFlagsString<AvailableDataViewDimensionFlags> ((long) _filterFlags, false, true),
					_filterAssociatedObjectId,
					_filterAssociatedKey,
					_filterValuesDenormalized,
					_regexFlags == null ? string.Empty : EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags> (_regexFlags.Value, false, true),
					ReportTypeFilterFlags != AvailablePartitionTestReportTypeFlags.None ? EnumerationUtility.GetBitFlagsString<AvailablePartitionTestReportTypeFlags> ((long) ReportTypeFilterFlags, false, true) : "&nbsp;",
					DateTimeUtility.GetString (_changeDate, DateTimeUtility.Format.Standard));
			}

			var writer = new HtmlWriter();
			writer
				.Tr ()
				.Td (_id)
				.Td (_filterType)
				.Td (EnumerationUtility.GetBitFlagsString<AvailableDataViewDimensionFlags> ((long) _filterFlags, false, true))
				.Td (_filterAssociatedObjectId)
				.Td (_filterAssociatedKey)
				.Td (_filterValuesDenormalized)
				.Td (_regexFlags != null ? EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags> (_regexFlags.Value, false, true) : "&nbsp;")
				.Td (ReportTypeFilterFlags != AvailablePartitionTestReportTypeFlags.None ? EnumerationUtility.GetBitFlagsString<AvailablePartitionTestReportTypeFlags> ((long) ReportTypeFilterFlags, false, true) : "&nbsp;")
				.Td (DateTimeUtility.GetString (_changeDate, DateTimeUtility.Format.Standard))
				.TrEnd ();
			return writer.ToString ();
		}

		public bool Equals (FeederAlertGroupItemFilter other)
		{
			// Base state is compared only when both sides were read from binary. The parsed
			// matchers, the replacement type, ApdexFieldIndex and the next filter are not
			// compared.
			return ((!_isReadFromBinary || !other._isReadFromBinary || base.Equals (other)) &&
			        _changeDate.Equals (other._changeDate) &&
			        _isActive.Equals (other._isActive) &&
			        _id.Equals (other._id) &&
			        _filterType.Equals (other._filterType) &&
			        ObjectUtility.Equals (_filterAssociatedObjectId, other._filterAssociatedObjectId) &&
			        ObjectUtility.Equals (_regexFlags, other._regexFlags) &&
			        ReportTypeFilterFlags.Equals (other.ReportTypeFilterFlags) &&
			        _filterFlags.Equals (other._filterFlags) &&
			        string.Equals (_filterValuesDenormalized, other._filterValuesDenormalized) &&
			        string.Equals (_filterAssociatedKey, other._filterAssociatedKey));
		}

		public void Randomize (IDictionary<string, RandomizeParameter> parameters)
		{
			// The version is drawn first because it decides below which optional fields get random
			// values.
			Version = RandomizeUtility.RandomByte (parameters, RandomizeVersion);
			var version = Version;

			_changeDate = RandomizeUtility.RandomDateTime (parameters, RandomizeChangeDate);
			_isActive = RandomizeUtility.RandomBoolean (parameters, RandomizeIsActive);
			_id = RandomizeUtility.RandomInt (parameters, RandomizeId);
			// Starts from a clean state. Associated ID, key and regex flags are only set for
			// string-typed dimensions.
			_filterAssociatedObjectId = null;
			FilterAssociatedKey = null;
			_filterFlags = AvailableDataViewDimensionFlags.None;
			_filterType = (AvailableLightCustomReportNonDateKey) RandomizeUtility.RandomInt (parameters, RandomizeFilterType);
            _regexFlags = null;

			var stringBuilder = new StringBuilder ();
			// At least one value, even when the drawn count is 0.
			var countFilterValuesToRandomize = Math.Max ((byte) 1, RandomizeUtility.RandomByte (parameters, RandomizeFilterValuesCount));

			if (DimensionUtility.IsDimensionDataTypeMatch (_filterType, DimensionUtility.AvailableDimensionDataType.String)) {

				// Only AttributeValue also gets an associated object ID and key.
				if (_filterType == AvailableLightCustomReportNonDateKey.AttributeValue) {
					_filterAssociatedObjectId = RandomizeUtility.RandomInt (parameters, RandomizeFilterAssociatedObjectId);
					FilterAssociatedKey = RandomizeUtility.RandomString (parameters, RandomizeFilterAssociatedKey);
				}
				_regexFlags = RandomizeUtility.RandomInt (parameters, RandomizeRegexFlags);

				for (byte countFilterValue = 0; countFilterValue < countFilterValuesToRandomize; countFilterValue++) {

					if (0 < countFilterValue) {
						stringBuilder.Append (",");
					}

					// ScreenDimension values take the "WxH" form, for example "800x1024". Other
					// string types get random lowercase words joined by commas.
					if (_filterType != AvailableLightCustomReportNonDateKey.ScreenDimension) {
						stringBuilder.Append (RandomizeUtility.RandomString (parameters, RandomizeFilterValuesName));
					} else {
						stringBuilder.AppendFormat (
							CultureInfo.InvariantCulture,
							"{0}x{1}",
							RandomizeUtility.RandomInt (parameters, RandomizeFilterValuesScreenDimensions),
							RandomizeUtility.RandomInt (parameters, RandomizeFilterValuesScreenDimensions));
					}
				}
			} else {
				var setIdFilter = new HashSet<int> ();
				// HttpStatus and HttpStatusGroup draw through RandomInt(1, 7, true) instead of the
				// parameters.
				bool allowZeroToSeven = _filterType == AvailableLightCustomReportNonDateKey.HttpStatus || _filterType == AvailableLightCustomReportNonDateKey.HttpStatusGroup;
				for (byte countFilterValue = 0; countFilterValue < countFilterValuesToRandomize; countFilterValue++) {

					var randomFilterId = allowZeroToSeven
						? RandomizeUtility.RandomInt (1, 7, true)
						: RandomizeUtility.RandomInt (parameters, RandomizeFilterValuesId);
					// Duplicate IDs are skipped, so fewer values than the drawn count can result.
					if (setIdFilter.Add (randomFilterId)) {
						if (0 < stringBuilder.Length) {
							stringBuilder.Append (",");
						}
						stringBuilder.Append (randomFilterId);
					}
				}
			}
			// Parsed here while _filterFlags is still None. Flags drawn below do not re-run the
			// parse.
			FilterValuesDenormalized = stringBuilder.ToString ();

			// Dimension flags are drawn only for version 2 and up, and report-type flags only for
			// version 5 and up.
			if (1 < version) {
				_filterFlags = (AvailableDataViewDimensionFlags) RandomizeUtility.RandomInt (parameters, RandomizeFilterFlags);
				if (4 < version) {
					ReportTypeFilterFlags = (AvailablePartitionTestReportTypeFlags) RandomizeUtility.RandomLong (parameters, RandomizeReportTypeFilterFlags);
				}
			}
		}

		public string GetMonitorHeaderPivotedOther(MonitorFormat format) {
			if (format == MonitorFormat.Csv) {
				// Header for the dimension-oriented row written by GetMonitorContentPivotedOther.
				return $"{"Dimension-Type"},{"Dimension-Flags"},{"Associated-ID"},{"Associated-Key"},{"Top-Keys"},{"Regex-Flags"},{"Replacement-Filter-Flags"},{"Report-Type-Filter-Flags"},Filters,Apdex-Field-Index\r\n";
			}

			var writer = new HtmlWriter ();
			writer
				.Table ()
				.Tr ()
					.Th ("Dimension-Type")
					.Th ("Dimension<br/>Flags")
					.Th ("Associated-ID")
					.Th ("Associated<br/>Key")
					.Th ("Top-Keys")
					.Th ("Regex<br/>Flags")
					.Th ("Replacement-Filter<br/>Flags")
					.Th ("Report-Type<br/>Filter-Flags")
					.Th ("Filters")
					.Th ("Apdex<br/>Field<br/>Index")
					.Th ("Formula")
				.TrEnd ();
			return writer.ToString ();
		}

		public string GetMonitorContentPivotedOther (MonitorFormat format, FeederDataViewDimension dimension)
		{
			// The dimension supplies TopKeys and Formula. The CSV form asks GetFilterDetails for
			// plain text with "; " between sections.
			if (format == MonitorFormat.Csv) {
				return string.Format(
					CultureInfo.InvariantCulture,
					"{0},\"{1}\",{2},{3},{4},\"{5}\",\"{6}\",\"{7}\",\"{8}\",{9},{10}\r\n",
					_filterType,
					EnumerationUtility.GetBitFlagsString<AvailableDataViewDimensionFlags> ((long) _filterFlags, false, true),
					_filterAssociatedObjectId,
					_filterAssociatedKey,
					dimension.TopKeys,
					_regexFlags == null ? null : EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags> (_regexFlags.Value, false, true),
					EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.ReplacementFilterType> ((long) _replacementFilterType, false, false),
					ReportTypeFilterFlags != AvailablePartitionTestReportTypeFlags.None ? EnumerationUtility.GetBitFlagsString<AvailablePartitionTestReportTypeFlags> ((long) ReportTypeFilterFlags, false, true) : "&nbsp;",
					GetFilterDetails (false),
					ApdexFieldIndex,
					dimension.Formula);
			}
			var writer = new HtmlWriter ();
			writer
				.Tr ()
					.Td (_filterType)
					.Td (EnumerationUtility.GetBitFlagsString<AvailableDataViewDimensionFlags> ((long) _filterFlags, false, true))
					.Td (_filterAssociatedObjectId)
					.Td (_filterAssociatedKey)
					.Td (dimension.TopKeys)
					.Td (_regexFlags != null ? EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags> (_regexFlags.Value, false, true) : "&nbsp;")
					.Td (EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.ReplacementFilterType> ((long) _replacementFilterType, false, false))
					.Td (ReportTypeFilterFlags != AvailablePartitionTestReportTypeFlags.None ? EnumerationUtility.GetBitFlagsString<AvailablePartitionTestReportTypeFlags> ((long) ReportTypeFilterFlags, false, true) : "&nbsp;")
					.Td (GetFilterDetails())
					.Td (ApdexFieldIndex)
					.Td (dimension.Formula ?? "&nbsp;")
				.TrEnd ();
			return writer.ToString ();
		}

		/// <summary>
		/// Lists at most one numeric-style section and at most one string section. The numeric
		/// section is the first present of IDs, addresses, doubles, labels or boolean; the string
		/// section is plain patterns, else regex. For example, IDs {3,7} with the plain pattern
		/// "abc" give "ID: [3,7]; Non-Regex: ["abc"]" in text form.
		/// </summary>
		public string GetFilterDetails (bool isHtml = true)
		{
			var sb = new StringBuilder ();
			var count = 0;

			if (_dictionaryFilterIds != null) {

				sb.Append ("ID: [");
				foreach (var kvOuter in _dictionaryFilterIds) {

					if (count++ > 0) {
						sb.Append (",");
					}

					sb.Append (kvOuter.Key);
				}
				sb.Append ("]");

			} else if (_listFilterAddresses != null) {

				sb.Append ("Address: [");
				foreach (var address in _listFilterAddresses) {

					if (count++ > 0) {
						sb.Append (",");
					}

					sb.AppendFormat ("\"{0}\"", address);
				}
				sb.Append ("]");

			} else if (_dictionaryFilterDoubles != null) {

				sb.Append ("Double: [");
				foreach (var kvOuter in _dictionaryFilterDoubles) {

					if (count++ > 0) {
						sb.Append (",");
					}

					sb.Append (kvOuter.Key);
				}
				sb.Append ("]");

			} else if (_dictionaryLabelKeyValues != null) {
				if (0 < sb.Length) {
					sb.Append (isHtml ? "<br/>" : "; ");
				}
				sb.Append ("Label: [");
				foreach (var kvOuter in _dictionaryLabelKeyValues) {
					var labelKeyId = kvOuter.Key;

					foreach (var labelValueId in kvOuter.Value) {
						if (count++ > 0) {
							sb.Append (",");
						}

						sb.Append($"{labelKeyId}:{labelValueId}");
					}
				}
				sb.Append ("]");

			} else if (_booleanFilter != null) {

				sb.Append ("Boolean: [" + (_booleanFilter.Value ? "Y" : "N") + "]");
			}

			// Restarts the comma counter so the string section's first item has no leading comma.
			count = 0;
			if (_listFilterPatterns != null) {
				if (0 < sb.Length) {
					sb.Append (isHtml ? "<br/>" : "; ");
				}
				sb.Append ("Non-Regex: [");
				foreach (var filterPattern in _listFilterPatterns) {

					if (count++ > 0) {
						sb.Append (",");
					}

					sb.AppendFormat ("\"{0}\"", filterPattern);
				}

				sb.Append ("]");

			} else if (_listFilterPatternsRegex != null) {
				if (0 < sb.Length) {
					sb.Append (isHtml ? "<br/>" : "; ");
				}
				sb.Append ("Regex: [");
				foreach (var filterPattern in _listFilterPatternsRegex) {

					if (count++ > 0) {
						sb.Append (",");
					}

					sb.AppendFormat ("\"{0}\"", filterPattern);
				}

				sb.Append ("]");
			}

			return sb.ToString ();
		}

		public bool IsFiltered (IReportDimensionData record, GenerateObjectDelegate delGenerateObject)
		{
			// The record builds this filter's value through the delegate, and IsMatchObject
			// decides on it.
			return IsMatchObject (record.GetDimensionKey (this, delGenerateObject));
		}

		public bool IsMatchObject (object data)
		{
			var includeData = false;

			// These two types take the string path. Data that is not a string becomes null and is
			// judged as empty.
			switch (_filterType) {
				case AvailableLightCustomReportNonDateKey.AttributeValue: {
					var attributeValue = data as string;
					includeData = IsFilteredByTracepoint (ref attributeValue);
					break;
				}

				case AvailableLightCustomReportNonDateKey.EventSyntheticTags: {
					var syntheticTags = data as string;
					includeData = IsFilteredByGlimpseEventSyntheticTags (ref syntheticTags);
					break;
				}

				default: {

					if (data != null) {

						if (HasFilters) {

							// ID filters win over every other kind. A multi-valued dimension
							// passes when any element matches, and a string counts as one value
							// even though it is enumerable.
							if (HasIdFilters) {
								if (!DimensionUtility.IsDimensionMultiValued (_filterType) || data is string || !(data is System.Collections.IEnumerable dataEnumerable)) {
									includeData = CheckMatchNumericIdData (data);
								} else {
									foreach (var id in dataEnumerable) {
										includeData = CheckMatchNumericIdData (id);
										if (includeData) {
											break;
										}
									}
								}
							} else if (DimensionUtility.IsDimensionDataTypeMatch (_filterType, DimensionUtility.AvailableDimensionDataType.Ip)) {
								if (data is IPAddressStruct addrStruct) {
									includeData = IsMatchIPAddress (addrStruct);
								} else if (data is System.Net.IPAddress addr) {
									includeData = IsMatchIPAddress (addr);
								} else {
									var addressText = data as string;
									if (addressText != null) {
										if (IPAddressStruct.TryParse (addressText, out addrStruct)) {
											includeData = IsMatchIPAddress (addrStruct);
										} else {
											includeData = AcceptNullFilter;
										}
									} else if (DimensionUtility.IsDimensionMultiValued (_filterType) && data is System.Collections.IEnumerable multiValueEnumerable) {
										// Elements of other types count as no match, and the loop
										// stops at the first match.
										foreach (var singleData in multiValueEnumerable.OfType<object> ()) {
											if (singleData is IPAddressStruct addrStruct1) {
												includeData = IsMatchIPAddress (addrStruct1);
											} else if (singleData is System.Net.IPAddress addr1) {
												includeData = IsMatchIPAddress (addr1);
											}
											if (includeData) {
												break;
											}
										}
									} else {
										includeData = AcceptNullFilter;
									}
								}
							} else if (HasStringFilters) {
								// For multi-valued data, each element is tested as a string, and
								// elements that are not strings are judged as empty.
								if (!DimensionUtility.IsDimensionMultiValued (_filterType) || data is string) {
									includeData = CheckMatchStringData (data as string);
								} else {
									foreach (var singleData in data as System.Collections.IEnumerable) {
										includeData = CheckMatchStringData (singleData as string);
										if (includeData) {
											break;
										}
									}
								}
							} else if (HasDoubleFilters) {
								double valueAsDouble;
								if (data is double) {
									valueAsDouble = (double) data;
									includeData = IsMatchDouble (valueAsDouble);
								} else if (double.TryParse (data.ToString (), out valueAsDouble)) {
									includeData = IsMatchDouble (valueAsDouble);
								}
							} else if (HasBitFlagFilter) {
								byte valueAsByte;
								// The chain is not applied inside IsBitFlagFiltered because it
								// runs once at the end of this method.
								if (data is byte) {
									valueAsByte = (byte) data;
									includeData = IsBitFlagFiltered (valueAsByte, false);
								} else if (byte.TryParse (data.ToString (), out valueAsByte)) {
									includeData = IsBitFlagFiltered (valueAsByte, false);
								}
							} else if (HasBooleanFilter) {
								// Values that are neither bool nor "true"/"false" text are read as
								// integers, where only 1 means true. So 1 gives true, while 0 and
								// 2 both give false.
								bool valueAsBool;
								if (data is bool) {
									valueAsBool = (bool) data;
									includeData = IsMatchBoolean (valueAsBool);
								} else if (bool.TryParse (data.ToString (), out valueAsBool)) {
									includeData = IsMatchBoolean (valueAsBool);
								} else if (TryConvertObjectToLong (data, out var valueAsLong)) {
									includeData = IsMatchBoolean (valueAsLong == 1L);
								}
							}

							// Inverts whatever the branch decided, including the false left when
							// no branch matched.
							if (IsFilterExclude) {
								includeData = !includeData;
							}

						} else {
							// With no filters at all the value passes, and exclusion is not
							// applied.
							includeData = true;
						}
					} else {
						// Null data is decided by AcceptNullFilter, then inverted for exclusion.
						includeData = AcceptNullFilter;
						if (IsFilterExclude) {
							includeData = !includeData;
						}
					}
				}
				break;
			}

			if (includeData) {
				// Later links test the same original data, not anything a link changed.
				includeData = _nextFilter?.IsMatchObject (data) ?? true;
			}

			return includeData;
		}

		private bool CheckMatchNumericIdData (object idData)
		{
			// False when the value cannot be turned into a long.
			return TryConvertObjectToLong (idData, out var data) && IsMatchId (data);
		}

		private bool CheckMatchStringData (string data)
		{
			// Empty or null text is decided by AcceptNullFilter.
			return string.IsNullOrEmpty (data) ? AcceptNullFilter : IsMatchString (data);
		}

		public bool IsFiltered (string data, bool returnValueIfNoStringFilters = true)
		{
			// Runs the ref overload on a copy, so any rewrite of the text is not returned to the
			// caller.
			return IsFiltered (ref data, true, returnValueIfNoStringFilters);
		}

		public bool IsFilteredByGlimpseEventSyntheticTags (ref string data)
		{
			// Empty tags follow AcceptNullFilter. Non-empty tags go through the string patterns
			// without the chain, or with no patterns pass only when AcceptNullFilter is off, so a
			// filter with only AcceptNullFilter keeps just empty tags. Exclusion is applied only
			// inside IsFiltered.
			var includeData = string.IsNullOrEmpty (data)
				? AcceptNullFilter
				: (HasStringFilters ? IsFiltered (ref data, false, true) : !AcceptNullFilter);
			return includeData && (_nextFilter?.IsFilteredByGlimpseEventSyntheticTags (ref data) ?? true);
		}

		public bool IsFilteredByTracepoint (ref string data)
		{
			// Empty text passes when exactly one of AcceptNullFilter and FilterExclude is set.
			// Non-empty text with no patterns passes without exclusion.
			var includeData = string.IsNullOrEmpty (data)
				? AcceptNullFilter != IsFilterExclude
				: (HasStringFilters ? IsFiltered (ref data, false, true) : true);
			return includeData && (_nextFilter?.IsFilteredByTracepoint (ref data) ?? true);
		}

		public bool IsFiltered (ref string data, bool applyNextFilter = true, bool returnValueIfNoStringFilters = true)
		{
			bool includeData;

			// With the query-string flag, the text is cut at the first '?' and the shortened value
			// is what both matching and the caller see.
			if (IsFilterQueryString) {
				var match = RegexFilterQueryString.Match (data ?? string.Empty);
				if (match.Success) {
					data = match.Groups[1].ToString ();
				}
			}

			includeData = false;
			if (!string.IsNullOrEmpty (data)) {
				if (HasStringFilters) {
					// The value is passed by ref to the pattern check, so a replacement there can
					// change what the caller and later links receive.
					includeData = IsMatchString (ref data);
				} else {
					includeData = returnValueIfNoStringFilters;
				}
			} else {
				includeData = AcceptNullFilter;
			}

			if (IsFilterExclude) {
				includeData = !includeData;
			}

			// A replacement filter never rejects. It is applied for its rewrite, even when nothing
			// matched or exclusion flipped the result.
			includeData = includeData || TreatAsReplacementFilter;

			if (includeData && applyNextFilter) {
				includeData = _nextFilter?.IsFiltered (ref data, true, returnValueIfNoStringFilters) ?? true;
			}

			return includeData;
		}

		public bool IsFiltered (long id)
		{
			// A filter without ID filters passes at once and does not consult the rest of the
			// chain.
			if (!HasIdFilters) {
				return true;
			}

			var includeData = IsMatchId (id);

			if (IsFilterExclude) {
				includeData = !includeData;
			}

			if (includeData) {
				includeData = _nextFilter?.IsFiltered (id) ?? true;
			}

			return includeData;
		}

		public bool IsFiltered (HashSet<long> ids)
		{
			// Filters the caller's set in place: kept IDs remain, and the result is whether any
			// remain.
			if (!HasIdFiltersOrAcceptNullFilter) {
				return true;
			}

			bool includeData;
			var isInclude = !IsFilterExclude;
			if (ids != null) {
				// Exclusion is handled inside IsMatchIds through isInclude, so it is not inverted
				// again here. A non-null set with only AcceptNullFilter passes only under
				// exclusion.
				includeData = HasIdFilters 
					? IsMatchIds (ids, isInclude)
					: IsFilterExclude;
			} else {
				includeData = AcceptNullFilter;
				if (IsFilterExclude) {
					includeData = !includeData;
				}
			}

			if (includeData) {
				// The next link receives the set already narrowed by this one.
				includeData = _nextFilter?.IsFiltered (ids) ?? true;
			}

			return includeData;
		}

		/// <summary>
		/// Use for IDs
		/// </summary>
		/// <param name="values">Values: a list of IDs</param>
		/// <typeparam name="T">int/uint/long</typeparam>
		/// <returns>True if passes the filters, false otherwise</returns>
		public bool IsFilteredMultiValue<T> (ref IEnumerable<T> values)
		{
			if (!HasIdFiltersOrAcceptNullFilter) {
				return true;
			}

			bool includeData;
			var isInclude = !IsFilterExclude;
			// May replace values with a new list holding only the kept IDs. When every value
			// passes, the original enumerable is left as is, and the next link sees whichever
			// remains.
			if (values != null) {
				includeData = HasIdFilters 
					? FilterMultiValueIDs (ref values, isInclude)
					: IsFilterExclude;
			} else {
				includeData = AcceptNullFilter;
				if (IsFilterExclude) {
					includeData = !includeData;
				}
			}

			if (includeData) {
				includeData = _nextFilter?.IsFilteredMultiValue (ref values) ?? true;
			}

			return includeData;
		}

		/// <summary>
		/// Use for String Arrays
		/// </summary>
		/// <param name="values">Values: a list of Strings</param>
		/// <returns>True if passes the filters, false otherwise</returns>
		public bool IsFilteredMultiValue (ref IEnumerable<string> values)
		{
			if (!HasStringFiltersOrAcceptNullFilter) {
				return true;
			}

			bool includeData;
			var isInclude = !IsFilterExclude;
			// Same scheme as the ID version, using string patterns. Empty or null elements are
			// judged by AcceptNullFilter.
			if (values != null) {
				includeData = HasStringFilters 
					? FilterMultiValues (ref values, isInclude)
					: IsFilterExclude;
			} else {
				includeData = AcceptNullFilter;
				if (IsFilterExclude) {
					includeData = !includeData;
				}
			}

			if (includeData) {
				includeData = _nextFilter?.IsFilteredMultiValue (ref values) ?? true;
			}

			return includeData;
		}

		public bool IsFiltered (HashSet<IPAddressStruct> addrs)
		{
			if (!HasAddressFiltersOrAcceptNullFilter) {
				return true;
			}

			bool includeData;
			var isInclude = !IsFilterExclude;
			// Removes non-matching addresses from the caller's set in place, and passes when any
			// remain.
			if (addrs != null) {
				includeData = HasAddressFilters 
					? IsMatchIPAddresses (addrs, isInclude)
					: IsFilterExclude;
			} else {
				includeData = AcceptNullFilter;
				if (IsFilterExclude) {
					includeData = !includeData;
				}
			}

			if (includeData) {
				includeData = _nextFilter?.IsFiltered (addrs) ?? true;
			}

			return includeData;
		}

		public bool IsFiltered (long? id)
		{
			if (!HasIdFiltersOrAcceptNullFilter) {
				return true;
			}

			bool includeData;
			// A non-null ID with only AcceptNullFilter fails, since that setting keeps only
			// missing values. For example, id 4 fails and null passes, before exclusion.
			if (id != null) {
				includeData = HasIdFilters
					? IsMatchId (id.Value)
					: !AcceptNullFilter;
			} else {
				includeData = AcceptNullFilter;
			}

			if (IsFilterExclude) {
				includeData = !includeData;
			}

			if (includeData) {
				includeData = _nextFilter?.IsFiltered (id) ?? true;
			}

			return includeData;
		}

		public bool IsFiltered (double id)
		{
			// Like the long overload, a filter without double filters passes without consulting
			// the chain.
			if (!HasDoubleFilters) {
				return true;
			}

			var includeData = IsMatchDouble (id);

			if (IsFilterExclude) {
				includeData = !includeData;
			}

			if (includeData) {
				includeData = _nextFilter?.IsFiltered (id) ?? true;
			}

			return includeData;
		}

		public bool IsFiltered (System.Net.IPAddress address)
		{
			// No early return: without address filters IsMatchIPAddress reports a match, so
			// exclusion can still reject every address.
			var includeData = (address != null ? IsMatchIPAddress (address) : AcceptNullFilter);

			if (IsFilterExclude) {
				includeData = !includeData;
			}

			if (includeData) {
				includeData = _nextFilter?.IsFiltered (address) ?? true;
			}
			return includeData;
		}

		public bool IsFiltered (IPAddressStruct? address)
		{
			var includeData = (address != null ? IsMatchIPAddress (address) : AcceptNullFilter);

			if (IsFilterExclude) {
				includeData = !includeData;
			}

			if (includeData) {
				includeData = _nextFilter?.IsFiltered (address) ?? true;
			}
			return includeData;
		}

		public bool IsFiltered (List<FeederLabel> labels, bool populateDimensionValue)
		{
			var includeData = false;
			var countLabels = labels?.Count ?? 0;
			// Reset first so a stale value from an earlier call never leaks out.
			DimensionValue = null;
			if (countLabels == 0) {
				// No labels: passes when exactly one of AcceptNullFilter and FilterExclude is set.
				includeData = AcceptNullFilter != IsFilterExclude;
			} else if (!HasLabelFilters) {
				includeData = !IsFilterExclude;
				if (includeData && populateDimensionValue) {
					// Without label filters, all labels are summarized through
					// FeederLabel.GetLabelDimensionValue.
					DimensionValue = FeederLabel.GetLabelDimensionValue (labels);
				}
			} else {
				List<string> candidates = null;
				for (var indexLabel = 0; indexLabel < countLabels; indexLabel++) {
					var keyValue = labels[indexLabel];
					var key = keyValue.LabelKeyId;
					foreach (var value in keyValue.Values) {
						// IsMatchLabel walks the chain itself, so this method does not call
						// _nextFilter. A pair passes when its match result differs from
						// IsFilterExclude.
						var matched = IsMatchLabel (key, value.Id);
						if (matched != IsFilterExclude) {
							if (!populateDimensionValue) {
								return true;
							}
							// The first passing pair is stored as a string. A second pair turns
							// DimensionValue into a list, so pairs 1:2 and 1:5 give ["1:2","1:5"].
							if (!includeData) {
								DimensionValue = $"{key}:{value.Id}";
								includeData = true;
							} else {
								if (candidates == null) {
									candidates = new List<string> { (string) DimensionValue };
									DimensionValue = candidates;
								}
								candidates.Add ($"{key}:{value.Id}");
							}
						}
					}
				}
			}
			return includeData;
		}

		public bool IsLabelFiltered (string label)
		{
			// Without label filters this passes at once, without asking the chain.
			if (_dictionaryLabelKeyValues == null) {
				return true;
			}

			bool includeData;
			if (!string.IsNullOrEmpty (label)) {
				var indexSeparator = label.IndexOf (":");
				var labelLength = label.Length;
				// The separator must have text on both sides. "3:7" qualifies, ":7" and "3:" do
				// not, and any failed parse or lookup means no match.
				var separatorInLabelRange = 0 < indexSeparator && indexSeparator < labelLength - 1;
				includeData = separatorInLabelRange && 
					int.TryParse (label.Substring (0, indexSeparator), out var labelKeyId) &&
					_dictionaryLabelKeyValues.TryGetValue (labelKeyId, out var setValues) &&
					int.TryParse (label.Substring (indexSeparator + 1), out var labelValueId) &&
					setValues.Contains (labelValueId);
			} else {
				includeData = AcceptNullFilter;
			}

			if (IsFilterExclude) {
				includeData = !includeData;
			}

			if (includeData) {
				includeData = _nextFilter?.IsLabelFiltered (label) ?? true;
			}

			return includeData;
		}

		public bool IsBitFlagFiltered (byte filterId, bool applyNextFilter = true)
		{
			// Without a mask every value passes and the chain is not consulted.
			if (!HasBitFlagFilter) {
				return true;
			}

			// For a mask of 5 (binary 101) counting from 1, value 1 tests bit 0 and passes, 2
			// tests bit 1 and fails, and 3 tests bit 2 and passes. FilterExclude is not applied
			// here.
			var valueBitFlag = 1L << (filterId - (_startFromZero ? 0 : 1));
			var includeData = 0L < (_bitFlagFilter & valueBitFlag);

			if (includeData & applyNextFilter) {
				includeData = _nextFilter?.IsFiltered (filterId) ?? true;
			}
			return includeData;
		}

		public bool IsFiltered (bool flag)
		{
			// FilterExclude is not applied by this overload.
			var includeData = (!HasBooleanFilter || IsMatchBoolean (flag));
			if (includeData) {
				includeData = _nextFilter?.IsFiltered (flag) ?? true;
			}
			return includeData;
		}

		public void ClearFilters ()
		{
			// Doubles, labels, boolean and bit mask are left in place, so HasFilters can stay true
			// afterwards.
			_dictionaryFilterIds = null;
			_listFilterAddresses = null;
			_listFilterPatterns = null;
			_listFilterPatternsRegex = null;
			_nextFilter = null;
		}

		private bool IsMatchBoolean (bool flag)
		{
			// Callers check HasBooleanFilter first; a null filter value would throw here.
			return flag.Equals(_booleanFilter!.Value);
		}

		private bool IsMatchDouble (double id)
		{
			return _dictionaryFilterDoubles.ContainsKey (id);
		}

		public bool IsMatchId (long id)
		{
			// Requires ID filters to be present; callers guard with HasIdFilters.
			return _dictionaryFilterIds.ContainsKey (id);
		}

		private bool IsMatchIds (HashSet<long> ids, bool isInclude)
		{
			// Changes the caller's set in place. With filter {2}, {1,2,3} becomes {2} when
			// including and {1,3} when excluding; excluding from {2} leaves it empty and returns
			// false.
			if(isInclude) {
				ids.IntersectWith (_dictionaryFilterIds.Keys);
			} else {
				ids.ExceptWith (_dictionaryFilterIds.Keys);
			}
			return 0 < ids.Count;
		}

		private bool IsMatchIds (HashSet<uint> ids, bool isInclude)
		{
			// Same outcome as the long version. IDs whose membership differs from isInclude are
			// collected first, then removed in one step.
			HashSet<uint> idsToRemove = null;
			foreach (var id in ids) {
				if(isInclude != _dictionaryFilterIds.ContainsKey (id)) {
					if(idsToRemove == null) {
						idsToRemove = new HashSet<uint> ();
					}
					idsToRemove.Add (id);
				}
			}
			if(0 < (idsToRemove?.Count ?? 0)) {
				ids.ExceptWith (idsToRemove);
			}

			return 0 < ids.Count;
		}

		/// <summary>
		///  This filter has optimization to reuse existing collections.
		/// </summary>
		/// <param name="ids">Values to filter</param>
		/// <param name="isInclude">Filter what's included, otherwise - excluded</param>
		/// <typeparam name="T">Array/Enumerable of int/uint/long</typeparam>
		/// <returns></returns>
		private bool FilterMultiValueIDs<T> (ref IEnumerable<T> ids, bool isInclude)
		{
			// The first pass only classifies and stops once both a kept and a dropped value are
			// seen. All kept, including an empty input, returns true with the input untouched;
			// none kept returns false. For [1,2,3] with filter {2} when including, 1 drops, 2
			// keeps, the loop stops, and the rebuilt list is [2].
			bool allMatch = true, anyMatch = false;
			foreach (var id in ids) {
				var match = isInclude == CheckMatchNumericIdData (id);
				if (allMatch && !match) {
					allMatch = false;
				}
				if(!anyMatch & match) {
					anyMatch = true;
				}
				if(anyMatch && !allMatch) {
					break;
				}
			}

			if (allMatch) {
				return true;
			}
			if (!anyMatch) {
				return false;
			}

			int countIds = ids.Count ();
			if (countIds == 0) {
				return true;
			}

			var listFilteredIds = new List<T> (countIds);
			foreach (var id in ids) {
				if (isInclude == CheckMatchNumericIdData (id)) {
					listFilteredIds.Add (id);
				}
			}

			ids = listFilteredIds;
			return true;
		}

		/// <summary>
		/// This filter has optimization to reuse existing collections.
		/// </summary>
		/// <param name="values">Values to filter</param>
		/// <param name="isInclude">Filter what's included, otherwise - excluded</param>
		/// <returns></returns>
		private bool FilterMultiValues (ref IEnumerable<string> values, bool isInclude)
		{
			// Same classification and rebuild as FilterMultiValueIDs, using CheckMatchStringData
			// for each value.
			bool allMatch = true, anyMatch = false;
			foreach (var value in values) {
				var match = isInclude == CheckMatchStringData (value);
				if (allMatch && !match) {
					allMatch = false;
				}
				if(!anyMatch & match) {
					anyMatch = true;
				}
				if(anyMatch && !allMatch) {
					break;
				}
			}

			if (allMatch) {
				return true;
			}
			if (!anyMatch) {
				return false;
			}

			int countValues = values.Count ();
			if (countValues == 0) {
				return true;
			}

			var listFilteredValues = new List<string> (countValues);
			foreach (var value in values) {
				if (isInclude == CheckMatchStringData (value)) {
					listFilteredValues.Add (value);
				}
			}

			values = listFilteredValues;
			return true;
		}

		private bool IsMatchString (string value)
		{
			return IsMatchString (ref value);
		}

		private bool IsMatchString (ref string value)
		{
			// No patterns means a match.
			var includeData = !HasStringFilters;
			if (includeData) {
				return true;
			}

			includeData = false;
			try {
				int countFilters;
				// Plain patterns win when both lists exist. Either way the first matching pattern
				// ends the search, and any exception from a pattern counts as no match.
				if (_listFilterPatterns != null) {
					for (var indexFilter = 0; indexFilter < (countFilters = _listFilterPatterns.Count); indexFilter++) {
						if (RegularExpressionUtility.IsMatch (ref value, null, _listFilterPatterns[indexFilter], _regexFlags, _replacementFilterType)) {
							includeData = true;
							break;
						}
					}
				} else {
					for (var indexFilter = 0; indexFilter < (countFilters = _listFilterPatternsRegex.Count); indexFilter++) {
						if (RegularExpressionUtility.IsMatch (ref value, _listFilterPatternsRegex[indexFilter], null, _regexFlags, _replacementFilterType)) {
							includeData = true;
							break;
						}
					}
				}
			} catch (Exception) {
			}
			return includeData;
		}

		private bool IsMatchIPAddress (System.Net.IPAddress address)
		{
			// Without address filters every address matches, and a null address never matches.
			if (!HasAddressFilters) {
				return true;
			}

			if (address == null) {
				return false;
			}

			// Range entries are tried first; otherwise the address text is matched against the
			// string patterns.
			if (_listFilterAddresses != null) {
				return IsMatchIPAddressViaRestrictedIPData (address.GetAddressBytes ());
			} else if (HasStringFilters) {
				return IsMatchString (address.ToString ());
			}

			return false;
		}

		private bool IsMatchIPAddress (IPAddressStruct? address)
		{
			// Same order as the IPAddress overload, for the struct form.
			if (!HasAddressFilters) {
				return true;
			}

			if (address == null) {
				return false;
			}

			if (_listFilterAddresses != null) {
				return IsMatchIPAddressViaRestrictedIPData (address.Value.GetAddressBytes ());
			}
			
			if (HasStringFilters) {
				return IsMatchString (address.Value.ToString ());
			}

			return false;
		}

		public bool IsMatchIPAddresses (HashSet<IPAddressStruct> addrs, bool isInclude)
		{
			HashSet<IPAddressStruct> addrsToRemove = null;
			// Removes from the caller's set each address whose match differs from isInclude, and
			// passes when any remain.
			foreach (var ipAddress in addrs) {
				if(isInclude != IsMatchIPAddress (ipAddress)) {
					if(addrsToRemove == null) {
						addrsToRemove = new HashSet<IPAddressStruct> ();
					}
					addrsToRemove.Add (ipAddress);
				}
			}
			if(0 < (addrsToRemove?.Count ?? 0)) {
				addrs.ExceptWith (addrsToRemove);
			}

			return 0 < addrs.Count;
		}

		private bool IsMatchIPAddressViaRestrictedIPData (byte[] addressBytes)
		{
			var match = false;
			// True when any parsed entry accepts the address bytes.
			for (int ii = _listFilterAddresses!.Count, i = 0; i < ii; i++) {
				if (_listFilterAddresses[i].IsMatch (addressBytes)) {
					match = true;
					break;
				}
			}

			return match;
		}

		private bool IsMatchLabel (int keyId, int valueId)
		{
			// When this filter passes, the result becomes the next filter's answer. The caller
			// still compares that answer with this filter's IsFilterExclude.
			var match = _dictionaryLabelKeyValues.TryGetValue (keyId, out var setValues) && setValues.Contains (valueId);
			if (match != IsFilterExclude && _nextFilter != null) {
				match = _nextFilter.IsMatchLabel (keyId, valueId);
			}
			return match;
		}

		public void UpdateFilterValues (string[] denormalizedValuesOverride = null, bool forceReset = true)
		{
			// An override keeps any existing ID dictionary; without one the IDs are cleared.
			_denormalizedValuesOverride = denormalizedValuesOverride;

			if (denormalizedValuesOverride == null) {
				_dictionaryFilterIds = null;
			}
			// forceReset clears only addresses, labels and patterns. Doubles, the bit mask and the
			// boolean stay until their parsers overwrite them.
			if (forceReset) {
				_listFilterAddresses = null;
				_dictionaryLabelKeyValues = null;
				_listFilterPatterns = null;
				_listFilterPatternsRegex = null;
			}

			if (_denormalizedValuesOverride == null && string.IsNullOrEmpty (_filterValuesDenormalized)) {
				return;
			}

			string[] denormalizedFilterValues = null;
			int countTextValues;
			bool isTextBased = IsFilterTextBased;
			// The dimension data type picks the matcher kind, and the IsFilterTextBased flag can
			// move ID dimensions to string patterns.
			DimensionUtility.AvailableDimensionDataType availableDimensionDataType = DimensionUtility.GetDimensionDataType (_filterType);
			var isIpDataType = availableDimensionDataType == DimensionUtility.AvailableDimensionDataType.Ip;
			if (isIpDataType) {
				
				denormalizedFilterValues = GetDenormalizedFilterValues ();
				countTextValues = denormalizedFilterValues?.Length ?? 0;

				// IP values that parse as addresses become range entries. When none parse, or the
				// dimension is text-based, the list stays null and the code below builds string
				// patterns instead.
				if (!isTextBased && 0 < countTextValues) {
					if (_listFilterAddresses == null) {
						_listFilterAddresses = new List<RestrictedIPData> (countTextValues);
					}

					for (int ii = countTextValues, i = 0; i < ii; i++) {
						var textValue = denormalizedFilterValues[i];
						if (!string.IsNullOrEmpty (textValue)) {
							RestrictedIPData data = new RestrictedIPData ();
							if (data.Parse (textValue) && data.Address != null) {
								_listFilterAddresses.Add (data);
							}
						}
					}

					if (_listFilterAddresses.Count == 0) {
						_listFilterAddresses = null;
					}
				}
			}

			if (!isIpDataType || _listFilterAddresses == null) {
				if (!isIpDataType) {
					// String types are always text. Binary, boolean, double and label types get
					// their own parsers and no patterns. Any other type uses IDs unless flagged
					// text-based.
					switch (availableDimensionDataType) {
						case DimensionUtility.AvailableDimensionDataType.String:
							isTextBased = true;
							break;

						case DimensionUtility.AvailableDimensionDataType.Binary:
							isTextBased = false;
							// Every type except ScreenOrientation counts bits from zero.
							PopulateBitFlagFilterValues (_filterType != AvailableLightCustomReportNonDateKey.ScreenOrientation);
							break;

						case DimensionUtility.AvailableDimensionDataType.Boolean:
							isTextBased = false;
							PopulateBooleanFilterValue ();
							break;

						case DimensionUtility.AvailableDimensionDataType.Double:
							isTextBased = false;
							PopulateDoubleBasedFilterValues ();
							break;

						case DimensionUtility.AvailableDimensionDataType.Label:
							isTextBased = false;
							PopulateLabelBasedFilterValues ();
							break;

						default:
							if (!isTextBased) {
								PopulateIdBasedFilterValues ();
							}
							break;
					}
				}

				if (isIpDataType || isTextBased) {

					bool regexCaseInsensitive = IsRegexCaseInsensitive;

					// Single-regex mode treats the whole text, commas included, as one pattern,
					// unless an override supplies the values.
					if (!IsFilterSingleRegex || _denormalizedValuesOverride != null) {
						denormalizedFilterValues = GetDenormalizedFilterValues ();
						countTextValues = denormalizedFilterValues?.Length ?? 0;
					} else {
						denormalizedFilterValues = new string[] { _filterValuesDenormalized };
						countTextValues = 1;
					}

					if (0 < countTextValues) {

						// Agent dimensions, or regex flags that need no regex, use plain strings.
						// Everything else is compiled through
						// StringUtility.OptimizeRegularExpression.
						if(_filterType != AvailableLightCustomReportNonDateKey.Agent && !RegularExpressionUtility.HasRegexFlagsNotRequiringUseOfRegex ((RegularExpressionUtility.RegexFlags) (_regexFlags ?? 0))) {
							var regexOptions = RegexOptions.Compiled;
							if (regexCaseInsensitive) {
								regexOptions |= RegexOptions.IgnoreCase;
							}
							if (_listFilterPatternsRegex == null) {
								_listFilterPatternsRegex = new List<Regex> (countTextValues);
							}

							for (int ii = countTextValues, i = 0; i < ii; i++) {
								var textValue = denormalizedFilterValues[i];
								var regex = StringUtility.OptimizeRegularExpression(textValue, regexOptions);
								if(regex != null) {
									_listFilterPatternsRegex.Add (regex);
								}
							}

							// If no single value produced a pattern, the whole text is tried as
							// one. If that also fails, the list becomes null and no string filter
							// exists.
							if (_listFilterPatternsRegex.Count == 0) {
								var regex = StringUtility.OptimizeRegularExpression(_filterValuesDenormalized, regexOptions);
								if(regex != null) {
									_listFilterPatternsRegex.Add (regex);
								} else {
									_listFilterPatternsRegex = null;
								}
							}
						} else {
							if (_listFilterPatterns == null) {
								_listFilterPatterns = new List<string> (countTextValues);
							}

							for (int ii = countTextValues, i = 0; i < ii; i++) {
								var textValue = denormalizedFilterValues[i];
								if (0 < textValue.Length) {
									// Plain patterns are stored lowercase when matching ignores
									// case.
									if (regexCaseInsensitive) {
										textValue = textValue.ToLowerInvariant ();
									}
									_listFilterPatterns.Add (textValue);
								}
							}

							if (_listFilterPatterns.Count == 0) {
								_listFilterPatterns = null;
							}
						}
					}
				}
			}
		}

		private string[] GetDenormalizedFilterValues ()
		{
			// An override is returned exactly as supplied.
			if (_denormalizedValuesOverride != null) {
				return _denormalizedValuesOverride;
			}

			var listTextValues = new List<string> ();
			var strLower = _filterValuesDenormalized;
			// In JSON-array mode only strings, integers and floats are kept, with numbers written
			// in invariant culture. Invalid JSON is swallowed and yields nothing.
			if (IsFilterJsonArray) {
				var json = new JsonObject ();
				try {
					json.Parse (strLower);
					if (json.IsArray) {
						var listJsonObjects = json.ArrayObject;
						for (int ii = listJsonObjects.Count, i = 0; i < ii; i++) {
							var jsonItem = listJsonObjects[i];
							if (jsonItem.IsString) {
								listTextValues.Add (jsonItem.StringObject);
							} else if (jsonItem.IsInteger) {
								listTextValues.Add (jsonItem.IntegerObject.ToString (CultureInfo.InvariantCulture));
							} else if (jsonItem.IsFloat) {
								listTextValues.Add (jsonItem.FloatObject.ToString (CultureInfo.InvariantCulture));
							}
						}
					}
				} catch (Exception) {
				}

			} else {
				// Comma-split with trimming and empty entries dropped, so " a, ,b " gives
				// ["a","b"].
				var textValues = strLower.Split (',');
				for (int ii = textValues.Length, i = 0; i < ii; i++) {
					var textValue = textValues[i].Trim ();
					if (!string.IsNullOrEmpty (textValue)) {
						listTextValues.Add (textValue);
					}
				}
			}

			// An empty result is returned as null, which callers treat as no values.
			if (0 >= listTextValues.Count) {
				return null;
			}

			return listTextValues.ToArray ();
		}

		private void PopulateIdBasedFilterValues ()
		{
			// Always parses the text, never an override.
			var dimensionValuesCommaSeparated = _filterValuesDenormalized;
			if (dimensionValuesCommaSeparated == null) {
				return;
			}

			string value;
			if (IsFilterJsonArray) {
				var json = new JsonObject ();
				try {
					json.Parse (dimensionValuesCommaSeparated);
					if (json.IsArray) {
						var listJsonObjects = json.ArrayObject;
						var countValues = listJsonObjects.Count;
						// Capacity is 1 + round(1.5 × count), so four values give 7.
						_dictionaryFilterIds = new Dictionary<long, bool> (1 + (int) Math.Round (1.5 * countValues));

						for (int indexFilterValue = 0; indexFilterValue < countValues; indexFilterValue++) {
							var jsonItem = listJsonObjects[indexFilterValue];
							if (jsonItem.IsInteger) {
								var id = jsonItem.IntegerObject;
								_dictionaryFilterIds[id] = true;
							}
						}
					}
				} catch (Exception) {
				}

			} else {
				var filterValuesText = dimensionValuesCommaSeparated.Split (',');
				var countValues = filterValuesText.Length;
				_dictionaryFilterIds = new Dictionary<long, bool> (1 + (int) Math.Round (1.5 * countValues));
				for (int indexFilterValue = 0; indexFilterValue < countValues; indexFilterValue++) {
					value = filterValuesText[indexFilterValue].Trim ();
					// Tokens that are not whole numbers are skipped, and duplicates collapse into
					// one key.
					if (!string.IsNullOrEmpty (value) && long.TryParse (value, out var id)) {
						_dictionaryFilterIds[id] = true;
					}
				}
			}

			// Nothing parsed means no ID filter.
			if (_dictionaryFilterIds is { Count: 0 }) {
				_dictionaryFilterIds = null;
			}
		}

		private void PopulateDoubleBasedFilterValues ()
		{
			var dimensionValuesCommaSeparated = _filterValuesDenormalized;
			if (dimensionValuesCommaSeparated == null) {
				return;
			}

			string value;
			if (IsFilterJsonArray) {
				var json = new JsonObject ();
				try {
					json.Parse (dimensionValuesCommaSeparated);
					if (json.IsArray) {
						var listJsonObjects = json.ArrayObject;
						var countValues = listJsonObjects.Count;
						_dictionaryFilterDoubles = new Dictionary<double, bool> (1 + (int) Math.Round (1.5 * countValues));

						for (int indexFilterValue = 0; indexFilterValue < countValues; indexFilterValue++) {
							var jsonItem = listJsonObjects[indexFilterValue];
							if (jsonItem.IsFloat) {
								_dictionaryFilterDoubles[jsonItem.FloatObject] = true;
							} else if (jsonItem.IsInteger) {
								_dictionaryFilterDoubles[jsonItem.IntegerObject] = true;
							}
						}
					}
				} catch (Exception) {
				}

			} else {
				var filterValuesText = dimensionValuesCommaSeparated.Split (',');
				var countValues = filterValuesText.Length;
				_dictionaryFilterDoubles = new Dictionary<double, bool> (1 + (int) Math.Round (1.5 * countValues));
				for (int indexFilterValue = 0; indexFilterValue < countValues; indexFilterValue++) {
					value = filterValuesText[indexFilterValue].Trim ();
					// Parses with the current culture, so whether "1.5" is read correctly depends
					// on the thread's culture settings.
					if (!string.IsNullOrEmpty (value) && double.TryParse (value, out var id)) {
						_dictionaryFilterDoubles[id] = true;
					}
				}
			}

			// Nothing parsed means no double filter.
			if (_dictionaryFilterDoubles is { Count: 0 }) {
				_dictionaryFilterDoubles = null;
			}
		}

		private void PopulateBitFlagFilterValues (bool startFromZero)
		{
			// Stored even when there is no text, so IsBitFlagFiltered always uses the latest
			// type's offset.
			_startFromZero = startFromZero;
			var dimensionValuesCommaSeparated = _filterValuesDenormalized;
			if (dimensionValuesCommaSeparated == null) {
				return;
			}

			_bitFlagFilter = 0L;
			string value;
			if (IsFilterJsonArray) {
				var json = new JsonObject ();
				try {
					json.Parse (dimensionValuesCommaSeparated);
					if (json.IsArray) {
						var listJsonObjects = json.ArrayObject;
						var countValues = listJsonObjects.Count;
						for (int indexFilterValue = 0; indexFilterValue < countValues; indexFilterValue++) {
							var jsonItem = listJsonObjects[indexFilterValue];
							if (jsonItem.IsInteger) {
								_bitFlagFilter = jsonItem.IntegerObject;
								break;
							}

							// The first integer or numeric string wins, and the rest of the array
							// is ignored.
							if (jsonItem.IsString && long.TryParse (jsonItem.StringObject, out _bitFlagFilter)) {
								break;
							}
						}
					} else if (json.IsInteger) {
						_bitFlagFilter = json.IntegerObject;
					} else if (json.IsString) {
						long.TryParse (json.StringObject, out _bitFlagFilter);
					}
				} catch (Exception) {
				}

			} else {
				// The first token that parses as a long wins. Each failed attempt writes 0, so "x,
				// 12, 5" gives 12 and an all-text list leaves 0, which means no bit filter.
				var candidates = dimensionValuesCommaSeparated.Split (',');
				var countValues = candidates.Length;
				for (int indexCandidate = 0; indexCandidate < countValues; indexCandidate++) {
					value = candidates[indexCandidate].Trim ();
					if (long.TryParse (value, out _bitFlagFilter)) {
						break;
					}
				}
			}
		}

		private void PopulateBooleanFilterValue ()
		{
			var data = _filterValuesDenormalized;
			// The override is used only when there is no text.
			if (data == null && _denormalizedValuesOverride != null) {
				data = string.Join (",", _denormalizedValuesOverride);
			}
			if (data == null) {
				return;
			}

			// Cleared only once there is data, so null data leaves an earlier value in place.
			_booleanFilter = null;
			string candidate;
			if (IsFilterJsonArray) {
				var json = new JsonObject ();
				try {
					json.Parse (data);
					if (json.IsArray) {
						var listJsonObjects = json.ArrayObject;
						for (int ii = listJsonObjects.Count, i = 0; i < ii; i++) {
							var jsonItem = listJsonObjects[i];
							if (jsonItem.IsInteger) {
								_booleanFilter = jsonItem.IntegerObject != 0L;
								break;
							} 
							if (jsonItem.IsBoolean) {
								_booleanFilter = jsonItem.BooleanObject;
								break;
							} 
							// Numeric strings count as integers, where any non-zero value means
							// true.
							if(jsonItem.IsString && long.TryParse(jsonItem.StringObject, out var allowedBoolean)) {
								_booleanFilter = allowedBoolean != 0L;
								break;
							}
						}
					} else if (json.IsInteger) {
						_booleanFilter = (json.IntegerObject != 0L);
					} else if (json.IsBoolean) {
						_booleanFilter = json.BooleanObject;
					} else if (json.IsString && long.TryParse (json.StringObject, out var allowedBoolean)) {
						_booleanFilter = allowedBoolean != 0L;
					}
				} catch (Exception) {
				}
			} else {
				// Each token is tried as a number first, then as "true" or "false". So "0" gives
				// false, "True" gives true, and "yes" leaves the filter null.
				var candidates = data.Split (',');
				for (int ii = candidates.Length, i = 0; i < ii; i++) {
					candidate = candidates[i].Trim ();
					if (long.TryParse(candidate, out var allowedBoolean)) {
						_booleanFilter = allowedBoolean != 0L;
						break;
					}
					
					if (bool.TryParse (candidate, out var flag)) {
						_booleanFilter = flag;
						break;
					}
				}
			}
		}

		private void PopulateLabelBasedFilterValues ()
		{
			var dimensionValuesCommaSeparated = _filterValuesDenormalized;
			if (dimensionValuesCommaSeparated == null && _denormalizedValuesOverride != null) {
				dimensionValuesCommaSeparated = string.Join (",", _denormalizedValuesOverride);
			}
			// No text and no override means no label filter.
			if (string.IsNullOrEmpty (dimensionValuesCommaSeparated)) {
				_dictionaryLabelKeyValues = null;
				return;
			}

			if (_dictionaryLabelKeyValues == null) {
				_dictionaryLabelKeyValues = new Dictionary<int, HashSet<int>> ();
			} else {
				_dictionaryLabelKeyValues.Clear ();
			}

			var filterValuesText = dimensionValuesCommaSeparated.Split (',');
			var countValues = filterValuesText.Length;
			for (var indexFilterValue = 0; indexFilterValue < countValues; indexFilterValue++) {
				// Tokens are "key:value" pairs of integers. " 1:2, 1:5, 3:4" gives {1:{2,5},
				// 3:{4}}, and malformed tokens are skipped.
				var keyValuePair = filterValuesText[indexFilterValue].Trim ().Split (':');
				if (keyValuePair.Length == 2 && int.TryParse (keyValuePair[0].Trim (), out var keyId) && int.TryParse (keyValuePair[1].Trim (), out var valueId)) {
					if (!_dictionaryLabelKeyValues.TryGetValue (keyId, out var setValues)) {
						_dictionaryLabelKeyValues[keyId] = setValues = new HashSet<int> ();
					}
					setValues.Add (valueId);
				}
			}

			var countKeys = _dictionaryLabelKeyValues.Count;
			// Nothing parsed means no label filter.
			if (countKeys == 0) {
				_dictionaryLabelKeyValues = null;
			}
		}
	}
}
