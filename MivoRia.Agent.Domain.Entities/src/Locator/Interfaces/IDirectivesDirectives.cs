
/*
 * Groups the directive sections: name aliases, include sources, target nodes and per-platform
 * directives keyed by string.
 */
namespace MivoRia.Agent.Domain.Entities.Locator.Interfaces;

public interface IDirectivesDirectives : ILocatorInterface
{
    IReadOnlyDictionary<string, IReadOnlyList<string>> Aliases { get; }
    IReadOnlyList<ILocatorIncludeSource> Includes { get; }
    ITargetNodesList Nodes { get; }
    IReadOnlyDictionary<string, IPlatformTypeDirectives> Platforms { get; }
}
