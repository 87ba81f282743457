namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// Reads a locator script entity IT (built as T) from JSON; null when the JSON does not read.
    /// </summary>
    public interface ILocatorJsonSerializer<IT, T>
        where IT : class
        where T : class
    {
        IT Deserialize(string jsonInput);
    }
}
