/*
 * Describes one step of a browser monitor run: its index and name, its page metrics, its request
 * waterfall and any step error.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestResults;

public class BrowserStepResultsModel
{
    public int StepIndex { get; internal set; }
    public string Name { get; internal set; }
    public BrowserPageResultModel PageResult { get; internal set; }
    public IReadOnlyList<WaterfallRequestResultModel> WaterfallRequestResults { get; internal set; }
    public string ErrorMessage { get; internal set; }

    public BrowserStepResultsModel()
    {
        // The waterfall list starts empty.
        this.WaterfallRequestResults = [];
    }
}
