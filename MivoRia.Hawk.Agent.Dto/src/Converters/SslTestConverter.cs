/*
 * Holds an Autofac scope for an ISyntheticNodeTest to ISslTest type converter, plus a helper that
 * converts a value to T through System.ComponentModel's TypeDescriptor.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using Autofac;
using AutoMapper;

namespace MivoRia.Hawk.Agent.Dto.Converters
{
    class SslTestConverter :
        ITypeConverter<ISyntheticNodeTest, ISslTest>
    {
        #region private fields

        private ILifetimeScope _globalScope;

        #endregion

        public SslTestConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        #region private methods

        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            // Null input yields default(T), so the converter lookup is skipped.
            if (srcValue == null) return default(T);
            return (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(srcValue);
        }

        #endregion
    }
}
