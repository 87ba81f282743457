/*
 * Attribute taking an optional name, default null, that its constructor does not keep.
 */
namespace MivoRia.Agent.Domain.Entities.Test;

public class CpValueTypeAttribute : Attribute
{
    public CpValueTypeAttribute(string? name = default)
    { }
}
