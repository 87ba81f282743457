/*
 * Builds or fills an IAdditionalConfigurationDataFeature from an ISyntheticNodeTest as an
 * AutoMapper type converter. Convert makes sure a destination exists, using the injected factory.
 * It returns that destination unchanged when the source is null. Otherwise it maps the single
 * AdditionalConfigurationData value to a string through the mapper held by the resolution context.
 * A CustomConverterException from that nested map is rethrown as a DtoConversionException naming
 * the source and destination members, while any other exception passes through unwrapped.
 */
using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    internal class AdditionalConfigurationDataFeatureConverter : global::AutoMapper.ITypeConverter<Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest, IAdditionalConfigurationDataFeature>
    {
        /// <summary>
        /// Set once in the constructor and read only when AutoMapper supplies no existing
        /// destination.
        /// </summary>
        private IDtoEntityFactory _factory;

        public AdditionalConfigurationDataFeatureConverter(IDtoEntityFactory factory)
        {
            _factory = factory;
        }

        public IAdditionalConfigurationDataFeature Convert(Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest src, IAdditionalConfigurationDataFeature dst, global::AutoMapper.ResolutionContext context)
        {
            // The destination is created before the null-source check, so a null source yields a
            // fresh factory-made feature rather than null.
            if (dst == null) dst = _factory.Create<IAdditionalConfigurationDataFeature>();

            if (src == null) return dst;

            // This is a direct cast, so a destination that does not also implement the mutable
            // interface raises InvalidCastException here, before any value is mapped.
            var dstMutable = (IAdditionalConfigurationDataFeatureMutable) dst;
            
            try
            {
                dstMutable.AdditionalConfigurationData = context.Mapper.Map<string>(src.AdditionalConfigurationData);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.AdditionalConfigurationData), typeof(System.String).ToString(), src.AdditionalConfigurationData, nameof(IAdditionalConfigurationDataFeature), nameof(IAdditionalConfigurationDataFeature.AdditionalConfigurationData), typeof(string), ex);
            }

            return dst;
        }

        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null) return default(T);

            var targetType = typeof(T);
            var converter = TypeDescriptor.GetConverter(targetType);

            //Check if converter is able to convert from source value to target type(conversion can be done)
            if (converter.CanConvertFrom(srcValue.GetType()))
                return (T) converter.ConvertFrom(srcValue);

            return (T) System.Convert.ChangeType(srcValue, typeof(T));
        }

    }
}
