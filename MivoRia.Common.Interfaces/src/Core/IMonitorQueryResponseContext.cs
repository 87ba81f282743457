namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// Controls the HTTP response from a monitor handler: headers, content type, status code and
    /// redirect.
    /// </summary>
    public interface IMonitorQueryResponseContext
    {
        string RequestHost { get; }
        void SetHeader(string name, string value);
        void SetContentType(string mimeType, string charset = "utf-8");
        void SetStatusCode(int statusCode);
        void Redirect(string url);
        /// <summary>The format of the answer; HTML unless the context says otherwise.</summary>
        MonitorFormat Format => MonitorFormat.Html;
    }
}
