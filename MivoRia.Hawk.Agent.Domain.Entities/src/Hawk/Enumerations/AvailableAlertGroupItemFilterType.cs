/*
 * Ways an alert group item filter can match; None, value 0, is the default.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableAlertGroupItemFilterType
    {
        None = 0,
        Index = 1,
        Name = 2,
        Address = 3,
        Any = 4
    }
}
