/*
 * Maps an object to a Regex. A string is compiled as a new pattern with default options, and an
 * existing Regex passes through as the same reference. An invalid pattern makes the Regex
 * constructor throw ArgumentException, which becomes a CustomConverterException.
 */
#region

using AutoMapper;
using MivoRia.Agent.Serializer.Exceptions;
using System;
using System.Text.RegularExpressions;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `Object` to `Regex`.
    /// </summary>
    public class RegexStringConverter : ITypeConverter<object, Regex>
    {
        public Regex Convert(object source, Regex destination, ResolutionContext context)
        {
            try
            {
                if (source == null) return default;
                if (source is string)
                    return new Regex((string)source);
                // Any type other than string or Regex, such as an int, falls through to the final
                // return and maps to null rather than failing.
                if (source is Regex)
                    return (Regex)source;
            }
            catch (ArgumentException ex)
            {
                ThrowCustomConverterException(source, ex);
            }
            return default;
        }

        private void ThrowCustomConverterException(object src, Exception innerEx)
        {
            throw new CustomConverterException($"Error while converting '{src}' to " +
                $"'{GetType().GetMethod("Convert").ReturnParameter}' in {GetType()}.", innerEx);
        }
    }
}
