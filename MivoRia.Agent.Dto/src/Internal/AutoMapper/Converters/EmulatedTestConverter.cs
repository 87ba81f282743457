/*
 * Builds an emulated test entity from a synthetic node test. Convert creates the destination when
 * none is passed, then maps the frequency, bandwidth throttling, post-data format and the shared
 * settings, webhook and management sub-objects. Each CustomConverterException along the way is
 * wrapped in a DtoConversionException. InternalConvert then reuses the static Convert of
 * WebTestConverter and of AuthenticationMethodTypeIdFeatureConverter. It passes the same object
 * through the two mutable interfaces it implements, so the authentication scheme comes from the
 * shared table lookup.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;
using System;
using System.ComponentModel;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    internal class EmulatedTestConverter : ITypeConverter<ISyntheticNodeTest, IEmulatedTest>
    {
        private IDtoEntityFactory _factory;
        public EmulatedTestConverter(IDtoEntityFactory factory) { this._factory = factory; }
        public IEmulatedTest Convert(ISyntheticNodeTest src, IEmulatedTest dst, ResolutionContext context)
        {
            if (dst == null) { dst = this._factory.Create<IEmulatedTest>(); }
            // A null source returns the destination, which is newly created and empty if none was
            // passed.
            if (src == null) { return dst; }
            var dstMutable = (IEmulatedTestMutable)dst;
            try { dstMutable.ContinuousFrequencyMSec = context.Mapper.Map<short>(src.ContinuousFrequencyMSec); }
            catch (Serializer.Exceptions.CustomConverterException ex) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.ContinuousFrequencyMSec), typeof(short).ToString(), src.ContinuousFrequencyMSec, nameof(IEmulatedTest), nameof(IEmulatedTest.ContinuousFrequencyMSec), typeof(short), ex); }
            // The mapper converts from the feeder throttle type to the entity throttle type. A
            // converter failure names both types in the DtoConversionException.
            try { dstMutable.BandwidthThrottleSettings = context.Mapper.Map<IBandwidthThrottleSettings>(src.BandwidthThrottleSettings); }
            catch (Serializer.Exceptions.CustomConverterException ex) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.BandwidthThrottleSettings), typeof(IFeederBandwidthThrottleSettings).ToString(), src.BandwidthThrottleSettings, nameof(IEmulatedTest), nameof(IEmulatedTest.BandwidthThrottleSettings), typeof(IBandwidthThrottleSettings), ex); }
            try { dstMutable.RequestPostDataFormatType = context.Mapper.Map<AvailableTextFormatType>(src.RequestPostDataFormatType); }
            catch (Serializer.Exceptions.CustomConverterException ex) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.RequestPostDataFormatType), typeof(AvailableTextFormatType).ToString(), src.RequestPostDataFormatType, nameof(IEmulatedTest), nameof(IEmulatedTest.RequestPostDataFormatType), typeof(AvailableTextFormatType), ex); }
            try { dstMutable.Test = context.Mapper.Map<ITestSettings>(src); }
            catch (Serializer.Exceptions.CustomConverterException ex) { throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).ToString(), src, nameof(IEmulatedTest), nameof(IEmulatedTest.Test), typeof(ITestSettings), ex); }
            try { dstMutable.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src); }
            catch (Serializer.Exceptions.CustomConverterException ex) { throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).ToString(), src, nameof(IEmulatedTest), nameof(IEmulatedTest.WebHookPublishSettings), typeof(IWebHookPublishSettings), ex); }
            try { dstMutable.TestManagement = context.Mapper.Map<ITestManagement>(src); }
            catch (Serializer.Exceptions.CustomConverterException ex) { throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).ToString(), src, nameof(IEmulatedTest), nameof(IEmulatedTest.TestManagement), typeof(ITestManagement), ex); }
            // Runs after all mapped fields are set, so values it writes replace any mapped above
            // for the same properties.
            this.InternalConvert(src, context, ref dstMutable);
            return dst;
        }
        /// <summary>
        /// A null value gives default(T). If the TypeDescriptor converter cannot take the value's
        /// type, Convert.ChangeType is tried and may throw InvalidCastException or FormatException.
        /// </summary>
        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null) { return default(T); }
            var typeT = typeof(T);
            var converter = TypeDescriptor.GetConverter(typeT);
            if (converter.CanConvertFrom(srcValue.GetType())) { return (T)converter.ConvertFrom(srcValue); }
            return (T)System.Convert.ChangeType(srcValue, typeof(T));
        }
        private void InternalConvert(ISyntheticNodeTest src, ResolutionContext context, ref IEmulatedTestMutable dstMutable)
        {
            // Assigning to interface-typed locals lets the same object be passed by ref to each
            // static Convert. If a callee replaced its ref argument, only the local would change
            // and the returned dst would not.
            IWebTestMutable testBase = dstMutable;
            WebTestConverter.Convert(src, context, ref testBase);
            IAuthenticationMethodTypeIdFeatureMutable func = dstMutable;
            // Sets the authentication scheme from the eight-entry table, so a method id outside 0
            // to 7 throws here unwrapped.
            AuthenticationMethodTypeIdFeatureConverter.Convert(src, context, ref func);
        }
    }
}
