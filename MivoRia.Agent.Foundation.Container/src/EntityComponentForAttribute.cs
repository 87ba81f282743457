using System;

namespace MivoRia.Agent.Foundation.Container
{
    /// <summary>
    /// Marks an entity class as the component that implements the given entity interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class EntityComponentForAttribute : Attribute
    {
        public EntityComponentForAttribute(Type serviceType)
        {
            ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
        }

        public Type ServiceType { get; }
    }
}
