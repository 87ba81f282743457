#region

using AutoMapper;
using MivoRia.Agent.Serializer.Exceptions;
using System;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `Object` to `Double`.
    /// </summary>
    public class DoubleObjectConverter : ITypeConverter<object, double>
    {
        public double Convert(object src, double dst, ResolutionContext context)
        {
            try
            {
                dst = System.Convert.ToDouble(src);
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
