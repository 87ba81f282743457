/*
 * Histogram units: Count at zero as the default, Percentage at one.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableHistogramUnit
    {
        Count = 0,
        Percentage = 1
    }
}
