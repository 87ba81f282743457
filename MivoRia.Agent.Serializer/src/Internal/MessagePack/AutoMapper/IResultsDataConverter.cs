/*
 * Supplies an IIResultsData destination without reading any source keys. A supplied destination is
 * returned unchanged, and a null one is replaced by a factory-created instance.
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
    public class IResultsDataConverter : ITypeConverter<object, IIResultsData>
    {
        protected IDtoEntityFactory Factory { get; }

        public IResultsDataConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }

        public IIResultsData Convert(object src, IIResultsData dst, ResolutionContext context)
        {
            // The source must still be an IDictionary<int, object>, or this cast throws.
            var itSrc = (System.Collections.Generic.IDictionary<int, object>)src;
            if (dst == null)
                dst = Factory.Create<IIResultsData>();
            var itDst = (IIResultsDataMutable)dst;
            return dst;
        }
    }
}
