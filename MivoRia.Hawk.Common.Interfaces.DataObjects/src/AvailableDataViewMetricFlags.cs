namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
[System.Flags]
public enum AvailableDataViewMetricFlags
{
/// <summary>
/// Bits 1 and 2 match the dimension flags of the same names; 4 matches the metric editor flag.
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
/// This flag indicates if the metric should be shown by the parent UI by default.
/// </summary>
IsMetricDefault = 4,
        // members the BackEndDataObjects code (022/084) uses
        FilterExclude = 8,
        FilterOnly = 16
    }
}
