/*
 * Maps an int-keyed dictionary to ISyntheticNodeTest. It re-keys the dictionary as
 * Dictionary<object, object> and hands it, along with the existing destination, to the mapper's
 * Dictionary<object, object> to ISyntheticNodeTest map. Only argument failures are wrapped here;
 * other exceptions from the nested map propagate as they are.
 */
#region

using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `Dictionary<int, object>` to `<ISyntheticNodeTest>`.
    /// </summary>
    public class DictionaryIntObjConverter : ITypeConverter<Dictionary<int, object>, ISyntheticNodeTest>
    {
        public ISyntheticNodeTest Convert(Dictionary<int, object> source, ISyntheticNodeTest destination,
            ResolutionContext context)
        {
            // This stays null only if the nested map returns null, because every catch clause
            // rethrows.
            ISyntheticNodeTest outputNodeTest = null;
            try
            {
                // Keys are boxed to object so the copy matches the object-keyed source type that
                // the nested map is declared for. A null source makes ToDictionary throw
                // ArgumentNullException.
                var dictionaryObject = source.ToDictionary(kvp => (object)kvp.Key, kvp => kvp.Value);
                outputNodeTest = context.Mapper.Map<
                    Dictionary<object, object>,
                    ISyntheticNodeTest>(dictionaryObject, destination);
            }
            catch (ArgumentNullException ex)
            {
                ThrowCustomConverterException(source, ex);
            }
            catch (ArgumentException ex)
            {
                ThrowCustomConverterException(source, ex);
            }
            return outputNodeTest;
        }

        private void ThrowCustomConverterException(object src, Exception innerEx)
        {
            throw new CustomConverterException($"Error while converting '{src}' to " +
                $"'{GetType().GetMethod("Convert").ReturnParameter}' in {GetType()}.", innerEx);
        }
    }
}
