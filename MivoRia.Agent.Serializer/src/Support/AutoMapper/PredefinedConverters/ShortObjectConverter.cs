/*
 * Maps an object to a short through System.Convert.ToInt16, accepting boxed numbers, numeric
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
    /// Converts `Object` to `Int16`.
    /// </summary>
    public class ShortObjectConverter : ITypeConverter<object, short>
    {
        public short Convert(object src, short dst, ResolutionContext context)
        {
            try
            {
                // Null maps to 0 because Convert.ToInt16(null) returns 0. The value 40000 throws
                // OverflowException, since the range is -32768 to 32767. A double is rounded, so
                // 1.5 gives 2.
                dst = System.Convert.ToInt16(src);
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
