/*
 * Report priorities with High = 0, so an unset field reads as High.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableReportPriority
    {
        High,
        Medium,
        Low
    }
}
