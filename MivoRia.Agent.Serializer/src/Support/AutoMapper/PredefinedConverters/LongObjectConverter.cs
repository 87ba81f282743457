/*
 * Maps an object to a long through System.Convert.ToInt64, accepting boxed numbers, numeric
 * strings and other IConvertible values. Format, cast and overflow failures are rethrown as a
 * CustomConverterException.
 */
#region

using AutoMapper;
using MivoRia.Agent.Serializer.Exceptions;
using System;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `Object` to `Int64`.
    /// </summary>
    public class LongObjectConverter : ITypeConverter<object, long>
    {
        public long Convert(object src, long dst, ResolutionContext context)
        {
            try
            {
                // Null maps to 0 because Convert.ToInt64(null) returns 0. The string
                // "9223372036854775808" exceeds the long range and throws OverflowException, which
                // is wrapped below.
                dst = System.Convert.ToInt64(src);
            }
            catch (FormatException ex)
            {
                ThrowCustomConverterException(src, ex);
            }
            catch (InvalidCastException ex)
            {
                ThrowCustomConverterException(src, ex);
            }
            catch (OverflowException ex)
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
