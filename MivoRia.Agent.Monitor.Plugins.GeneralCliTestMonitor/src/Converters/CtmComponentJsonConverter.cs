/*
 * Lets Json.NET deserialize ICtmComponent values by having the injected factory build each
 * instance, since the serializer cannot construct the interface itself. Create accepts only the
 * exact ICtmComponent type.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using Newtonsoft.Json.Converters;
using System;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Converters
{
  internal class CtmComponentJsonConverter : CustomCreationConverter<ICtmComponent>
  {
    public CtmComponentJsonConverter(ICtmComponentFactory ctmComponentFactory)
    {
      _ctmComponentFactory = ctmComponentFactory;
    }

    public override ICtmComponent Create(Type objectType)
    {
      // Only an exact type match passes; a request for any other type throws, even one that
      // implements or extends the interface.
      if (!objectType.Equals(typeof(ICtmComponent)))
      {
        throw new InvalidOperationException(
            $"INTERNAL INTEGRITY FAILURE! Object type passed '{objectType}' is " +
            $"different than the expected type '{nameof(ICtmComponent)}'.");
      }

      return _ctmComponentFactory.Create();
    }

    private readonly ICtmComponentFactory _ctmComponentFactory;
  }
}
