/*
 * Classifies the outcome of a Core upload as success, a retryable failure or a non-retryable
 * failure.
 */
namespace MivoRia.Agent.Services.ResultsProcessing.Library.Enums;

internal enum CoreUploadResult
{
    Succeeded = 0,
    RetryableFailure = 1,
    NonRetryableFailure = 2
}
