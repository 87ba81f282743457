/*
 * One string setting that names the destination address for this forwarding step.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface IWfTestResultsTempForwardToEngToolPolicy {

        string DestinationAddress { get; }
    }
}
