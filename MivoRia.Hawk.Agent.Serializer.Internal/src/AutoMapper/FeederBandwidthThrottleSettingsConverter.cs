/*
 * Maps an integer-keyed dictionary of decoded field values onto an
 * IFeederBandwidthThrottleSettings for AutoMapper. Convert fills the destination AutoMapper passes
 * in. If there is none, it resolves a new instance from the Autofac scope given to the
 * constructor. It writes through the mutable interface and sets only the fields whose numeric key
 * is present. A missing key leaves that property as it was.
 */
namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    using Autofac;
    using global::AutoMapper;
    using System;
    using System.Collections.Generic;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

    public class FeederBandwidthThrottleSettingsConverter
        : ITypeConverter<IDictionary<int, object>, IFeederBandwidthThrottleSettings>
    {
        /// <summary>
        /// Scope used only to create a destination when AutoMapper supplies none; it is assigned
        /// once in the constructor.
        /// </summary>
        private ILifetimeScope _globalScope;

        public FeederBandwidthThrottleSettingsConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IFeederBandwidthThrottleSettings Convert(IDictionary<int, object> src, IFeederBandwidthThrottleSettings dst, ResolutionContext context)
        {
            if (dst == null)
            {
                dst = _globalScope.Resolve<IFeederBandwidthThrottleSettings>();
            }

            // This cast throws InvalidCastException if the supplied or resolved object does not
            // implement the mutable interface.
            var dstMutable = (IFeederBandwidthThrottleSettingsMutable)dst;

            if (src.TryGetValue(1, out object vChangeDate))
            {
                 // The value is read as the 64-bit form that DateTime.ToBinary produces, which
                 // encodes both ticks and Kind.
                 dstMutable.ChangeDate = DateTime.FromBinary(System.Convert.ToInt64(vChangeDate));
            }
            if (src.TryGetValue(2, out object vDownloadBitsPerSec))
            {
                 // System.Convert accepts whatever boxed integral type the decoder produced; a
                 // value beyond Int32 range throws OverflowException.
                 dstMutable.DownloadBitsPerSec = System.Convert.ToInt32(vDownloadBitsPerSec);
            }
            if (src.TryGetValue(3, out object vId))
            {
                 dstMutable.Id = System.Convert.ToInt32(vId);
            }
            if (src.TryGetValue(4, out object vLatencyMSec))
            {
                 dstMutable.LatencyMSec = System.Convert.ToInt32(vLatencyMSec);
            }
            if (src.TryGetValue(5, out object vName))
            {
                 // A direct cast: null stays null, and any non-string value throws.
                 dstMutable.Name = (string)vName;
            }
            if (src.TryGetValue(6, out object vUploadBitsPerSec))
            {
                 dstMutable.UploadBitsPerSec = System.Convert.ToInt32(vUploadBitsPerSec);
            }

            return dst;
        }
    }
}
