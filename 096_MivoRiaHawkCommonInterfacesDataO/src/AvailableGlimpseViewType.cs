/*
 * Two view layouts: RowItems at zero is the default, Chart is one.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseViewType
    {
        RowItems = 0,
        Chart = 1
    }
}
