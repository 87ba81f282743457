/*
 * Builds a table of how many executions each monitor set may run on this node. A set's base
 * capacity comes from the submit-workflow policy's fixed table on non-enterprise nodes when that
 * table lists the set. Otherwise it is allowed cores times the set's jobs per core. The table is
 * then adjusted in a fixed order: a DNS entry may be split off the network entry, then entries for
 * test-results processing and for child tests are added from their own policies.
 */
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.ValueTypes;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.TestEng.Library.Internal.Utility;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{
	internal class MonitorCapacityCalculator : IMonitorCapacityCalculator
	{		
        #region --- constructor ---

        //PRORGRAMMER NOTE:	All inferfaces that you want your hub to use should be passed into the constructor
        //					as arguments.  This is done so that you can unit test more easily becaues
        //					you can pass in mocked objects for testing.  Also, this pattern allows for
        //					alternate implementations of your singletons by defining new interface extensions
        public MonitorCapacityCalculator(INodePolicy nodePolicy,
                                         ISubmitTestWorkflowPolicy submitWorkflowPolicy,
                                         ITestMonitorsPolicy testMonitorsPolicy,
                                         ITestResultsWorkflowPolicy testResultsWorkflowPolicy,
                                         IChildTestSubmitWorkflowPolicy childTestSubmitWorkflowPolicy,
                                         IMonitorSetCalculator monitorSetCalculator)
        {
            // Every dependency is required, so a null argument fails here rather than at first use
            // in CalculateTestsCapacityTable.
            this.NodePolicy = nodePolicy ?? throw new System.ArgumentNullException(nameof(nodePolicy));
            this.SubmitWorkflowPolicy = submitWorkflowPolicy ?? throw new System.ArgumentNullException(nameof(submitWorkflowPolicy));
            this.TestMonitorsPolicy = testMonitorsPolicy ?? throw new System.ArgumentNullException(nameof(testMonitorsPolicy));
            this.TestResultsWorkflowPolicy = testResultsWorkflowPolicy ?? throw new System.ArgumentNullException(nameof(testResultsWorkflowPolicy));
            this.ChildTestSubmitWorkflowPolicy = childTestSubmitWorkflowPolicy ?? throw new System.ArgumentNullException(nameof(childTestSubmitWorkflowPolicy));
            this.MonitorSetCalculator = monitorSetCalculator ?? throw new System.ArgumentNullException(nameof(monitorSetCalculator));
        }

        #endregion --- constructor ---

        #region --- ICapacityCalculator ---

        /// <inheritdoc />
        public IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> CalculateTestsCapacityTable()
        {
            Dictionary<MonitorSetId, MonitorSetCapacityAttributes> monitorSetCapacityTable = new Dictionary<MonitorSetId, MonitorSetCapacityAttributes>();
            try
            {
                // Cores and node type are read once, so every entry is computed from the same
                // node-policy values.
                int coresAllowed = this.NodePolicy.CoresAllowed;
                AvailableSyntheticNetworkType nodeType = this.NodePolicy.NodeType;
                // With no allowed cores or no monitor sets the table comes back empty, without
                // even the results-processing or child-test entries.
                if (coresAllowed > 0 && this.TestMonitorsPolicy.MonitorSetsObjectTable?.Any() == true)
                {
                    Dictionary<MonitorSetId, MonitorSet> monitorSetForCalculation = new Dictionary<MonitorSetId, MonitorSet>(this.TestMonitorsPolicy.MonitorSetsObjectTable);
                    foreach (KeyValuePair<MonitorSetId, MonitorSet> monitorSetById in monitorSetForCalculation)
                    {
                        int monitorSetCapacity;
                        // On non-enterprise nodes, a fixed capacity from the submit-workflow table
                        // is used when that table lists the set. Enterprise nodes, and sets
                        // missing from that table, fall back to the core-based figure.
                        if (this.IsNonEnterpriseNode(nodeType) && this.SubmitWorkflowPolicy.MonitorSetsCapacityTable.TryGetValue(monitorSetById.Key, out uint nonEnterpriseCapacity))
                        {
                            monitorSetCapacity = (int)nonEnterpriseCapacity;
                        }
                        else
                        {
                            // For example, 4 allowed cores and 3 jobs per core give a capacity of
                            // 12.
                            monitorSetCapacity = coresAllowed * monitorSetById.Value.JobsPerCore;
                        }

                        monitorSetCapacityTable.Add(monitorSetById.Key, new MonitorSetCapacityAttributes
                                                                        {
                                                                            ExecutionCapacity = monitorSetCapacity
                                                                        });
                    }

                    // The DNS split works on the per-set values built above. The two steps after
                    // it use Add, so a monitor-set table that already holds the results or
                    // child-test set throws.
                    this.UpdateMonitorCapacityForNonEnterpriseNodes(monitorSetCapacityTable);
                    this.UpdateCapacityForResultsProcessing(monitorSetCapacityTable);
                    this.UpdateCapacityForChildTests(monitorSetCapacityTable);
                }
            }
            catch (System.Exception e)
            {
                // Any exception from the block, including a duplicate key from the Add calls, is
                // rethrown as NotSupportedException. Its message shows the submit-workflow
                // capacity table, and the original exception is kept as the inner exception.
                throw new System.NotSupportedException($"{nameof(this.SubmitWorkflowPolicy.MonitorSetsCapacityTable)} is not in valid form, current value is {this.SubmitWorkflowPolicy.MonitorSetsCapacityTable}", e);
            }

            return monitorSetCapacityTable;
        }
        #endregion --- ICapacityCalculator ---

        /// <summary>
        /// Any node type other than the two node-group types counts as non-enterprise here, EntGenA
        /// included.
        /// </summary>
        protected bool IsNonEnterpriseNode(AvailableSyntheticNetworkType nodeType) => nodeType != AvailableSyntheticNetworkType.NodeGroup && nodeType != AvailableSyntheticNetworkType.VirtualMachineClusterNodeGroup;

        protected void UpdateMonitorCapacityForNonEnterpriseNodes(Dictionary<MonitorSetId, MonitorSetCapacityAttributes> monitorCapacityTable)
        {            
            // Continues only when the monitor set calculator asks for a synthesized DNS set
            // (non-enterprise node, network set present, DNS set absent) and the network set has
            // an entry.
            if(!this.MonitorSetCalculator.ShouldSynthesizeDnsMonitorSet(monitorCapacityTable.Keys.ToArray())
               || !monitorCapacityTable.TryGetValue(Constants.NetworkMonitorSet, out MonitorSetCapacityAttributes tracerouteCapacity)) return;            

            int traceRouteCapacity = tracerouteCapacity.ExecutionCapacity;
            // Integer halving gives DNS the lower half and network the odd remainder, so the total
            // is unchanged. For example, 7 becomes DNS 3 and network 4, and 1 becomes DNS 0 and
            // network 1.
            int halfCapacity = traceRouteCapacity / 2;
            // The entries are replaced with new instances because the struct read from TryGetValue
            // is a copy. Indexer assignment also overwrites instead of throwing.
            monitorCapacityTable[Constants.DnsMonitorSet] = new MonitorSetCapacityAttributes() { ExecutionCapacity = halfCapacity };
            monitorCapacityTable[Constants.NetworkMonitorSet] = new MonitorSetCapacityAttributes() { ExecutionCapacity = halfCapacity + traceRouteCapacity % 2 };
        }

        /// <summary>
        /// Results-processing capacity equals the results workflow count, independent of cores.
        /// </summary>
        protected void UpdateCapacityForResultsProcessing(Dictionary<MonitorSetId, MonitorSetCapacityAttributes> monitorCapacityTable) => 
            monitorCapacityTable.Add(Constants.TestResultsMonitorSet, new MonitorSetCapacityAttributes() { ExecutionCapacity = this.TestResultsWorkflowPolicy.WorkflowsCount });

        /// <summary>
        /// Child-test capacity is the child submit policy's maximum, independent of cores and node
        /// type.
        /// </summary>
        protected void UpdateCapacityForChildTests(Dictionary<MonitorSetId, MonitorSetCapacityAttributes> monitorCapacityTable) =>
            monitorCapacityTable.Add(Constants.ChildTestMonitorSet, new MonitorSetCapacityAttributes { ExecutionCapacity = ChildTestSubmitWorkflowPolicy.MaximumChildTestCapacity });

        #region --- protected properties ---

        protected INodePolicy NodePolicy { get; }
        protected ISubmitTestWorkflowPolicy SubmitWorkflowPolicy { get; }
        protected ITestMonitorsPolicy TestMonitorsPolicy { get; }
        protected ITestResultsWorkflowPolicy TestResultsWorkflowPolicy { get; }
        protected IChildTestSubmitWorkflowPolicy ChildTestSubmitWorkflowPolicy { get; }
        protected IMonitorSetCalculator MonitorSetCalculator { get; }

        #endregion --- protected properties ---
    }
}
