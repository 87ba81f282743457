/*
 * Converts an integer-keyed map into an IGlobalVariableDataContract. It holds a key/value pair
 * with an identifier, creation and change timestamps, an instantaneous flag, and machine and
 * population identifiers. Each present key from 1 to 8 is passed to the mapper in the resolution
 * context for its property's type and written through the mutable interface. The destination comes
 * from the factory only when none is supplied.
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
    public class GlobalVariableDataContractConverter : ITypeConverter<object, IGlobalVariableDataContract>
    {
        protected IDtoEntityFactory Factory { get; }

        public GlobalVariableDataContractConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }

        public IGlobalVariableDataContract Convert(object src, IGlobalVariableDataContract dst, ResolutionContext context)
        {
            var itSrc = (System.Collections.Generic.IDictionary<int, object>)src;
            if (dst == null)
                dst = Factory.Create<IGlobalVariableDataContract>();
            // Writes need the mutable view, and the cast throws if the instance lacks it.
            var itDst = (IGlobalVariableDataContractMutable)dst;
            object tmp;
            if (itSrc.TryGetValue(4, out tmp))
            {
                bool tmp_cast = false;
                // Both timestamps are mapped as plain DateTime values, and this method does not
                // adjust their kind or zone.
                if (!(tmp_cast))
                    itDst.ChangeDateUtc = context.Mapper.Map<System.DateTime>(tmp);
            }
            if (itSrc.TryGetValue(5, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.CreateDateUtc = context.Mapper.Map<System.DateTime>(tmp);
            }
            if (itSrc.TryGetValue(1, out tmp))
            {
                bool tmp_cast = false;
                // Id is an Int64 here, unlike the Int32 identifiers of the other converters, so
                // larger source values fit.
                if (!(tmp_cast))
                    itDst.Id = context.Mapper.Map<System.Int64>(tmp);
            }
            if (itSrc.TryGetValue(6, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.IsInstantaneous = context.Mapper.Map<System.Boolean>(tmp);
            }
            if (itSrc.TryGetValue(2, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.KeyName = context.Mapper.Map<System.String>(tmp);
            }
            if (itSrc.TryGetValue(7, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.MachineId = context.Mapper.Map<System.Int32>(tmp);
            }
            if (itSrc.TryGetValue(8, out tmp))
            {
                bool tmp_cast = false;
                // SyntheticPopulationId is an Int16, so its source value must fit -32768 to 32767.
                if (!(tmp_cast))
                    itDst.SyntheticPopulationId = context.Mapper.Map<System.Int16>(tmp);
            }
            if (itSrc.TryGetValue(3, out tmp))
            {
                bool tmp_cast = false;
                // Example: {2: "k", 3: "v"} sets KeyName and Value only; Id and the dates keep
                // their prior or default values.
                if (!(tmp_cast))
                    itDst.Value = context.Mapper.Map<System.String>(tmp);
            }
            return dst;
        }
    }
}
