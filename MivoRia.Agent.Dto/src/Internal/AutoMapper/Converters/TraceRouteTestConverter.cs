/*
 * AutoMapper type converter that builds a trace-route test entity from a synthetic node test. It
 * takes the destination, or creates one through the injected factory, casts it to its mutable
 * interface and fills its fields one at a time. Simple values go through the context mapper or
 * through a TypeDescriptor-based helper. The test settings, web-hook publish settings and test
 * management parts are mapped from the whole source object. Each step turns a
 * CustomConverterException into a DtoConversionException that names both fields, so the first
 * failing field stops the conversion. Other exception types are not caught.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
	internal class TraceRouteTestConverter : ITypeConverter<ISyntheticNodeTest, ITraceRouteTest>
	{
		/// <summary>
		/// Supplies the destination entity when none is passed in. It is set once, by the
		/// constructor.
		/// </summary>
		private IDtoEntityFactory _factory;


		public TraceRouteTestConverter(IDtoEntityFactory factory)
		{
			_factory = factory;
		}


		/// <summary>
		/// The assignments are independent of each other. The order only matters on failure: a
		/// throw leaves a caller-supplied destination partly filled, with the earlier fields
		/// already set.
		/// </summary>
		public ITraceRouteTest Convert(ISyntheticNodeTest src, ITraceRouteTest dst, ResolutionContext context)
		{
			// When no destination is supplied, the factory creates one. A null source gets that
			// entity back unfilled, because the next line returns before any field is set.
			dst ??= _factory.Create<ITraceRouteTest>();
			if (src is null) return dst;

			// The destination must implement the mutable interface. If it does not, an
			// InvalidCastException escapes unwrapped, because only CustomConverterException is
			// caught below.
			var dstActual = (ITraceRouteTestMutable)dst;

            try {
                // Goes through the context mapper, so whatever mapping from the source value's
                // type to byte it holds applies here.
                dstActual.DscpValue = context.Mapper.Map<byte>(src.DscpValue);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.DscpValue), typeof(System.Byte).FullName!, src.DscpValue, nameof(ITraceRouteTest), nameof(ITraceRouteTest.DscpValue), typeof(System.Byte), ex);
            }

            try {
                dstActual.EcnValue = context.Mapper.Map<sbyte?>(src.EcnValue);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.EcnValue), typeof(System.Nullable<System.SByte>).FullName!, src.EcnValue, nameof(ITraceRouteTest), nameof(ITraceRouteTest.EcnValue), typeof(System.Nullable<System.SByte>), ex);
            }

            try {
                // The exception records the source as SByte and the target as UInt16. UInt16's
                // TypeDescriptor converter does not take an sbyte, so Convert.ChangeType does the
                // work: 3 becomes 3, while -1 raises an OverflowException that is not wrapped.
                dstActual.LastHopPingAttempts = this.ConvertWithTypeConverter<System.UInt16>(src.LastHopProbeCount);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.LastHopProbeCount), typeof(System.SByte).FullName!, src.LastHopProbeCount, nameof(ITraceRouteTest), nameof(ITraceRouteTest.LastHopPingAttempts), typeof(System.UInt16), ex);
            }

            try {
                dstActual.PingsPerHop = this.ConvertWithTypeConverter<System.UInt16>(src.PingsPerHop);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.PingsPerHop), typeof(System.SByte).FullName!, src.PingsPerHop, nameof(ITraceRouteTest), nameof(ITraceRouteTest.PingsPerHop), typeof(System.UInt16), ex);
            }

            try {
                dstActual.MaxContinuousHopFails = this.ConvertWithTypeConverter<System.UInt16>(src.ThresholdForContinuousFailingHops);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.ThresholdForContinuousFailingHops), typeof(System.SByte).FullName!, src.ThresholdForContinuousFailingHops, nameof(ITraceRouteTest), nameof(ITraceRouteTest.MaxContinuousHopFails), typeof(System.UInt16), ex);
            }

            // The source is recorded as Int16, and widening to Int32 keeps the value, so 5 stays
            // 5. Every Int16 value fits.
            try {
                dstActual.AttemptCount = this.ConvertWithTypeConverter<System.Int32>(src.PingAttempts);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.PingAttempts), typeof(System.Int16).FullName!, src.PingAttempts, nameof(ITraceRouteTest), nameof(ITraceRouteTest.AttemptCount), typeof(System.Int32), ex);
            }

            // Whether this works depends on the TypeDescriptor converter for Bytes accepting the
            // source value. If it does not, Convert.ChangeType is tried instead.
            try {
                dstActual.BufferSize = this.ConvertWithTypeConverter<MivoRia.Agent.Domain.ValueTypes.General.Bytes>(src.PingBufferSize);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.PingBufferSize), typeof(System.Int16).FullName!, src.PingBufferSize, nameof(ITraceRouteTest), nameof(ITraceRouteTest.BufferSize), typeof(MivoRia.Agent.Domain.ValueTypes.General.Bytes), ex);
            }

            try {
                dstActual.ContinuousFrequencyMSec = context.Mapper.Map<System.Int16>(src.ContinuousFrequencyMSec);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.ContinuousFrequencyMSec), typeof(System.Int16).FullName!, src.ContinuousFrequencyMSec, nameof(ITraceRouteTest), nameof(ITraceRouteTest.ContinuousFrequencyMSec), typeof(System.Int16), ex);
            }

            // The whole source is passed rather than one property, so the mapper's
            // ISyntheticNodeTest-to-ITestSettings mapping can read any field it needs. The
            // exception then carries "" as the field and the full source as the value.
            try {
                dstActual.Test = context.Mapper.Map<ITestSettings>(src);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).FullName!, src, nameof(ITraceRouteTest), nameof(ITraceRouteTest.Test), typeof(ITestSettings), ex);
            }

            try {
                dstActual.WebHookPublishSettings = context.Mapper.Map<IWebHookPublishSettings>(src);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).FullName!, src, nameof(ITraceRouteTest), nameof(ITraceRouteTest.WebHookPublishSettings), typeof(IWebHookPublishSettings), ex);
            }

            try {
                dstActual.TestManagement = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement>(src);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), "", typeof(ISyntheticNodeTest).FullName!, src, nameof(ITraceRouteTest), nameof(ITraceRouteTest.TestManagement), typeof(MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement), ex);
            }



			return dst;
		}


		/// <summary>
		/// Converts a boxed value to T. It prefers T's TypeDescriptor converter when that converter
		/// accepts the value's runtime type, and otherwise falls back to Convert.ChangeType.
		/// </summary>
		private T? ConvertWithTypeConverter<T>(object srcValue) {
			// For value-type targets such as UInt16, the default is 0. A null source therefore
			// yields 0 there, and null for reference targets.
			if (srcValue is null) return default;

			var t   = typeof(T);
			var tc  = System.ComponentModel.TypeDescriptor.GetConverter(t);
			// With T = UInt16, the string "42" goes through UInt16Converter. An sbyte 42 is not
			// accepted by that converter, so it falls through to Convert.ChangeType and gives 42.
			if (tc.CanConvertFrom(srcValue.GetType())) return (T)tc.ConvertFrom(srcValue)!;
			else return (T)System.Convert.ChangeType(srcValue, typeof(T));
		}
	}
}
