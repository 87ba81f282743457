/*
 * Sets network-outage detection options on DNS tests from global policy and the node's network
 * type, then always passes the envelope on; other tests go through untouched. The detection flag
 * is always written for a DNS test. The host ignore list and the minimum failure count are written
 * only when the policy supplies a usable value, so otherwise the test keeps the values it already
 * had.
 */
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    internal class WfInjectNetworkOutageDetection : AbstractWorkflowStep<ITestEnvelope>
    {
        /// <summary>
        /// Node network types for which outage detection is turned off, whatever the policy says.
        /// </summary>
        private static readonly ISet<AvailableSyntheticNetworkType> DisabledNodeNetworkTypes = new HashSet<AvailableSyntheticNetworkType>
        {
            AvailableSyntheticNetworkType.Satellite, AvailableSyntheticNetworkType.FixedWireless, AvailableSyntheticNetworkType.Cellular
        };

        private static readonly string CommaDelimiter = ",";

        private INetworkOutageDetectionEnabledDecoratorPolicy _networkOutageDetectionEnabledDecoratorPolicy { get; }
        private INetworkOutageDetectorFilterPolicy2 _networkOutageDetectorFilterPolicy { get; }
        private INodePolicy _nodePolicy { get; }

        public WfInjectNetworkOutageDetection(
            IWorkflowStep<ITestEnvelope> nextStep,
            INetworkOutageDetectionEnabledDecoratorPolicy networkOutageDetectionEnabledDecoratorPolicy,
            INetworkOutageDetectorFilterPolicy2 networkOutageDetectorFilterPolicy,
            INodePolicy nodePolicy,
            ICancellationToken cancellationToken) : base(nextStep, cancellationToken)
        {
            _networkOutageDetectionEnabledDecoratorPolicy = networkOutageDetectionEnabledDecoratorPolicy ?? throw new ArgumentNullException(nameof(networkOutageDetectionEnabledDecoratorPolicy));
            _networkOutageDetectorFilterPolicy = networkOutageDetectorFilterPolicy ?? throw new ArgumentNullException(nameof(networkOutageDetectorFilterPolicy));
            _nodePolicy = nodePolicy ?? throw new ArgumentNullException(nameof(nodePolicy));
        }

        public override void Process(ITestEnvelope value)
        {
            this.CancellationToken.Token.ThrowIfCancellationRequested();

            IBaseTest test = value.Test;
            if ( test is not null && test is IDnsTest dnsTest )
            {
                // Assumes every IDnsTest also implements IDnsTestMutable; otherwise this cast
                // throws InvalidCastException.
                IDnsTestMutable dnsTestMutable = (IDnsTestMutable)dnsTest;
                // For example, with the policy flag on and a Cellular node type the result is
                // false. With the flag on and a node type outside the set, it is true.
                bool networkOutageDetectionEnabled = _networkOutageDetectionEnabledDecoratorPolicy.NetworkOutageDetectionEnabled && 
                    !DisabledNodeNetworkTypes.Contains(_nodePolicy.NodeType);
                dnsTestMutable.IsNetworkOutageEnabled = networkOutageDetectionEnabled;

                // A policy list of "a" and "b" becomes "a,b". A null list, an empty list, or a
                // list that joins to an empty string leaves the test's existing ignore list in
                // place.
                string tldHostIgnoreList = _networkOutageDetectorFilterPolicy.DnsTraceTldHostIgnoreList != null ? string.Join(CommaDelimiter, _networkOutageDetectorFilterPolicy.DnsTraceTldHostIgnoreList) : string.Empty;
                if ( !string.IsNullOrEmpty(tldHostIgnoreList) )
                    dnsTestMutable.TldHostIgnoreList = tldHostIgnoreList;

                // A count of zero or less leaves the test's own value unchanged.
                if ( _networkOutageDetectorFilterPolicy.DnsTraceTldServerMinimumFailureCount > 0 )
                    dnsTestMutable.TldServerMinimumFailureCount = _networkOutageDetectorFilterPolicy.DnsTraceTldServerMinimumFailureCount;
            }

            this.NextStep.Process(value);
        }
    }
}
