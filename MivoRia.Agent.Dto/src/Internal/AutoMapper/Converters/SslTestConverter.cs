/*
 * Maps an ISyntheticNodeTest onto an ISslTest for AutoMapper. The instance Convert obtains or
 * creates the destination and maps Test, WebHookPublishSettings and TestManagement through the
 * context's mapper from the whole source object. It then calls the static Convert through
 * InternalConvert, which turns the certificate and public-key thumbprint byte arrays into hex
 * strings with StringUtility. Each thumbprint is handled in its own method, so a failure is
 * reported against the member that actually failed.
 */
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

using AutoMapper;
using System;
using System.ComponentModel;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
	internal class SslTestConverter : ITypeConverter<ISyntheticNodeTest, ISslTest>
	{
		/// <summary>
		/// Used only to build a fresh ISslTest when the destination passed in is null.
		/// </summary>
		IDtoEntityFactory _factory;

		/// <summary>
		/// The certificate thumbprint is converted before the public key thumbprint. A failure in
		/// the first throws before the second is attempted.
		/// </summary>
		public static void Convert(ISyntheticNodeTest src, ResolutionContext context, ref ISslTestMutable dstMutable)
		{
			ConvertCertificateThumbPrint(src, dstMutable);
			ConvertPublicKeyThumbPrint(src, dstMutable);
		}

		static void ConvertCertificateThumbPrint(ISyntheticNodeTest src, ISslTestMutable dstMutable)
		{
			try
			{
				// A null source thumbprint leaves the destination's existing value untouched
				// instead of clearing it.
				if (src.CertificateThumbprint != null)
				{
					dstMutable.CertificateThumbprint = StringUtility.ConvertByteArrayToHexString(src.CertificateThumbprint);
				}
			}
			catch (Exception e)
			{
				// Wraps any exception from the hex conversion, passing the raw byte array as the
				// offending value and the declared property types read by reflection.
				throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.CertificateThumbprint), typeof(ISyntheticNodeTest).GetProperty(nameof(ISyntheticNodeTest.CertificateThumbprint)).PropertyType.ToString(), src.CertificateThumbprint, nameof(ISslTest), nameof(ISslTest.CertificateThumbprint), typeof(ISslTest).GetProperty(nameof(ISslTest.CertificateThumbprint)).PropertyType, e);
			}
		}

		static void ConvertPublicKeyThumbPrint(ISyntheticNodeTest src, ISslTestMutable dstMutable)
		{
			try
			{
				// Same rule as the certificate thumbprint: a null source skips the assignment.
				if (src.PublicKeyThumbprint != null)
				{
					dstMutable.PublicKeyThumbprint = StringUtility.ConvertByteArrayToHexString(src.PublicKeyThumbprint);
				}
			}
			catch (Exception e)
			{
				throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.PublicKeyThumbprint), typeof(ISyntheticNodeTest).GetProperty(nameof(ISyntheticNodeTest.PublicKeyThumbprint)).PropertyType.ToString(), src.PublicKeyThumbprint, nameof(ISslTest), nameof(ISslTest.PublicKeyThumbprint), typeof(ISslTest).GetProperty(nameof(ISslTest.PublicKeyThumbprint)).PropertyType, e);
			}
		}

		public SslTestConverter(IDtoEntityFactory factory)
		{
			_factory = factory;
		}

        public ISslTest Convert(ISyntheticNodeTest src, ISslTest dst, ResolutionContext context)
        {
            // A null destination is created first, so a null source returns an empty ISslTest
            // rather than null.
            if (dst == null)
                dst = _factory.Create<ISslTest>();

            if (src == null)
                return dst;

            // Throws InvalidCastException, which is not wrapped, if the destination does not
            // implement ISslTestMutable.
            var dstMutable = (ISslTestMutable)dst;

            // Only CustomConverterException is translated; other mapper exceptions propagate
            // unchanged.
            try { dstMutable.Test = context.Mapper.Map<ITestSettings>(src); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), "", "MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, nameof(ISslTest), nameof(ISslTest.Test), typeof(ITestSettings), e); }

            try { dstMutable.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), "", "MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, nameof(ISslTest), nameof(ISslTest.WebHookPublishSettings), typeof(IWebHookPublishSettings), e); }

            try { dstMutable.TestManagement = context.Mapper.Map<ITestManagement>(src); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), "", "MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, nameof(ISslTest), nameof(ISslTest.TestManagement), typeof(ITestManagement), e); }

            // Thumbprint fields are filled after the mapper-driven members, on the same mutable
            // instance.
            InternalConvert(src, context, ref dstMutable);
            return dst;
        }

        /// <summary>
        /// A null input gives default(T). A type converter for T is preferred when it accepts the
        /// value's runtime type; otherwise Convert.ChangeType is used.
        /// </summary>
        T ConvertWithTypeConverter<T>(Object srcValue)
        {
            if (srcValue == null)
                return default;
            Type dstType = typeof(T);
            TypeConverter converter = TypeDescriptor.GetConverter(dstType);
            if (converter.CanConvertFrom(srcValue.GetType()))
                return ((T)converter.ConvertFrom(srcValue));
            else
                return((T)System.Convert.ChangeType(srcValue, typeof(T)));
        }

        /// <summary>
        /// Forwards to the static Convert so the thumbprint logic lives in one place.
        /// </summary>
        void InternalConvert(ISyntheticNodeTest src, ResolutionContext context, ref ISslTestMutable dstMutable) => Convert(src, context, ref dstMutable);
	}
}
