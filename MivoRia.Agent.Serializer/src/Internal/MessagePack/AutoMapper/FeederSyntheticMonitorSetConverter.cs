/*
 * Converts an integer-keyed map into an IFeederSyntheticMonitorSet. Keys 0 to 8 each map to one
 * property. Each value passes through the mapper in the resolution context for its target type,
 * which includes a flags enumeration, a DateTime and several narrow integer types. Keys missing
 * from the source leave their property as it was. The destination is created by the factory only
 * when none is supplied.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Serializer;
using MivoRia.Agent.Serializer.Interfaces;
using AutoMapper;
using MivoRia.Agent.Domain.Entities;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    /// <summary>
    /// Implementation of AutoMapper's ITypeConverter.
    /// </summary>
    public class FeederSyntheticMonitorSetConverter : ITypeConverter<object, IFeederSyntheticMonitorSet>
    {
        protected IDtoEntityFactory Factory { get; }

        public FeederSyntheticMonitorSetConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }

        public IFeederSyntheticMonitorSet Convert(object src, IFeederSyntheticMonitorSet dst, ResolutionContext context)
        {
            var itSrc = (System.Collections.Generic.IDictionary<int, object>)src;
            if (dst == null)
                dst = Factory.Create<IFeederSyntheticMonitorSet>();
            var itDst = (IFeederSyntheticMonitorSetMutable)dst;
            object tmp;
            if (itSrc.TryGetValue(1, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.ChangeDate = context.Mapper.Map<System.DateTime>(tmp);
            }
            if (itSrc.TryGetValue(2, out tmp))
            {
                bool tmp_cast = false;
                // Flags is mapped to the AvailableSyntheticMonitorSetFlags enumeration; no flag
                // bits are tested in this method.
                if (!(tmp_cast))
                    itDst.Flags = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableSyntheticMonitorSetFlags>(tmp);
            }
            if (itSrc.TryGetValue(3, out tmp))
            {
                bool tmp_cast = false;
                // GroupNumber and JobsPerCore are SByte, so their source values must fit -128 to
                // 127.
                if (!(tmp_cast))
                    itDst.GroupNumber = context.Mapper.Map<System.SByte>(tmp);
            }
            if (itSrc.TryGetValue(4, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.Id = context.Mapper.Map<System.Int32>(tmp);
            }
            if (itSrc.TryGetValue(5, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.IsActive = context.Mapper.Map<System.Boolean>(tmp);
            }
            if (itSrc.TryGetValue(6, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.JobsPerCore = context.Mapper.Map<System.SByte>(tmp);
            }
            if (itSrc.TryGetValue(7, out tmp))
            {
                bool tmp_cast = false;
                // MonitorTypeBitFlags is a 64-bit integer, separate from the enumeration held in
                // Flags.
                if (!(tmp_cast))
                    itDst.MonitorTypeBitFlags = context.Mapper.Map<System.Int64>(tmp);
            }
            if (itSrc.TryGetValue(8, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.Name = context.Mapper.Map<System.String>(tmp);
            }
            // Key 0 (Version) is read last because lookups follow property-name order. Example:
            // {0: 1, 4: 7, 8: "a"} sets Version 1, Id 7 and Name "a" and nothing else.
            if (itSrc.TryGetValue(0, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.Version = context.Mapper.Map<System.Byte>(tmp);
            }
            // Returns the same object it filled.
            return dst;
        }
    }
}
