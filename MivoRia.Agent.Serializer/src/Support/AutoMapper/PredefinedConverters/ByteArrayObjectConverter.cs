/*
 * Maps an arbitrary object to a byte array by passing an existing byte[] through as the same
 * reference, with no copy. Anything else, including null, fails with a CustomConverterException
 * that wraps an InvalidCastException.
 */
#region

using AutoMapper;
using MivoRia.Agent.Serializer.Exceptions;
using System;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `Object` to `System.Byte[]`.
    /// </summary>
    public class ByteArrayObjectConverter : ITypeConverter<object, byte[]>
    {
        public byte[] Convert(object src, byte[] dst, ResolutionContext context)
        {
            try
            {
                // The type test also rejects null, because null is not a byte[]; a plain cast
                // would let null through as the result.
                if (!(src is byte[]))
                {
                    throw new InvalidCastException();
                }
                dst = (byte[])src; // src explicit conversion
            }
            catch (InvalidCastException ex)
            {
                ThrowCustomConverterException(src, ex);
            }
            return dst;
        }

        /// <summary>
        /// Each catch clause ends in this method, which always throws, so the return after the try
        /// is reached only on success.
        /// </summary>
        private void ThrowCustomConverterException(object src, Exception innerEx)
        {
            throw new CustomConverterException($"Error while converting '{src}' to " +
                $"'{GetType().GetMethod("Convert").ReturnParameter}' in {GetType()}.", innerEx);
        }
    }
}
