/*
 * Saved chart kinds: Private = 1, Public = 2, Widget = 3; 0 has no name.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableSavedChartType
    {
        Private = 1,
        Public,
        Widget,
    }
}
