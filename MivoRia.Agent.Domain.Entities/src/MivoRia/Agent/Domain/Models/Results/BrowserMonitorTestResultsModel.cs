/*
 * Browser-specific result. It adds the browser version, certificate details, target URL and
 * per-step results to the fields inherited from MonitorTestResultsModel.
 */
namespace MivoRia.Agent.Domain.Models.Results;

public class BrowserMonitorTestResultsModel : MonitorTestResultsModel
{
    public string? BrowserVersion { get; internal set; } = null!;
    public SslCertificateInfoModel? SslCertificateInfo { get; internal set; } = null!;
    /// <summary>
    /// StepResults starts as an empty list rather than null.
    /// </summary>
    public IReadOnlyList<BrowserStepResultsModel> StepResults { get; internal set; } = Array.Empty<BrowserStepResultsModel>();
    public string? TargetUrl { get; internal set; }
}
