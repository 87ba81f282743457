/*
 * Pricing periods stored as integers, with Daily at zero as the default.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpsePricingModel
    {
        Daily = 0,
        Monthly = 1,
        Yearly = 2
    }
}
