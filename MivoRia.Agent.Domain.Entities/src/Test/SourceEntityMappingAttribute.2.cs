/*
 * Maps a property or an interface to a source entity type; it can be applied only once per target
 * and is not inherited. The required constructor argument sets EntityType, and the other
 * properties are optional named arguments.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Test
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public sealed class SourceEntityMappingAttribute : Attribute
    {
        public Type EntityType { get; }

        public string PropertyName { get; set; }
        public string RelatedProperty1{ get; set; }
        public string RelatedProperty2 { get; set; }

        public bool ManualImplementation { get; set; }

        public SourceEntityMappingAttribute(Type sourceElementType)
        {
            EntityType = sourceElementType;
        }
    }
}
