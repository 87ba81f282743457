/*
 * AutoMapper type converter that builds a Wi-Fi test entity from a synthetic node test. It takes
 * or creates the destination through the factory, casts it to its mutable interface and fills
 * three composite parts: test settings, web-hook publish settings and test management. Each part
 * is mapped from the whole source, and each CustomConverterException is wrapped in a
 * DtoConversionException.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
	internal class WifiTestConverter : ITypeConverter<ISyntheticNodeTest, IWifiTest>
	{
		private IDtoEntityFactory _factory;


		public WifiTestConverter(IDtoEntityFactory factory)
		{
			_factory = factory;
		}


		public IWifiTest Convert(
			ISyntheticNodeTest src,
			IWifiTest dst,
			ResolutionContext context
		)
		{
			// A caller-supplied destination is reused, and its three parts are overwritten. A null
			// source returns the destination untouched.
			dst ??= _factory.Create<IWifiTest>();
			if (src is null) return dst;

			var dstActual = (IWifiTestMutable)dst;

			// Order matters only on failure. If the test settings fail, the web-hook and
			// management parts keep their previous values.
			try {
                dstActual.Test = context.Mapper.Map<ITestSettings>(src);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).FullName!, src, nameof(IWifiTest), nameof(IWifiTest.Test), typeof(ITestSettings), ex);
            }

            try {
                dstActual.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).FullName!, src, nameof(IWifiTest), nameof(IWifiTest.WebHookPublishSettings), typeof(IWebHookPublishSettings), ex);
            }

            try {
                dstActual.TestManagement = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement>(src);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).FullName!, src, nameof(IWifiTest), nameof(IWifiTest.TestManagement), typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement), ex);
            }



			return dst;
		}


		/// <summary>
		/// Converts to T with the same null, TypeDescriptor and Convert.ChangeType sequence as the
		/// other converters.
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
