namespace MivoRia.Agent.Services.TestEng.Legacy.Interfaces
{
    /// <summary>
    /// This is track of type <see cref="ITestResultsFilter"/> creation.
    /// The method used for creation is controlled so the creation
    /// depends on current set of policies.
    /// </summary>
    public interface INetworkOutageDetectorFilterFactory
    {
        /// <summary>
        /// Create an instance of <see cref="ITestResultsFilter"/>.
        /// </summary>
        ITestResultsFilter Create();
    }
}
