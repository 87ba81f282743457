/*
 * Marker attribute with no data; only its presence on a member matters.
 */
namespace MivoRia.Agent.Domain.Entities.Test;

public class CpAddonAttribute : Attribute
{
    public CpAddonAttribute()
    { }
}
