#region

using AutoMapper;
using MivoRia.Agent.Serializer.Exceptions;
using System;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `Object` to `Boolean`.
    /// </summary>
    public class BooleanObjectConverter : ITypeConverter<object, bool>
    {
        /// <summary>
        /// Unboxing only succeeds for a boxed bool, so null raises NullReferenceException and a
        /// boxed int such as 1 raises InvalidCastException; either becomes a CustomConverterException.
        /// </summary>
        public bool Convert(object src, bool dst, ResolutionContext context)
        {
            try
            {
                dst = (bool)src; // src explicit conversion
            }
            catch (InvalidCastException ex)
            {
                ThrowCustomConverterException(src, ex);
            }
            catch (NullReferenceException ex)
            {
                ThrowCustomConverterException(src, ex);
            }
            return dst;
        }

        /// <summary>
        /// Always throws, so the return that follows a call to this method is reached only on
        /// success.
        /// </summary>
        private void ThrowCustomConverterException(object src, Exception innerEx)
        {
            throw new CustomConverterException($"Error while converting '{src}' to " +
                $"'{GetType().GetMethod("Convert").ReturnParameter}' in {GetType()}.", innerEx);
        }
    }
}
