namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    /// <summary>
    /// Policy Interface for TestResultsTempForwardToEngToolFactory.
    /// </summary>
    internal interface IWfTestResultsTempForwardToEngToolPolicy
    {
        /// <summary>
        /// Address that results are forwarded to.
        /// </summary>
        string DestinationAddress { get; }
    }
}
