/*
 * Decodes a byte array as UTF-8 text. Null input and the argument and decoding exceptions listed
 * in the catch clauses are rethrown as a CustomConverterException wrapping the original.
 */
#region

using AutoMapper;
using MivoRia.Agent.Serializer.Exceptions;
using System;
using System.Text;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `Byte[]` to `string`.
    /// </summary>
    public class Utf8EncodedDataToStringConverter : ITypeConverter<byte[], string>
    {
        public string Convert(byte[] src, string dst, ResolutionContext context)
        {
            try
            {
                if (src == null) throw new ArgumentNullException(nameof(src));
                // Encoding.UTF8 replaces invalid byte sequences with U+FFFD instead of throwing,
                // so malformed input yields a string containing replacement characters. An empty
                // array gives an empty string.
                dst = Encoding.UTF8.GetString(src, 0, src.Length);
            }
            catch (ArgumentNullException ex)
            {
                ThrowCustomConverterException(src, ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                ThrowCustomConverterException(src, ex);
            }
            catch (DecoderFallbackException ex)
            {
                ThrowCustomConverterException(src, ex);
            }
            catch (ArgumentException ex)
            {
                ThrowCustomConverterException(src, ex);
            }

            return dst;
        }

        private void ThrowCustomConverterException(object src, Exception innerEx)
        {
            // For a byte[] source, the interpolated message shows the type name System.Byte[], not
            // the bytes themselves.
            throw new CustomConverterException($"Error while converting '{src}' to " +
                $"'{GetType().GetMethod("Convert").ReturnParameter}' in {GetType()}.", innerEx);
        }
    }
}
