/*
 * Declares a selector that picks the legacy or Harmony processing route for a test envelope.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Enums;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;

internal interface IResultsProcessingRouteSelector
{
    ResultsProcessingRoute SelectRoute(ITestEnvelope envelope);
}
