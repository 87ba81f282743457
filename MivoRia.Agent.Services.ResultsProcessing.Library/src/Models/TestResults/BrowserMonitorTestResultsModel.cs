/*
 * Holds the results of one browser monitor run. It adds a target URL, per-step results and
 * optional SSL certificate details to the shared monitor result fields.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestResults;

public class BrowserMonitorTestResultsModel : MonitorTestResultsModel
{
    public string TargetUrl { get; internal set; }
    public IReadOnlyList<BrowserStepResultsModel> StepResults { get; internal set; }
    public SslCertificateInfoModel SslCertificateInfo { get; internal set; }

    public BrowserMonitorTestResultsModel()
    {
        this.StepResults = [];
    }
}
