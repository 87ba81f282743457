namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
    using MivoRia.Agent.Domain.Entities.Test.Interfaces;
    using MivoRia.Agent.Serializer.Exceptions;
    using MivoRia.Agent.Serializer.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Type converter for IMiniHarEntry to ITestHarEntry conversion
    /// </summary>
    internal class TestHarEntryConverter : global::AutoMapper.ITypeConverter<IMiniHarEntry, ITestHarEntry>
    {
        /// <summary>
        /// Factory for creating Domain entities
        /// </summary>
        private IDtoEntityFactory _factory;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="factory">factory which knows how to create all domain entities</param>
        public TestHarEntryConverter(IDtoEntityFactory factory)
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
        public ITestHarEntry Convert(IMiniHarEntry src, ITestHarEntry dst, global::AutoMapper.ResolutionContext context)
        {
            // A missing destination is created by the factory, so the result is never null.
            if (dst == null)
            {
                dst = _factory.Create<ITestHarEntry>();
            }
            // A null source returns the destination unchanged.
            if (src == null)
            {
                return dst;
            }
            // The cast assumes an ITestHarEntryMutable destination; a mismatch throws
            // InvalidCastException, which is not wrapped.
            ITestHarEntryMutable d = (ITestHarEntryMutable)dst;

            try
            {
                d.Flags = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.MiniHarEntryFlags>(src.Flags);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("IMiniHarEntry", "Flags", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.MiniHarEntryFlags).ToString(), src.Flags, "ITestHarEntry", "Flags", typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.MiniHarEntryFlags), e);
            }
            try
            {
                // The byte array is mapped into an IList of bytes by the mapper.
                d.PostData = context.Mapper.Map<IList<byte>>(src.PostData);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("IMiniHarEntry", "PostData", typeof(byte[]).ToString(), src.PostData, "ITestHarEntry", "PostData", typeof(IList<byte>), e);
            }
            try
            {
                // Redirection re-enters the mapper for ITestHarEntry, so a chain of redirects is
                // converted recursively.
                d.Redirection = context.Mapper.Map<ITestHarEntry>(src.Redirection);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("IMiniHarEntry", "Redirection", typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IMiniHarEntry).ToString(), src.Redirection, "ITestHarEntry", "Redirection", typeof(ITestHarEntry), e);
            }
            try
            {
                d.RequestHeaders = context.Mapper.Map<string>(src.RequestHeaders);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("IMiniHarEntry", "RequestHeaders", typeof(string).ToString(), src.RequestHeaders, "ITestHarEntry", "RequestHeaders", typeof(string), e);
            }
            try
            {
                // The string becomes a System.Uri through the mapper; the error reports the source
                // type as string.
                d.Url = context.Mapper.Map<System.Uri>(src.Url);
            }
            catch (CustomConverterException e)
            {
                throw new Exceptions.DtoConversionException("IMiniHarEntry", "Url", typeof(string).ToString(), src.Url, "ITestHarEntry", "Url", typeof(System.Uri), e);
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
            // The TypeConverter is preferred; Convert.ChangeType is used only when it cannot take
            // the runtime type.
            if (converter.CanConvertFrom(srcValue.GetType()))
            {
                return (T)converter.ConvertFrom(srcValue);
            }
            return (T)System.Convert.ChangeType(srcValue, typeof(T));
        }
    }
}
