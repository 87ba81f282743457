/*
 * Lists tracing pricing models; Monthly at zero is the unset default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableTracingPricingModel
    {
        Monthly = 0,
        Yearly = 1,
    }
}
