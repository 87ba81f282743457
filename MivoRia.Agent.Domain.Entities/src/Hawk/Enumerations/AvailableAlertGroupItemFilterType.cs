/*
 * Six filter kinds, numbered 0 to 5 in declaration order, with None as the zero value.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

public enum AvailableAlertGroupItemFilterType
{
    None,
    Index,
    Name,
    Address,
    Any,
    Destination
}
