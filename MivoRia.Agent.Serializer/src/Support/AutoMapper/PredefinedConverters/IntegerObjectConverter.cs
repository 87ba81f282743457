/*
 * Maps an object to an int through System.Convert.ToInt32, accepting boxed numbers, numeric
 * strings and other IConvertible values. Format, cast and overflow failures are rethrown as a
 * CustomConverterException wrapping the original.
 */
#region

using AutoMapper;
using MivoRia.Agent.Serializer.Exceptions;
using System;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `Object` to `Int32`.
    /// </summary>
    public class IntegerObjectConverter : ITypeConverter<object, int>
    {
        public int Convert(object src, int dst, ResolutionContext context)
        {
            try
            {
                // Null maps to 0 because Convert.ToInt32(null) returns 0. A double is rounded to
                // the nearest even value, so 2.5 gives 2 and 3.5 gives 4. A long of 3000000000
                // throws OverflowException.
                dst = System.Convert.ToInt32(src); // src explicit conversion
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
