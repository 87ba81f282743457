#region

using AutoMapper;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `Byte` to `int`.
    /// </summary>
    public class ByteToIntConverter : ITypeConverter<byte, int>
    {
        /// <summary>
        /// Widening from byte to int cannot lose data, so no error handling is needed.
        /// </summary>
        public int Convert(byte src, int dst, ResolutionContext context)
        {
            dst = src; // src implicit conversion
            return dst;
        }
    }
}
