/*
 * Creates objects by resolving them from the Autofac scope given at construction, either by
 * service type alone or by registration name plus type.
 */
using System;

using Autofac;

namespace MivoRia.Agent.Services.Messages.Serializers
{
    class ObjectFactory : IObjectFactory
    {
        protected ILifetimeScope Container { get; }

        public ObjectFactory(
            ILifetimeScope globalScope)
        {
            Container = globalScope;
        }

        public object Create(Type messageType)
        {
            return Container.Resolve(messageType);
        }

        public object CreateNamed(Type objectType, string name)
        {
            // Autofac takes the name first and the type second, so a name registered under a
            // different service type does not resolve.
            return Container.ResolveNamed(name, objectType);
        }
    }
}
