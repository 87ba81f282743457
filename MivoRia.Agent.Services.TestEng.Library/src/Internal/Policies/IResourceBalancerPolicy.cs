/*
 * One flag that tells whether this node uses the ResourceBalancer.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface IResourceBalancerPolicy {

        [PolicyDescription("This policy setting is to identify if the node is using the ResourceBalancer.")]
        bool Enabled { get; }
    }
}
