/*
 * Contracts for a message carrying a current locator version string and file timestamp, and a
 * factory that builds it from just those values.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng;

public interface ISubscribeToLocatorScriptsMessage : IMessage
{
    string CurrentLocatorVersionString { get; }
    DateTime CurrentLocatorFileTimestamp { get; }
}

public interface ISubscribeToLocatorScriptsMessageFactory
{
    ISubscribeToLocatorScriptsMessage Create(string currentLocatorVersionString, DateTime currentLocatorFileTimestamp);
}
