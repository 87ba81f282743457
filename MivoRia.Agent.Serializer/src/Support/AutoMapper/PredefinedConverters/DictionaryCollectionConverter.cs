/*
 * Maps an object holding a Dictionary<object, object> to a new Dictionary<K, V>. It maps each key
 * to K and each value to V through the same mapper, so nested element conversions reuse whatever
 * maps are configured. Input of any other runtime type, including null, fails as a
 * CustomConverterException.
 */
#region

using AutoMapper;
using MivoRia.Agent.Serializer.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `object` to `Dictionary<,>`.
    /// </summary>
    /// <typeparam name="K">The type of Key in destination dictionary.</typeparam>
    /// <typeparam name="V">The type of Value in destination dictionray.</typeparam>
    public class DictionaryCollectionConverter<K, V> : ITypeConverter<object, Dictionary<K, V>>
    {
        public Dictionary<K, V> Convert(object source, Dictionary<K, V> destination, ResolutionContext context)
        {
            try
            {
                // The as-cast matches only a Dictionary<object, object>. A Dictionary<string,
                // object> yields null here and is rejected.
                var dictionaryObject = source as Dictionary<object, object>;
                if (dictionaryObject == null)
                {
                    throw new InvalidCastException();
                }
                // ToDictionary throws ArgumentException when two source keys map to the same K;
                // for example, "1" and 1 both become int 1. It throws ArgumentNullException when a
                // key maps to null. Both are wrapped below.
                destination = dictionaryObject.ToDictionary(
                    kvp_ => context.Mapper.Map<K>(kvp_.Key),
                    kvp_ => context.Mapper.Map<V>(kvp_.Value));
            }
            catch (ArgumentNullException ex)
            {
                ThrowCustomConverterException(source, ex);
            }
            catch (ArgumentException ex)
            {
                ThrowCustomConverterException(source, ex);
            }
            catch (InvalidCastException ex)
            {
                ThrowCustomConverterException(source, ex);
            }
            return destination;
        }

        private void ThrowCustomConverterException(object src, Exception innerEx)
        {
            throw new CustomConverterException($"Error while converting '{src}' to " +
                $"'{GetType().GetMethod("Convert").ReturnParameter}' in {GetType()}.", innerEx);
        }
    }
}
