namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
    using MivoRia.Agent.Domain.Entities.Test.Interfaces;
    using MivoRia.Agent.Serializer.Exceptions;
    using MivoRia.Agent.Serializer.Interfaces;
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Type converter for ISyntheticNodeTest to IPingTest conversion
    /// </summary>
    internal class PingTestConverter : global::AutoMapper.ITypeConverter<ISyntheticNodeTest, IPingTest>
    {
        /// <summary>
        /// Factory for creating Domain entities
        /// </summary>
        private IDtoEntityFactory _factory;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="factory">factory which knows how to create all domain entities</param>
        public PingTestConverter(IDtoEntityFactory factory)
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
        public IPingTest Convert(ISyntheticNodeTest src, IPingTest dst, global::AutoMapper.ResolutionContext context)
        {
            // A missing destination gets a fresh entity from the factory, so the caller always
            // receives a non-null IPingTest even when the source is null.
            if (dst == null)
            {
                dst = _factory.Create<IPingTest>();
            }
            // A null source returns the destination untouched, leaving every field at whatever the
            // factory or caller set.
            if (src == null)
            {
                return dst;
            }
            // The cast assumes the destination implements IPingTestMutable; any other IPingTest
            // throws InvalidCastException here, outside the try blocks below.
            IPingTestMutable d = (IPingTestMutable)dst;

            // Each field has its own try so the DtoConversionException names the exact source and
            // target field that failed; only CustomConverterException is wrapped, other exceptions
            // pass through unchanged.
            try
            {
                // This goes through the local TypeConverter helper, not context.Mapper, so a
                // CustomConverterException is only caught if the TypeConverter raises one.
                d.AttemptCount = ConvertWithTypeConverter<int>(src.PingAttempts);
            }
            catch (CustomConverterException e)
            {
                // The source type is reported as short, so keep this string in step if the type of
                // PingAttempts changes.
                throw new Exceptions.DtoConversionException("ISyntheticNodeTest", "PingAttempts", typeof(short).ToString(), src.PingAttempts, "IPingTest", "AttemptCount", typeof(int), e);
            }
            try
            {
                // Bytes is built by its own TypeConverter when it accepts the source type, and by
                // Convert.ChangeType otherwise.
                d.BufferSize = ConvertWithTypeConverter<MivoRia.Agent.Domain.ValueTypes.General.Bytes>(src.PingBufferSize);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("ISyntheticNodeTest", "PingBufferSize", typeof(short).ToString(), src.PingBufferSize, "IPingTest", "BufferSize", typeof(MivoRia.Agent.Domain.ValueTypes.General.Bytes), e);
            }
            try
            {
                d.ContinuousFrequencyMSec = context.Mapper.Map<short>(src.ContinuousFrequencyMSec);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("ISyntheticNodeTest", "ContinuousFrequencyMSec", typeof(short).ToString(), src.ContinuousFrequencyMSec, "IPingTest", "ContinuousFrequencyMSec", typeof(short), e);
            }
            try
            {
                // The whole source object is mapped here, not one property, so the error reports
                // an empty source field name.
                d.Test = context.Mapper.Map<ITestSettings>(src);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("ISyntheticNodeTest", "", typeof(ISyntheticNodeTest).ToString(), src, "IPingTest", "Test", typeof(ITestSettings), e);
            }
            try
            {
                d.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("ISyntheticNodeTest", "", typeof(ISyntheticNodeTest).ToString(), src, "IPingTest", "WebHookPublishSettings", typeof(IWebHookPublishSettings), e);
            }
            try
            {
                d.TestManagement = context.Mapper.Map<ITestManagement>(src);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("ISyntheticNodeTest", "", typeof(ISyntheticNodeTest).ToString(), src, "IPingTest", "TestManagement", typeof(ITestManagement), e);
            }
            // The same instance passed in, or the one just created, is returned after mutation
            // through d.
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
            // A null value yields default(T), for example 0 for int, instead of throwing.
            if (srcValue == null)
            {
                return default(T);
            }
            Type destinationType = typeof(T);
            TypeConverter converter = TypeDescriptor.GetConverter(destinationType);
            // The TypeConverter path is tried first because Convert.ChangeType only handles
            // IConvertible types.
            if (converter.CanConvertFrom(srcValue.GetType()))
            {
                return (T)converter.ConvertFrom(srcValue);
            }
            return (T)System.Convert.ChangeType(srcValue, typeof(T));
        }
    }
}
