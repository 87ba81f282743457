/*
 * Lets Json.NET create ILocatorDirectives objects during deserialization by resolving an instance
 * from the container's global scope. The concrete type therefore comes from the container
 * registration, not from the JSON, and the objectType argument is ignored.
 */
using Autofac;
using MivoRia.Agent.Domain.Entities.Locator.Interfaces;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using Newtonsoft.Json.Converters;
using System;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    public class LocatorDirectivesConverter :
        CustomCreationConverter<ILocatorDirectives>, ILocatorConverter
    {
        private IContainerScopeProvider _ContainerProvider { get; set; }

        public LocatorDirectivesConverter(IContainerScopeProvider containerProvider)
        {
            _ContainerProvider = containerProvider;
        }

        public override ILocatorDirectives Create(Type objectType)
        {
            return _ContainerProvider.GlobalScope.Resolve<ILocatorDirectives>();
        }
    }
}
