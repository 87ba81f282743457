/*
 * Lists the charting libraries a customizable visualization can use, stored in one byte. Each
 * Display attribute names a key that is looked up on LocalizedStrings, so a new or renamed member
 * needs a matching resource entry there.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Available charting libraries for customizable visualizations
    /// </summary>
    public enum AvailableVisualizationChartingLibrary : byte
    {
        /// <summary>
        /// None is 0, the value an unset byte field of this type holds.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        None = 0,

        [Display(Name = "D3V35", ResourceType = typeof(LocalizedStrings))]
        D3V35 = 1,

        [Display(Name = "DygraphsV11", ResourceType = typeof(LocalizedStrings))]
        DygraphsV11 = 2,

        [Display(Name = "PlotlyV15", ResourceType = typeof(LocalizedStrings))]
        PlotlyV15 = 3,

        [Display(Name = "Rickshaw", ResourceType = typeof(LocalizedStrings))]
        Rickshaw = 4,

        [Display(Name = "NVD3V18", ResourceType = typeof(LocalizedStrings))]
        NVD3V18 = 5,

        [Display(Name = "D3V40", ResourceType = typeof(LocalizedStrings))]
        D3V40 = 6
    }
}
