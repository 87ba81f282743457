/*
 * Implicit values run from Single at 0 to TopOnTwoColumnsAndFooter at 5.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Dashboard Layouts
/// </summary>
public enum AvailableDashboardLayout
{
Single,
TwoColumns,
ThreeColumns,
TopOnThreeColumns,
TopOnTwoColumnsAndSideColumn,
TopOnTwoColumnsAndFooter
}
}
