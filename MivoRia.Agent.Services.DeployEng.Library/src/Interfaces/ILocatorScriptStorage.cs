namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// The stored locator scripts.
    /// </summary>
    public interface ILocatorScriptStorage : ILocalStorage
    {
        string GetVersionStringFromFileName(string fileName);
    }
}
