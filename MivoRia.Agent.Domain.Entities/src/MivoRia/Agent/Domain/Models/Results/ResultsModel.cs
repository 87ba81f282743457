/*
 * Top-level results for one test in a division. It holds monitor results typed by the abstract
 * base, so subclasses such as browser results fit in one list, plus the related captures.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Domain.Models.Results;

public class ResultsModel
{
    public TestId TestId { get; internal set; }
    public int DivisionId { get; internal set; }
    public IReadOnlyList<MonitorTestResultsModel> MonitorResults { get; internal set; } = Array.Empty<MonitorTestResultsModel>();
    public IReadOnlyList<CaptureDataModel> Captures { get; internal set; } = Array.Empty<CaptureDataModel>();
}
