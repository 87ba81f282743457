namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the available chart metric data types.
/// </summary>
public enum AvailableChartMetricDataType
{
/// <summary>
/// Synthetic is 0, so it is what an unset metric data type reads as.
/// </summary>
Synthetic = 0,

/// <summary>
/// An indicator metric type is one that is never aggregrated or averaged. These are metrics like (Transaction Count) 
/// Which indicate a count of the occurances of an event.  We never average this type since averaging a count is meaningless.
/// </summary>
Indicator = 1,

/// <summary>
/// Real User Monitoring Data
/// </summary>
Real = 2
}
}
