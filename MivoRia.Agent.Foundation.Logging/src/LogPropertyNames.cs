/*
 * Property names shared across logging. Each constant equals its own identifier except the two
 * header names, which are RequestHeaders and ResponseHeaders. OrderedLogDisplayProperties fixes a
 * display order for 13 of the 15 names and leaves out LogSource and ClassName. Its order differs
 * from the declarations, for example MonitorSetId comes before TestId and PreviousUrl before Url.
 */
namespace MivoRia.Agent.Foundation.Logging;

public static class LogPropertyNames {

    public const string LogSource = nameof(LogSource);
    public const string ClassName = nameof(ClassName);
    public const string Category = nameof(Category);
    public const string TestId = nameof(TestId);
    public const string ChildTestId = nameof(ChildTestId);
    public const string MonitorSetId = nameof(MonitorSetId);
    public const string ReportWindowTime = nameof(ReportWindowTime);
    public const string ServerFamily = nameof(ServerFamily);
    public const string MessageId = nameof(MessageId);
    public const string Url = nameof(Url);
    public const string PreviousUrl = nameof(PreviousUrl);
    public const string HttpCode = nameof(HttpCode);
    public const string HttpResponseHeaders = "ResponseHeaders";
    public const string HttpRequestHeaders = "RequestHeaders";
    public const string Status = nameof(Status);

    public static readonly IReadOnlyList<string> OrderedLogDisplayProperties = [
        Category,
        MonitorSetId,
        TestId,
        ChildTestId,
        ReportWindowTime,
        ServerFamily,
        MessageId,
        PreviousUrl,
        Url,
        HttpCode,
        HttpRequestHeaders,
        HttpResponseHeaders,
        Status
    ];
}
