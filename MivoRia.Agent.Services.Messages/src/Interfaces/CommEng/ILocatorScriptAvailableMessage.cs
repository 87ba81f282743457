/*
 * Contracts for the message that delivers a locator script's bytes, filename and timestamp to a
 * destination microservice, plus the factory that builds it.
 */
namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng;

public interface ILocatorScriptAvailableMessage : IMessage
{
    byte[] Content { get; }
    string Filename { get; }
    DateTime FileTimestamp { get; }
    string StatusMessage { get; }
}

public interface ILocatorScriptAvailableMessageFactory
{
    ILocatorScriptAvailableMessage Create(MicroserviceAddress destination, byte[] locatorScriptContent, string locatorScriptFilename, DateTime locatorScriptFileTimestamp);
}
