/*
 * Incident kinds: None is 0, Incident is 1 and Outage is 2.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableIsDownIncidentType
    {
        None,
        Incident,
        Outage
    }
}
