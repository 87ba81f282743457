namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// Runs one platform action of a locator script.
    /// </summary>
    public interface IExecutor
    {
        void Execute();
    }
}
