using MivoRia.Agent.Domain.Entities.Hawk.Agent.Models;
using MivoRia.Agent.Domain.Entities.Locator.Serializers;
using MivoRia.Agent.Domain.ValueTypes.Agent;
using MivoRia.Agent.Domain.ValueTypes.Directives;
using MivoRia.Agent.Domain.ValueTypes.Locator;
using MivoRia.Agent.Domain.ValueTypes.Name;

namespace MivoRia.Agent.Domain.Entities.Locator.Interfaces;

/// <summary>
/// Root of the locator directives. Platforms are keyed by name, and Aliases map one name to
/// several.
/// </summary>
public interface IDirectivesDirectives : ILocatorInterface
{
    IReadOnlyDictionary<string, IReadOnlyList<string>> Aliases { get; }
    IReadOnlyList<ILocatorIncludeSource> Includes { get; }
    ITargetNodesList Nodes { get; }
    IReadOnlyDictionary<string, IPlatformTypeDirectives> Platforms { get; }
}
