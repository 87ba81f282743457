/*
 * Incident status levels rising from None at 0 to Critical at 3.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableIsDownIncidentStatus
    {
        None,
        Minor,
        Major,
        Critical
    }
}
