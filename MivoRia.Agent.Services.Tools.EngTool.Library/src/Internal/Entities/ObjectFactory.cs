/*
 * Creates message headers through the Autofac lifetime scope given at construction. Create
 * resolves MessageHeader with the message type and the destination passed as typed parameters. The
 * container binds each one to the constructor argument of that type, and the header is returned as
 * object.
 */
using System;
using Autofac;

/// <summary>
/// MivoRia.Agent.Services.Tools.EngTool.Library.Internal.Entities namespace.
/// </summary>
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal.Entities
{
    /// <summary>
    /// Defines the <see cref="ObjectFactory" />
    /// </summary>
    internal class ObjectFactory : IMessageFactory
    {
        protected ILifetimeScope Scope { get; }
        public ObjectFactory(ILifetimeScope globalScope)
        {
            Scope = globalScope;
        }

        object IMessageFactory.Create(Type messageType, Services.Messages.MicroserviceAddress destinationAddress)
        {
            // The second parameter's type is taken from the runtime type of destinationAddress, so
            // a null address throws before resolution.
            return Scope.Resolve<MessageHeader>(
                new Autofac.Core.Parameter[]
                {
                    new TypedParameter(typeof(Type), messageType),
                    new TypedParameter(destinationAddress.GetType(), destinationAddress)
                }
            );
        }
    }
}
