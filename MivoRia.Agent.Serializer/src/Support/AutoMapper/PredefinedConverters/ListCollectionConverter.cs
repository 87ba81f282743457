#region

using AutoMapper;
using MivoRia.Agent.Serializer.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters
{
    /// <summary>
    /// Converts `IList<Src>` to `IList<Dst>` where Src is `object` and Dst is of some particular type.
    /// </summary>
    /// <typeparam name="Src">The type of item in Source collection.</typeparam>
    /// <typeparam name="Dst">The type of item in Destination collection.</typeparam>
    public class ListCollectionConverter<Src, Dst> : ITypeConverter<IList<Src>, IList<Dst>>
    {
        /// <summary>
        /// A null source list maps to null, not to an empty list. The result is always a new
        /// List&lt;Dst&gt;, and the incoming destination is ignored.
        /// </summary>
        public IList<Dst> Convert(IList<Src> source, IList<Dst> destination, ResolutionContext context)
        {
            try
            {
                if (source == null)
                {
                    return null;
                }
                // Each item goes through the mapper, so a failing element aborts the whole list.
                destination = source.Select(obj => context.Mapper.Map<Dst>(obj)).ToList();
            }
            catch (ArgumentNullException ex)
            {
                ThrowCustomConverterException(source, ex);
            }
            catch (ArgumentException ex)
            {
                ThrowCustomConverterException(source, ex);
            }
            catch (InvalidCastException ex)
            {
                ThrowCustomConverterException(source, ex);
            }
            return destination;
        }

        private void ThrowCustomConverterException(object src, Exception innerEx)
        {
            throw new CustomConverterException($"Error while converting '{src}' to " +
                $"'{GetType().GetMethod("Convert").ReturnParameter}' in {GetType()}.", innerEx);
        }
    }
}
