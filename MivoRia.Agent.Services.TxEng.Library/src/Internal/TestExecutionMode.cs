namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
#pragma warning disable 1591
    /// <summary>
    /// Both the context factory and the web-driver factory take this to decide what to build.
    /// </summary>
    internal enum TestExecutionMode
    {
        NonBrowserSingleUrl,
        Transactional,
        // Test context kinds chosen by TxEngModel: a single URL test, or a script run by the interpreter.
        Single,
        Multi
    }
#pragma warning restore 1591
}
