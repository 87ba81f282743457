/*
 * Lets Json.NET create IPlatformVariantDirectives objects during deserialization by resolving one
 * from the container's global scope. The container registration therefore decides which concrete
 * type is populated, and the objectType argument passed to Create is not used.
 */
using Autofac;
using MivoRia.Agent.Domain.Entities.Locator.Interfaces;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using Newtonsoft.Json.Converters;
using System;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    internal class PlatformVariantDirectivesConverter :
        CustomCreationConverter<IPlatformVariantDirectives>, ILocatorConverter
    {
        private IContainerScopeProvider _ContainerProvider { get; set; }

        public PlatformVariantDirectivesConverter(IContainerScopeProvider containerProvider)
        {
            _ContainerProvider = containerProvider;
        }

        public override IPlatformVariantDirectives Create(Type objectType)
        {
            return _ContainerProvider.GlobalScope.Resolve<IPlatformVariantDirectives>();
        }
    }
}
