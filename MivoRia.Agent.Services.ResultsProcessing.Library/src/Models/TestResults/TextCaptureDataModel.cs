/*
 * One text capture: request and response headers, response content with a JSON-escaped flag, SSL
 * certificate data and a sub-ID.
 */
namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestResults;

public class TextCaptureDataModel
{
    public bool IsResponseContentJsonEscaped { get; internal set; }
    public int SubId { get; internal set; }
    public string RequestHeaders { get; internal set; }
    public string ResponseHeaders { get; internal set; }
    public string ResponseContent { get; internal set; }
    public string SslCertificateData { get; internal set; }
}
