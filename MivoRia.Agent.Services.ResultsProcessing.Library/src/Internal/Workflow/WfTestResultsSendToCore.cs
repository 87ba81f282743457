/*
 * Uploads the serialized payload held in the processing context to Core. The context is passed on
 * only when the upload reports success. Context.Payload must already be set, so this step has to
 * run after the step that serializes the results model. Cancellation is checked before sending and
 * propagates unchanged. Exceptions from the uploader, and any non-success outcome, are reported
 * through ThrowFailedProcessingException.
 */
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.ResultsProcessing.Library.Enums;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;

internal sealed class WfTestResultsSendToCore : AbstractWorkflowStep<ResultsProcessingContext>
{
    private readonly ITestResultsCoreUploader _uploader;

    public WfTestResultsSendToCore(
        IWorkflowStep<ResultsProcessingContext> nextStep,
        ICancellationToken cancellationToken,
        ITestResultsCoreUploader uploader)
        : base(nextStep, cancellationToken) =>
        _uploader = uploader ?? throw new ArgumentNullException(nameof(uploader));

    public override void Process(ResultsProcessingContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        SerializedResultsPayload payload = context.Payload ??
                                           throw new ArgumentException(
                                               "A serialized results payload is required.",
                                               nameof(context));

        // Checked before the upload, so a cancelled workflow sends nothing to Core.
        CancellationToken.Token.ThrowIfCancellationRequested();

        CoreUploadResult result;
        string details;

        try
        {
            result = _uploader.Upload(payload, out details);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ThrowFailedProcessingException(
                $"Core upload failed for test {payload.TestId}: {ex.GetType().Name}.");
            // This keeps the catch block from falling through with result unassigned.
            throw;
        }

        // RetryableFailure and NonRetryableFailure are treated alike here. Both are reported with
        // the uploader's details text.
        if (result != CoreUploadResult.Succeeded)
        {
            ThrowFailedProcessingException(
                $"Core rejected test {payload.TestId}. {details}");
        }

        NextStep.Process(context);
    }
}
