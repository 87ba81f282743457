/*
 * Maps an object to a string only when it already is a string, returning the same reference. Null
 * maps to null, and any other type fails with a CustomConverterException rather than being
 * formatted with ToString.
 */
#region

using AutoMapper;
using MivoRia.Agent.Serializer.Exceptions;
using System;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts Object to String.
    /// </summary>
    public class StringObjectConverter : ITypeConverter<object, string>
    {
        public string Convert(object src, string dst, ResolutionContext context)
        {
            try
            {
                if (src == null) return null;
                // A boxed number such as 42 is rejected here instead of becoming "42".
                if (!(src is string)) throw new InvalidCastException();
                dst = (string)src; // src explicit conversion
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
