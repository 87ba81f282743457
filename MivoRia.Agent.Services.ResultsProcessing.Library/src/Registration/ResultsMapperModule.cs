/*
 * Registers with Autofac the converters and mappers that turn monitor test results, browser step
 * data and test envelopes into result models. Most are single shared instances for the container;
 * the generic ResultsMapperFactory and the envelope-to-ResultsModel ResultsMapper get one instance
 * per lifetime scope instead. The browser test-results mapper is also keyed by monitor type so
 * callers can select it by flag.
 */
using System.Collections.Generic;
using Autofac;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.BrowserResults;
using MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.Results;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Registration
{
    public sealed class ResultsMapperModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<EncodedDataBufferTextConverter>()
                .As<IValueConverter<EncodedDataBuffer, string>>()
                .SingleInstance();

            builder.RegisterType<GlobalVariableDictionaryConverter>()
               .As<IValueConverter<IReadOnlyDictionary<string, object?>, IReadOnlyDictionary<string, string>>>()
               .SingleInstance();

            builder.RegisterType<WaterfallRequestResultMapper>()
                .As<IMapper<IMetricItem, WaterfallRequestResultModel>>()
                .SingleInstance();

            builder.RegisterType<BrowserScriptErrorsConverter>()
               .As<IValueConverter<IReadOnlyDictionary<string, object?>, IReadOnlyList<BrowserScriptErrorResultModel>>>()
               .SingleInstance();

            builder.RegisterType<BrowserPageResultMapper>()
                .As<IMapper<IStepResults, BrowserPageResultModel>>()
                .SingleInstance();

            builder.RegisterType<BrowserStepResultsMapper>()
                .As<IMapper<IStepResults, BrowserStepResultsModel>>()
                .SingleInstance();

            // The same singleton is returned for the plain service and for either key, RumTest or
            // RumTestOriginalWebsite; resolving by any other flag finds no keyed registration for
            // this service.
            builder.RegisterType<BrowserMonitorTestResultsMapper>()
                .As<IMapper<IMonitorTestResults, BrowserMonitorTestResultsModel>>()
                .Keyed<IMapper<IMonitorTestResults, BrowserMonitorTestResultsModel>>(AvailableMonitorTypeFlags.RumTest)
                .Keyed<IMapper<IMonitorTestResults, BrowserMonitorTestResultsModel>>(AvailableMonitorTypeFlags.RumTestOriginalWebsite)
                .SingleInstance();

            builder.RegisterType<TestManagementResultsMapper<BrowserMonitorTestResultsModel>>()
                .As<IMapper<MivoRia.Agent.Domain.Entities.Test.Interfaces.ITestManagement, BrowserMonitorTestResultsModel>>()
                .SingleInstance();

            // Registered as an open generic, so IResultsMapperFactory<T> for any T resolves to
            // ResultsMapperFactory<T>, with one instance per closed type per lifetime scope.
            builder.RegisterGeneric(typeof(ResultsMapperFactory<>))
                .As(typeof(IResultsMapperFactory<>))
                .InstancePerLifetimeScope();

            // Per lifetime scope rather than singleton, matching the factory above; within one
            // scope every request for this mapper shares the instance.
            builder.RegisterType<ResultsMapper>()
                .As<IMapper<MivoRia.Agent.Services.Messages.Interfaces.ITestEnvelope, ResultsModel>>()
                .InstancePerLifetimeScope();
        }
    }
}
