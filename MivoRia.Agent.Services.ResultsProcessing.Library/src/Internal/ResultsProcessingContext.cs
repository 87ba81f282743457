/*
 * Carries a results model together with its serialized payload as one record.
 */
using MivoRia.Agent.Domain.Models.Results;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal;

internal record ResultsProcessingContext(ResultsModel ResultsModel, SerializedResultsPayload Payload);
