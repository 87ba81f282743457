/*
 * Builds a DNS test entity from a synthetic node test. The instance Convert creates the
 * destination if needed and maps each DNS field plus the shared settings, webhook and management
 * sub-objects through the mapper. It then calls InternalConvert, which passes on to the static
 * Convert for the query type name. Each mapper call is wrapped so that a CustomConverterException
 * becomes a DtoConversionException naming the source and target properties. The static Convert is
 * public and needs no instance.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;
using System;
using System.ComponentModel;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    internal class DnsTestConverter : ITypeConverter<ISyntheticNodeTest, IDnsTest>
    {
        private IDtoEntityFactory _factory;
        public DnsTestConverter(IDtoEntityFactory factory) { this._factory = factory; }
        /// <summary>
        /// Turns the query type id into its string form. Any failure here, not only a converter
        /// error, is rethrown as a DtoConversionException carrying the raw id.
        /// </summary>
        public static void Convert(ISyntheticNodeTest src, ResolutionContext context, ref IDnsTestMutable dstMutable)
        {
            try { dstMutable.QueryTypeName = src.DnsQueryTypeId.ToString(); }
            catch (Exception e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.DnsQueryTypeId), typeof(ISyntheticNodeTest).GetProperty(nameof(ISyntheticNodeTest.DnsQueryTypeId)).PropertyType.ToString(), src.DnsQueryTypeId, nameof(IDnsTest), nameof(IDnsTest.QueryTypeName), typeof(IDnsTest).GetProperty(nameof(IDnsTest.QueryTypeName)).PropertyType, e); }
        }
        public IDnsTest Convert(ISyntheticNodeTest src, IDnsTest dst, ResolutionContext context)
        {
            // A missing destination is created through the factory, so a null source returns that
            // empty entity rather than throwing.
            if (dst == null) { dst = this._factory.Create<IDnsTest>(); }
            if (src == null) { return dst; }
            // The cast requires the destination to implement IDnsTestMutable; otherwise
            // InvalidCastException escapes unwrapped.
            var dstMutable = (IDnsTestMutable)dst;
            // Only CustomConverterException is translated in these blocks, and other mapper
            // exceptions pass through unchanged. For example, a failing DnsQueryAttempts value
            // yields an exception naming DnsQueryAttempts, QueryAttempts and the target type
            // byte?.
            try { dstMutable.EdnsSubnet = context.Mapper.Map<string>(src.AdditionalConfigurationData); }
            catch (Serializer.Exceptions.CustomConverterException ex) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.AdditionalConfigurationData), typeof(string).ToString(), src.AdditionalConfigurationData, nameof(IDnsTest), nameof(IDnsTest.EdnsSubnet), typeof(string), ex); }
            try { dstMutable.NameServer = context.Mapper.Map<string>(src.RequestPostData); }
            catch (Serializer.Exceptions.CustomConverterException ex) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.RequestPostData), typeof(string).ToString(), src.RequestPostData, nameof(IDnsTest), nameof(IDnsTest.NameServer), typeof(string), ex); }
            try { dstMutable.QueryAttempts = context.Mapper.Map<byte?>(src.DnsQueryAttempts); }
            catch (Serializer.Exceptions.CustomConverterException ex) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.DnsQueryAttempts), "System.Nullable`1[[System.Byte, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]", src.DnsQueryAttempts, nameof(IDnsTest), nameof(IDnsTest.QueryAttempts), typeof(byte?), ex); }
            try { dstMutable.QueryTimeout = context.Mapper.Map<short?>(src.DnsQueryTimeout); }
            catch (Serializer.Exceptions.CustomConverterException ex) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.DnsQueryTimeout), "System.Nullable`1[[System.Int16, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]", src.DnsQueryTimeout, nameof(IDnsTest), nameof(IDnsTest.QueryTimeout), typeof(short?), ex); }
            // These three sub-objects are mapped from the whole source, so their error messages
            // use an empty source property name.
            try { dstMutable.Test = context.Mapper.Map<ITestSettings>(src); }
            catch (Serializer.Exceptions.CustomConverterException ex) { throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).ToString(), src, nameof(IDnsTest), nameof(IDnsTest.Test), typeof(ITestSettings), ex); }
            try { dstMutable.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src); }
            catch (Serializer.Exceptions.CustomConverterException ex) { throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).ToString(), src, nameof(IDnsTest), nameof(IDnsTest.WebHookPublishSettings), typeof(IWebHookPublishSettings), ex); }
            try { dstMutable.TestManagement = context.Mapper.Map<ITestManagement>(src); }
            catch (Serializer.Exceptions.CustomConverterException ex) { throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).ToString(), src, nameof(IDnsTest), nameof(IDnsTest.TestManagement), typeof(ITestManagement), ex); }
            // Runs last, after every mapped field is set. Its own wrapped exception covers only
            // the query type name.
            this.InternalConvert(src, context, ref dstMutable);
            return dst;
        }
        /// <summary>
        /// Tries the TypeDescriptor converter for T first and falls back to Convert.ChangeType. A
        /// null value gives default(T).
        /// </summary>
        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null) { return default(T); }
            var typeT = typeof(T);
            var converter = TypeDescriptor.GetConverter(typeT);
            if (converter.CanConvertFrom(srcValue.GetType())) { return (T)converter.ConvertFrom(srcValue); }
            return (T)System.Convert.ChangeType(srcValue, typeof(T));
        }
        private void InternalConvert(ISyntheticNodeTest src, ResolutionContext context, ref IDnsTestMutable dstMutable) { Convert(src, context, ref dstMutable); }
    }
}
