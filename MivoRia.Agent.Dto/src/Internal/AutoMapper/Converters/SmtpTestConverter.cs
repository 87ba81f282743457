/*
 * Maps an ISyntheticNodeTest onto an ISmtpTest for AutoMapper. The instance Convert creates the
 * destination through the factory when none is given. It fills Test, WebHookPublishSettings and
 * TestManagement by asking the context's mapper to map the whole source object, then maps
 * FtpTestBitFlags. It then hands the same mutable destination to the static Convert, which decodes
 * certificate data and delegates the authentication-method fields to
 * AuthenticationMethodTypeIdFeatureConverter. Failures are rewrapped as DtoConversionException,
 * naming the source member, the destination member and the destination type.
 */
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.ValueTypes;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Foundation.Security;
using MivoRia.Agent.Serializer.Interfaces;
using MivoRia.Agent.Serializer.Exceptions;

using AutoMapper;
using System;
using System.Text;
using System.ComponentModel;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
	internal class SmtpTestConverter : ITypeConverter<ISyntheticNodeTest, ISmtpTest>
	{
		/// <summary>
		/// Used only to build a fresh ISmtpTest when AutoMapper passes a null destination.
		/// </summary>
		IDtoEntityFactory _factory;

		/// <summary>
		/// Works on a destination that already exists. The certificate fields are written only when
		/// the source has CertificateData; otherwise they keep whatever value they held before.
		/// </summary>
		public static void Convert(ISyntheticNodeTest src, ResolutionContext context, ref ISmtpTestMutable dstMutable)
		{
			try
			{
				IAuthenticationMethodTypeIdFeatureMutable featureMutable;
				if (src.CertificateData != null)
				{
					CertificateUtility.DecodeCertificate(src.CertificateData, out byte[] certificateBytes, out string passphrase);
					dstMutable.CertificateData = certificateBytes;
					// A null passphrase becomes TestPassword.Invalid, so the destination never
					// holds a null password object after decoding.
					dstMutable.CertificatePassphrase = passphrase != null ? new TestPassword(passphrase) : TestPassword.Invalid;
				}
				// A ref argument must match the parameter type exactly, so the ISmtpTestMutable is
				// copied into a local of the feature interface type before the call.
				featureMutable = dstMutable;
				AuthenticationMethodTypeIdFeatureConverter.Convert(src, context, ref featureMutable);
			}
			catch (Exception e)
			{
				// Every exception in the try block is reported against CertificateData, including
				// ones raised by the authentication-method converter. The property types are read
				// by reflection so the message shows the real declared types.
				throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.CertificateData), typeof(ISyntheticNodeTest).GetProperty(nameof(ISyntheticNodeTest.CertificateData)).PropertyType.ToString(), src.CertificateData, nameof(ISmtpTest), nameof(ISmtpTest.CertificateData), typeof(ISmtpTest).GetProperty(nameof(ISmtpTest.CertificateData)).PropertyType, e);
			}
		}

		public SmtpTestConverter(IDtoEntityFactory factory)
		{
			_factory = factory;
		}

        public ISmtpTest Convert(ISyntheticNodeTest src, ISmtpTest dst, ResolutionContext context)
        {
            // A null destination is replaced by a factory-made one before the source is checked. A
            // null source therefore yields an empty ISmtpTest rather than null.
            if (dst == null)
                dst = _factory.Create<ISmtpTest>();

            if (src == null)
                return dst;

            // The destination must implement ISmtpTestMutable. If it does not, the cast throws
            // InvalidCastException, which is not wrapped.
            var dstMutable = (ISmtpTestMutable)dst;

            // Only CustomConverterException is translated into DtoConversionException; any other
            // exception from the mapper propagates as is.
            try { dstMutable.Test = context.Mapper.Map<ITestSettings>(src); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), "", "MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, nameof(ISmtpTest), nameof(ISmtpTest.Test), typeof(ITestSettings), e); }

            try { dstMutable.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), "", "MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, nameof(ISmtpTest), nameof(ISmtpTest.WebHookPublishSettings), typeof(IWebHookPublishSettings), e); }

            try { dstMutable.TestManagement = context.Mapper.Map<ITestManagement>(src); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), "", "MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, nameof(ISmtpTest), nameof(ISmtpTest.TestManagement), typeof(ITestManagement), e); }

            try { dstMutable.FtpTestBitFlags = context.Mapper.Map<AvailableFtpTestFlag>(src.FtpTestBitFlags); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.FtpTestBitFlags), "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag", src.FtpTestBitFlags, nameof(ISmtpTest), nameof(ISmtpTest.FtpTestBitFlags), typeof(AvailableFtpTestFlag), e); }
            // Runs after the mapper-driven members, so the certificate and authentication fields
            // are set last on the same object.
            InternalConvert(src, context, ref dstMutable);
            return dst;
        }

        /// <summary>
        /// Returns default(T) for null. Otherwise it uses T's TypeDescriptor converter when that
        /// converter accepts the value's runtime type, and falls back to Convert.ChangeType, which
        /// needs an IConvertible source.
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
        /// Routes the instance path into the static Convert so both paths share one implementation.
        /// </summary>
        void InternalConvert(ISyntheticNodeTest src, ResolutionContext context, ref ISmtpTestMutable dstMutable) => Convert(src, context, ref dstMutable);
	}
}
