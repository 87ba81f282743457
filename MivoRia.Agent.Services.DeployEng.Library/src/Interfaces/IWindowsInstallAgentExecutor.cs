namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// Installs a downloaded agent package (resolved with its file name).
    /// </summary>
    public interface IWindowsInstallAgentExecutor : IExecutor
    {
    }
}
