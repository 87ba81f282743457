/*
 * Names the two results-processing routes a selector can choose between.
 */
namespace MivoRia.Agent.Services.ResultsProcessing.Library.Enums;

internal enum ResultsProcessingRoute
{
    Legacy = 0,
    Harmony = 1
}
