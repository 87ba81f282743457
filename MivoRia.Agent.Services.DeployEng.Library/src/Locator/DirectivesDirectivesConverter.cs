/*
 * Lets Newtonsoft.Json deserialize the IDirectivesDirectives interface by asking the container's
 * global scope for an instance, which the serializer then fills from the JSON.
 */
using System;

using Autofac;

using MivoRia.Agent.Domain.Entities.Locator.Interfaces;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator;

class DirectivesDirectivesConverter : CustomCreationConverter<IDirectivesDirectives>, ILocatorConverter
{
    private IContainerScopeProvider _ContainerProvider { get; set; }
    public DirectivesDirectivesConverter(IContainerScopeProvider containerProvider)
    {
        _ContainerProvider = containerProvider;
    }

    public override IDirectivesDirectives Create(Type objectType)
    {
        // Called for each object being read, so the container registration decides the concrete
        // type.
        return _ContainerProvider.GlobalScope.Resolve<IDirectivesDirectives>();
    }
}
