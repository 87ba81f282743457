/*
 * Chart icon choices stored in one byte, numbered implicitly from Area at 1 up to Heatmap at 9, so
 * the default value 0 has no name. Each Display attribute gives the name of a LocalizedStrings
 * property that supplies the shown label.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the available chart icons.
/// </summary>
public enum AvailableChartIconType : byte
{
/// <summary>
/// Only Area is given a value and the rest count up from it, so reordering members changes their
/// stored numbers.
/// </summary>
[Display(Name = nameof(LocalizedStrings.Area), ResourceType = typeof(LocalizedStrings))]
Area = 1,
[Display(Name = nameof(LocalizedStrings.Keys), ResourceType = typeof(LocalizedStrings))]
Keys,
[Display(Name = nameof(LocalizedStrings.Network), ResourceType = typeof(LocalizedStrings))]
Network,
[Display(Name = nameof(LocalizedStrings.Table), ResourceType = typeof(LocalizedStrings))]
Table,
[Display(Name = nameof(LocalizedStrings.Bar), ResourceType = typeof(LocalizedStrings))]
Bar,
[Display(Name = nameof(LocalizedStrings.Geo), ResourceType = typeof(LocalizedStrings))]
Geo,
[Display(Name = nameof(LocalizedStrings.Line), ResourceType = typeof(LocalizedStrings))]
Line,
[Display(Name = nameof(LocalizedStrings.Scatterplot), ResourceType = typeof(LocalizedStrings))]
Scatterplot,
[Display(Name = nameof(LocalizedStrings.Heatmap), ResourceType = typeof(LocalizedStrings))]
Heatmap
}
}
