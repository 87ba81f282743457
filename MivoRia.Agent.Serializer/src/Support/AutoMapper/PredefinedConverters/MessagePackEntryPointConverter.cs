/*
 * Maps an int-keyed dictionary to T by copying it into a Dictionary<object, object> and mapping
 * that copy with the same mapper, so T needs a map whose source is Dictionary<object, object>.
 * Argument and cast failures, including a null source, are rethrown as a CustomConverterException.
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
    /// Converts `IDictionary<int, object>` to `T`.
    /// </summary>
    public class MessagePackEntryPointConverter<T> : ITypeConverter<IDictionary<int, object>, T>
    {
        public T Convert(IDictionary<int, object> src, T dst, ResolutionContext context)
        {
            try
            {
                if (src == null) throw new ArgumentNullException("src cannot be null");
                // Boxing the keys gives the nested Map<T> a runtime source type of
                // Dictionary<object, object>; for example, {1: "a"} becomes {(object)1: "a"}.
                var dstIDictionary = src.ToDictionary(kvp => (object)kvp.Key, kvp => kvp.Value);
                dst = context.Mapper.Map<T>(dstIDictionary);
            }
            catch (ArgumentNullException ex)
            {
                ThrowCustomConverterException(src, ex);
            }
            catch (ArgumentException ex)
            {
                ThrowCustomConverterException(src, ex);
            }
            catch (InvalidCastException ex)
            {
                ThrowCustomConverterException(src, ex);
            }

            return dst;
        }

        private void ThrowCustomConverterException(object src, Exception innerEx)
        {
            throw new CustomConverterException($"Error while converting '{src}' to " +
                $"'{GetType().GetMethod("Convert").ReturnParameter}' in {GetType()}.", innerEx);
        }
    }
}
