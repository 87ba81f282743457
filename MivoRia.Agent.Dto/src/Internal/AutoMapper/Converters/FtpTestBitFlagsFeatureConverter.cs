/*
 * Builds or fills an IFtpTestBitFlagsFeature from an ISyntheticNodeTest as an AutoMapper type
 * converter. Convert takes the given destination or creates one through the injected factory. It
 * returns that destination as is for a null source. Otherwise it maps FtpTestBitFlags to
 * AvailableFtpTestFlag through the mapper held by the resolution context. A
 * CustomConverterException raised by that map is wrapped in a DtoConversionException that records
 * the source member, its value and the target member, and other exceptions propagate unchanged.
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
    internal class FtpTestBitFlagsFeatureConverter : global::AutoMapper.ITypeConverter<Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest, IFtpTestBitFlagsFeature>
    {
        /// <summary>
        /// Set once in the constructor and used only to create a destination when AutoMapper passes
        /// none.
        /// </summary>
        private IDtoEntityFactory _factory;

        public FtpTestBitFlagsFeatureConverter(IDtoEntityFactory factory)
        {
            _factory = factory;
        }

        public IFtpTestBitFlagsFeature Convert(Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest src, IFtpTestBitFlagsFeature dst, global::AutoMapper.ResolutionContext context)
        {
            // A null source still returns a factory-made, unpopulated feature, because creation
            // happens first.
            if (dst == null) dst = _factory.Create<IFtpTestBitFlagsFeature>();

            if (src == null) return dst;

            var dstMutable = (IFtpTestBitFlagsFeatureMutable) dst;

            try
            {
                // The flag value goes through the context mapper rather than a cast, so whatever
                // map or converter is registered for AvailableFtpTestFlag decides how source bits
                // become flag values.
                dstMutable.FtpTestBitFlags = context.Mapper.Map<Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag>(src.FtpTestBitFlags);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.FtpTestBitFlags), typeof(Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag).ToString(), src.FtpTestBitFlags, nameof(IFtpTestBitFlagsFeature), nameof(IFtpTestBitFlagsFeature.FtpTestBitFlags), typeof(Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag), ex);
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
