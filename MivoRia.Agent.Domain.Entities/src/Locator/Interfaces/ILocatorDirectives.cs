
/*
 * Pairs a Signature string with the directives it accompanies.
 */
namespace MivoRia.Agent.Domain.Entities.Locator.Interfaces;

public interface ILocatorDirectives : ILocatorInterface
{
    string Signature { get; }
    IDirectivesDirectives Directives { get; }
}
