/*
 * Declares an uploader that sends a serialized results payload to Core and returns the outcome,
 * with details.
 */
using MivoRia.Agent.Services.ResultsProcessing.Library.Enums;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;

internal interface ITestResultsCoreUploader
{
    CoreUploadResult Upload(
        SerializedResultsPayload payload,
        out string details);
}
