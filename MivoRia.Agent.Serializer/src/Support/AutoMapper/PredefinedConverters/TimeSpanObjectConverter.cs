/*
 * Maps an object to a TimeSpan only when it is a boxed TimeSpan. Null and every other type,
 * including numeric tick counts, fail with a CustomConverterException that wraps the original
 * exception.
 */
#region

using AutoMapper;
using MivoRia.Agent.Serializer.Exceptions;
using System;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `Object` to `System.TimeSpan`.
    /// </summary>
    public class TimeSpanObjectConverter : ITypeConverter<object, TimeSpan>
    {
        public TimeSpan Convert(object src, TimeSpan dst, ResolutionContext context)
        {
            try
            {
                // Null is turned into ArgumentNullException because unboxing null would otherwise
                // raise NullReferenceException, which the catch clauses do not handle.
                if (src == null) throw new ArgumentNullException(nameof(src));
                dst = (TimeSpan)src;
            }
            catch (ArgumentNullException ex)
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
