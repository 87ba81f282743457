/*
 * Priority where lower numbers rank higher: High is 0 and the default, and Low is 2.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableReportPriority
    {
        High = 0,
        Medium = 1,
        Low = 2, 
    }
}
