/*
 * Report subtypes numbered zero to four; None is the default zero value.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseReportSubtype
    {
        None = 0,
        Histogram = 1,
        Engagement = 2,
        Raw = 3,
        DataView = 4
    }
}
