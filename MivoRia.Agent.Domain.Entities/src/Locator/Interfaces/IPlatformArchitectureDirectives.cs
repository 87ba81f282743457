
/*
 * Holds only the action list stored under one architecture key.
 */
namespace MivoRia.Agent.Domain.Entities.Locator.Interfaces;

public interface IPlatformArchitectureDirectives : ILocatorInterface
{
    IReadOnlyList<IPlatformAction> Actions { get; }
}
