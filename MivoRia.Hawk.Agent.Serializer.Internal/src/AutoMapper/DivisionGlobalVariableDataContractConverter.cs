/*
 * Fills a division global-variable contract from a dictionary whose integer keys stand for fields.
 * It either updates a destination that AutoMapper supplies or resolves a new one from the injected
 * scope. Keys 1 and 2 are converted directly. The list at key 3 is reshaped into int-keyed
 * dictionaries and passed back through the same mapper, so each element goes through whatever map
 * is set up for that element type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using AutoMapper;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class DivisionGlobalVariableDataContractConverter : ITypeConverter<IDictionary<int, object>, IDivisionGlobalVariableDataContract>
    {
        /// <summary>
        /// Holds the scope passed to the constructor. Every destination that AutoMapper does not
        /// supply comes from here, not from the ResolutionContext.
        /// </summary>
        private ILifetimeScope _globalScope = null;

        public DivisionGlobalVariableDataContractConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IDivisionGlobalVariableDataContract Convert(IDictionary<int, object> src, IDivisionGlobalVariableDataContract dst, ResolutionContext context)
        {
            // When AutoMapper passes an existing destination, it is updated in place. Otherwise
            // the container builds a new instance.
            dst = dst ?? _globalScope.Resolve<IDivisionGlobalVariableDataContract>();

            // The setters live only on the mutable interface. The cast throws InvalidCastException
            // if the resolved instance does not implement it.
            var dstMutable = ((IDivisionGlobalVariableDataContractMutable)dst);

            
    // Every key is optional. A missing key leaves that property as the destination already had it.
    // FromBinary restores both the ticks and the DateTimeKind from the 64-bit value.
    if(src.TryGetValue(2, out var changeDateUtcValue))
        dstMutable.ChangeDateUtc = DateTime.FromBinary(System.Convert.ToInt64(changeDateUtcValue));
        
    if(src.TryGetValue(1, out var divisionIdValue))
        dstMutable.DivisionId = System.Convert.ToInt32(divisionIdValue);
        
    if(src.TryGetValue(3, out var globalVariablesValue))
    {
        
        // Each inner dictionary arrives with object keys. Converting each key with ToInt32 gives
        // the list the same int-keyed shape as this converter's own input. The Cast throws if an
        // element is not such a dictionary.
        var convertedRoot = (((IList<object>)globalVariablesValue).Cast<IDictionary<object, object>>())
            .ToList()
            .ConvertAll(new Converter<IDictionary<object, object>, Dictionary<int, Object>>(c => c.ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => (Object)(kvp.Value))));

        dstMutable.GlobalVariables = context.Mapper.Map<List<IGlobalVariableDataContract>>(convertedRoot);
    }
    
        

            return dst;
        }
    }

}
