/*
 * Fills an ITestHarEntry from an IMiniHarEntry for AutoMapper, resolving a destination from the
 * Autofac scope when none is given and writing through the mutable interface; Redirection and Url
 * pass through a System.ComponentModel type converter for their target types.
 */
using System;
using AutoMapper;
using Autofac;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Dto.Converters
{
    internal class TestHarEntryConverter :
            ITypeConverter<IMiniHarEntry, ITestHarEntry>
    {
        #region private fields

        private ILifetimeScope _globalScope;

        #endregion

        #region public methods

        public ITestHarEntry Convert(IMiniHarEntry src,
                                    ITestHarEntry dst,
                                    ResolutionContext context)
        {
            if (dst == null) dst = _globalScope.Resolve<ITestHarEntry>();

            if (src == null) return dst;

            var d = (ITestHarEntryMutable)dst;

            d.Flags = src.Flags;
            d.Redirection = ConvertWithTypeConverter<ITestHarEntry>(src.Redirection);
            d.RequestHeaders = src.RequestHeaders;
            // A null Url stays null; otherwise ConvertFrom uses the Uri converter, which throws if
            // it cannot convert the value's type.
            d.Url = ConvertWithTypeConverter<Uri>(src.Url);
            
            return dst;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns default(T) for null, else the TypeDescriptor converter's result cast to T.
        /// </summary>
        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null) return default(T);
            return (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(srcValue);
        }

        #endregion

        #region ctor

        public TestHarEntryConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        #endregion
    }
}
