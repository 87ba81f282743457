/*
 * Describes one action by id, name and description, with parameters as string-to-string-list
 * dictionaries.
 */
namespace MivoRia.Agent.Domain.Entities.Locator.Interfaces;

public interface IPlatformAction : ILocatorInterface
{
    string Description { get; }
    string Id { get; }
    string Name { get; }
    IList<IDictionary<string, IList<string>>> Parameters { get; }
}
