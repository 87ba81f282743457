/*
 * AutoMapper type converter that builds web-hook publish settings from a synthetic node test. Its
 * signature matches the Map<IWebHookPublishSettings>(src) calls in the test converters. It takes
 * or creates the destination through the factory, casts it to the mutable interface and copies the
 * real-time API post settings, custom format, division parent, summary alert groups, request
 * headers and test name. Each CustomConverterException becomes a DtoConversionException that names
 * the failing source and destination fields, and that exception stops the remaining assignments.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
	internal class WebHookPublishSettingsConverter : ITypeConverter<ISyntheticNodeTest, IWebHookPublishSettings>
	{
		/// <summary>
		/// Creates the settings entity when the caller passes no destination. It is assigned once,
		/// by the constructor.
		/// </summary>
		private IDtoEntityFactory _factory;


		public WebHookPublishSettingsConverter(IDtoEntityFactory factory)
		{
			_factory = factory;
		}


		/// <summary>
		/// The fields do not depend on each other. A failure part way through leaves a supplied
		/// destination holding the fields set before it.
		/// </summary>
		public IWebHookPublishSettings Convert(
			ISyntheticNodeTest src,
			IWebHookPublishSettings dst,
			ResolutionContext context
		)
		{
			// A null source returns this freshly created, or caller-supplied, entity without
			// copying anything.
			dst ??= _factory.Create<IWebHookPublishSettings>();
			if (src is null) return dst;

			// A destination without the mutable interface causes an InvalidCastException here,
			// which is outside any of the catch blocks.
			var dstActual = (IWebHookPublishSettingsMutable)dst;

			try {
                // The source URL is recorded as a string. Turning it into a Uri relies on whatever
                // string-to-Uri mapping the context mapper has.
                dstActual.PostUrl = context.Mapper.Map<System.Uri>(src.ApiPostUrlRealTime);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.ApiPostUrlRealTime), typeof(System.String).FullName!, src.ApiPostUrlRealTime, nameof(IWebHookPublishSettings), nameof(IWebHookPublishSettings.PostUrl), typeof(System.Uri), ex);
            }

            try {
                // The exception records the same enum type on both sides, so the value passes
                // through unless the mapper is configured otherwise.
                dstActual.PostUrlFormatType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApiPostFormatType>(src.ApiPostUrlRealTimeFormatType);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.ApiPostUrlRealTimeFormatType), typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApiPostFormatType).FullName!, src.ApiPostUrlRealTimeFormatType, nameof(IWebHookPublishSettings), nameof(IWebHookPublishSettings.PostUrlFormatType), typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApiPostFormatType), ex);
            }

            try {
                // The source is recorded as Byte, and every byte fits in Int32, so 3 stays 3. A
                // null source gives 0 through the helper's default.
                dstActual.PostUrlNumOfAttemptsBeforeAlert = this.ConvertWithTypeConverter<System.Int32>(src.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert), typeof(System.Byte).FullName!, src.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert, nameof(IWebHookPublishSettings), nameof(IWebHookPublishSettings.PostUrlNumOfAttemptsBeforeAlert), typeof(System.Int32), ex);
            }

            try {
                // This string-to-string mapping still goes through the mapper, so its failures are
                // wrapped like the other fields.
                dstActual.CustomizedFormatData = context.Mapper.Map<System.String>(src.CustomizedFormatData);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.CustomizedFormatData), typeof(System.String).FullName!, src.CustomizedFormatData, nameof(IWebHookPublishSettings), nameof(IWebHookPublishSettings.CustomizedFormatData), typeof(System.String), ex);
            }

            try {
                // The custom format type reuses the post-format enum, just as PostUrlFormatType
                // does.
                dstActual.CustomizedFormatType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApiPostFormatType>(src.CustomizedFormatType);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.CustomizedFormatType), typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApiPostFormatType).FullName!, src.CustomizedFormatType, nameof(IWebHookPublishSettings), nameof(IWebHookPublishSettings.CustomizedFormatType), typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApiPostFormatType), ex);
            }

            try {
                // The source is recorded as Int64. If DivisionId's TypeDescriptor converter does
                // not accept that value, the helper tries Convert.ChangeType instead.
                dstActual.DivisionParentId = this.ConvertWithTypeConverter<MivoRia.Agent.Domain.ValueTypes.Tests.DivisionId>(src.DivisionParentId);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.DivisionParentId), typeof(System.Int64).FullName!, src.DivisionParentId, nameof(IWebHookPublishSettings), nameof(IWebHookPublishSettings.DivisionParentId), typeof(MivoRia.Agent.Domain.ValueTypes.Tests.DivisionId), ex);
            }

            try {
                // Same enum type on both sides, mapped as a pass-through unless the configuration
                // says otherwise.
                dstActual.DivisionParentType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableObjectType>(src.DivisionParentType);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.DivisionParentType), typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableObjectType).FullName!, src.DivisionParentType, nameof(IWebHookPublishSettings), nameof(IWebHookPublishSettings.DivisionParentType), typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableObjectType), ex);
            }


            try {
                // A read-only list of feeder alert group items becomes a mutable IList of domain
                // items. The conversion of each element depends on the mapper's
                // IFeederAlertGroupItem-to-IAlertGroupItem mapping. Under AutoMapper's default
                // settings, a null source list becomes an empty list.
                dstActual.SummaryAlertGroupItems = context.Mapper.Map<System.Collections.Generic.IList<MivoRia.Agent.Domain.Entities.Test.Interfaces.IAlertGroupItem>>(src.ListApiRealTimeSummaryAlertGroupItems);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.ListApiRealTimeSummaryAlertGroupItems), typeof(System.Collections.Generic.IReadOnlyList<MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederAlertGroupItem>).FullName!, src.ListApiRealTimeSummaryAlertGroupItems, nameof(IWebHookPublishSettings), nameof(IWebHookPublishSettings.SummaryAlertGroupItems), typeof(System.Collections.Generic.IList<MivoRia.Agent.Domain.Entities.Test.Interfaces.IAlertGroupItem>), ex);
            }

            try {
                // Works like the alert group list: the feeder request-header flyweights are
                // converted element by element into domain request headers through the mapper's
                // configured element mapping.
                dstActual.SummaryRequestHeaders = context.Mapper.Map<System.Collections.Generic.IList<MivoRia.Agent.Domain.Entities.Test.Interfaces.IRequestHeader>>(src.ListApiRealTimeSummaryRequestHeaders);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.ListApiRealTimeSummaryRequestHeaders), typeof(System.Collections.Generic.IReadOnlyList<MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederAssociatedRequestHeaderFlyweight>).FullName!, src.ListApiRealTimeSummaryRequestHeaders, nameof(IWebHookPublishSettings), nameof(IWebHookPublishSettings.SummaryRequestHeaders), typeof(System.Collections.Generic.IList<MivoRia.Agent.Domain.Entities.Test.Interfaces.IRequestHeader>), ex);
            }

            try {
                // The test name is carried across so the published settings are self-contained.
                dstActual.TestName = context.Mapper.Map<System.String>(src.TestName);
            }
            catch (Serializer.Exceptions.CustomConverterException ex) {
                throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(src.TestName), typeof(System.String).FullName!, src.TestName, nameof(IWebHookPublishSettings), nameof(IWebHookPublishSettings.TestName), typeof(System.String), ex);
            }


			return dst;
		}


		/// <summary>
		/// Follows the same sequence as the trace-route helper: null, then TypeDescriptor, then
		/// Convert.ChangeType. Here it serves the Int32 and DivisionId fields.
		/// </summary>
		private T? ConvertWithTypeConverter<T>(object srcValue) {
			// An unconstrained T? is plain T for value types, so a null source yields 0 for Int32.
			if (srcValue is null) return default;

			var t   = typeof(T);
			var tc  = System.ComponentModel.TypeDescriptor.GetConverter(t);
			// A byte 3 for T = Int32 is not accepted by Int32Converter, so Convert.ChangeType
			// returns 3.
			if (tc.CanConvertFrom(srcValue.GetType())) return (T)tc.ConvertFrom(srcValue)!;
			else return (T)System.Convert.ChangeType(srcValue, typeof(T));
		}
	}
}
