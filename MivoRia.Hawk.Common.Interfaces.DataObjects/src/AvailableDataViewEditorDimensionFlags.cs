namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
[System.Flags]
public enum AvailableDataViewEditorDimensionFlags
{
/// <summary>
/// Bits 1 and 8 match IsFilterOnly and IsFilterPrimary in AvailableDataViewDimensionFlags, so the
/// values can be cast between the two.
/// </summary>
None = 0,

/// <summary>
/// This dimension should act as a filter and not be expressed on the display drop down.
/// </summary>
IsFilterOnly = 1,

/// <summary>
/// This flag specifies that from a filter standpoint, this column is the primary one to apply all other filter criteria from and to.  For requests this would
/// normally be TestID, ConnectedDataID.
/// </summary>
IsFilterPrimary = 8
}
}
