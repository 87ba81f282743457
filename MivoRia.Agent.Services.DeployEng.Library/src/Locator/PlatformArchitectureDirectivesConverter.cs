/*
 * Lets Json.NET create IPlatformArchitectureDirectives objects during deserialization by resolving
 * one from the container's global scope. The container registration therefore decides the concrete
 * type that is filled from the JSON, and the objectType argument passed to Create is ignored.
 */
using Autofac;
using MivoRia.Agent.Domain.Entities.Locator.Interfaces;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using Newtonsoft.Json.Converters;
using System;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    internal class PlatformArchitectureDirectivesConverter :
        CustomCreationConverter<IPlatformArchitectureDirectives>, ILocatorConverter
    {
        private IContainerScopeProvider _ContainerProvider { get; set; }

        public PlatformArchitectureDirectivesConverter(IContainerScopeProvider containerProvider)
        {
            _ContainerProvider = containerProvider;
        }

        public override IPlatformArchitectureDirectives Create(Type objectType)
        {
            return _ContainerProvider.GlobalScope.Resolve<IPlatformArchitectureDirectives>();
        }
    }
}
