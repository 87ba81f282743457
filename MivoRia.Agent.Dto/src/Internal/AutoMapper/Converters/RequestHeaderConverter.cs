namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
    using MivoRia.Agent.Domain.Entities.Test.Interfaces;
    using MivoRia.Agent.Serializer.Exceptions;
    using MivoRia.Agent.Serializer.Interfaces;
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Type converter for IFeederAssociatedRequestHeader to IRequestHeader conversion
    /// </summary>
    internal class RequestHeaderConverter : global::AutoMapper.ITypeConverter<IFeederAssociatedRequestHeaderFlyweight, IRequestHeader>
    {
        /// <summary>
        /// Factory for creating Domain entities
        /// </summary>
        private IDtoEntityFactory _factory;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="factory">factory which knows how to create all domain entities</param>
        public RequestHeaderConverter(IDtoEntityFactory factory)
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
        public IRequestHeader Convert(IFeederAssociatedRequestHeaderFlyweight src, IRequestHeader dst, global::AutoMapper.ResolutionContext context)
        {
            // A missing destination is created by the factory, so the result is never null.
            if (dst == null)
            {
                dst = _factory.Create<IRequestHeader>();
            }
            // A null source leaves all header fields at the values the factory or caller set.
            if (src == null)
            {
                return dst;
            }
            // The cast assumes an IRequestHeaderMutable destination; any other implementation
            // throws InvalidCastException before any field is mapped.
            IRequestHeaderMutable d = (IRequestHeaderMutable)dst;

            // Each field is wrapped separately so the error names the failing field; a failure
            // stops conversion, and fields set earlier stay set on the destination.
            try
            {
                d.ChildHostPattern = context.Mapper.Map<string>(src.ChildHostPattern);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("IFeederAssociatedRequestHeaderFlyweight", "ChildHostPattern", typeof(string).ToString(), src.ChildHostPattern, "IRequestHeader", "ChildHostPattern", typeof(string), e);
            }
            try
            {
                d.HeaderName = context.Mapper.Map<string>(src.HeaderName);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("IFeederAssociatedRequestHeaderFlyweight", "HeaderName", typeof(string).ToString(), src.HeaderName, "IRequestHeader", "HeaderName", typeof(string), e);
            }
            try
            {
                // The integer or enum id goes through the mapper's enum mapping; the reported
                // source type is the target enum, not the raw source type.
                d.RequestHeaderTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableRequestHeaderType>(src.RequestHeaderTypeId);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("IFeederAssociatedRequestHeaderFlyweight", "RequestHeaderTypeId", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableRequestHeaderType).ToString(), src.RequestHeaderTypeId, "IRequestHeader", "RequestHeaderTypeId", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableRequestHeaderType), e);
            }
            try
            {
                d.RequestValue = context.Mapper.Map<string>(src.RequestValue);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("IFeederAssociatedRequestHeaderFlyweight", "RequestValue", typeof(string).ToString(), src.RequestValue, "IRequestHeader", "RequestValue", typeof(string), e);
            }
            // The same instance that was mutated is returned.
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
            // A null value yields default(T), for example null for reference types.
            if (srcValue == null)
            {
                return default(T);
            }
            Type destinationType = typeof(T);
            TypeConverter converter = TypeDescriptor.GetConverter(destinationType);
            // The destination type's TypeConverter is preferred; Convert.ChangeType is only the
            // fallback.
            if (converter.CanConvertFrom(srcValue.GetType()))
            {
                return (T)converter.ConvertFrom(srcValue);
            }
            return (T)System.Convert.ChangeType(srcValue, typeof(T));
        }
    }
}
