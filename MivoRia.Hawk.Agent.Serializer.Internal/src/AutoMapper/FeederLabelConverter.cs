/*
 * Maps an integer-keyed dictionary onto an IFeederLabel, which is a key name with a list of string
 * values. A null destination is resolved from the Autofac scope and filled through its mutable
 * interface. Keys that are absent leave the label's existing values.
 */
namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    using Autofac;
    using global::AutoMapper;
    using System;
    using System.Collections.Generic;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
    using System.Linq;

    public class FeederLabelConverter
        : ITypeConverter<IDictionary<int, object>, IFeederLabel>
    {
        private ILifetimeScope _globalScope;

        public FeederLabelConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IFeederLabel Convert(IDictionary<int, object> src, IFeederLabel dst, ResolutionContext context)
        {
            if (dst == null)
            {
                dst = _globalScope.Resolve<IFeederLabel>();
            }

            var dstMutable = (IFeederLabelMutable)dst;

            if (src.TryGetValue(1, out object vLabelKeyName))
            {
                 dstMutable.LabelKeyName = (string)vLabelKeyName;
            }
            if (src.TryGetValue(2, out object vLabelValues))
            {
                 // Every element must be a string, or Cast throws when ToList enumerates. A null
                 // element passes through as null. The list is then handed to the mapper as
                 // List<string>.
                 dstMutable.LabelValues = context.Mapper.Map<List<string>>(((IList<object>)vLabelValues).Cast<string>().ToList());
            }

            return dst;
        }
    }
}
