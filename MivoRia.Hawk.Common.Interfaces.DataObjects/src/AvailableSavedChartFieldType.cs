/*
 * Saved chart field kinds numbered from ComparativeTime = 1 to SearchText = 3.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableSavedChartFieldType
    {
        ComparativeTime = 1,
        Tracepoint,
        SearchText,
    }
}
