/*
 * Comparison durations whose values are indexes, not hours: Day1 is 1.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableHistoricalCompareDuration
    {
        Hour1 = 0,
        Day1 = 1
    }
}
