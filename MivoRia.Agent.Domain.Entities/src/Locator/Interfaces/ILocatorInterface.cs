namespace MivoRia.Agent.Domain.Entities.Locator.Interfaces;

/// <summary>
/// Common base of the locator directive entities; marks them as parts of a locator document.
/// </summary>
public interface ILocatorInterface
{
}
