/*
 * One script error seen on a page: its code, message, source URL and line, plus a repeat count.
 */
namespace MivoRia.Agent.Domain.Models.Results;

public class BrowserScriptErrorResultModel
{
    public int CountRepeats { get; internal set; }
    public int ErrorCode { get; internal set; }
    public int LineNumber { get; internal set; }
    public string? Message { get; internal set; }
    public string? Url { get; internal set; }
}
