/*
 * Declares the read-only node settings the agent consumes: the network the machine sits in (ASN
 * and ISP), its physical coordinates, the synthetic node it belongs to with that node's name and
 * network type, a CPU core cap, and flags that gate scheduled and instant tests, test data size
 * limits and secure Core communication. The interface carries a FromCore synchronization mode, and
 * every member is a getter, so consumers only read these values.
 */
using System.Drawing;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies
{
    [PolicyDescription("System-level policy settings which contains all node-level details.")]
    [PolicySynchronization(PolicySynchronizationMode.FromCore)]
    public interface INodePolicy
    {
        [PolicyDescription("This is the number assigned to the Autonomous System Network to which this node machine belongs.")]
        uint AsnNumber { get; }

        [PolicyDescription("Name of the ISP to which this node machine belongs.")]
        string IspName { get; }

        [PolicyDescription("This is the physical geo location of the node machine on the Earth. The default location will be considered location not set.")]
        PointF GeoLocation { get; }

        [PolicyDescription("This is the id of the synthetic node to which this machine belongs.")]
        LocationId Location { get; }

        [PolicyDescription("This is the name of the synthetic node to which this machine belongs.")]
        string LocationName { get; }

        [PolicyDescription("This is the node network type assigned to the synthetic node to which this machine belongs.")]
        AvailableSyntheticNetworkType NodeType { get; }

        [PolicyDescription("Dictates the master allowed CPU core count used globally by the Agent to allocate test workload capacity. This may be overridden by individual test monitor sets.")]
        byte CoresAllowed { get; }

        [PolicyDescription("If true, the synthetic node to which this machine belongs has been paused from executing all tests.")]
        bool IsNodePaused { get; }

        [PolicyDescription("If true, scheduled tests are allowed to be executed.")]
        bool CanRunScheduledTests { get; }

        [PolicyDescription("If true, instant tests are allowed to be executed.")]
        bool CanRunInstantTests { get; }

        [PolicyDescription("If true, limits on test monitor response content and capture data are ignored and is allowed to be unlimited.")]
        bool IgnoreTestDataSizeLimits { get; }

        [PolicyDescription("If true, all communications to Core servers must be secured.")]
        bool RequireSecureCoreCommunications { get; }
    }
}
