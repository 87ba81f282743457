/*
 * Converts a synthetic node test into an MQTT test DTO. The instance Convert maps the publish and
 * subscribe fields and the additional configuration as strings, and maps Test,
 * WebHookPublishSettings and TestManagement from the whole source. It then calls InternalConvert,
 * which hands off to the public static Convert for the certificate. That static overload decodes
 * the source certificate into raw bytes plus an optional passphrase, and it can be called on its
 * own with any mutable target.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Foundation.Security;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

using System.ComponentModel;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
	internal class MqttTestConverter : ITypeConverter<ISyntheticNodeTest, IMqttTest>
	{
		private IDtoEntityFactory _factory;

		public static void Convert(ISyntheticNodeTest src, ResolutionContext context, ref IMqttTestMutable dstMutable)
		{
			// Without certificate data, the target's certificate fields are left as they were
			// rather than cleared.
			if (src.CertificateData == null)
			{
				return;
			}

			try
			{
				CertificateUtility.DecodeCertificate(src.CertificateData, out byte[] certificateData, out string? certificatePassphrase);
				dstMutable.CertificateData = certificateData;
				// A decoded null passphrase becomes TestPassword.Invalid, so this path never
				// assigns a null password.
				dstMutable.CertificatePassphrase = certificatePassphrase != null ? new TestPassword(certificatePassphrase) : TestPassword.Invalid;
			}
			catch (Exception srcException)
			{
				// Any exception from decoding is wrapped here, not only converter exceptions, with
				// both property types read by reflection.
				throw new DtoConversionException("ISyntheticNodeTest", "CertificateData",
					typeof(ISyntheticNodeTest).GetProperty(nameof(ISyntheticNodeTest.CertificateData))!.PropertyType.ToString(), src.CertificateData, "IMqttTest", "CertificateData",
					typeof(IMqttTest).GetProperty(nameof(IMqttTest.CertificateData))!.PropertyType, srcException);
			}
		}

		public MqttTestConverter(IDtoEntityFactory factory) => _factory = factory;

		public IMqttTest Convert(ISyntheticNodeTest? src, IMqttTest? dst, ResolutionContext context)
		{
			// A destination supplied by AutoMapper is filled in place, and the factory creates one
			// only when none is given. A null source returns it unchanged.
			dst ??= _factory.Create<IMqttTest>();
			if (src == null)
			{
				return dst;
			}

			IMqttTestMutable dstMutable = (IMqttTestMutable)dst;

			// Each mapping wraps only CustomConverterException. Other exceptions pass through
			// unwrapped, and any failure leaves the earlier properties already set.
			try
			{
				dstMutable.PublishMessage = context.Mapper.Map<string>(src.PublishMessage);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "PublishMessage",
					"System.String", src.PublishMessage, "IMqttTest", "PublishMessage",
					typeof(string), srcException);
			}
			try
			{
				dstMutable.PublishTopic = context.Mapper.Map<string>(src.PublishTopic);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "PublishTopic",
					"System.String", src.PublishTopic, "IMqttTest", "PublishTopic",
					typeof(string), srcException);
			}
			try
			{
				dstMutable.SubscribeTopic = context.Mapper.Map<string>(src.SubscribeTopic);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "SubscribeTopic",
					"System.String", src.SubscribeTopic, "IMqttTest", "SubscribeTopic",
					typeof(string), srcException);
			}
			try
			{
				dstMutable.Test = context.Mapper.Map<ITestSettings>(src);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "",
					"MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, "IMqttTest", "Test",
					typeof(ITestSettings), srcException);
			}
			try
			{
				dstMutable.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "",
					"MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, "IMqttTest", "WebHookPublishSettings",
					typeof(IWebHookPublishSettings), srcException);
			}
			try
			{
				dstMutable.TestManagement = context.Mapper.Map<ITestManagement>(src);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "",
					"MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, "IMqttTest", "TestManagement",
					typeof(ITestManagement), srcException);
			}
			try
			{
				dstMutable.AdditionalConfigurationData = context.Mapper.Map<string>(src.AdditionalConfigurationData);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "AdditionalConfigurationData",
					"System.String", src.AdditionalConfigurationData, "IMqttTest", "AdditionalConfigurationData",
					typeof(string), srcException);
			}

			// Runs last, so certificate decoding happens only after every mapped property has
			// succeeded.
			InternalConvert(src, context, ref dstMutable);
			return dst;
		}

		/// <summary>
		/// Manual function to cast types
		/// </summary>
		private T? ConvertWithTypeConverter<T>(object? srcValue)
		{
			// Null gives default(T). Otherwise T's TypeDescriptor converter handles the value when
			// it accepts the runtime type; if not, Convert.ChangeType is tried.
			if (srcValue == null)
			{
				return default; // null
			}

			Type sourceType = typeof(T);

			TypeConverter targetConverter = TypeDescriptor.GetConverter(sourceType);

			if (targetConverter.CanConvertFrom(srcValue.GetType()))
			{
				return (T?)targetConverter.ConvertFrom(srcValue);
			}
			else
			{
				return (T?)System.Convert.ChangeType(srcValue, typeof(T));
			}
		}

		/// <summary>
		/// Keeps the certificate logic in the static overload, which can be reached with or without
		/// a converter instance.
		/// </summary>
		private void InternalConvert(ISyntheticNodeTest src,
			ResolutionContext context, ref IMqttTestMutable dstMutable) => Convert(src, context, ref dstMutable);
	}
}
