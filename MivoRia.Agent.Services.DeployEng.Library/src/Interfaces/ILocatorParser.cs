namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// Turns a locator script into the chain of tasks for this machine and platform; null when none applies.
    /// </summary>
    public interface ILocatorParser
    {
        ILocatorTask CreateLocatorTask(string jsonLocatorScript, string fileName);
    }
}
