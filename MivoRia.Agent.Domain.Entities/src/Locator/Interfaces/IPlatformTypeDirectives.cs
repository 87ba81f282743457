
/*
 * Top platform level. It has the same action, pre-action, post-action and architecture members as
 * the variant level, plus a Variants map, and each entry in Versions maps to an
 * IPlatformTargetDirectives.
 */
namespace MivoRia.Agent.Domain.Entities.Locator.Interfaces;

public interface IPlatformTypeDirectives : ILocatorInterface
{
    IReadOnlyList<IPlatformAction> Actions { get; }
    IReadOnlyDictionary<string, IPlatformArchitectureDirectives> Architectures { get; }
    IReadOnlyList<IPlatformAction> PreActions { get; }
    IReadOnlyList<IPlatformAction> PostActions { get; }
    IReadOnlyDictionary<string, IPlatformVariantDirectives> Variants { get; }
    IReadOnlyDictionary<string, IPlatformTargetDirectives> Versions { get; }
}
