/*
 * Maps an object to an sbyte through System.Convert.ToSByte, accepting boxed numbers, numeric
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
    /// Converts `Object` to `SByte`.
    /// </summary>
    public class SByteObjectConverter : ITypeConverter<object, sbyte>
    {
        public sbyte Convert(object src, sbyte dst, ResolutionContext context)
        {
            try
            {
                // Convert.ToSByte(null) returns 0, so null is rejected here so that it fails
                // rather than becoming zero.
                if (src == null) throw new InvalidCastException();
                // The range is -128 to 127. Values such as 200 or "-129" throw OverflowException,
                // and "x" throws FormatException; all are wrapped below.
                dst = System.Convert.ToSByte(src);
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
