namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
#pragma warning disable 1591
    /// <summary>
    /// Both the context factory and the web-driver factory take this to decide what to build.
    /// </summary>
    internal enum TestExecutionMode
    {
        NonBrowserSingleUrl,
        Transactional
    }
#pragma warning restore 1591
}
