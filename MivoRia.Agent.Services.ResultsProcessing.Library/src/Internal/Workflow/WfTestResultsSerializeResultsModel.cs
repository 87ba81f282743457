/*
 * Turns the results model in the processing context into bytes for upload. The model is first
 * mapped to the back-end Results object. That object is then serialized with the binary
 * serializer. The bytes are packed with the model's test id, id type and division, plus the
 * monitor type read from the mapped object. The next step receives a copy of the context with
 * Payload set; the incoming context is left unchanged.
 */
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Foundation.Serialization.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;

internal sealed class WfTestResultsSerializeResultsModel : AbstractWorkflowStep<ResultsProcessingContext>
{
    private readonly IMapper<ResultsModel, Results> _resultsMapper;
    private readonly IBinarySerializer<Results> _resultsSerializer;

    public WfTestResultsSerializeResultsModel(
        IWorkflowStep<ResultsProcessingContext> resultsModelNextStep,
        ICancellationToken cancellationToken,
        IMapper<ResultsModel, Results> resultsMapper,
        IBinarySerializer<Results> resultsSerializer)
        : base(resultsModelNextStep, cancellationToken)
    {
        _resultsMapper = resultsMapper ?? throw new ArgumentNullException(nameof(resultsMapper));
        _resultsSerializer = resultsSerializer ?? throw new ArgumentNullException(nameof(resultsSerializer));
    }

    public override void Process(ResultsProcessingContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        // A context without a results model is rejected before any mapping is done.
        ArgumentNullException.ThrowIfNull(context.ResultsModel);

        CancellationToken.Token.ThrowIfCancellationRequested();

        var results = _resultsMapper.Map(context.ResultsModel);
        // A mapper that returns null stops the step here instead of passing null to the
        // serializer.
        ArgumentNullException.ThrowIfNull(results);

        var payload = _resultsSerializer.Serialize(results);
        // The monitor type comes from the mapped Results object, not from the source model.
        var monitorType = results.MonitorTypeValue;

        // The test id is cast to long for the payload, while its IdType is kept in a separate
        // field. Without IdType, the number on its own would not show which kind of id it is.
        var serializedPayload = new SerializedResultsPayload(
            payload,
            context.ResultsModel.TestId.IdType,
            (long)context.ResultsModel.TestId,
            context.ResultsModel.DivisionId,
            monitorType);

        // The with expression creates a new context instance carrying the payload. Later steps,
        // such as the Core upload, must use this instance to see Payload.
        NextStep.Process(context with { Payload = serializedPayload });
    }
}
