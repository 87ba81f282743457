/*
 * Attribute for an interface or a property that names a source entity type, with optional related
 * property names and a manual-implementation switch. It is allowed once per target and is not
 * inherited.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Test;

[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
public sealed class SourceEntityMappingAttribute : Attribute
{
    public Type EntityType { get; }
    public string? PropertyName { get; set; }
    
    public string? RelatedProperty1 { get; set; }
    
    public string? RelatedProperty2 { get; set; }
    
    public bool ManualImplementation { get; set; }

    public SourceEntityMappingAttribute(Type sourceElementType)
    {
        // EntityType is fixed here; the other members are settable and can be given as named
        // arguments.
        EntityType = sourceElementType;
    }
}
