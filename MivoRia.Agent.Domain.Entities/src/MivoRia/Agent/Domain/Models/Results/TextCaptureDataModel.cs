/*
 * One text capture holding request and response headers, the response body and certificate data.
 * IsResponseContentJsonEscaped marks whether ResponseContent is stored JSON-escaped.
 */
namespace MivoRia.Agent.Domain.Models.Results;

public class TextCaptureDataModel
{
    public bool IsResponseContentJsonEscaped { get; internal set; }
    public int SubId { get; internal set; }
    public string? RequestHeaders { get; internal set; }
    public string? ResponseHeaders { get; internal set; }
    public string? ResponseContent { get; internal set; }
    public string? SslCertificateData { get; internal set; }
}
