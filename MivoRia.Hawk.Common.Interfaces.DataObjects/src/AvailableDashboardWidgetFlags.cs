namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Stores the flags that can be attributed to a dashboard widget.
/// </summary>
[System.Flags]
public enum AvailableDashboardWidgetFlags
{
/// <summary>
/// Bit 2 is unused; ColorByDownTime and ColorByPercentageChange are separate bits, so both can be
/// set at once.
/// </summary>
None = 0,
OverrideTestApdexThreshold = 1,
ColorAvailabilityCells = 4,
ColorPerformanceCells = 8,
ShowAdditionalMonitorData = 16,
ShowDownTime = 32,
ShowApdexFace = 64,
ColorByDownTime = 128,
ColorByPercentageChange = 256,
SortDescending = 512,
AverageTestTimeEnabled = 1024,
PercentageAvailabilityEnabled = 2048
}
}
