namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
[System.Flags]
public enum AvailableDataViewDimensionFlags
{
/// <summary>
/// Each flag is its own bit and combines with OR; ShowInactiveRecords is 1048576, so the next free
/// bit is 2097152.
/// </summary>
None = 0,

/// <summary>
/// This dimension should act as a filter and not be expressed on the display drop down.
/// </summary>
IsFilterOnly = 1,

/// <summary>
/// If this flag is set, all the values set for the FilterValue column are treated as values to exclude in a filter.
/// </summary>
IsFilterExclude = 2,

/// <summary>
/// This filter will apply a SQL Wildcard REGEX statement to the filter value.  So if the filter value is test% the test applied will be test LIKE 'test%' 
/// and will match all records that begin with the word 'test'.
/// </summary>
IsFilterRegex = 4,

/// <summary>
/// This flag specifies that from a filter standpoint, this column is the primary one to apply all other filter criteria from and to.  For requests this would
/// normally be TestID, ConnectedDataID.
/// </summary>
IsFilterPrimary = 8,

/// <summary>
/// This setting indicates that when applying filter values that the dimension will need to be surrounded in single quotes when 
/// applied.
/// </summary>
IsFilterTextBased = 16,

/// <summary>
/// This flag indicates that the filter value for this dimension should be applied in a like JSON array search format.  So 
/// if the filter value is 123, it will add a like statement (Like '%[123,%'), and also later it will check that the dataset value is in an array.
/// </summary>
IsFilterJsonArray = 32,

/// <summary>
/// This flag indicates that the filter value should be parsed in order to take a value from a query string.
/// </summary>
IsFilterQueryString = 64,

/// <summary>
/// Suppress's the summarization when mapping results.  In this situation the rows will be broken out into 
/// individual entries.  The output for example on chart data for metrics will be the raw value to that control.
/// </summary>
SuppressSummary = 128,

/// <summary>
/// If this value is true, we need to update the dimension value for all the associated monitor types. eg : testName
/// </summary>
ApplyTopDimensions = 256,

/// <summary>
/// This flag indicates that the data should be sorted by ascending of this dimension.
/// </summary>
SortByAscending = 512,

/// <summary>
/// This flag indicates that the data should be sorted by descending of this dimension.
/// </summary>
SortByDescending = 1024,

/// <summary>
/// This flag indicates that the filter is a replacement filter for a another value
/// </summary>
TreatAsReplacementFilter = 2048,


/// <summary>
/// This flag indicates that this field contains the timestamp for this record and not the date.
/// </summary>
TreatAsTimestamp=4096,

/// <summary>
/// This flag indicates that if no filter is present for this column, we should
/// still consider this a filter being used, and move forward.
/// </summary>
AcceptNullFilter = 8192,

/// <summary>
/// This flag indicates that if a column like TestID or a column that represents a primary foreign 
/// key to another data view should be used to represent this object.  So for instance for a test 
/// table, all having columns TestID, TestName, TestURL we would only want to report on TestName.
/// </summary>
UsePrimaryRecord = 16384,
/// <summary>
/// This bit, 2^20, sits out of numeric order; the bits below it, 32768 to 524288, are declared
/// after it.
/// </summary>
ShowInactiveRecords = 1048576,

/// <summary>
/// This flag indicates that we should not automatically add the implied parent filter to the select statement.  So 
/// for instance if we are filtering by MonitorType we might also not want to join by the ParentMonitorType table.
/// </summary>
PreventFilterByParent = 32768,

/// <summary>
/// This flag signifies that this dimension is a string that may contain illegal characters for a CSV field, this is 
/// suppressed in the summarization and query process so that the value is displayed exactly as recorded for json.
/// </summary>
DisplayAsFullText = 65536,

/// <summary>
/// This flag signifies that we should only use "Active" records that are associated to this filter.
/// </summary>
FilterToActiveRecords = 131072,

/// <summary>
/// This flag is the same as SuppressSummary - however in this situation the table will still be joined against for filtering.  This also has the effect
/// of causing the filter to only apply at the highest level.  So in a query for TestID=xxx JOIN ConnectedData ON 
/// this item will only apply the filter on the first instance.
/// </summary>
PageBy = 262144,

/// <summary>
/// Treat multi-value dimensions as a comma separated list in an ARRAY_TO_STRING function . For ex: treat tag. Without this flag treat multi-value dimensions
/// as a JSON array
/// </summary>
CombineMultiValue = 524288,
        // members the BackEndDataObjects code (022/084) uses
        FilterCombineMultiValue = CombineMultiValue,
        FilterExclude = IsFilterExclude,
        FilterJsonArray = IsFilterJsonArray,
        FilterQueryString = IsFilterQueryString,
        FilterSingleRegex = 2097152,
        IncludeDerivedDenormalizedKeys = 4194304,
        IsFilterIdBased = 8388608,
        IsFilterNumeric = 16777216,
        IsFilterReplacementBased = TreatAsReplacementFilter,
        IsFilterToActiveRecords = FilterToActiveRecords,
        IsFilterWildcard = IsFilterRegex,
        NoCallableKeys = 33554432,
        SuppressDashboardSummaryReport = 67108864
    }
}
