using System;


namespace MivoRia.Agent.Services.Messages.Serializers
{
    /// <summary>
    /// Factories have become controversial lately and this one is no exception. It is easy to not use a factory 
    /// when you can you can use alternate methods to get objects into your code especially when you're not utilizing
    /// any facet of object creation itself. However, sometimes you need a factory just to accommodate a
    /// construction or execution sequence used by components that are getting their objects from external sources.
    /// </summary>
    internal interface IObjectFactory
    {
        /// <summary>
        /// Creates an instance for a given message type, used where construction order is set by
        /// outside components.
        /// </summary>
        object Create(Type messageType);

        /// <summary>
        /// Same as Create but selects a named registration.
        /// </summary>
        object CreateNamed(Type objectType, string name);
    }
}
