/*
 * Exposes a single parameterless Execute that returns nothing.
 */
namespace MivoRia.Agent.Domain.Entities.Locator.Interfaces;

public interface IExecutableAction
{
    void Execute();
}
