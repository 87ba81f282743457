/*
 * AutoMapper type converter that produces a WebSocket test entity from a synthetic node test. It
 * takes or creates the destination through the factory and casts it to its mutable interface. It
 * then maps the bandwidth throttle settings and post-data format type from single source
 * properties, and builds the test settings, web-hook publish settings and test management parts
 * from the whole source. A CustomConverterException in any step becomes a DtoConversionException
 * and skips the remaining steps.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
	internal class WebSocketTestConverter : ITypeConverter<ISyntheticNodeTest, IWebSocketTest>
	{
		private IDtoEntityFactory _factory;


		public WebSocketTestConverter(IDtoEntityFactory factory)
		{
			_factory = factory;
		}


		/// <summary>
		/// Assignments run in sequence. If one throws, a caller-supplied destination keeps whatever
		/// the earlier steps already set.
		/// </summary>
		public IWebSocketTest Convert(
			ISyntheticNodeTest src,
			IWebSocketTest dst,
			ResolutionContext context
		)
		{
			// A null source returns the destination, either caller-supplied or newly created,
			// without changing any field.
			dst ??= _factory.Create<IWebSocketTest>();
			if (src is null) return dst;

			// The cast fails with an InvalidCastException if the destination lacks the mutable
			// interface, and that exception is not wrapped.
			var dstActual = (IWebSocketTestMutable)dst;

            try {
                // Feeder throttle settings become the domain throttle interface through the
                // mapper's IFeederBandwidthThrottleSettings-to-IBandwidthThrottleSettings mapping.
                dstActual.BandwidthThrottleSettings = context.Mapper.Map<IBandwidthThrottleSettings>(src.BandwidthThrottleSettings);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.BandwidthThrottleSettings), typeof(MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederBandwidthThrottleSettings).FullName!, src.BandwidthThrottleSettings, nameof(IWebSocketTest), nameof(IWebSocketTest.BandwidthThrottleSettings), typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.IBandwidthThrottleSettings), ex);
            }

            try {
                // The exception records the same text-format enum on both sides, so the value
                // normally passes through unchanged.
                dstActual.RequestPostDataFormatType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableTextFormatType>(src.RequestPostDataFormatType);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.RequestPostDataFormatType), typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableTextFormatType).FullName!, src.RequestPostDataFormatType, nameof(IWebSocketTest), nameof(IWebSocketTest.RequestPostDataFormatType), typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableTextFormatType), ex);
            }


            try {
                // Whole-object mappings pass "" as the field, so the exception message names only
                // ISyntheticNodeTest as the source.
                dstActual.Test = context.Mapper.Map<ITestSettings>(src);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).FullName!, src, nameof(IWebSocketTest), nameof(IWebSocketTest.Test), typeof(ITestSettings), ex);
            }

            try {
                dstActual.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).FullName!, src, nameof(IWebSocketTest), nameof(IWebSocketTest.WebHookPublishSettings), typeof(IWebHookPublishSettings), ex);
            }

            try {
                dstActual.TestManagement = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement>(src);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).FullName!, src, nameof(IWebSocketTest), nameof(IWebSocketTest.TestManagement), typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement), ex);
            }



			return dst;
		}


		/// <summary>
		/// Uses the same null, TypeDescriptor and Convert.ChangeType sequence as the other
		/// converters. For example, a null value with T = int returns 0.
		/// </summary>
		private T? ConvertWithTypeConverter<T>(object srcValue) {
			if (srcValue is null) return default;

			var t   = typeof(T);
			var tc  = System.ComponentModel.TypeDescriptor.GetConverter(t);
			if (tc.CanConvertFrom(srcValue.GetType())) return (T)tc.ConvertFrom(srcValue)!;
			else return (T)System.Convert.ChangeType(srcValue, typeof(T));
		}
	}
}
