/*
 * Builds an ITestManagement from an ISyntheticNodeTest one member at a time. Most members go
 * through the context's mapper. DivisionId, GroupNumber and NodeLocationId go through
 * ConvertWithTypeConverter, and ZoneRegexSettings is constructed directly from three source
 * fields. After all mapped members are set, InternalConvert stamps CreationTime with the current
 * UTC time, so that value comes from the clock, not from the source. Each step catches only
 * CustomConverterException and rethrows it as DtoConversionException, carrying the source member
 * name, a fixed string for its type, the value, and the destination member and type.
 */
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.ValueTypes;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

using AutoMapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
	internal class TestManagementConverter : ITypeConverter<ISyntheticNodeTest, ITestManagement>
	{
		/// <summary>
		/// Used only to create the destination when AutoMapper supplies none.
		/// </summary>
		IDtoEntityFactory _factory;

        /// <summary>
        /// Overwrites CreationTime on every conversion, including on a reused destination.
        /// Converting the same source twice gives two different times.
        /// </summary>
        void ConvertCreationTime(ITestManagementMutable dstMutable) { dstMutable.CreationTime = DateTime.UtcNow; }

		public TestManagementConverter(IDtoEntityFactory factory)
		{
			_factory = factory;
		}

        public ITestManagement Convert(ISyntheticNodeTest src, ITestManagement dst, ResolutionContext context)
        {
            // The destination is created before the null-source check. A null source therefore
            // returns a fresh ITestManagement whose CreationTime was never set.
            if (dst == null)
                dst = _factory.Create<ITestManagement>();

            if (src == null)
                return dst;

            // A destination that is not ITestManagementMutable fails here with an unwrapped
            // InvalidCastException.
            var dstMutable = (ITestManagementMutable)dst;

            // Each try block handles one destination member. A failure stops the conversion at
            // that point, leaving the later members unset.
            try { dstMutable.ActualRuntime = context.Mapper.Map<DateTime>(src.ActualRuntime); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.ActualRuntime), "System.DateTime", src.ActualRuntime, nameof(ITestManagement), nameof(ITestManagement.ActualRuntime), typeof(DateTime), e); }

            try { dstMutable.ActualRuntimeSpanOffset = context.Mapper.Map<TimeSpan>(src.ActualRuntimeSpanOffset); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.ActualRuntimeSpanOffset), "System.TimeSpan", src.ActualRuntimeSpanOffset, nameof(ITestManagement), nameof(ITestManagement.ActualRuntimeSpanOffset), typeof(TimeSpan), e); }

            // Maps to a nullable enum, so an absent script type can stay null on the destination.
            try { dstMutable.ApiTransactionScriptType = context.Mapper.Map<AvailableApiTransactionScriptType?>(src.ApiTransactionScriptType); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.ApiTransactionScriptType), "System.Nullable`1[[MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApiTransactionScriptType, MivoRia.Agent.Domain.Net46, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]", src.ApiTransactionScriptType, nameof(ITestManagement), nameof(ITestManagement.ApiTransactionScriptType), typeof(AvailableApiTransactionScriptType?), e); }

            try { dstMutable.ExpectedRuntime = context.Mapper.Map<DateTime>(src.ExpectedRuntime); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.ExpectedRuntime), "System.DateTime", src.ExpectedRuntime, nameof(ITestManagement), nameof(ITestManagement.ExpectedRuntime), typeof(DateTime), e); }

            // The source is a read-only list and the destination an IList; the mapper produces the
            // destination list, with elements mapped through whatever element maps are configured.
            try { dstMutable.AlertGroupItems = context.Mapper.Map<IList<IAlertGroupItem>>(src.ListAlertGroupItems); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.ListAlertGroupItems), "System.Collections.Generic.IReadOnlyList`1[[MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederAlertGroupItem, MivoRia.Agent.Domain.Net46, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]", src.ListAlertGroupItems, nameof(ITestManagement), nameof(ITestManagement.AlertGroupItems), typeof(IList<IAlertGroupItem>), e); }

            // The recorded source type is Int16, matching the short destination.
            try { dstMutable.ContinuousFrequencyMSec = context.Mapper.Map<short>(src.ContinuousFrequencyMSec); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.ContinuousFrequencyMSec), "System.Int16", src.ContinuousFrequencyMSec, nameof(ITestManagement), nameof(ITestManagement.ContinuousFrequencyMSec), typeof(short), e); }

            // Both dictionaries map from a read-only string-to-int dictionary into a writable
            // IDictionary. Keys and values keep their types.
            try { dstMutable.DictionaryDivisionInsightIndicators = context.Mapper.Map<IDictionary<string, int>>(src.DictionaryDivisionInsightIndicators); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.DictionaryDivisionInsightIndicators), "System.Collections.Generic.IReadOnlyDictionary`2[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Int32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]", src.DictionaryDivisionInsightIndicators, nameof(ITestManagement), nameof(ITestManagement.DictionaryDivisionInsightIndicators), typeof(IDictionary<string, int>), e); }

            try { dstMutable.DictionaryDivisionInsightTracepoints = context.Mapper.Map<IDictionary<string, int>>(src.DictionaryDivisionInsightTracepoints); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.DictionaryDivisionInsightTracepoints), "System.Collections.Generic.IReadOnlyDictionary`2[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Int32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]", src.DictionaryDivisionInsightTracepoints, nameof(ITestManagement), nameof(ITestManagement.DictionaryDivisionInsightTracepoints), typeof(IDictionary<string, int>), e); }

            // Bypasses the mapper. If DivisionId's TypeConverter accepts the source's runtime type
            // it is used; otherwise Convert.ChangeType is tried. Exceptions from either are not
            // CustomConverterException, so they propagate unwrapped.
            try { dstMutable.DivisionId = ConvertWithTypeConverter<DivisionId>(src.DivisionId); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.DivisionId), "System.Int32", src.DivisionId, nameof(ITestManagement), nameof(ITestManagement.DivisionId), typeof(DivisionId), e); }

            // For a byte such as 7, Int32Converter only accepts strings, so the call falls through
            // to Convert.ChangeType, which widens it to the int 7.
            try { dstMutable.GroupNumber = ConvertWithTypeConverter<int>(src.GroupNumber); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.GroupNumber), "System.Byte", src.GroupNumber, nameof(ITestManagement), nameof(ITestManagement.GroupNumber), typeof(int), e); }

            try { dstMutable.IsUsingCloudStorageOverride = context.Mapper.Map<bool>(src.IsUsingCloudStorageOverride); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.IsUsingCloudStorageOverride), "System.Boolean", src.IsUsingCloudStorageOverride, nameof(ITestManagement), nameof(ITestManagement.IsUsingCloudStorageOverride), typeof(bool), e); }

            try { dstMutable.CustomTestDataElements = context.Mapper.Map<IList<ICustomDataElement>>(src.ListCustomTestDataElements); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.ListCustomTestDataElements), "System.Collections.Generic.IReadOnlyList`1[[MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederCustomTestDataElementFlyweight, MivoRia.Agent.Domain.Net46, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]", src.ListCustomTestDataElements, nameof(ITestManagement), nameof(ITestManagement.CustomTestDataElements), typeof(IList<ICustomDataElement>), e); }

            // Flags enum mapping; combined flag bits are carried through by the mapper as a single
            // enum value.
            try { dstMutable.MonitorTypeBitFlags = context.Mapper.Map<Domain.Entities.Hawk.Enumerations.AvailableMonitorTypeFlags>(src.MonitorTypeBitFlags); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.MonitorTypeBitFlags), "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableMonitorTypeFlags", src.MonitorTypeBitFlags, nameof(ITestManagement), nameof(ITestManagement.MonitorTypeBitFlags), typeof(Domain.Entities.Hawk.Enumerations.AvailableMonitorTypeFlags), e); }

            try { dstMutable.ReportWindowTime = context.Mapper.Map<DateTime>(src.ReportWindowTime); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.ReportWindowTime), "System.DateTime", src.ReportWindowTime, nameof(ITestManagement), nameof(ITestManagement.ReportWindowTime), typeof(DateTime), e); }

            try { dstMutable.RunMinutesFrequency = context.Mapper.Map<int>(src.RunMinutesFrequency); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.RunMinutesFrequency), "System.Int32", src.RunMinutesFrequency, nameof(ITestManagement), nameof(ITestManagement.RunMinutesFrequency), typeof(int), e); }

            // Built directly rather than mapped. If this step fails with a
            // CustomConverterException, the error lists all three source member names and values,
            // joined with "; ". Other exceptions from the ZoneRegex constructor propagate
            // unwrapped.
            try { dstMutable.ZoneRegexSettings = new ZoneRegex(src.SelfZonePattern, src.SelfZoneRegexFlag, src.IsSelfZonePatternInRegexFormat); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), $"{nameof(ISyntheticNodeTest.SelfZonePattern)}; {nameof(ISyntheticNodeTest.SelfZoneRegexFlag)}; {nameof(ISyntheticNodeTest.IsSelfZonePatternInRegexFormat)}", "System.String; MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableRegexFlag; System.Boolean", $"{src.SelfZonePattern}; {src.SelfZoneRegexFlag}; {src.IsSelfZonePatternInRegexFormat}", nameof(ITestManagement), nameof(ITestManagement.ZoneRegexSettings), typeof(ZoneRegex?), e); }

            // The source member is SyntheticLocationId while the destination is NodeLocationId.
            // The error records the source name so it can be traced back.
            try { dstMutable.NodeLocationId = ConvertWithTypeConverter<LocationId>(src.SyntheticLocationId); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.SyntheticLocationId), "System.Int16", src.SyntheticLocationId, nameof(ITestManagement), nameof(ITestManagement.NodeLocationId), typeof(LocationId), e); }

            try { dstMutable.TestTypeId = context.Mapper.Map<Domain.Entities.Hawk.Enumerations.AvailableTestType>(src.TestTypeId); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.TestTypeId), "MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableTestType", src.TestTypeId, nameof(ITestManagement), nameof(ITestManagement.TestTypeId), typeof(Domain.Entities.Hawk.Enumerations.AvailableTestType), e); }

            // The member names differ: ListNodeToNodeInfo on the source becomes MultiTestInfo on
            // the destination.
            try { dstMutable.MultiTestInfo = context.Mapper.Map<IList<IMultiTestType>>(src.ListNodeToNodeInfo); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.ListNodeToNodeInfo), "System.Collections.Generic.IReadOnlyList`1[[MivoRia.Agent.Domain.Entities.Hawk.Interfaces.INodeToNodeInfo, MivoRia.Agent.Domain.Net46, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]", src.ListNodeToNodeInfo, nameof(ITestManagement), nameof(ITestManagement.MultiTestInfo), typeof(IList<IMultiTestType>), e); }

            try { dstMutable.Labels = context.Mapper.Map<IList<ILabel>>(src.ListLabels); }
            catch (CustomConverterException e) { throw new DtoConversionException(nameof(ISyntheticNodeTest), nameof(ISyntheticNodeTest.ListLabels), "System.Collections.Generic.IReadOnlyList`1[[MivoRia.Agent.Domain.Entities.Hawk.Interfaces.IFeederLabel, MivoRia.Agent.Domain.Net46, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]", src.ListLabels, nameof(ITestManagement), nameof(ITestManagement.Labels), typeof(IList<ILabel>), e); }
            // Runs only after every mapped member succeeded, so CreationTime is stamped last.
            InternalConvert(src, context, ref dstMutable);
            return dst;
        }

        /// <summary>
        /// Same conversion rule as in the sibling converters. A null input yields default(T), for
        /// example 0 for int.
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
        /// Unlike the sibling converters, this only sets CreationTime; there is no static Convert
        /// to share.
        /// </summary>
        void InternalConvert(ISyntheticNodeTest src, ResolutionContext context, ref ITestManagementMutable dstMutable) => ConvertCreationTime(dstMutable);
	}
}
