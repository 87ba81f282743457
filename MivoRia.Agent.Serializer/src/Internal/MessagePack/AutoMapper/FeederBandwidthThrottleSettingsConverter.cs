/*
 * Fills a bandwidth throttle settings entity from a MessagePack map whose integer keys 0 to 6
 * select the properties, acting as an AutoMapper type converter. If no destination is passed, the
 * injected factory creates one. Each key that is present is then converted by the context's mapper
 * and set through the mutable interface, and the same object is returned.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederBandwidthThrottleSettingsConverter : ITypeConverter<object, IFeederBandwidthThrottleSettings>
    {
        protected IDtoEntityFactory Factory { get; }

        public FeederBandwidthThrottleSettingsConverter(IDtoEntityFactory factory) => Factory = factory;

        public IFeederBandwidthThrottleSettings Convert(object src, IFeederBandwidthThrottleSettings dst, ResolutionContext context)
        {
            // The source must be an int-keyed dictionary or this cast throws.
            IDictionary<int, object> objSrc = (IDictionary<int, object>)src;

            if (dst == null)
                dst = Factory.Create<IFeederBandwidthThrottleSettings>();

            // The factory-made or supplied entity has to implement the mutable interface for this
            // cast to succeed.
            IFeederBandwidthThrottleSettingsMutable objDst = (IFeederBandwidthThrottleSettingsMutable)dst;

            if (objSrc.TryGetValue(1, out object changeDate))
            {
                objDst.ChangeDate = context.Mapper.Map<System.DateTime>(changeDate);
            }

            if (objSrc.TryGetValue(2, out object downloadBitsPerSec))
            {
                objDst.DownloadBitsPerSec = context.Mapper.Map<int>(downloadBitsPerSec);
            }

            // Key numbers belong to each type: here Id is key 3, but in the authentication
            // converter it is key 1, so the keys must match this type's serialized layout.
            if (objSrc.TryGetValue(3, out object id))
            {
                objDst.Id = context.Mapper.Map<int>(id);
            }

            if (objSrc.TryGetValue(4, out object latencyMSec))
            {
                objDst.LatencyMSec = context.Mapper.Map<int>(latencyMSec);
            }

            if (objSrc.TryGetValue(5, out object name))
            {
                objDst.Name = context.Mapper.Map<string>(name);
            }

            if (objSrc.TryGetValue(6, out object uploadBitsPerSec))
            {
                objDst.UploadBitsPerSec = context.Mapper.Map<int>(uploadBitsPerSec);
            }

            // When key 0 is missing, Version keeps the value the entity already had, which is the
            // factory default for a new entity.
            if (objSrc.TryGetValue(0, out object version))
            {
                objDst.Version = context.Mapper.Map<byte>(version);
            }

            return dst;
        }
    }
}
