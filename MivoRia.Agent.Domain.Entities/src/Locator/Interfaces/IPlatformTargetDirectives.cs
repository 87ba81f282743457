
/*
 * Holds action, pre-action and post-action lists and per-architecture directives. It has no
 * Variants or Versions map, so nesting stops here.
 */
namespace MivoRia.Agent.Domain.Entities.Locator.Interfaces;

public interface IPlatformTargetDirectives : ILocatorInterface
{
    IReadOnlyList<IPlatformAction> Actions { get; }
    IReadOnlyDictionary<string, IPlatformArchitectureDirectives> Architectures { get; }
    IReadOnlyList<IPlatformAction> PreActions { get; }
    IReadOnlyList<IPlatformAction> PostActions { get; }
}
