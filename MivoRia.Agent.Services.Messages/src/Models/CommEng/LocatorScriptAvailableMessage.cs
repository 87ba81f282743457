/*
 * Concrete locator-script-available message whose properties are settable, so an instance from the
 * parameterless constructor can be populated afterwards; StatusMessage is always null.
 */
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.Messages.Models.CommEng;

internal class LocatorScriptAvailableMessage : Message, ILocatorScriptAvailableMessage
{
    public byte[] Content { get; set; }
    public string Filename { get; set; }
    public DateTime FileTimestamp { get; set; }
    public string StatusMessage => null;

    public LocatorScriptAvailableMessage()
    {
    }

    /// <summary>
    /// microserviceDirectory.CommEng is handed to the base along with the destination, so callers
    /// supply only the destination and the script payload.
    /// </summary>
    public LocatorScriptAvailableMessage(IMicroserviceDirectory microserviceDirectory, MicroserviceAddress destination, byte[] content, string filename, DateTime fileTimestamp)
        : base(typeof(LocatorScriptAvailableMessage), microserviceDirectory.CommEng, destination)
    {
        Content = content;
        Filename = filename;
        FileTimestamp = fileTimestamp;
    }
}
