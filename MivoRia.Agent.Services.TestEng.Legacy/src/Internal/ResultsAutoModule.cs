/*
 * Registers with Autofac the Results binary serializer and the mappers that turn domain results
 * models into back-end results objects. Each is registered as a single instance shared within the
 * container.
 */
using Autofac;

using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Foundation.Serialization.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.Mappers;
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal sealed class ResultsAutoModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ResultsBinarySerializer>().As<IBinarySerializer<Results>>().SingleInstance();
            builder.RegisterType<ResultsModelToResultsMapper>().As<IMapper<ResultsModel, Results>>().SingleInstance();
            // Each mapper is resolved by its IMapper source and target pair, so only one
            // registration per pair is expected here.
            builder.RegisterType<BrowserMonitorResultsMapper>().As<IMapper<BrowserMonitorTestResultsModel, SyntheticNodeTestResultsData>>().SingleInstance();
            builder.RegisterType<BrowserStepResultsMapper>().As<IMapper<BrowserStepResultsModel, SyntheticNodeTestResultsData>>().SingleInstance();
            // This mapper maps a whole list of script error models into one dictionary object, not
            // one item at a time.
            builder.RegisterType<BrowserScriptErrorResultsMapper>().As<IMapper<IReadOnlyList<BrowserScriptErrorResultModel>, SyntheticNodeScriptErrorDictionary>>().SingleInstance();
            builder.RegisterType<BrowserPageResultsMapper>().As<IMapper<BrowserPageResultModel, SyntheticNodeTestResultsData>>().SingleInstance();
            builder.RegisterType<WaterfallRequestMapper>().As<IMapper<WaterfallRequestResultModel, SyntheticNodeWaterfallMetric>>().SingleInstance();
        }
    }
}
