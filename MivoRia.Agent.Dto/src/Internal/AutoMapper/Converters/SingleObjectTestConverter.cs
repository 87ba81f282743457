/*
 * Converts a synthetic node test into a single-object test DTO. Convert maps the frequency to a
 * short, along with the bandwidth throttle settings and the post-data format enum. It also maps
 * Test, WebHookPublishSettings and TestManagement from the whole source, wrapping converter
 * failures per property. InternalConvert then derives the HTTP verb and passes the same
 * destination through WebTestConverter and AuthenticationMethodTypeIdFeatureConverter, each of
 * which sees it through a different mutable interface.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

using System.ComponentModel;
using System.Net.Http;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
	internal class SingleObjectTestConverter : ITypeConverter<ISyntheticNodeTest, ISingleObjectTest>
	{
		private IDtoEntityFactory _factory;

		public SingleObjectTestConverter(IDtoEntityFactory factory) => _factory = factory;

		public ISingleObjectTest Convert(ISyntheticNodeTest? src, ISingleObjectTest? dst, ResolutionContext context)
		{
			// The destination is reused when AutoMapper supplies one, and a null source returns it
			// without any mapping.
			dst ??= _factory.Create<ISingleObjectTest>();
			if (src == null)
			{
				return dst;
			}

			ISingleObjectTestMutable dstMutable = (ISingleObjectTestMutable)dst;

			try
			{
				// The target field is a short (Int16), so the mapped value has to fit between
				// -32768 and 32767.
				dstMutable.ContinuousFrequencyMSec = context.Mapper.Map<short>(src.ContinuousFrequencyMSec);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "ContinuousFrequencyMSec",
					"System.Int16", src.ContinuousFrequencyMSec, "ISingleObjectTest", "ContinuousFrequencyMSec",
					typeof(short), srcException);
			}
			try
			{
				// Mapped from the nested settings object, unlike Test and the two settings below,
				// which take the whole source.
				dstMutable.BandwidthThrottleSettings = context.Mapper.Map<IBandwidthThrottleSettings>(src.BandwidthThrottleSettings);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "BandwidthThrottleSettings",
					"MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederBandwidthThrottleSettings", src.BandwidthThrottleSettings, "ISingleObjectTest", "BandwidthThrottleSettings",
					typeof(IBandwidthThrottleSettings), srcException);
			}
			try
			{
				dstMutable.RequestPostDataFormatType = context.Mapper.Map<AvailableTextFormatType>(src.RequestPostDataFormatType);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "RequestPostDataFormatType",
					"MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableTextFormatType", src.RequestPostDataFormatType, "ISingleObjectTest", "RequestPostDataFormatType",
					typeof(AvailableTextFormatType), srcException);
			}
			try
			{
				dstMutable.Test = context.Mapper.Map<ITestSettings>(src);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "",
					"MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, "ISingleObjectTest", "Test",
					typeof(ITestSettings), srcException);
			}
			try
			{
				dstMutable.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "",
					"MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, "ISingleObjectTest", "WebHookPublishSettings",
					typeof(IWebHookPublishSettings), srcException);
			}
			try
			{
				dstMutable.TestManagement = context.Mapper.Map<ITestManagement>(src);
			}
			catch (CustomConverterException srcException)
			{
				throw new DtoConversionException("ISyntheticNodeTest", "",
					"MivoRia.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest", src, "ISingleObjectTest", "TestManagement",
					typeof(ITestManagement), srcException);
			}

			InternalConvert(src, context, ref dstMutable);
			return dst;
		}

		/// <summary>
		/// Manual function to cast types
		/// </summary>
		private T? ConvertWithTypeConverter<T>(object? srcValue)
		{
			// Null returns default(T). Otherwise T's TypeDescriptor converter handles the value
			// when it accepts the runtime type, with Convert.ChangeType as the fallback.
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

		private void InternalConvert(ISyntheticNodeTest src,
			ResolutionContext context, ref ISingleObjectTestMutable dstMutable)
		{
			// The verb text is the upper-cased string form of HttpMethodTypeId, so a value
			// printing as Post gives POST. The HttpMethod constructor throws for empty or
			// malformed text, and that exception is not wrapped.
			dstMutable.HttpVerb = new HttpMethod(src.HttpMethodTypeId.ToString().ToUpperInvariant());
			// A ref argument needs a variable of exactly the parameter's type, so the destination
			// is held in a local typed as IWebTestMutable. Both variables refer to the same
			// object.
			IWebTestMutable webTestMutable = dstMutable;
			WebTestConverter.Convert(src, context, ref webTestMutable);
			// Same pattern for the authentication feature. It runs after the web-test conversion,
			// so it sees any values that step set.
			IAuthenticationMethodTypeIdFeatureMutable authenticationMethodTypeIdFeatureMutable = dstMutable;
			AuthenticationMethodTypeIdFeatureConverter.Convert(src, context, ref authenticationMethodTypeIdFeatureMutable);
		}
	}
}
