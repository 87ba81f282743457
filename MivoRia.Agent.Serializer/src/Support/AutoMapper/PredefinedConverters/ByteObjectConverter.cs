/*
 * Maps an object to a byte through System.Convert.ToByte, which accepts boxed numbers, numeric
 * strings and other IConvertible values. Each failure is rethrown as a CustomConverterException
 * carrying the original exception.
 */
#region

using AutoMapper;
using MivoRia.Agent.Serializer.Exceptions;
using System;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `Object` to `Byte`.
    /// </summary>
    public class ByteObjectConverter : ITypeConverter<object, byte>
    {
        public byte Convert(object src, byte dst, ResolutionContext context)
        {
            try
            {
                // Convert.ToByte(null) returns 0, so null is rejected here so that it fails rather
                // than silently mapping to zero.
                if (src == null) throw new InvalidCastException();
                // The range is 0 to 255. Values such as 300 or -1 throw OverflowException, and a
                // string such as "abc" throws FormatException; all are wrapped below.
                dst = System.Convert.ToByte(src);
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
