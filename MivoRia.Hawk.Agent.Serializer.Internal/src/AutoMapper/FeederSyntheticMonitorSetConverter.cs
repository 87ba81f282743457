/*
 * Maps an integer-keyed dictionary onto an IFeederSyntheticMonitorSet. A null destination is
 * resolved from the Autofac scope and written through its mutable interface. Only keys present in
 * the source are assigned. Numeric fields are narrowed to their property widths with
 * System.Convert, which throws instead of truncating. The Flags enum goes through context.Mapper,
 * but the monitor type bits stay a raw Int64.
 */
namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    using Autofac;
    using global::AutoMapper;
    using System;
    using System.Collections.Generic;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

    public class FeederSyntheticMonitorSetConverter
        : ITypeConverter<IDictionary<int, object>, IFeederSyntheticMonitorSet>
    {
        private ILifetimeScope _globalScope;

        public FeederSyntheticMonitorSetConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IFeederSyntheticMonitorSet Convert(IDictionary<int, object> src, IFeederSyntheticMonitorSet dst, ResolutionContext context)
        {
            if (dst == null)
            {
                dst = _globalScope.Resolve<IFeederSyntheticMonitorSet>();
            }

            var dstMutable = (IFeederSyntheticMonitorSetMutable)dst;

            if (src.TryGetValue(1, out object vChangeDate))
            {
                 dstMutable.ChangeDate = DateTime.FromBinary(System.Convert.ToInt64(vChangeDate));
            }
            if (src.TryGetValue(2, out object vFlags))
            {
                // Flags are converted by the mapper, so the mapping from the raw value to
                // AvailableSyntheticMonitorSetFlags is defined by its configuration.
                dstMutable.Flags = context.Mapper.Map<AvailableSyntheticMonitorSetFlags>(vFlags);
            }
            if (src.TryGetValue(3, out object vGroupNumber))
            {
                 // ToSByte allows only -128 to 127. A group number of 200 throws
                 // OverflowException.
                 dstMutable.GroupNumber = System.Convert.ToSByte(vGroupNumber);
            }
            if (src.TryGetValue(4, out object vId))
            {
                 dstMutable.Id = System.Convert.ToInt32(vId);
            }
            if (src.TryGetValue(5, out object vIsActive))
            {
                 dstMutable.IsActive = (bool)vIsActive;
            }
            if (src.TryGetValue(6, out object vJobsPerCore))
            {
                 // Jobs per core is also a signed byte. A value of 128 already overflows, while 0
                 // and negative values pass through unchanged.
                 dstMutable.JobsPerCore = System.Convert.ToSByte(vJobsPerCore);
            }
            if (src.TryGetValue(7, out object vMonitorTypeBitFlags))
            {
                 // This value is kept as a plain 64-bit integer, so every bit position from the
                 // source is preserved without enum mapping.
                 dstMutable.MonitorTypeBitFlags = System.Convert.ToInt64(vMonitorTypeBitFlags);
            }
            if (src.TryGetValue(8, out object vName))
            {
                 dstMutable.Name = (string)vName;
            }

            return dst;
        }
    }
}
