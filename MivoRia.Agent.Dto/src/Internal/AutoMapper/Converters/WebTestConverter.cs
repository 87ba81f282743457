/*
 * Converts an ISyntheticNodeTest into an IWebTest for AutoMapper. The instance Convert gets or
 * creates the destination. It maps bandwidth throttling, the post data format and three settings
 * objects through the context mapper, wrapping each CustomConverterException in a
 * DtoConversionException. It then calls InternalConvert, which forwards to the public static
 * Convert overload. That overload copies the HTTP settings id and decodes certificate data, and
 * because it is static it needs no converter instance or factory.
 */
using System;
using System.ComponentModel;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Foundation.Security;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    internal class WebTestConverter : global::AutoMapper.ITypeConverter<ISyntheticNodeTest, IWebTest>
    {
        /// <summary>
        /// Assigned in the constructor. The instance Convert reads it only to create a destination
        /// when AutoMapper passes none.
        /// </summary>
        private IDtoEntityFactory _factory;

        /// <summary>
        /// The steps run in order: the HTTP settings id is copied first, so it is already set even
        /// if certificate decoding then fails.
        /// </summary>
        public static void Convert(ISyntheticNodeTest src, global::AutoMapper.ResolutionContext context, ref IWebTestMutable dstMutable)
        {
            ConvertHttpTestSettings(src, dstMutable);

            try
            {
                // Any exception from decoding is caught below and rethrown as a
                // DtoConversionException. The source and destination certificate property types
                // are found by reflection.
                ConvertCertificateData(src, dstMutable);
            }
            catch (Exception ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.CertificateData), typeof(Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).GetProperty(nameof(Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest.CertificateData)).PropertyType.ToString(), src.CertificateData, nameof(IWebTest), nameof(IWebTest.CertificateData), typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.IWebTest).GetProperty(nameof(IWebTest.CertificateData)).PropertyType, ex);
            }
        }



        /// <summary>
        /// Converts certificate data into useable structures
        /// </summary>
        /// <param name="srcImmutable">The source immutable</param>
        /// <param name="dstMutable">The destination mutable</param>
        private static void ConvertCertificateData(ISyntheticNodeTest srcImmutable, IWebTestMutable dstMutable)
        {
            // there's data; attempt to convert from bytes
            if (srcImmutable.CertificateData == null) return; // no certificate

            // DecodeCertificate hands back the certificate data and passphrase as out values. A
            // null CertificateData returns earlier and leaves both destination fields untouched.
            CertificateUtility.DecodeCertificate(srcImmutable.CertificateData, out var certData, out var certPass);

            dstMutable.CertificateData = certData;
            // A null passphrase is stored as TestPassword.Invalid, so the destination never holds
            // a null passphrase after decoding.
            dstMutable.CertificatePassphrase = (certPass != null) ? new TestPassword(certPass) : TestPassword.Invalid;
        }

        /// <summary>
        /// Converts the source http test settings id into an IWebTestMutable.HttpTestSettings
        /// </summary>
        /// <param name="srcImmutable">The source immutable</param>
        /// <param name="dstMutable">The destination mutable</param>
        private static void ConvertHttpTestSettings(ISyntheticNodeTest srcImmutable, IWebTestMutable dstMutable)
        {
            // This is a direct assignment of the source id, with no mapper and no exception
            // wrapping.
            dstMutable.HttpTestSettings = srcImmutable.HttpSettingsId;
        }

        public WebTestConverter(IDtoEntityFactory factory)
        {
            _factory = factory;
        }

        public IWebTest Convert(ISyntheticNodeTest src, IWebTest dst, global::AutoMapper.ResolutionContext context)
        {
            // Because the destination is created first, a null source returns an unpopulated
            // factory-made test rather than null.
            if (dst == null) dst = _factory.Create<IWebTest>();

            // An early return here also skips InternalConvert, so the HTTP settings and
            // certificate fields keep their defaults.
            if (src == null) return dst;

            // Cast to mutable for operating on the mutable domain object
            var dstMutable = (IWebTestMutable) dst;
            try
            {
                // Each block stops the whole conversion on its first CustomConverterException, so
                // the fields set before it remain on the destination.
                dstMutable.BandwidthThrottleSettings = context.Mapper
                    .Map<IBandwidthThrottleSettings>(
                        src.BandwidthThrottleSettings);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.BandwidthThrottleSettings), typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederBandwidthThrottleSettings).ToString(), src.BandwidthThrottleSettings, nameof(IWebTest), nameof(IWebTest.BandwidthThrottleSettings), typeof(IBandwidthThrottleSettings), ex);
            }

            try
            {
                dstMutable.RequestPostDataFormatType = context.Mapper
                    .Map<AvailableTextFormatType>(src.RequestPostDataFormatType);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.RequestPostDataFormatType), typeof(AvailableTextFormatType).ToString(), src.RequestPostDataFormatType, nameof(IWebTest), nameof(IWebTest.RequestPostDataFormatType), typeof(AvailableTextFormatType), ex);
            }

            try
            {
                // This block and the next two map the entire source into nested settings, so their
                // errors carry an empty property name and the whole src as the value.
                dstMutable.Test = context.Mapper
                    .Map<ITestSettings>(src);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).ToString(), src, nameof(IWebTest), nameof(IWebTest.Test), typeof(ITestSettings), ex);
            }

            try
            {
                dstMutable.WebHookPublishSettings = context.Mapper
                    .Map<IWebHookPublishSettings>(src);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).ToString(), src, nameof(IWebTest), nameof(IWebTest.WebHookPublishSettings), typeof(IWebHookPublishSettings), ex);
            }

            try
            {
                dstMutable.TestManagement = context.Mapper
                    .Map<ITestManagement>(src);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).ToString(), src, nameof(IWebTest), nameof(IWebTest.TestManagement), typeof(ITestManagement), ex);
            }

            // This runs only when all the mapper calls above succeeded.
            InternalConvert(src, context, ref dstMutable);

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

            return (T)System.Convert.ChangeType(srcValue, typeof(T));
        }

        /// <summary>
        /// Delegates to the static overload, so the HTTP settings and certificate logic lives in
        /// one place for both entry points.
        /// </summary>
        private void InternalConvert(ISyntheticNodeTest src, global::AutoMapper.ResolutionContext context, ref IWebTestMutable dstMutable) => Convert(src, context, ref dstMutable);
    }
}
