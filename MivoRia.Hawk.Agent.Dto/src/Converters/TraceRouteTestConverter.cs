/*
 * Keeps an Autofac scope for an ISyntheticNodeTest to ITraceRouteTest converter, plus a helper
 * that converts a value to T through System.ComponentModel's TypeDescriptor, returning default(T)
 * for null.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using Autofac;
using AutoMapper;

namespace MivoRia.Hawk.Agent.Dto.Converters
{
    class TraceRouteTestConverter :
        ITypeConverter<ISyntheticNodeTest, ITraceRouteTest>
    {
        #region private fields

        private ILifetimeScope _globalScope;

        #endregion

        public TraceRouteTestConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        #region private methods

        /// <summary>
        /// ConvertFrom throws if T's converter cannot take the value's type.
        /// </summary>
        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null) return default(T);
            return (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(srcValue);
        }

        #endregion
    }
}
