/*
 * Fills an ITestHar from an IMiniHarLog for AutoMapper: it reuses the destination AutoMapper
 * passes or resolves a new one from the Autofac scope, writes through the mutable interface, and
 * returns that same instance.
 */
using AutoMapper;
using Autofac;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Dto.Converters
{
    internal class TestHarConverter :
            ITypeConverter<IMiniHarLog, ITestHar>
    {
        #region private fields

        private ILifetimeScope _globalScope;

        #endregion

        #region public methods

        public ITestHar Convert(IMiniHarLog src,
                                    ITestHar dst,
                                    ResolutionContext context)
        {
            // Resolving before the null source check means the result is never null, even for a
            // null source.
            if (dst == null) dst = _globalScope.Resolve<ITestHar>();

            if (src == null) return dst;

            // Throws InvalidCastException if the instance does not implement ITestHarMutable.
            var d = (ITestHarMutable)dst;

            d.ErrorCode = src.ErrorCode;
            d.NextStep = ConvertWithTypeConverter<ITestHar>(src.NextStep);

            return dst;
        }

        #endregion

        #region private methods

        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null) return default(T);
            return (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(srcValue);
        }

        #endregion

        #region ctor

        public TestHarConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        #endregion
    }
}
