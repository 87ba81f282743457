/*
 * Exposes three read-only strings as parameters for a set-header command.
 */
namespace MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities
{
    public interface ISetHeaderCommandParameters
    {
        string Name { get; }

        string Value { get; }

        string ChildRegex { get; }
    }
}
