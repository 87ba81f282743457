/*
 * Maps an object holding an IList<object> to a new List<T>, mapping each element to T through the
 * same mapper and keeping element order. Null, or any value that does not implement IList<object>,
 * fails as a CustomConverterException.
 */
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
    /// Converts `Object<IList<T>>` to `IList<T>` where T is some particular type.
    /// </summary>
    /// <typeparam name="T">The type of item in Source and Destination collection.</typeparam>
    public class ListCollectionObjectConverter<T> : ITypeConverter<object, IList<T>>
    {
        public IList<T> Convert(object src, IList<T> dst, ResolutionContext context)
        {
            try
            {
                // An object[] passes this test because arrays implement IList<T>. A List<int>
                // fails it, because IList<T> is not covariant.
                var listSrc = src as IList<object>;
                if (listSrc == null) throw new InvalidCastException();
                // ToList forces every element map to run inside the try. Failures that match the
                // catch clauses are therefore wrapped here rather than surfacing later during
                // enumeration.
                dst = listSrc.Select(obj => context.Mapper.Map<T>(obj)).ToList();
            }
            catch (ArgumentNullException ex)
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
