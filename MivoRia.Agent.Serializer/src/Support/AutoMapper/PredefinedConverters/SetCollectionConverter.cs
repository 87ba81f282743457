/*
 * Maps an object holding an ISet<object> to a new HashSet<T>, mapping each element to T through
 * the same mapper. Null, or any other runtime type, fails as a CustomConverterException wrapping
 * an InvalidCastException.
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
    /// Converts `Object<ISet<T>>` to `ISet<T>` where T is some particular type.
    /// </summary>
    /// <typeparam name="T">The type of item in Source and Destination collection.</typeparam>
    public class SetCollectionConverter<T> : ITypeConverter<object, ISet<T>>
    {
        public ISet<T> Convert(object src, ISet<T> dst, ResolutionContext context)
        {
            try
            {
                // A HashSet<object> qualifies, but a HashSet<int> does not, because ISet<T> is
                // invariant.
                var setSrc = src as ISet<object>;
                if (setSrc == null) throw new InvalidCastException();
                // ToHashSet uses T's default equality, so elements that map to equal values
                // collapse into one. For example, 1 and "1" mapped to int leave a single 1, and
                // the result can be smaller than the source.
                dst = setSrc.Select(obj => context.Mapper.Map<T>(obj)).ToHashSet();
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
