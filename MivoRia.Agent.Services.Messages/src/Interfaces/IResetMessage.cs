namespace MivoRia.Agent.Services.Messages.Interfaces
{
    /// <summary>
    /// Control message that resets the receiving microservice's running configuration to its
    /// starting position and clears buffered data.
    /// </summary>
    [MessageDescription("Control message that resets the receiving microservice's running configuration to its starting position and clears buffered data.")]
    [MessageStyle(MessageDirection.Inbound, MessageVisibility.External)]
    public interface IResetMessage : IMessage
    {
    }
}
