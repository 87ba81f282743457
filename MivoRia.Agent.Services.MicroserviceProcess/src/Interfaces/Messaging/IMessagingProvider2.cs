namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Messaging
{
  /// <summary>
  /// Adds a way to close a channel opened through the provider.
  /// </summary>
  public interface IMessagingProvider2 : IMessagingProvider
  {
    /// <summary>
    /// Closes client channel by shutting down the channel's associated queue.
    /// </summary>
    /// <param name="channel">Client channel to close.</param>
    void CloseChannel( IMessageChannel channel );
  }
}
