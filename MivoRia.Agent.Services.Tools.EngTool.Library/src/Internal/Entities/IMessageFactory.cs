/*
 * Creates a message object of the given type, addressed to a destination microservice.
 */
using System;
using MivoRia.Agent.Services.Messages;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal.Entities
{
    interface IMessageFactory
    {
        object Create(Type messageType, MicroserviceAddress destinationAddress);
    }
}
