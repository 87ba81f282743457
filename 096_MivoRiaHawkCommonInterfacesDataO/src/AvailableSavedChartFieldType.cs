/*
 * Saved chart field kinds numbered 1 to 3; no member has the value 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableSavedChartFieldType
	{
		ComparativeTime = 1,
		Tracepoint = 2,
		SearchText = 3,
	}
}
