/*
 * Base for the WebDriver commands. It keeps the entity serializer for subclasses and sets the
 * contract: Initialize reads the JSON parameters, then Execute runs against a session and returns
 * a response or null.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    internal abstract class WebDriverCommand : IWebDriverCommand
    {
        /// <summary>
        /// Set once in the constructor; subclasses use it in Initialize to turn the JSON parameters
        /// into typed objects.
        /// </summary>
        protected IWebDriverEntitySerializer EntitySerializer { get; }

        protected WebDriverCommand(IWebDriverEntitySerializer entitySerializer)
        {
            EntitySerializer = entitySerializer;
        }

        /// <summary>
        /// Chains to the one-argument constructor, so the serializer is set in the same way.
        /// </summary>
        protected WebDriverCommand(IWebDriverEntitySerializer entitySerializer, Autofac.ILifetimeScope globalScope)
            : this(entitySerializer)
        {
        }

        public abstract IWebDriverCommandResponse? Execute(IWebDriverSession webDriverSession);
        public abstract void Initialize(string jsonCommandParameters);
    }
}
