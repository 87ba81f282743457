using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using System.Xml.Serialization;
using System.Text;
using MivoRia.Common.Core.Randomize;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using System.IO;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Provides the data structure for a DataViewDimension.
	/// </summary>
	[DataContract]
	public class FeederDataViewDimension : BaseVersionedData, ICloneable, IComparable<FeederDataViewDimension>, IDataValidator, IEquatable<FeederDataViewDimension>, IKey, IMonitorHeaderContentFooterPivoted, IRandomize
	{
		/// <summary>
		/// Gets or sets the index for one based dimensions.
		/// </summary>
		/// <value>
		/// The index.
		/// </value>
		public int Index { get; set; }

		/// <summary>
		/// Gets or sets the value for a data of one based dimension.
		/// </summary>
		public object Value { get; set; }

		#region constants

		/// <summary>
		/// Defines the randomize parameter for the <see cref="Version"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("FeederDataViewDimension.Version", 6);
		/// <summary>
		/// Defines the randomize parameter for the <see cref="AssociatedId"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeAssociatedId = new RandomizeParameter("FeederDataViewDimension.AssociatedId", 1, 100);
		/// <summary>
		/// Defines the randomize parameter for the <see cref="AssociatedKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeAssociatedKey = new EnglishStringRandomizeParameter("FeederDataViewDimension.AssociatedKey", RandomizeStringCase.Lower, 3, 8);
		/// <summary>
		/// Defines the randomize parameter for the <see cref="ChangeDate"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter("FeederDataViewDimension.ChangeDate", 1, 100);
		/// <summary>
		/// Defines the randomize parameter for the <see cref="DenormalizedFilter"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDenormalizedFilter = new RandomizeParameter("FeederDataViewDimension.DenormalizedFilter", null, null, null, null, null, null, null, "1", "1,2", "1,2,3", "2,3", "2", "3", "1,3");
		/// <summary>
		/// Defines the randomize parameter for the <see cref="DimensionFlags"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDimensionFlags = new RandomizeParameter("FeederDataViewDimension.DimensionFlags", 0, 4095);
		/// <summary>
		/// Defines the randomize parameter for the <see cref="DimensionTypeId"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDimensionTypeId = new RandomizeParameter("FeederDataViewDimension.DimensionTypeId", 1, 20);
		/// <summary>
		/// Defines the randomize parameter for the <see cref="Id"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeId = new RandomizeParameter("FeederDataViewDimension.Id", 1, 1000);
		/// <summary>
		/// Defines the randomize parameter for the <see cref="RegexFlags"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeRegexFlags = new RandomizeParameter("FeederDataViewDimension.RegexFlags", 0, 1, 2, 4, 6, 8, 10, 16, 18);
		/// <summary>
		/// Defines the randomize parameter for the <see cref="ReplacementFilter"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeReplacementFilter = new RandomizeParameter("FeederDataViewDimension.ReplacementFilter", 0, 2);
		/// <summary>
		/// Defines the randomize parameter for the <see cref="ReportTypeFilterFlags"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeReportTypeFilterFlags = new RandomizeParameter("FeederDataViewDimension.ReportTypeFilterFlags", 0L, 2199023255552L);

		/// <summary>
		/// Defines the current version value.
		/// </summary>
		public const byte CurrentVersionValue = 6;
		/// <summary>
		/// Defines the reader and writer class name.
		/// </summary>
		public const string ClassName = "FeederDataViewDimension";

		/// <summary>
		/// Defines the randomize key for <see cref="BaseVersionedData.Version"/>.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";
		/// <summary>
		/// Defines the randomize key for <see cref="AssociatedId"/>.
		/// </summary>
		public const string RandomizeAssociatedIdKey = ClassName + ".AssociatedId";
		/// <summary>
		/// Defines the randomize key for <see cref="AssociatedKey"/>.
		/// </summary>
		public const string RandomizeAssociatedKeyKey = ClassName + ".AssociatedKey";
		/// <summary>
		/// Defines the randomize key for <see cref="ChangeDate"/>.
		/// </summary>
		public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
		/// <summary>
		/// Defines the randomize key for <see cref="DenormalizedFilter"/>.
		/// </summary>
		public const string RandomizeDenormalizedFilterKey = ClassName + ".DenormalizedFilter";
		/// <summary>
		/// Defines the randomize key for <see cref="DimensionFlags"/>.
		/// </summary>
		public const string RandomizeDimensionFlagsKey = ClassName + ".DimensionFlags";
		/// <summary>
		/// Defines the randomize key for <see cref="DimensionType"/>.
		/// </summary>
		public const string RandomizeDimensionTypeIdKey = ClassName + ".DimensionTypeId";
		/// <summary>
		/// Defines the randomize key for <see cref="Id"/>.
		/// </summary>
		public const string RandomizeIdKey = ClassName + ".Id";
		/// <summary>
		/// Defines the randomize key for <see cref="RegexFlags"/>.
		/// </summary>
		public const string RandomizeRegexFlagsKey = ClassName + ".RegexFlags";
		/// <summary>
		/// Defines the randomize key for <see cref="ReplacmentFilterType"/>.
		/// </summary>
		public const string RandomizeReplacementFilterKey = ClassName + ".ReplacementFilter";
        /// <summary>
        /// Defines the randomize key for <see cref="ReportTypeFilterFlags"/>.
        /// </summary>
        public const string RandomizeReportTypeFilterFlagsKey = ClassName + ".ReportTypeFilterFlags";

		private const string JsonKeyAssociatedId = "AI";
		private const string JsonKeyAssociatedKey = "AK";
		private const string JsonKeyChangeDate = "CD";
		private const string JsonKeyDenormalizedFilter = "DF";
		//Dimension Flags
		private const string JsonKeyDimensionFlags = "D";
		private const string JsonKeyDimensionType = "DT";
		private const string JsonKeyId = "ID";
		private const string JsonKeyRegexFlags = "RF";
		private const string JsonKeyReplacementFilter = "RPF";
		private const string JsonKeyReportTypeFilterFlags = "RTF";

		#endregion

		#region fields

		private long _id;
		/// <summary>
		/// The dimension type.
		/// </summary>
		private AvailableLightCustomReportNonDateKey _dimensionType;
		/// <summary>
		/// The index for the apdex field dimension.
		/// </summary>
		private byte? _apdexFieldIndex;
		/// <summary>
		/// Defines the set dimension flags.
		/// </summary>
		private AvailableDataViewDimensionFlags _dimensionFlags;
		private RegularExpressionUtility.RegexFlags _regexFlags;
		private RegularExpressionUtility.ReplacementFilterType _replacementFilterType;
		private FeederAlertGroupItemFilter _alertGroupItemFilter;
		private FeederDataViewDimension _additionalDataViewFilter;
		/// <summary>
		/// The string key the can be used to reference this bean even in an AlertGroup where it is not explicitly tied to a definition.
		/// </summary>
		private string _dimensionKey;
		/// <summary>
		/// The denormalized string filter embedded in this dimension.
		/// </summary>
		private string _denormalizedFilter;
		private DateTime _changeDate;
		/// <summary>
		/// Defines the formula.
		/// </summary>
		private string _formula;
		/// <summary>
		/// Defines the maximum limit on keys for large key result shortening.
		/// </summary>
		private int? _topKeys;
		/// <summary>
		/// The associated id.
		/// </summary>
		private int? _associatedId;
		private string _associatedKey;
		private JsonPath _jsonPath;
		/// <summary>
		/// The bit field of report type flags for filtering.
		/// </summary>
		[DataMember]
		public AvailablePartitionTestReportTypeFlags ReportTypeFilterFlags { get; set; }

		#endregion

		[DataMember]
		public int? AssociatedId
		{
			get
			{
				return _associatedId;
			}
			set
			{
				_associatedId = value;
				_dimensionKey = null;
			}
		}

		[DataMember]
		public string AssociatedKey
		{
			get
			{
				return _associatedKey;
			}
			set
			{
				// The key is limited to 32 characters by SetMember. The JsonPath is rebuilt on
				// every set, and the cached DimensionKey is dropped because it includes this key.
				ConfigParameter.SetMember(ref _associatedKey, value, 32, RandomizeAssociatedKeyKey);
				_jsonPath = JsonPath.Create(_associatedKey);
				_dimensionKey = null;
			}
		}

		[DataMember]
		public DateTime ChangeDate
		{
			get
			{
				return _changeDate;
			}
			set
			{
				_changeDate = value;
			}
		}

		[DataMember]
		public string DenormalizedFilter
		{
			get
			{
				return _denormalizedFilter;
			}
			set
			{
				ConfigParameter.SetMember(ref _denormalizedFilter, value, 8192, RandomizeAssociatedKeyKey);
			}
		}

		[DataMember]
		public AvailableDataViewDimensionFlags DimensionFlags
		{
			get
			{
				return _dimensionFlags;
			}
			set
			{
				_dimensionFlags = value;
			}
		}

		/// <summary>
		/// The string key the can be used to reference this bean even in an AlertGroup where it is not explicitly tied to a definition.
		/// </summary>
		public string DimensionKey
		{
			get
			{
				// The key is computed lazily and cached. The setters of DimensionType,
				// AssociatedId, AssociatedKey, Formula and ApdexFieldIndex reset the cache.
				if (_dimensionKey == null)
				{
					_dimensionKey = GetDimensionKey(_dimensionType, _associatedId, _associatedKey, _formula, false, _apdexFieldIndex);
				}
				return _dimensionKey;
			}
		}

		[DataMember]
		public AvailableLightCustomReportNonDateKey DimensionType
		{
			get
			{
				return _dimensionType;
			}
			set
			{
				_dimensionType = value;
				_dimensionKey = null;
			}
		}

		/// <summary>
		/// Gets the filter.
		/// </summary>
		/// <value>
		/// The filter.
		/// </value>
		public FeederAlertGroupItemFilter Filter
		{
			get
			{
				return _alertGroupItemFilter;
			}
		}

		/// <summary>
		/// Returns true if using a non-object filter such as a full text or another type of different filter.
		/// </summary>
		public bool HasFilter
		{
			get
			{
				return !String.IsNullOrEmpty(_denormalizedFilter);
			}
		}

		/// <summary>
		/// Gets if filter object exists.
		/// </summary>
		/// <value>
		/// Whether this filter object exists.
		/// </value>
		public bool HasFilterObject
		{
			get
			{
				return _alertGroupItemFilter != null;
			}
		}

		[IgnoreDataMember]
		public bool HasFlagApplyTopDimensions
		{
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.ApplyTopDimensions);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.ApplyTopDimensions, value);
			}
		}

		[IgnoreDataMember]
		public bool HasFlagDisplayAsFullText
		{
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.DisplayAsFullText);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.DisplayAsFullText, value);
			}
		}

		/// <summary>
		/// Defines if this dimension is an exclude filter.
		/// </summary>
		[IgnoreDataMember]
		public bool HasFlagIsFilterExclude
		{
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.IsFilterExclude);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.IsFilterExclude, value);
			}
		}

		/// <summary>
		/// Defines if this dimension is an filter.
		/// </summary>
		[IgnoreDataMember]
		public bool HasFlagIsFilterJsonArray
		{
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.IsFilterJsonArray);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.IsFilterJsonArray, value);
			}
		}

		/// <summary>
		/// Sets whether this filter is for filtering only.
		/// </summary>
		[IgnoreDataMember]
		public bool HasFlagIsFilterOnly
		{
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.IsFilterOnly);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.IsFilterOnly, value);
			}
		}

		/// <summary>
		/// Defines if this dimension is for query string parsing.
		/// </summary>
		[IgnoreDataMember]
		public bool HasFlagIsFilterQueryString
		{
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.IsFilterQueryString);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.IsFilterQueryString, value);
			}
		}

		/// <summary>
		/// Defines if this dimension is a regex filter.
		/// </summary>
		[IgnoreDataMember]
		public bool HasFlagIsFilterRegex
		{
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.IsFilterRegex);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.IsFilterRegex, value);
			}
		}

		/// <summary>
		/// Defines if this dimension is an filter.
		/// </summary>
		[IgnoreDataMember]
		public bool HasFlagIsFilterTextBased
		{
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.IsFilterTextBased);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.IsFilterTextBased, value);
			}
		}

		[IgnoreDataMember]
		public bool HasFlagPageBy { 
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.PageBy);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.PageBy, value);
			}
		}

		[IgnoreDataMember]
		public bool HasFlagCombineMultiValue
		{
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.CombineMultiValue);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.CombineMultiValue, value);
			}
		}

		[IgnoreDataMember]
		public bool HasFlagSortByAscending
		{
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.SortByAscending);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.SortByAscending, value);
			}
		}

		[IgnoreDataMember]
		public bool HasFlagSortByDescending
		{
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.SortByDescending);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.SortByDescending, value);
			}
		}

		[IgnoreDataMember]
		public bool HasFlagSuppressSummary
		{
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.SuppressSummary);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.SuppressSummary, value);
			}
		}

		public bool HasFlagSuppressSummaryOrTreatAsTimestamp
		{
			get
			{
				return HasFlagSuppressSummary || HasFlagTreatAsTimestamp;
			}
		}

		public bool HasFlagUsePrimaryRecord
		{
			get
			{
				return GetFlag(AvailableDataViewDimensionFlags.UsePrimaryRecord);
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.UsePrimaryRecord, value);
			}
		}

		/// <summary>
		/// True if the dimension is a timestamp or a timestamp is the first key.
		/// </summary>
		[IgnoreDataMember]
		public bool HasFlagTreatAsTimestamp
		{
			get
			{
				// Timestamp and TimestampUtc dimensions report true even without the flag, so
				// clearing the flag does not make this false for them.
				return GetFlag(AvailableDataViewDimensionFlags.TreatAsTimestamp)
					|| _dimensionType == AvailableLightCustomReportNonDateKey.Timestamp
					|| _dimensionType == AvailableLightCustomReportNonDateKey.TimestampUtc;
			}
			set
			{
				SetFlag(AvailableDataViewDimensionFlags.TreatAsTimestamp, value);
			}
		}
		
		[DataMember]
		public long Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		/// <summary>
		/// Sets whether this filter is for filtering only.
		/// </summary>
		public bool IsFilterOnly
		{
			get
			{
				// False when no filter object has been assigned yet, even if the IsFilterOnly flag
				// is set.
				return _alertGroupItemFilter != null && _alertGroupItemFilter.IsFilterOnly;
			}
		}

		public JsonPath JsonPathObject
		{
			get
			{
				return _jsonPath;
			}
		}

		[DataMember]
		public RegularExpressionUtility.RegexFlags RegexFlags
		{
			get
			{
				return _regexFlags;
			}
			set
			{
				_regexFlags = value;
			}
		}

		[DataMember]
		public RegularExpressionUtility.ReplacementFilterType ReplacmentFilterType
		{
			get
			{
				return _replacementFilterType;
			}
			set
			{
				_replacementFilterType = value;
			}
		}

		/// <summary>
		/// Gets the current version value.
		/// </summary>
		/// <value>The current version value.</value>
		public override byte CurrentVersion
		{
			get
			{
				return CurrentVersionValue;
			}
		}

		/// <summary>
		/// Gets the capacity for the dictionary for serialization.
		/// </summary>
		/// <value>The dictionary capacity.</value>
		public override int DictionaryCapacity
		{
			get
			{
				// This is the initial capacity for the serialization dictionary, and there are ten
				// JSON keys.
				return 17;
			}
		}

		/// <summary>
		/// Gets the key.
		/// </summary>
		/// <value>The key.</value>
		public object Key
		{
			get
			{
				return _id;
			}
		}

		[DataMember]
		public byte? ApdexFieldIndex
		{
			get
			{
				return _apdexFieldIndex;
			}
			set
			{
				_apdexFieldIndex = value;
				_dimensionKey = null;
			}
		}

		[IgnoreDataMember]
		public int DimensionIndex { get; set; }

		/// <summary>
		/// Gets or sets the dimension key maximum for large queries
		/// </summary>
		[DataMember]
		public int? TopKeys
		{
			get
			{
				return _topKeys;
			}
			set
			{
				_topKeys = value;
			}
		}

		[DataMember]
		public string Formula
		{
			get
			{
				return _formula;
			}
			set
			{
				_formula = value;
				_dimensionKey = null;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederDataViewDimension"/> class.
		/// </summary>
		public FeederDataViewDimension()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederDataViewDimension"/> class.
		/// </summary>
		public FeederDataViewDimension(long id)
		{
			_id = id;
		}

		/// <summary>
		/// Constructor for conversion from Entity Framework data.
		/// </summary>
		/// <param name="data"></param>
		public FeederDataViewDimension(DataViewDimension data)
		{
			_associatedId = data.AssociatedId;
			// Assigned through the property rather than the field so that the JsonPath object is
			// built as well.
			AssociatedKey = data.AssociatedKey;
			_changeDate = data.ChangeDate;
			DenormalizedFilter = data.DenormalizedFilter;
			_regexFlags = (RegularExpressionUtility.RegexFlags)data.RegexFlags.GetValueOrDefault();
			_id = data.Id;
			_dimensionFlags = (AvailableDataViewDimensionFlags)data.DimensionFlags.GetValueOrDefault();
			_dimensionType = (AvailableLightCustomReportNonDateKey)data.DimensionId;
			_replacementFilterType = (RegularExpressionUtility.ReplacementFilterType)data.ReplacementFilterFlags.GetValueOrDefault();
			ReportTypeFilterFlags = (AvailablePartitionTestReportTypeFlags)data.ReportTypeFilterFlags.GetValueOrDefault();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederDataViewDimension"/> class.
		/// </summary>
		/// <param name="copyFrom"></param>
		/// <param name="copyFiltersDirectly">If true will pass directly the object filters to the copy.</param>
		/// <param name="copyDateStringCache">If true will pass directly the date string caches to the copy of the filter.</param>
		public FeederDataViewDimension(FeederDataViewDimension copyFrom, bool copyFiltersDirectly = false, bool copyDateStringCache = false)
			:base(copyFrom)
		{
			_associatedId = copyFrom._associatedId;
			// The property is used so that the copy gets its own JsonPath. The index is not
			// copied, and neither is the formula-independent apdex index. The filter is
			// deep-copied only when one exists.
			AssociatedKey = copyFrom._associatedKey;
			_changeDate = copyFrom._changeDate;
			_denormalizedFilter = copyFrom._denormalizedFilter;
			_regexFlags = copyFrom._regexFlags;
			_id = copyFrom._id;
			_dimensionFlags = copyFrom._dimensionFlags;
			_dimensionType = copyFrom._dimensionType;
			DimensionIndex = copyFrom.DimensionIndex;
			_replacementFilterType = copyFrom._replacementFilterType;
			ReportTypeFilterFlags = copyFrom.ReportTypeFilterFlags;
			_formula = copyFrom._formula;
			if (copyFrom._alertGroupItemFilter != null)
			{
				_alertGroupItemFilter = new FeederAlertGroupItemFilter(copyFrom._alertGroupItemFilter, copyFiltersDirectly, copyDateStringCache);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederDataViewDimension"/> class.
		/// </summary>
		public FeederDataViewDimension(ReportFeederLightCustomReportTemplateNonDateKey nonDateKey)
		{
			_dimensionType = (AvailableLightCustomReportNonDateKey)nonDateKey.FilterType;
			_associatedId = (int?)nonDateKey.FilterId;
			AssociatedKey = nonDateKey.FilterKey;
			if (nonDateKey.Flags.HasValue)
			{
				_dimensionFlags = ConvertFlags((AvailableLightCustomReportNonDateKeyFlagsBitWise)nonDateKey.Flags.Value);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederDataViewDimension"/> class.
		/// </summary>
		public FeederDataViewDimension(AvailableLightCustomReportNonDateKey dimensionType, string denormalizedFilter = null, AvailableDataViewDimensionFlags dimensionFlags = 0, RegularExpressionUtility.RegexFlags regexFlags = 0, int? associatedId = null, string associatedKey = null, string formula = null, RegularExpressionUtility.ReplacementFilterType replacementFilterType = 0, AvailablePartitionTestReportTypeFlags reportTypeFilterFlags = 0)
		{
			_dimensionType = dimensionType;
			DenormalizedFilter = denormalizedFilter;
			_dimensionFlags = dimensionFlags;
			_regexFlags = regexFlags;
			_associatedId = associatedId;
			AssociatedKey = associatedKey;
			Formula = formula;
			// The replacement type and IsFilterReplacementBased are applied only when filter text
			// is present. Without text, the replacement argument is dropped.
			if (replacementFilterType != RegularExpressionUtility.ReplacementFilterType.None && HasFilter)
			{
				_replacementFilterType = replacementFilterType;
				_dimensionFlags |= AvailableDataViewDimensionFlags.IsFilterReplacementBased;
			}
			ReportTypeFilterFlags = reportTypeFilterFlags;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederDataViewDimension"/> class.
		/// </summary>
		public FeederDataViewDimension(AvailableLightCustomReportNonDateKey dimensionType, long[] ids, AvailableDataViewDimensionFlags dimensionFlags = 0, int? associatedId = null, string associatedKey = null, string formula = null, AvailablePartitionTestReportTypeFlags reportTypeFilterFlags = 0)
		{
			_dimensionType = dimensionType;
			_dimensionFlags = dimensionFlags;
			_associatedId = associatedId;
			AssociatedKey = associatedKey;
			Formula = formula;
			if (ids != null)
			{
				// The ids are stored as comma-separated text, for example {1,2,3} becomes "1,2,3".
				// A null array leaves the filter null, while an empty array gives an empty string.
				DenormalizedFilter = String.Join(",", ids.Select(x => x.ToString()));
			}
			ReportTypeFilterFlags = reportTypeFilterFlags;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FeederDataViewDimension"/> class.
		/// </summary>
		public FeederDataViewDimension(AvailableLightCustomReportNonDateKey dimensionType, string[] names, AvailableDataViewDimensionFlags dimensionFlags = 0, RegularExpressionUtility.RegexFlags regexFlags = 0, bool checkForIds = false, int? associatedId = null, string associatedKey = null, string formula = null, RegularExpressionUtility.ReplacementFilterType replacementFilterType = 0, AvailablePartitionTestReportTypeFlags reportTypeFilterFlags = 0)
		{
			_dimensionType = dimensionType;
			_dimensionFlags = dimensionFlags;
			_regexFlags = regexFlags;
			_associatedId = associatedId;
			AssociatedKey = associatedKey;
			Formula = formula;
			int arrayLength = (names != null ? names.Length : 0);
			bool foundMatch = false;
			if (0 < arrayLength)
			{
				DenormalizedFilter = String.Join(",", names);
				// When checkForIds is set and any name parses as an int, the filter is treated as
				// id-based. In that case no text or replacement flags are added.
				if (checkForIds)
				{
					for (int x = 0; x < arrayLength; x++)
					{
						int id = 0;
						if (Int32.TryParse(names[x], out id))
						{
							foundMatch = true;
							break;
						}
					}
				}
				if (!foundMatch)
				{
					// Only Regular or Numerical dimension types are marked text-based. Other types
					// keep the names as a filter without the IsFilterTextBased flag.
					if (_dimensionType.IsDimensionDataTypeMatch(DimensionUtility.AvailableDimensionDataType.Regular)
						|| _dimensionType.IsDimensionDataTypeMatch(DimensionUtility.AvailableDimensionDataType.Numerical))
					{
						_dimensionFlags |= AvailableDataViewDimensionFlags.IsFilterTextBased;
						if (replacementFilterType != RegularExpressionUtility.ReplacementFilterType.None)
						{
							_replacementFilterType = replacementFilterType;
							_dimensionFlags |= AvailableDataViewDimensionFlags.IsFilterReplacementBased;
						}
					}
				}
			}
			ReportTypeFilterFlags = reportTypeFilterFlags;
		}

		/// <summary>
		/// Gets the version parameters.
		/// </summary>
		/// <param name="version">The serialized version.</param>
		/// <param name="parameters">The randomize parameters.</param>
		/// <returns></returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Gets whether the specified dimension flag exists in the flags.
		/// </summary>
		/// <param name="flagsTotal">The dimension bit field.</param>
		/// <param name="flagsToCheck">The flags to check for.</param>
		/// <returns></returns>
		public static bool GetDimensionFlag(AvailableDataViewDimensionFlags flagsTotal, AvailableDataViewDimensionFlags flagsToCheck)
		{
			// True when any bit of flagsToCheck is set, not only when all of them are. With a
			// combined mask, a single matching bit is enough.
			return 0 < (flagsTotal & flagsToCheck);
		}

		/// <summary>
		/// Sets the dimension flags.
		/// </summary>
		/// <param name="flagsTotal">The flags to assign to.</param>
		/// <param name="flags">The flags to set.</param>
		/// <param name="add">if set to <c>true</c> [add].</param>
		public static void SetDimensionFlag(ref AvailableDataViewDimensionFlags flagsTotal, AvailableDataViewDimensionFlags flags, bool add)
		{
			if (add)
			{
				flagsTotal |= flags;
				return;
			}
			// Clears only the bits of flags that are set in flagsTotal. Subtracting the masked
			// value equals flagsTotal & ~flags, so clearing a flag that is not set leaves the
			// total unchanged. Example: 0b1011 with flags 0b0110 gives 0b1011 - 0b0010 = 0b1001.
			flagsTotal -= (flagsTotal & flags);
		}

		/// <summary>
		/// Converts the old definitions of flags into the new.
		/// </summary>
		/// <param name="flags"></param>
		/// <returns></returns>
		public static AvailableDataViewDimensionFlags ConvertFlags(AvailableLightCustomReportNonDateKeyFlagsBitWise flags)
		{
			AvailableDataViewDimensionFlags flagsSet = 0;
			if (0 < (flags & AvailableLightCustomReportNonDateKeyFlagsBitWise.ApplyTopDimensions))
			{
				flagsSet |= AvailableDataViewDimensionFlags.ApplyTopDimensions;
			}
			if (0 < (flags & AvailableLightCustomReportNonDateKeyFlagsBitWise.DisplayAsFullText))
			{
				flagsSet |= AvailableDataViewDimensionFlags.DisplayAsFullText;
			}
			if (0 < (flags & AvailableLightCustomReportNonDateKeyFlagsBitWise.SuppressSummary))
			{
				flagsSet |= AvailableDataViewDimensionFlags.SuppressSummary;
			}
			// Ascending wins when the old flags carry both sort bits, so the result never has both
			// sort directions set.
			if (0 < (flags & AvailableLightCustomReportNonDateKeyFlagsBitWise.SortByAscending))
			{
				flagsSet |= AvailableDataViewDimensionFlags.SortByAscending;
			}
			else if (0 < (flags & AvailableLightCustomReportNonDateKeyFlagsBitWise.SortByDescending))
			{
				flagsSet |= AvailableDataViewDimensionFlags.SortByDescending;
			}
			return flagsSet;
		}

		/// <summary>
		/// Gets the string key the can be used to reference this bean even in an AlertGroup where it is not explicitly tied to a definition.
		/// </summary>
		/// <param name="dimensionType"></param>
		/// <param name="associatedId"></param>
		/// <param name="associatedKey"></param>
		/// <param name="formula">Defines the formula.</param>
		/// <param name="usePrimaryRecord">Defines if the Primary Record flag is set in the definition.</param>
		/// <param name="apdexFieldIndex">The apdex field index.</param>
		/// <returns></returns>
		public static string GetDimensionKey(AvailableLightCustomReportNonDateKey dimensionType, int? associatedId = null, string associatedKey = null, string formula = null, bool usePrimaryRecord = false, byte? apdexFieldIndex = null)
		{
			// The key has six pipe-separated parts, with null parts left empty. Example: type 3,
			// id 7 and key "a", with no formula, no primary record and no index, gives
			// "3|7|a||0|". The primary-record part is always "0" when the key comes from
			// DimensionKey.
			return $"{(int)dimensionType}|{associatedId}|{associatedKey}|{formula}|{(usePrimaryRecord ? "1" : "0")}|{apdexFieldIndex}";
		}

		/// <summary>
		/// Tests to see if the settings are valid.
		/// </summary>
		/// <returns></returns>
		public bool IsDataValid()
		{
			// Valid only with a positive id, a positive dimension type and a change date that has
			// been set.
			return 0 < _id && 0 < (int)_dimensionType && !_changeDate.Equals(DateTime.MinValue);
		}

		#region IClonable<Feed>

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public object Clone()
		{
			return new FeederDataViewDimension(this);
		}

		#endregion

		#region IWritable

		/// <summary>
		/// Writes the reader.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			var builder = new JsonSerializationBuilder(writer)
				.AddEntry(JsonKeyAssociatedId, _associatedId)
				.AddEntry(JsonKeyAssociatedKey, _associatedKey)
				.AddEntry(JsonKeyChangeDate, _changeDate)
				.AddEntry(JsonKeyDenormalizedFilter, _denormalizedFilter)
				.AddEntry(JsonKeyDimensionFlags, (long)_dimensionFlags)
				.AddEntry(JsonKeyDimensionType, (uint)_dimensionType)
				.AddEntry(JsonKeyId, _id)
				.AddEntry(JsonKeyRegexFlags, (long)_regexFlags)
				.AddEntry(JsonKeyReplacementFilter, (long)_replacementFilterType)
				.AddEntry(JsonKeyReportTypeFilterFlags, (long)ReportTypeFilterFlags);
		}

		/// <summary>
		/// Reads the specified reader.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			JsonDeserializer deserializer = new JsonDeserializer(reader);
			_associatedId = deserializer.GetIntNullable(JsonKeyAssociatedId);
			AssociatedKey = deserializer.GetString(JsonKeyAssociatedKey);
			_changeDate = deserializer.GetDateTime(JsonKeyChangeDate);
			_denormalizedFilter = deserializer.GetString(JsonKeyDenormalizedFilter);
			// Flags are written as long but read back as int. Only the low 32 bits are kept, which
			// matches the int written in the binary layout.
			_dimensionFlags = (AvailableDataViewDimensionFlags)deserializer.GetInt(JsonKeyDimensionFlags);
			// The type is written as uint but read back as ushort, so only values up to 65535
			// round-trip.
			_dimensionType = (AvailableLightCustomReportNonDateKey)deserializer.GetUShort(JsonKeyDimensionType);
			_id = deserializer.GetLong(JsonKeyId);
			_regexFlags = (RegularExpressionUtility.RegexFlags)deserializer.GetByte(JsonKeyRegexFlags);
			_replacementFilterType = (RegularExpressionUtility.ReplacementFilterType)deserializer.GetByte(JsonKeyReplacementFilter);
			ReportTypeFilterFlags = (AvailablePartitionTestReportTypeFlags)deserializer.GetLong(JsonKeyReportTypeFilterFlags);
		}

		#endregion

		#region IComparable

		/// <summary>
		/// Compares the type enumeration in the dimension.
		/// </summary>
		/// <param name="other">The other dimension.</param>
		/// <returns></returns>
		public int CompareTo(FeederDataViewDimension other)
		{
			// The ordering uses the dimension type only. Two dimensions with the same type compare
			// as equal even when Equals is false.
			return _dimensionType.CompareTo(other._dimensionType);
		}

		#endregion

		#region IWritable

		/// <summary>
		/// Writes to file.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			byte version = Version;
			// Versions 3 and above are written as a BSON document holding the JSON keys. Versions
			// 1 and 2 use the fixed binary layout below. Read must branch on the same version
			// threshold.
			if (2 < version)
			{
				JsonObject.WriteBson(this, writer, true, 4);
				return;
			}
			writer.Write(_id);
			// The type is truncated to a byte in the old layout, so values above 255 cannot be
			// represented in versions 1 and 2.
			writer.Write((byte)_dimensionType);
			BinaryFileUtility.WriteNullable(writer, _associatedId);
			writer.Write((int)_dimensionFlags);
			writer.Write((byte)_regexFlags);
			BinaryFileUtility.WriteVarString2(writer, _denormalizedFilter);
			BinaryFileUtility.WriteDateTime(writer, _changeDate);
			// The associated key exists only from version 2 on. The read side skips it for version
			// 1.
			if (1 < version)
			{
				BinaryFileUtility.WriteVarString1(writer, _associatedKey);
			}
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// Reads from file.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			byte version = Version;
			if (2 < version)
			{
				JsonObject.ReadBson(this, reader, true);
				return;
			}
			_id = reader.ReadInt64();
			_dimensionType = (AvailableLightCustomReportNonDateKey)reader.ReadByte();
			BinaryFileUtility.ReadNullable(reader, out _associatedId);
			_dimensionFlags = (AvailableDataViewDimensionFlags)reader.ReadInt32();
			_regexFlags = (RegularExpressionUtility.RegexFlags)reader.ReadByte();
			BinaryFileUtility.ReadVarString2(reader, ref _denormalizedFilter);
			BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
			string associatedKey = null;
			if (1 < version)
			{
				BinaryFileUtility.ReadVarString1(reader, ref associatedKey);
			}
			// Assigned through the property so that the JsonPath is rebuilt, even when the key is
			// null.
			AssociatedKey = associatedKey;
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		#endregion

		#region IMonitorHeaderContentFooterPivoted

		

		/// <summary>
		/// Gets the monitor header pivoted.
		/// </summary>
		/// <param name="format">The format.</param>
		public string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			if (format == MonitorFormat.CSV)
			{
				return GetMonitorHeaderPivotedCsv();
			}
			else
			{
				return GetMonitorHeaderPivotedHtml();
			}
		}

		/// <summary>
		/// Gets pivoted csv list of columns.
		/// </summary>
		/// <returns></returns>
		private string GetMonitorHeaderPivotedCsv()
		{
			StringBuilder b = new StringBuilder();
			b.Append("Version,ID,Dimension-Type,Dimension-Flags,Associated-ID,Associated-Key,Denormalized-Filter,Regex-Flags,Replacement-Filter,Report-Type-Filter-Flags,Change-Date-UTC" + "\r\n");
			return b.ToString();
		}

		/// <summary>
		/// Gets pivoted columns.
		/// </summary>
		/// <returns></returns>
		private string GetMonitorHeaderPivotedHtml()
		{
			HtmlWriter writer = new HtmlWriter();
			writer.Table()
				.Tr()
				.Th("Version")
				.Th("ID")
				.Th("Dimension-Type")
				.Th("Dimension-Flags")
				.Th("Associated-ID")
				.Th("Associated-Key")
				.Th("Denormalized-Filter")
				.Th("Regex-Flags")
				.Th("Replacement-Filter")
				.Th("Report-Type-Filter-Flags")
				.Th("Change-Date (UTC)")
				.TrEnd()
				;
			return writer.ToString();
		}

		/// <summary>
		/// Gets the monitor content as html.
		/// </summary>
		/// <returns></returns>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer.TableKeyValueRecord("Version", Version);
			writer.TableKeyValueRecord("ID", _id);
			writer.TableKeyValueRecord("Dimension-Type", _dimensionType);
			writer.TableKeyValueRecord("Dimension-Flags", EnumerationUtility.GetBitFlagsString<AvailableDataViewDimensionFlags>(((int)_dimensionFlags), false, true));
			writer.TableKeyValueRecord("Associated-ID", _associatedId);
			writer.TableKeyValueRecord("Associated-Key", _associatedKey);
			writer.TableKeyValueRecord("Denormalized-Filter", _denormalizedFilter);
			writer.TableKeyValueRecord("Regex-Flags", EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>(((int)_regexFlags), false, true));
			// The replacement row is omitted when its type is None, although the pivoted forms
			// always show it.
			if (_replacementFilterType != RegularExpressionUtility.ReplacementFilterType.None)
			{
				writer.TableKeyValueRecord("Replacement-Filter", _replacementFilterType);
			}
			writer.TableKeyValueRecord("Report-Type-Filter-Flags", EnumerationUtility.GetBitFlagsString<AvailablePartitionTestReportTypeFlags>((long)ReportTypeFilterFlags, false, true));
			writer.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.MonthDayYearHyphenHourColonMinuteColonSecondColonMillisecond));
			return writer.ToString();
		}

		/// <summary>Gets the monitor content.</summary>
		/// <param name="format">The format.</param>
		/// <returns></returns>
		public string GetMonitorContentPivoted(MonitorFormat format)
		{
			if (format == MonitorFormat.CSV)
			{
				return GetMonitorContentPivotedCsv();
			}
			else
			{
				return GetMonitorContentPivotedHtml();
			}
		}

		/// <summary>
		/// Gets pivoted columnes as html.
		/// </summary>
		/// <returns></returns>
		private string GetMonitorContentPivotedHtml()
		{
			HtmlWriter writer = new HtmlWriter();
			writer.Tr()
				.Td(Version, "center")
				.Td(_id, "right")
				.Td(_dimensionType)
				.Td(EnumerationUtility.GetBitFlagsString<AvailableDataViewDimensionFlags>(((int)_dimensionFlags), false, true))
				.Td(_associatedId, "right")
				.Td(_associatedKey)
				.Td(_denormalizedFilter)
				.Td(EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>(((int)_regexFlags), false, true))
				.Td(_replacementFilterType)
				.Td(EnumerationUtility.GetBitFlagsString<AvailablePartitionTestReportTypeFlags>((long)ReportTypeFilterFlags, false, true))
				.Td(DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.MonthDayYearHyphenHourColonMinuteColonSecondColonMillisecond))
				.TrEnd();
			return writer.ToString();
		}

		/// <summary>
		/// Gets pivoted columns as csv.
		/// </summary>
		/// <returns></returns>
		private string GetMonitorContentPivotedCsv()
		{
			StringBuilder b = new StringBuilder();
			// The flag strings, key and filter are quoted because they may contain commas.
			// Embedded quotes are not escaped.
			b.AppendFormat("{0},{1},{2},\"{3}\",{4},\"{5}\",\"{6}\",\"{7}\",{8},{9},{10}" + "\r\n",
				Version,
				_id,
				_dimensionType,
				EnumerationUtility.GetBitFlagsString<AvailableDataViewDimensionFlags>(((int)_dimensionFlags), false, true),
				_associatedId,
				_associatedKey,
				_denormalizedFilter,
				EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>(((int)_regexFlags), false, true),
				_replacementFilterType,
				EnumerationUtility.GetBitFlagsString<AvailablePartitionTestReportTypeFlags>((long)ReportTypeFilterFlags, false, true),
				DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.MonthDayYearHyphenHourColonMinuteColonSecondColonMillisecond));
			return b.ToString();
		}

		#endregion

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		/// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
		/// </returns>
		public bool Equals(FeederDataViewDimension other)
		{
			// Equality covers the stored fields but not the formula, apdex index, top keys, index,
			// value or filter object.
			bool returnValue = (base.Equals(other) && _id.Equals(other._id))
				&& _dimensionType.Equals(other._dimensionType)
				&& ObjectUtility.Equals(_associatedId, other._associatedId)
				&& String.Equals(_associatedKey, other._associatedKey)
				&& _dimensionFlags.Equals(other._dimensionFlags)
				&& _regexFlags.Equals(other._regexFlags)
				&& String.Equals(_denormalizedFilter, other._denormalizedFilter)
				&& _changeDate.Equals(other._changeDate)
				&& _replacementFilterType.Equals(other._replacementFilterType)
				&& ReportTypeFilterFlags.Equals(other.ReportTypeFilterFlags);
			return returnValue;
		}

		/// <summary>
		/// Randomizes the values in this bean.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Version is chosen first because later fields are generated only when the chosen
			// version can store them. Replacement type needs version 4 or above, the associated
			// key version 2 or above, and report-type flags version 6.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			byte version = Version;

			_id = RandomizeUtility.RandomLong(parameters, RandomizeId);
			_changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
			_dimensionType = (AvailableLightCustomReportNonDateKey)RandomizeUtility.RandomUShort(parameters, RandomizeDimensionTypeId);
			_associatedId = null;
			_replacementFilterType = RegularExpressionUtility.ReplacementFilterType.None;
			if (_dimensionType == AvailableLightCustomReportNonDateKey.OtherFilter)
			{
				_associatedId = RandomizeUtility.RandomInt(parameters, RandomizeAssociatedId);
				// An id of 0 is stored as null, so a randomized OtherFilter has either a positive
				// id or none.
				if (_associatedId.Value == 0)
				{
					_associatedId = null;
				}
			}
			DenormalizedFilter = RandomizeUtility.RandomString(parameters, RandomizeDenormalizedFilter);
			// Filter and regex flags are generated only when filter text exists, and are cleared
			// otherwise.
			if (!String.IsNullOrEmpty(_denormalizedFilter))
			{
				_dimensionFlags = (AvailableDataViewDimensionFlags)(RandomizeUtility.RandomInt(parameters, RandomizeDimensionFlags));
				_regexFlags = (RegularExpressionUtility.RegexFlags)RandomizeUtility.RandomByte(parameters, RandomizeRegexFlags);
				//We need to be sure the flags return values are supported in the version of the file.
				if (3 < version)
				{
					_replacementFilterType = (RegularExpressionUtility.ReplacementFilterType)RandomizeUtility.RandomByte(parameters, RandomizeReplacementFilter);
				}
			}
			else
			{
				_dimensionFlags = 0;
				_regexFlags = 0;
			}
			string associatedKey = null;
			if (1 < version)
			{
				if (_dimensionType == AvailableLightCustomReportNonDateKey.OtherFilter)
				{
					associatedKey = RandomizeUtility.RandomString(parameters, RandomizeAssociatedKey);
				}
			}
			AssociatedKey = associatedKey;
			// Below version 6, ReportTypeFilterFlags keeps its previous value and is not reset.
			if (5 < version)
			{
				ReportTypeFilterFlags = (AvailablePartitionTestReportTypeFlags)RandomizeUtility.RandomLong(parameters, RandomizeReportTypeFilterFlags);
			}
		}

		/// <summary>
		/// Is this data self consistent and is the data filterable by the dimension definition. The definition comes from the report data view definition.
		/// </summary>
		/// <param name="data">The data object to test. Must exist.</param>
		public bool IsFiltered(object data)
		{
			// With no filter object, every item passes. An item also passes when the filter has
			// neither filters nor accept-null, so the match test only runs for a filter that
			// actually constrains.
			if (_alertGroupItemFilter == null)
			{
				return true;
			}
			return !_alertGroupItemFilter.HasFiltersOrAcceptNullFilter || _alertGroupItemFilter.IsMatchObject(data);
		}

		/// <summary>
		/// True if any of the given bits is set in the dimension flags.
		/// </summary>
		public bool GetFlag(AvailableDataViewDimensionFlags flags)
		{
			return GetDimensionFlag(_dimensionFlags, flags);
		}

		/// <summary>
		/// Builds the filter chain when there is no filter yet or forceReset is true. Otherwise it
		/// calls UpdateFilter, which writes into the existing filter, so a caller that passes
		/// forceReset false keeps any state already held by that filter.
		/// </summary>
		public void AssignFilter(bool forceReset = true, IDictionary<long, bool> dictionaryFilterIds = null)
		{
			if (_alertGroupItemFilter == null || forceReset)
			{
				//Take result from dataview.
				_alertGroupItemFilter = new FeederAlertGroupItemFilter(this, dictionaryFilterIds);
				if (_additionalDataViewFilter != null)
				{
					// The chained dimension is given forceReset false, so its filter is built only
					// once and reused on later calls. Its filter becomes NextFilter, which links
					// each additional dimension into the chain after this one.
					_additionalDataViewFilter.AssignFilter(false);
					_alertGroupItemFilter.NextFilter = _additionalDataViewFilter._alertGroupItemFilter;
				}
			}
			else
			{
				UpdateFilter(false, dictionaryFilterIds);
			}
		}

		/// <summary>
		/// Updates the filter object with the current dimension filtering settings.
		/// </summary>
		/// <param name="updateFilterValues">If true will cause the filter object to update its filtering definition with the dimension filter values whether they are there or not.</param>
		/// <param name="dictionaryFilterIds">If not null will overwrite the existing list.</param>
		public void UpdateFilter(bool updateFilterValues = false, IDictionary<long, bool> dictionaryFilterIds = null)
		{
			// UpdateFilter dereferences _alertGroupItemFilter without a null check. Call it only
			// after AssignFilter or the copy constructor has created the filter.
			if (dictionaryFilterIds != null)
			{
				_alertGroupItemFilter.DictionaryFilterIds = dictionaryFilterIds;
			}
			// The associated id and key are pushed to the filter only for OtherFilter. For other
			// dimension types the filter keeps whatever values it already had.
			if (_dimensionType == AvailableLightCustomReportNonDateKey.OtherFilter)
			{
				_alertGroupItemFilter.FilterAssociatedObjectId = _associatedId;
				_alertGroupItemFilter.FilterAssociatedKey = _associatedKey;
			}
			_alertGroupItemFilter.FilterFlags = _dimensionFlags;
			// Zero or negative regex flags become null on the filter rather than 0.
			_alertGroupItemFilter.RegexFlags = (int)_regexFlags <= 0 ? (int?)null : (int)_regexFlags;
			_alertGroupItemFilter.ReplacementFilterType = _replacementFilterType;
			// Existing filter values are kept unless updateFilterValues is true or the filter has
			// none yet. This lets values already set on the filter survive a plain refresh, while
			// a non-empty dimension filter still fills an empty one.
			if (updateFilterValues || (!String.IsNullOrEmpty(_denormalizedFilter) && String.IsNullOrEmpty(_alertGroupItemFilter.FilterValuesDenormalized)))
			{
				_alertGroupItemFilter.FilterValuesDenormalized = _denormalizedFilter;
			}
			if (_additionalDataViewFilter != null)
			{
				_additionalDataViewFilter.AssignFilter(false);
				_alertGroupItemFilter.NextFilter = _additionalDataViewFilter._alertGroupItemFilter;
			}
		}

		/// <summary>
		/// add true sets the bits, and false clears only those bits.
		/// </summary>
		public void SetFlag(AvailableDataViewDimensionFlags flags, bool add)
		{
			SetDimensionFlag(ref _dimensionFlags, flags, add);
		}

		/// <summary>
		/// Combines the original filter with the other's filter.
		/// </summary>
		/// <param name="dimension">The dimension to combine with.</param>
		public void AddFilter(FeederDataViewDimension dimension)
		{
			// A dimension with no text filter adds nothing. A dimension with a filter is first
			// pushed down to the end of the chain.
			if (!dimension.HasFilter)
			{
				//Nothing to add.
				return;
			}
			// Walks the chain recursively, so the new dimension is placed after the last
			// additional dimension and earlier links are never replaced.
			if (_additionalDataViewFilter != null)
			{
				//Check the next one.
				_additionalDataViewFilter.AddFilter(dimension);
				return;
			}
			// When this dimension has no filter text of its own, the other dimension's filter is
			// merged into it. Only the filter-kind flags and the filter text are taken, so this
			// dimension's display and sort flags stay as they are.
			if (!HasFilter)
			{
				//We can combine them.
				AvailableDataViewDimensionFlags flagsToCopy = dimension.DimensionFlags & (AvailableDataViewDimensionFlags.IsFilterJsonArray | AvailableDataViewDimensionFlags.IsFilterExclude | AvailableDataViewDimensionFlags.IsFilterQueryString | AvailableDataViewDimensionFlags.IsFilterReplacementBased | AvailableDataViewDimensionFlags.IsFilterRegex | AvailableDataViewDimensionFlags.IsFilterTextBased | AvailableDataViewDimensionFlags.IsFilterIdBased | AvailableDataViewDimensionFlags.IsFilterWildcard | AvailableDataViewDimensionFlags.IsFilterNumeric);
				_dimensionFlags |= flagsToCopy;
				DenormalizedFilter = dimension.DenormalizedFilter;
				return;
			}
			// When both dimensions have filters, the other dimension is stored by reference, not
			// copied. Later changes to it show up in this chain, and AssignFilter links its filter
			// as NextFilter.
			_additionalDataViewFilter = dimension;
		}
	}
}
