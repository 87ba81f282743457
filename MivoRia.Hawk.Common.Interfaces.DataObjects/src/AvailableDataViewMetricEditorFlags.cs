namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
[System.Flags]
public enum AvailableDataViewMetricEditorFlags
{
/// <summary>
/// Bit 4 matches IsMetricDefault in AvailableDataViewMetricFlags.
/// </summary>
None = 0,

/// <summary>
/// This flag indicates if the metric should be shown by the parent UI by default.
/// </summary>
IsMetricDefault = 4
}
}
