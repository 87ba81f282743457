/*
 * Creates objects by resolving the requested type from an Autofac lifetime scope; the generic
 * overload casts the resolved object.
 */
using System;
using Autofac;
using MivoRia.Agent.Serializer.Interfaces;
using JetBrains.Annotations;

namespace MivoRia.Agent.Serializer.Factory
{
    [UsedImplicitly]
    public class MapperEntityFactory : IDtoEntityFactory
    {
        private readonly ILifetimeScope _lifeTimeScope;

        public MapperEntityFactory(ILifetimeScope lifeTimeScope)
        {
            _lifeTimeScope = lifeTimeScope;
        }

        public T Create<T>()
        {
            return (T) Create(typeof(T));
        }

        public object Create(Type type)
        {
            // Autofac throws when the scope has no registration for the type.
            return _lifeTimeScope.Resolve(type);
        }
    }
}
