namespace MivoRia.Agent.Services.Messages.Interfaces
{
    /// <summary>
    /// Control message that causes the receiving microservice to stop its operations.
    /// </summary>
    [MessageDescription("Control message that causes the receiving microservice to shut down its operations.")]
    [MessageStyle(MessageDirection.Inbound, MessageVisibility.External)]
    public interface IStopMessage : IMessage
    {
    }
}
