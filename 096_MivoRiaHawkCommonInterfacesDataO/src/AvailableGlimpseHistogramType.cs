/*
 * Histogram timing measures numbered from zero, so the default value is DocumentCompleteTime.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseHistogramType
    {
        DocumentCompleteTime = 0,

        ContentLoadTime = 1,

        DomLoadTime = 2,

        VisuallyCompleteTime = 3
    }
}
