/*
 * Top-level container for monitor results and captures; both lists start empty. Monitor results
 * are typed as the abstract base, so any derived result type fits.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestResults;

public class ResultsModel
{
    public IReadOnlyList<MonitorTestResultsModel> MonitorResults { get; internal set; }
    public IReadOnlyList<CaptureDataModel> Captures { get; internal set; }

    public ResultsModel()
    {
        this.MonitorResults = [];
        this.Captures = [];
    }
}
