
/*
 * Has the same members as the type level except Variants, so a variant cannot hold further
 * variants. Its Versions map to target directives.
 */
namespace MivoRia.Agent.Domain.Entities.Locator.Interfaces;

public interface IPlatformVariantDirectives : ILocatorInterface
{
    IReadOnlyList<IPlatformAction> Actions { get; }
    IReadOnlyDictionary<string, IPlatformArchitectureDirectives> Architectures { get; }
    IReadOnlyList<IPlatformAction> PreActions { get; }
    IReadOnlyList<IPlatformAction> PostActions { get; }
    IReadOnlyDictionary<string, IPlatformTargetDirectives> Versions { get; }
}
