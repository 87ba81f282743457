using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.Messages.Models.CommEng;

/// <summary>
/// Creates the locator script messages: the DeployEng subscription to CommEng, and the scripts
/// CommEng hands on (the sender of those is always CommEng).
/// </summary>
internal class DeployEngMessagesFactory : ISubscribeToLocatorScriptsMessageFactory, ILocatorScriptAvailableMessageFactory
{
    private IMicroserviceDirectory _MicroserviceDirectory { get; }

    public DeployEngMessagesFactory(IMicroserviceDirectory microserviceDirectory)
    {
        _MicroserviceDirectory = microserviceDirectory;
    }

    /// <summary>
    /// A subscription is always addressed to CommEng.
    /// </summary>
    ISubscribeToLocatorScriptsMessage ISubscribeToLocatorScriptsMessageFactory.Create(string currentLocatorVersionString, DateTime currentLocatorFileTimestamp)
    {
        return new SubscribeToLocatorScriptsMessage(_MicroserviceDirectory.CommEng, currentLocatorVersionString, currentLocatorFileTimestamp);
    }

    ILocatorScriptAvailableMessage ILocatorScriptAvailableMessageFactory.Create(MicroserviceAddress destination, byte[] locatorScriptContent, string locatorScriptFilename, DateTime locatorScriptFileTimestamp)
    {
        // Empty content is allowed; only null is rejected.
        if (locatorScriptContent == null) throw new ArgumentNullException(nameof(locatorScriptContent));
        // The file name must contain a non-whitespace character.
        if (string.IsNullOrWhiteSpace(locatorScriptFilename)) throw new ArgumentException("Must be a file name", nameof(locatorScriptFilename));
        return new LocatorScriptAvailableMessage(_MicroserviceDirectory, destination, locatorScriptContent, locatorScriptFilename, locatorScriptFileTimestamp);
    }
}
