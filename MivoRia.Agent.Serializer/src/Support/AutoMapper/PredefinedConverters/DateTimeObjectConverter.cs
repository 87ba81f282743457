/*
 * Maps an object to a DateTime. A boxed DateTime passes through, null becomes default(DateTime),
 * and any other value is first mapped to long through the same mapper and then read as
 * DateTime.ToBinary data. Argument and cast failures become a CustomConverterException.
 */
#region

using AutoMapper;
using MivoRia.Agent.Serializer.Exceptions;
using System;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `Object` to `System.DateTime`.
    /// </summary>
    public class DateTimeObjectConverter : ITypeConverter<object, DateTime>
    {
        public DateTime Convert(object src, DateTime dst, ResolutionContext context)
        {
            try
            {
                // Handling `.NET Core 2.1` Binary Serializer's serialized DateTime data
                if (src == null) return default;
                // Non-DateTime input needs an object-to-long map to exist. DateTime.FromBinary
                // throws ArgumentException for values outside the DateTime range, and that
                // exception is wrapped below.
                if (src is DateTime)
                    dst = (DateTime)src; // src explicit conversion
                else
                    dst = DateTime.FromBinary(context.Mapper.Map<long>(src));
            }
            catch (ArgumentException ex)
            {
                ThrowCustomConverterException(src, ex);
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
