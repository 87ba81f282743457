namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// The stored agent installers; the latest information is that of the installed agent.
    /// </summary>
    public interface IAgentInstallStorage : ILocalStorage
    {
        string GetVersionStringFromFileName(string fileName);
    }
}
