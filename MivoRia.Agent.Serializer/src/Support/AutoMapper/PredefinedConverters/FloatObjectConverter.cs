/*
 * Maps an object to a float through System.Convert.ToSingle, accepting boxed numbers, numeric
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
    /// Converts `Object` to `float`.
    /// </summary>
    public class FloatObjectConverter : ITypeConverter<object, float>
    {
        public float Convert(object src, float dst, ResolutionContext context)
        {
            try
            {
                // Null is not rejected; Convert.ToSingle(null) returns 0, so null maps to 0f. A
                // string such as "abc" throws FormatException, and a value without IConvertible
                // support throws InvalidCastException.
                dst = System.Convert.ToSingle(src); // src explicit conversion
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
