/*
 * Maps an int-keyed dictionary onto a feeder application-version object. A destination supplied by
 * AutoMapper is reused; otherwise a new one is resolved from the injected scope. Each of keys 1 to
 * 9 is optional. Enum-typed fields are handed back to context.Mapper, while numbers, strings,
 * dates and booleans are converted inline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autofac;
using AutoMapper;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using ENs = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;


namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederAssociatedApplicationVersionConverter : ITypeConverter<IDictionary<int, object>, IFeederAssociatedApplicationVersion>
    {

        private ILifetimeScope _globalScope = null;

        public FeederAssociatedApplicationVersionConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }
    public IFeederAssociatedApplicationVersion Convert(IDictionary<int, object> src, IFeederAssociatedApplicationVersion dst, ResolutionContext context)
    {
        // A null destination is replaced by a container instance. An existing one is updated in
        // place.
        dst = dst ?? _globalScope.Resolve<IFeederAssociatedApplicationVersion>();

        // The cast throws InvalidCastException if the instance lacks the mutable interface.
        var dstMutable = ((IFeederAssociatedApplicationVersionMutable)dst);

      // The raw value goes back to the mapper, so the configured enum maps decide how it becomes
      // the enum.
      if(src.TryGetValue(1, out var applicationBuildTypeIdValue))
        dstMutable.ApplicationBuildTypeId = context.Mapper.Map<ENs.AvailableApplicationBuildType>(applicationBuildTypeIdValue);

      if(src.TryGetValue(2, out var applicationConfigurationTypeIdValue))
        dstMutable.ApplicationConfigurationTypeId = context.Mapper.Map<ENs.AvailableApplicationConfigurationType>(applicationConfigurationTypeIdValue);

      if(src.TryGetValue(3, out var applicationTypeIdValue))
        dstMutable.ApplicationTypeId = context.Mapper.Map<ENs.AvailableApplicationType>(applicationTypeIdValue);

      if(src.TryGetValue(4, out var applicationVersionValue))
        dstMutable.ApplicationVersion = (string)applicationVersionValue;

      // FromBinary decodes a value produced by ToBinary, and the DateTimeKind is preserved.
      if(src.TryGetValue(5, out var changeDateValue))
        dstMutable.ChangeDate = DateTime.FromBinary(System.Convert.ToInt64(changeDateValue));

      if(src.TryGetValue(6, out var idValue))
        dstMutable.Id = System.Convert.ToInt32(idValue);

      // Checks run independently of key order, so key 9 being read before 7 and 8 changes nothing.
      if(src.TryGetValue(9, out var isActiveValue))
        dstMutable.IsActive = (bool)isActiveValue;

      // ObjectId is 64-bit, so ToInt64 accepts the full long range. Only values beyond it throw.
      if(src.TryGetValue(7, out var objectIdValue))
        dstMutable.ObjectId = System.Convert.ToInt64(objectIdValue);

      if(src.TryGetValue(8, out var objectTypeIdValue))
        dstMutable.ObjectTypeId = context.Mapper.Map<ENs.AvailableObjectType>(objectTypeIdValue);

      return dst;
    }
  }
}
