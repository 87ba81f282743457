namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
    using MivoRia.Agent.Domain.Entities.Test.Interfaces;
    using MivoRia.Agent.Serializer.Exceptions;
    using MivoRia.Agent.Serializer.Interfaces;
    using System;
    using System.ComponentModel;


    /// <summary>
    /// Type converter for ISyntheticNodeTest to IPortTest conversion
    /// </summary>
    internal class PortTestConverter : global::AutoMapper.ITypeConverter<ISyntheticNodeTest, IPortTest>
    {
        /// <summary>
        /// Factory for creating Domain entities
        /// </summary>
        private IDtoEntityFactory _factory;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="factory">factory which knows how to create all domain entities</param>
        public PortTestConverter(IDtoEntityFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Do conversion between serialized and destination types for Hawk test feeder.
        /// </summary>
        /// <param name="src">source object being converted</param>
        /// <param name="dst">destination object being created</param>
        /// <param name="context">a context for resolving inner objects to convert</param>
        /// <remarks>
        /// This converter directly receives the feeder, rather than indirectly via
        /// Convert(IFeederAssociatedDto, IFeederAssociatedEntity) so that type conversion can
        /// be used for properties which are not present in the source DTO.
        /// Source properties which are not present must be stubbed out since AutoMapper will
        /// fail if either of the source and destination are null.
        /// </remarks>
        /// <returns>converted object</returns>
        public IPortTest Convert(ISyntheticNodeTest src, IPortTest dst, global::AutoMapper.ResolutionContext context)
        {
            // A missing destination gets a fresh entity from the factory, so the result is never
            // null.
            if (dst == null)
            {
                dst = _factory.Create<IPortTest>();
            }
            // A null source returns the destination as it is, with no fields set.
            if (src == null)
            {
                return dst;
            }
            // The cast assumes the destination implements IPortTestMutable; otherwise it throws
            // InvalidCastException, which is not wrapped.
            IPortTestMutable d = (IPortTestMutable)dst;

            // Only shared settings are mapped, each from the whole source, so every error reports
            // an empty source field name. Other exceptions are not wrapped.
            try
            {
                d.Test = context.Mapper.Map<ITestSettings>(src);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("ISyntheticNodeTest", "", typeof(ISyntheticNodeTest).ToString(), src, "IPortTest", "Test", typeof(ITestSettings), e);
            }
            try
            {
                d.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("ISyntheticNodeTest", "", typeof(ISyntheticNodeTest).ToString(), src, "IPortTest", "WebHookPublishSettings", typeof(IWebHookPublishSettings), e);
            }
            try
            {
                d.TestManagement = context.Mapper.Map<ITestManagement>(src);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("ISyntheticNodeTest", "", typeof(ISyntheticNodeTest).ToString(), src, "IPortTest", "TestManagement", typeof(ITestManagement), e);
            }
            // The caller's instance is returned when one was supplied.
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
            // When the TypeConverter cannot take the value's runtime type, the fallback uses
            // Convert.ChangeType, which throws for types that are not IConvertible.
            if (converter.CanConvertFrom(srcValue.GetType()))
            {
                return (T)converter.ConvertFrom(srcValue);
            }
            return (T)System.Convert.ChangeType(srcValue, typeof(T));
        }
    }
}
