/*
 * Converts an ISyntheticNodeTest into an IWebBrowserTest for AutoMapper. Convert takes the given
 * destination or creates one through the factory, and it returns that destination unfilled for a
 * null source. It then sets fields one by one. Scalar values go through ConvertWithTypeConverter
 * or the context mapper, Width and Height combine into a viewport Size, and nested settings
 * objects are mapped from either a single source property or the whole source. InternalConvert
 * runs last: it copies the monitor version type, passes certificate data through
 * CertificateUtility.DecodeCertificate, and hands the authentication-method feature to
 * AuthenticationMethodTypeIdFeatureConverter.
 */
using System;
using System.ComponentModel;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Foundation.Security;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    internal class WebBrowserTestConverter : global::AutoMapper.ITypeConverter<ISyntheticNodeTest, IWebBrowserTest>
    {
        /// <summary>
        /// Assigned once in the constructor. Convert uses it only to create a destination when none
        /// is supplied.
        /// </summary>
        private IDtoEntityFactory _factory;

        /// <summary>
        /// Converts the monitor version type
        /// </summary>
        /// <param name="srcImmutable">The source immutable</param>
        /// <param name="dstMutable">The destination mutable</param>
        private void ConvertMonitorVersionType(ISyntheticNodeTest srcImmutable, IWebBrowserTestMutable dstMutable)
        {
            // This is a plain copy with no mapper or try block, so the value reaches the
            // destination exactly as the source holds it.
            dstMutable.MonitorVersionType = srcImmutable.MonitorVersionType;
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

            // DecodeCertificate returns the certificate data and passphrase through out
            // parameters. Any exception it throws escapes to InternalConvert, which wraps it.
            CertificateUtility.DecodeCertificate(srcImmutable.CertificateData, out var certData, out var certPass);

            dstMutable.CertificateData = certData;
            // A missing passphrase becomes TestPassword.Invalid rather than null, so whenever
            // certificate data was present the destination always holds a passphrase object.
            dstMutable.CertificatePassphrase = (certPass != null) ? new TestPassword(certPass) : TestPassword.Invalid;
        }

        public WebBrowserTestConverter(IDtoEntityFactory factory)
        {
            _factory = factory;
        }

        public IWebBrowserTest Convert(ISyntheticNodeTest src, IWebBrowserTest dst, global::AutoMapper.ResolutionContext context)
        {
            // The destination is created before the null-source check, so a null source returns an
            // empty factory-made test instead of null.
            if (dst == null) dst = _factory.Create<IWebBrowserTest>();

            // Returning here skips every mapping below, including InternalConvert, so certificate
            // and authentication fields stay at their factory defaults.
            if (src == null) return dst;

            // Cast to mutable for operating on the mutable domain object
            var dstMutable = (IWebBrowserTestMutable) dst;

            try
            {
                // Example: a source value of 500 becomes Milliseconds through its TypeConverter
                // when that converter accepts the source type, and through Convert.ChangeType
                // otherwise. The failure details report the source as Int16.
                dstMutable.FilmStripSnapshotCaptureFrequency = ConvertWithTypeConverter<MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds>(src.CaptureSnapshotFilmStripFreq);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.CaptureSnapshotFilmStripFreq), typeof(System.Int16).ToString(), src.CaptureSnapshotFilmStripFreq, nameof(IWebBrowserTest), nameof(IWebBrowserTest.FilmStripSnapshotCaptureFrequency), typeof(MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds), ex);
            }

            try
            {
                // The version string goes through the context mapper, so any string map registered
                // with AutoMapper applies here.
                dstMutable.MonitorVersion = context.Mapper.Map<string>(src.MonitorVersion);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.MonitorVersion), typeof(System.String).ToString(), src.MonitorVersion, nameof(IWebBrowserTest), nameof(IWebBrowserTest.MonitorVersion), typeof(string), ex);
            }

            try
            {
                // Two source fields combine into one Size. For example, Width 1280 and Height 720
                // give a 1280 by 720 viewport.
                dstMutable.ViewportSize = new System.Drawing.Size(src.Width, src.Height);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), $"{nameof(ISyntheticNodeTest.Width)}; {nameof(ISyntheticNodeTest.Height)}", $"{typeof(System.Int16).ToString()}; {typeof(System.Int16).ToString()}", $"{src.Width}; {src.Height}", nameof(IWebBrowserTest), nameof(IWebBrowserTest.ViewportSize), typeof(System.Drawing.Size), ex);
            }

            try
            {
                // This field uses the same null, TypeConverter and ChangeType path as the
                // film-strip frequency above.
                dstMutable.WaitForNoRequestOverride = ConvertWithTypeConverter<MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds>(src.WaitForNoRequestOverride);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.WaitForNoRequestOverride), typeof(System.Int16).ToString(), src.WaitForNoRequestOverride, nameof(IWebBrowserTest), nameof(IWebBrowserTest.WaitForNoRequestOverride), typeof(MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds), ex);
            }

            try
            {
                // The destination's mobile user agent is taken from the source's emulated
                // user-agent string.
                dstMutable.MobileUserAgent = context.Mapper.Map<string>(src.EmulatedPlusUserAgentString);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.EmulatedPlusUserAgentString), typeof(System.String).ToString(), src.EmulatedPlusUserAgentString, nameof(IWebBrowserTest), nameof(IWebBrowserTest.MobileUserAgent), typeof(string), ex);
            }

            try
            {
                // The nested throttle settings object is mapped on its own, so a failure is
                // reported against BandwidthThrottleSettings rather than the whole test.
                dstMutable.BandwidthThrottleSettings = context.Mapper
                    .Map<IBandwidthThrottleSettings>(
                        src.BandwidthThrottleSettings);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.BandwidthThrottleSettings), typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederBandwidthThrottleSettings).ToString(), src.BandwidthThrottleSettings, nameof(IWebBrowserTest), nameof(IWebBrowserTest.BandwidthThrottleSettings), typeof(IBandwidthThrottleSettings), ex);
            }

            try
            {
                dstMutable.RequestPostDataFormatType = context.Mapper
                    .Map<AvailableTextFormatType>(src.RequestPostDataFormatType);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.RequestPostDataFormatType), typeof(AvailableTextFormatType).ToString(), src.RequestPostDataFormatType, nameof(IWebBrowserTest), nameof(IWebBrowserTest.RequestPostDataFormatType), typeof(AvailableTextFormatType), ex);
            }

            try
            {
                // This block and the two after it map the entire source rather than one property,
                // so their failure details use an empty property name and the whole src as the
                // value.
                dstMutable.Test = context.Mapper
                    .Map<ITestSettings>(src);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).ToString(), src, nameof(IWebBrowserTest), nameof(IWebBrowserTest.Test), typeof(ITestSettings), ex);
            }

            try
            {
                dstMutable.WebHookPublishSettings = context.Mapper
                    .Map<IWebHookPublishSettings>(src);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).ToString(), src, nameof(IWebBrowserTest), nameof(IWebBrowserTest.WebHookPublishSettings), typeof(IWebHookPublishSettings), ex);
            }

            try
            {
                dstMutable.TestManagement = context.Mapper
                    .Map<ITestManagement>(src);
            }
            catch (CustomConverterException ex)
            {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).ToString(), src, nameof(IWebBrowserTest), nameof(IWebBrowserTest.TestManagement), typeof(ITestManagement), ex);
            }

            // This call runs only after every mapping above succeeds. A throw in an earlier block
            // leaves the destination partly filled and skips the certificate and authentication
            // conversion.
            InternalConvert(src, context, ref dstMutable);

            return dst;
        }

        /// <summary>
        /// A null input returns default(T). Otherwise the TypeDescriptor converter for T is tried
        /// first. Convert.ChangeType is the fallback, and it throws when neither route can produce
        /// a T.
        /// </summary>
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
        /// These steps run in a fixed order: monitor version type, then certificate data, then the
        /// authentication-method feature.
        /// </summary>
        private void InternalConvert(ISyntheticNodeTest src, global::AutoMapper.ResolutionContext context, ref IWebBrowserTestMutable dstMutable)
        {
            //simple conversions & validations go here
            ConvertMonitorVersionType(src, dstMutable);

            try
            {
                // Passing an IWebBrowserTestMutable where IWebTestMutable is expected compiles
                // only because the former converts implicitly to the latter, so the same
                // certificate fields are set.
                ConvertCertificateData(src, dstMutable);
            }
            catch (Exception ex)
            {
                // Every exception type is caught here, not just CustomConverterException. The
                // source and destination property types are read by reflection so the error names
                // the real certificate types.
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.CertificateData), typeof(Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest).GetProperty(nameof(Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest.CertificateData)).PropertyType.ToString(), src.CertificateData, nameof(IWebBrowserTest), nameof(IWebBrowserTest.CertificateData), typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.IWebBrowserTest).GetProperty(nameof(IWebBrowserTest.CertificateData)).PropertyType, ex);
            }

            // The as cast yields null instead of throwing when the destination lacks the feature
            // interface. That value is then passed by ref to
            // AuthenticationMethodTypeIdFeatureConverter.Convert.
            var dstMutableX = dstMutable as IAuthenticationMethodTypeIdFeatureMutable;
            AuthenticationMethodTypeIdFeatureConverter.Convert(src, context, ref dstMutableX);
        }
    }
}
