namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
    using MivoRia.Agent.Domain.Entities.Test.Interfaces;
    using MivoRia.Agent.Serializer.Exceptions;
    using MivoRia.Agent.Serializer.Interfaces;
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Type converter for ISyntheticNodeTest to ISshTest conversion
    /// </summary>
    internal class SshTestConverter : global::AutoMapper.ITypeConverter<ISyntheticNodeTest, ISshTest>
    {
        /// <summary>
        /// Factory for creating Domain entities
        /// </summary>
        private IDtoEntityFactory _factory;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="factory">factory which knows how to create all domain entities</param>
        public SshTestConverter(IDtoEntityFactory factory)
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
        public ISshTest Convert(ISyntheticNodeTest src, ISshTest dst, global::AutoMapper.ResolutionContext context)
        {
            // A missing destination is created by the factory, so the result is never null.
            if (dst == null)
            {
                dst = _factory.Create<ISshTest>();
            }
            // A null source returns the destination with no fields mapped.
            if (src == null)
            {
                return dst;
            }
            // The cast requires an ISshTestMutable destination; a mismatch throws
            // InvalidCastException, which is not wrapped.
            ISshTestMutable d = (ISshTestMutable)dst;

            // The three whole-object maps come first, then the flags; a failure partway leaves the
            // earlier fields already assigned.
            try
            {
                d.Test = context.Mapper.Map<ITestSettings>(src);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("ISyntheticNodeTest", "", typeof(ISyntheticNodeTest).ToString(), src, "ISshTest", "Test", typeof(ITestSettings), e);
            }
            try
            {
                d.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("ISyntheticNodeTest", "", typeof(ISyntheticNodeTest).ToString(), src, "ISshTest", "WebHookPublishSettings", typeof(IWebHookPublishSettings), e);
            }
            try
            {
                d.TestManagement = context.Mapper.Map<ITestManagement>(src);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("ISyntheticNodeTest", "", typeof(ISyntheticNodeTest).ToString(), src, "ISshTest", "TestManagement", typeof(ITestManagement), e);
            }
            try
            {
                // Flags map to AvailableFtpTestFlag, so combined bit values pass through the
                // mapper's enum mapping, not a name lookup.
                d.FtpTestBitFlags = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag>(src.FtpTestBitFlags);
            }
            catch (CustomConverterException e)
            {
                // The reported source type is the enum type rather than the runtime type of
                // src.FtpTestBitFlags.
                throw new Exceptions.DtoConversionException("ISyntheticNodeTest", "FtpTestBitFlags", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag).ToString(), src.FtpTestBitFlags, "ISshTest", "FtpTestBitFlags", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag), e);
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
            // The TypeConverter is used when it accepts the runtime type; otherwise
            // Convert.ChangeType is used.
            if (converter.CanConvertFrom(srcValue.GetType()))
            {
                return (T)converter.ConvertFrom(srcValue);
            }
            return (T)System.Convert.ChangeType(srcValue, typeof(T));
        }
    }
}
