/*
 * Converts an integer-keyed map into an IFeederRouterHostDataContract of four numeric fields on
 * keys 1 to 4, using the same cast, create-if-null and copy-if-present steps as the other
 * converters here.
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
    public class FeederRouterHostDataContractConverter : ITypeConverter<object, IFeederRouterHostDataContract>
    {
        /// <summary>
        /// Supplies a fresh destination only when Convert receives none; a null factory is stored
        /// as is and fails only at that point.
        /// </summary>
        protected IDtoEntityFactory Factory { get; }

        public FeederRouterHostDataContractConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }

        public IFeederRouterHostDataContract Convert(object src, IFeederRouterHostDataContract dst, ResolutionContext context)
        {
            var itSrc = (System.Collections.Generic.IDictionary<int, object>)src;
            if (dst == null)
                dst = Factory.Create<IFeederRouterHostDataContract>();
            // The created or supplied object must implement the mutable interface, or this cast
            // throws InvalidCastException.
            var itDst = (IFeederRouterHostDataContractMutable)dst;
            object tmp;
            if (itSrc.TryGetValue(1, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.CityId = context.Mapper.Map<System.Int32>(tmp);
            }
            if (itSrc.TryGetValue(2, out tmp))
            {
                bool tmp_cast = false;
                // CountryId is a Byte, so the source value must fit 0 to 255.
                if (!(tmp_cast))
                    itDst.CountryId = context.Mapper.Map<System.Byte>(tmp);
            }
            if (itSrc.TryGetValue(3, out tmp))
            {
                bool tmp_cast = false;
                if (!(tmp_cast))
                    itDst.Id = context.Mapper.Map<System.Int32>(tmp);
            }
            if (itSrc.TryGetValue(4, out tmp))
            {
                bool tmp_cast = false;
                // StateId is an Int16 with range -32768 to 32767, while CityId and Id above are
                // Int32.
                if (!(tmp_cast))
                    itDst.StateId = context.Mapper.Map<System.Int16>(tmp);
            }
            return dst;
        }
    }
}
