namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
    using MivoRia.Agent.Domain.Entities.Test.Interfaces;
    using MivoRia.Agent.Serializer.Exceptions;
    using MivoRia.Agent.Serializer.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Type converter for IMiniHarLog to ITestHar conversion
    /// </summary>
    internal class TestHarConverter : global::AutoMapper.ITypeConverter<IMiniHarLog, ITestHar>
    {
        /// <summary>
        /// Factory for creating Domain entities
        /// </summary>
        private IDtoEntityFactory _factory;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="factory">factory which knows how to create all domain entities</param>
        public TestHarConverter(IDtoEntityFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Do conversion between serialized and destination types.
        /// </summary>
        /// <param name="src">source object being converted</param>
        /// <param name="dst">destination object being created</param>
        /// <param name="context">a context for resolving inner objects to convert</param>
        /// <returns>converted object</returns>
        public ITestHar Convert(IMiniHarLog src, ITestHar dst, global::AutoMapper.ResolutionContext context)
        {
            // A missing destination is created by the factory, so the result is never null.
            if (dst == null)
            {
                dst = _factory.Create<ITestHar>();
            }
            // A null source returns an empty or caller-supplied log unchanged.
            if (src == null)
            {
                return dst;
            }
            // The cast assumes an ITestHarMutable destination; otherwise it throws
            // InvalidCastException, which is not wrapped.
            ITestHarMutable d = (ITestHarMutable)dst;

            try
            {
                d.ErrorCode = context.Mapper.Map<int>(src.ErrorCode);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("IMiniHarLog", "ErrorCode", typeof(int).ToString(), src.ErrorCode, "ITestHar", "ErrorCode", typeof(int), e);
            }
            try
            {
                // Entries are mapped element by element through the mapper, so each IMiniHarEntry
                // is handled by the registered entry converter.
                d.Entries = context.Mapper.Map<IList<ITestHarEntry>>(src.ListEntries);
            }
            catch (CustomConverterException e)
            {
                // The source type is written out as a literal assembly-qualified name rather than
                // taken from typeof.
                throw new Exceptions.DtoConversionException("IMiniHarLog", "ListEntries", "System.Collections.Generic.IReadOnlyList`1[[MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IMiniHarEntry, MivoRia.Agent.Domain.Net46, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]", src.ListEntries, "ITestHar", "Entries", typeof(IList<ITestHarEntry>), e);
            }
            try
            {
                // NextStep re-enters the mapper for ITestHar, so a chain of steps is converted
                // recursively, one level per step.
                d.NextStep = context.Mapper.Map<ITestHar>(src.NextStep);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("IMiniHarLog", "NextStep", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IMiniHarLog).ToString(), src.NextStep, "ITestHar", "NextStep", typeof(ITestHar), e);
            }
            return dst;
        }

        /// <summary>
        /// Convert a value to the requested type.
        /// </summary>
        /// <typeparam name="T">destination type to convert to</typeparam>
        /// <param name="srcValue">the value to convert</param>
        /// <remarks>
        /// Uses the destination type's TypeConverter when it can convert from the value's type,
        /// otherwise falls back to Convert.ChangeType. A null value yields the default of T.
        /// </remarks>
        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            // A null value yields default(T).
            if (srcValue == null)
            {
                return default(T);
            }
            Type destinationType = typeof(T);
            TypeConverter converter = TypeDescriptor.GetConverter(destinationType);
            // The TypeConverter is tried before falling back to Convert.ChangeType.
            if (converter.CanConvertFrom(srcValue.GetType()))
            {
                return (T)converter.ConvertFrom(srcValue);
            }
            return (T)System.Convert.ChangeType(srcValue, typeof(T));
        }
    }
}
