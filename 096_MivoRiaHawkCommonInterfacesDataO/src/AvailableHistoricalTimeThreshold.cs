/*
 * Thresholds whose values equal their length in minutes, so Hour6 is 360 and Week1 is 10080.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableHistoricalTimeThreshold
    {
        Minutes5 = 5,
        Minutes10 = 10,
        Minutes15 = 15,
        Minutes30 = 30,
        Hour1 = 60,
        Hour2 = 120,
        Hour6 = 360,
        Day1 = 1440,
        Week1 = 10080
    }
}
