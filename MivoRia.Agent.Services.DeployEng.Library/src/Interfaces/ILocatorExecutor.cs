namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// Runs the platform actions of a chain of locator tasks.
    /// </summary>
    public interface ILocatorExecutor
    {
        void Execute(ILocatorTask locatorTask);
    }
}
