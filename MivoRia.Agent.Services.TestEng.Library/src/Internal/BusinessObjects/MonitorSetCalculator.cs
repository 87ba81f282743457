using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.TestEng.Library.Internal.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;

/// <summary>
/// Works out which monitor sets this node can run, adding the synthesized DNS set and the child
/// test set where they apply.
/// </summary>
internal class MonitorSetCalculator : IMonitorSetCalculator
{
    #region --- constructor ---

    //PRORGRAMMER NOTE:	All inferfaces that you want your hub to use should be passed into the constructor
    //					as arguments.  This is done so that you can unit test more easily becaues
    //					you can pass in mocked objects for testing.  Also, this pattern allows for
    //					alternate implementations of your singletons by defining new interface extensions
    public MonitorSetCalculator(INodePolicy nodePolicy,
                                ITestMonitorsPolicy testMonitorsPolicy)
    {
        this.NodePolicy = nodePolicy ?? throw new ArgumentNullException(nameof(nodePolicy));
        this.TestMonitorsPolicy = testMonitorsPolicy ?? throw new ArgumentNullException(nameof(testMonitorsPolicy));
    }

    #endregion --- constructor ---

    #region --- IMonitorSetCalculator ---

    public IReadOnlyCollection<MonitorSetId> CalculateMonitorSets(bool includeChildTestMonitorSet = true)
    {
        // A set removes duplicates, so adding DNS or the child test set twice is harmless.
        var capableMonitorSets = new HashSet<MonitorSetId>();

        if (this.TestMonitorsPolicy.MonitorSetsObjectTable != null)
        {
            foreach (var capableMonitorSet in this.TestMonitorsPolicy.MonitorSetsObjectTable.Keys)
                capableMonitorSets.Add(capableMonitorSet);
        }

        //Manage calculated capacity for dns monitor set            
        if (this.ShouldSynthesizeDnsMonitorSet(capableMonitorSets))
            capableMonitorSets.Add(this.DnsMonitorSet);

        if (includeChildTestMonitorSet)
            capableMonitorSets.Add(Constants.ChildTestMonitorSet);

        return capableMonitorSets;
    }

    /// <summary>
    /// True only on non-enterprise nodes that have traceroute but no DNS set configured, so a
    /// configured DNS set is never overwritten.
    /// </summary>
    public bool ShouldSynthesizeDnsMonitorSet(IReadOnlyCollection<MonitorSetId> monitorSets)
    {
        ArgumentNullException.ThrowIfNull(monitorSets);

        return IsNonEnterpriseNode(this.NodePolicy.NodeType)
               && monitorSets.Contains(this.TraceRouteMonitorSet)
               && !monitorSets.Contains(this.DnsMonitorSet);
    }

    /// <summary>
    /// Must match the node-type rule in MonitorCapacityCalculator, or the synthesized DNS set and
    /// its capacity row will disagree.
    /// </summary>
    private static bool IsNonEnterpriseNode(AvailableSyntheticNetworkType nodeType) => 
        nodeType != AvailableSyntheticNetworkType.NodeGroup &&
        nodeType != AvailableSyntheticNetworkType.VirtualMachineClusterNodeGroup;
    #endregion --- IMonitorSetCalculator ---

    #region --- protected readonly ---

    protected readonly MonitorSetId DnsMonitorSet = Constants.DnsMonitorSet;
    protected readonly MonitorSetId TraceRouteMonitorSet = Constants.NetworkMonitorSet;

    #endregion --- protected readonly ---

    #region --- protected properties ---

    private INodePolicy NodePolicy { get; }
    private ITestMonitorsPolicy TestMonitorsPolicy { get; }

    #endregion --- protected properties ---
}
