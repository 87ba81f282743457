namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// Marks the JSON converters that create locator script entities; they are registered by this mark.
    /// </summary>
    public interface ILocatorConverter
    {
    }
}
