/*
 * Builds an ITestManagement from an ISyntheticNodeTest for AutoMapper. The destination is reused
 * or resolved from the Autofac scope, then filled through its mutable interface. Plain fields are
 * copied, list fields are mapped into the existing destination collections through the same
 * mapping context, dictionaries are rebuilt, and identifiers are wrapped in value types.
 * Conversions that throw fall back to default values instead of failing the whole mapping.
 */
using System.Linq;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.ValueTypes;
using AutoMapper;
using Autofac;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Hawk.Agent.Dto.Converters
{
    class TestManagementConverter :
        ITypeConverter<ISyntheticNodeTest, ITestManagement>
    {
        #region private fields

        private ILifetimeScope _globalScope;

        #endregion

        public TestManagementConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public ITestManagement Convert(ISyntheticNodeTest src, ITestManagement dst, ResolutionContext context)
        {
            if (dst == null) dst = _globalScope.Resolve<ITestManagement>();

            if (src == null) return dst;

            var d = (ITestManagementMutable)dst;

            d.ActualRuntime             = src.ActualRuntime;
            d.ActualRuntimeSpanOffset   = src.ActualRuntimeSpanOffset;
            d.ApiTransactionScriptType  = src.ApiTransactionScriptType;
            d.ExpectedRuntime           = src.ExpectedRuntime;

            // The current destination collection is passed as the mapping target, and whatever Map
            // returns is stored back on the destination.
            d.AlertGroupItems           = context.Mapper.Map(src.ListAlertGroupItems,
                                                             d.AlertGroupItems);

            // A null source dictionary leaves the destination's value untouched; otherwise
            // ToDictionary builds a new dictionary, and a repeated key would throw.
            if (src.DictionaryDivisionInsightIndicators != null)
                d.DictionaryDivisionInsightIndicators = src.DictionaryDivisionInsightIndicators.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            if (src.DictionaryDivisionInsightTracepoints != null)
                d.DictionaryDivisionInsightTracepoints = src.DictionaryDivisionInsightTracepoints.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // Any exception from the cast or the DivisionId constructor is swallowed and the
            // default DivisionId is stored; the same pattern covers GroupNumber and NodeLocationId
            // below.
            try { d.DivisionId = new DivisionId((long)src.DivisionId); }
            catch { d.DivisionId = default(DivisionId); }

            try { d.GroupNumber = (int)src.GroupNumber; }
            catch { d.GroupNumber = default(int);}

            d.IsUsingCloudStorageOverride       = src.IsUsingCloudStorageOverride;

            d.CustomTestDataElements            = context.Mapper.Map(src.ListCustomTestDataElements,
                                                                     d.CustomTestDataElements);

            d.MonitorTypeBitFlags               = src.MonitorTypeBitFlags;
            d.ReportWindowTime                  = src.ReportWindowTime;
            // ZoneRegex takes the pattern, its regex flag and whether the pattern is in regex
            // form, in that order.
            d.ZoneRegexSettings                 = new ZoneRegex(src.SelfZonePattern,
                                                                src.SelfZoneRegexFlag,
                                                                src.IsSelfZonePatternInRegexFormat);

            try { d.NodeLocationId              = new LocationId((long)src.SyntheticLocationId); }
            catch { d.NodeLocationId            = default(LocationId); }

            d.TestTypeId                        = src.TestTypeId;

            return dst;
        }

        #region private methods

        private T ConvertWithTypeConverter<T>(object srcValue)
        {
            if (srcValue == null) return default(T);
            return (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(srcValue);
        }

        #endregion
    }
}
