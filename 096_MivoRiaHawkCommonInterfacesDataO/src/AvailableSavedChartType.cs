/*
 * Saved chart kinds: Private 1, Public 2 and Widget 3; no member has the value 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableSavedChartType
	{
		Private = 1,
		Public = 2,
		Widget = 3,
	}
}
