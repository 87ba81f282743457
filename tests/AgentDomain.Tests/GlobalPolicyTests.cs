using Autofac;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Foundation.Network.Interfaces;
using Xunit;

namespace AgentDomain.Tests;

/// <summary>
/// Policies come from the agent's container. InstanceId falls back to the default adapter MAC
/// unless the Node_InstanceId setting is present.
/// </summary>
public class GlobalPolicyTests
{
    [Fact]
    public void NodePolicy_InstanceIdIsTheDefaultAdapterMac()
    {
        Agent.InScope(scope =>
        {
            var mac = scope.Resolve<INetworkUtility>().DefaultNetworkAdapterMac;
            // The MAC must be 12 upper-case hex digits with no separators, the same text
            // InstanceId prints.
            Assert.Matches("^[0-9A-F]{12}$", mac);

            var policy = scope.Resolve<INodePolicy3>();
            Assert.Equal(mac, policy.InstanceId.ToString());
            Assert.Equal(Environment.MachineName, policy.InstanceName);
        });
    }

    [Fact]
    public void NodePolicy_InstanceIdSettingOverridesTheMac_ThroughMachineIdsConverter()
    {
        // Node_InstanceId is process-wide, so the old value is put back in finally.
        var old = Environment.GetEnvironmentVariable("Node_InstanceId");
        Environment.SetEnvironmentVariable("Node_InstanceId", "00225599AACC");
        try
        {
            Agent.InScope(scope => Assert.Equal("00225599AACC", scope.Resolve<INodePolicy3>().InstanceId.ToString()));
        }
        finally { Environment.SetEnvironmentVariable("Node_InstanceId", old); }
    }
}
