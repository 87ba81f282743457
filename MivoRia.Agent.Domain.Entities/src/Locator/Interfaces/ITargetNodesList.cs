/*
 * Two string lists that name nodes to include and nodes to exclude.
 */
namespace MivoRia.Agent.Domain.Entities.Locator.Interfaces;

public interface ITargetNodesList : ILocatorInterface
{
    IReadOnlyList<string> Include { get; }
    IReadOnlyList<string> Exclude { get; }
}
