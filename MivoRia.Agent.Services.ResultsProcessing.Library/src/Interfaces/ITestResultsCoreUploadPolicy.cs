/*
 * Exposes the longest time, in milliseconds, to wait for Core to acknowledge uploaded test
 * results.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;

internal interface ITestResultsCoreUploadPolicy
{
    [PolicyDescription(
        "Maximum milliseconds to wait for the Core acknowledgement after sending test results.")]
    int CoreUploadResponseTimeoutMilliseconds { get; }
}
