/*
 * Lists the kinds of widget, numbered 1 to 14 with no zero member, so a default-initialized value
 * of 0 matches none of them.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Available types for widgets
    /// </summary>
    public enum AvailableWidgetType
    {
        RecentAlerts = 1,

        RecentErrors = 2,

        SlowTestRuns = 3,

        TestPerformance = 4,

        SavedChart = 5,

        TestAvailabilityAndPerformance = 6,

        WebpageEmbed = 7,

        GlimpseSavedChart = 8,

        InstantTest = 9,

        Visualization = 10,

        Tile = 11,

        OutageAnalyzer = 12,

        CustomTile = 13,

        SLA = 14

    }
}
