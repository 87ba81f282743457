/*
 * Picks the results processor for an envelope. It asks the route selector for a route, then
 * resolves the matching named IResultsProcessor registration from the injected Autofac lifetime
 * scope. Each call therefore resolves according to that registration's lifetime.
 */
using Autofac;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Enums;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal;

/// <summary>
/// Supplies the results processing implementation for a test envelope.
/// </summary>
internal class ResultsProcessorFactory : IResultsProcessorFactory
{
    public ResultsProcessorFactory(ILifetimeScope scope,
        IResultsProcessingRouteSelector routeSelector)
    {
        System.ArgumentNullException.ThrowIfNull(scope);
        System.ArgumentNullException.ThrowIfNull(routeSelector);

        Scope = scope;
        RouteSelector = routeSelector;
    }

        private ILifetimeScope Scope { get; }

        private IResultsProcessingRouteSelector RouteSelector { get; }

        public IResultsProcessor Create(ITestEnvelope testEnvelope)
    {
        System.ArgumentNullException.ThrowIfNull(testEnvelope);

        ResultsProcessingRoute selection = RouteSelector.SelectRoute(testEnvelope);
        // Any route other than Harmony maps to "LegacyWorkflow". Both names must match the keys
        // used at registration, or ResolveNamed throws.
        string key = selection == ResultsProcessingRoute.Harmony ? "HarmonyWorkflow" : "LegacyWorkflow";
        return Scope.ResolveNamed<IResultsProcessor>(key);
    }
}
