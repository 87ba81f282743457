namespace MivoRia.Agent.Services.TestEng.Legacy.Interfaces
{
    /// <summary>
    /// This is track of type <see cref="INotifyNetworkOutage"/> creation.
    /// The method used for creation is controlled so the creation
    /// depends on current set of policies.
    /// </summary>
    public interface INotifyNetworkOutageFactory
    {
        /// <summary>
        /// Create an instance of <see cref="INotifyNetworkOutage"/>.
        /// </summary>
        INotifyNetworkOutage2 Create();
    }
}
