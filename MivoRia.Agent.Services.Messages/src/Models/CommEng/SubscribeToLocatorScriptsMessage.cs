/*
 * Concrete subscription message holding a locator version string and file timestamp, which the
 * parameterless constructor leaves at their defaults for later population.
 */
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.Messages.Models.CommEng;

internal class SubscribeToLocatorScriptsMessage : Message, ISubscribeToLocatorScriptsMessage
{
    public string CurrentLocatorVersionString { get; set; }
    public DateTime CurrentLocatorFileTimestamp { get; set; }

    public SubscribeToLocatorScriptsMessage()
    {
    }

    /// <summary>
    /// The base receives only the message type and receiverOwner, and no directory lookup happens
    /// here.
    /// </summary>
    public SubscribeToLocatorScriptsMessage(MicroserviceAddress receiverOwner,
        string currentLocatorVersionString, DateTime currentLocatorFileTimestamp)
        : base(typeof(SubscribeToLocatorScriptsMessage), receiverOwner)
    {
        CurrentLocatorVersionString = currentLocatorVersionString;
        CurrentLocatorFileTimestamp = currentLocatorFileTimestamp;
    }
}
