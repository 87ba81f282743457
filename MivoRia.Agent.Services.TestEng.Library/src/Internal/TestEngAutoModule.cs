using Autofac;

using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.AgentMetrics;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;
using MivoRia.Agent.Services.TestEng.Library.Internal.Legacy;
using MivoRia.Agent.Services.TestEng.Library.Internal.Queues;
using MivoRia.Agent.Services.TestEng.Library.Internal.Utility;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal;

/// <summary>
/// Registers the TestEng model and the components its workflows resolve: coordinators and capacity
/// managers, envelope factories and builders, child-test processors. The workflow steps themselves
/// come from the WorkflowRegistrationModules named in TestEng.config.json, the rule sets from
/// RuleEngineAutoModule, the policies from the policy discovery module.
/// </summary>
internal class TestEngAutoModule : AutoRegisterModule
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<TestEngModel>().As<ITestEngModel>().SingleInstance();
        builder.RegisterType<SetupLegacyComponents>().As<ISetupLegacyComponents>().SingleInstance();

        // One factory object serves envelopes, queues, TxEng script messages and workflow chains.
        builder.RegisterType<TestEngFactory>()
            .As<ITestEnvelopeFactory>().As<ITestEnvelopeProcessingQueueFactory>()
            .As<ITransactionExecuteScriptMessageFactory>().As<IWorkflowChainFactory>()
            .SingleInstance();
        builder.RegisterType<InternalTestEnvelopeProcessingQueue>().Named<ITestEnvelopeProcessingQueue>(nameof(TestProcessingQueueType.Internal));
        builder.RegisterType<LinuxIpcTestProcessingQueue>().Named<ITestEnvelopeProcessingQueue>(nameof(TestProcessingQueueType.Ipc));

        // A coordinator per workflow, each built by the factory with its workflow name.
        builder.RegisterType<TestWorkFlowChainCoordinatorFactory>().As<ITestWorkFlowChainCoordinatorFactory>().SingleInstance();
        builder.RegisterType<WorkflowCoordinator>().As<ITestWorkFlowChainCoordinator3>().InstancePerDependency();

        // The routing manager hands each call to the strategy the policy selects.
        builder.RegisterType<DefaultCapacityManager>().As<ICapacityStrategy>().SingleInstance();
        builder.RegisterType<TickBasedCapacityManager>().As<ICapacityStrategy>().SingleInstance();
        builder.RegisterType<RoutingCapacityManager>().As<IContextLoggableCapacityManager>().As<ICapacityManager>().SingleInstance();
        builder.RegisterType<MonitorCapacityCalculator>().As<IMonitorCapacityCalculator>().SingleInstance();
        builder.RegisterType<MonitorSetCalculator>().As<IMonitorSetCalculator>().SingleInstance();
        builder.RegisterType<TestExpiryCalculator>().As<ITestExpiryCalculator>().SingleInstance();

        builder.RegisterType<TestEnvelopeBuilderFactory>().As<ITestEnvelopeBuilderFactory>().SingleInstance();
        builder.RegisterType<TestEnvelopeBuilder>().As<ITestEnvelopeBuilder>().InstancePerDependency();
        builder.RegisterType<TestObjectMapper>().As<ITestObjectMapper>().SingleInstance();

        builder.RegisterType<DebugOnErrorRuleSetFactory>().As<IDebugOnErrorRuleSetFactory>().SingleInstance();
        builder.RegisterType<DebugOnErrorProcessor>().As<IDebugOnErrorProcessor>().SingleInstance();
        builder.RegisterType<AddonChildTestProcessor>().As<IAddOnTestProcessor>().SingleInstance();
        builder.RegisterType<AddOnTestEligibilityEvaluator>().As<IAddOnTestEligibilityEvaluator>().SingleInstance();
        builder.RegisterType<HeartbeatTestProcessor>().As<IHeartbeatTestProcessor>().SingleInstance();
        builder.RegisterType<NodeToNodeTestProcessor>().As<INodeToNodeTestProcessor>().SingleInstance();

        builder.RegisterType<FileUploadDownloader>().As<IFileUploadDownloader>().SingleInstance();
        builder.RegisterType<TestResultsSerializer>().As<ITestResultsSerializer>().SingleInstance();
        builder.RegisterType<TestRunsMetricsCollector>().As<ITestRunsMetricsCollector>().SingleInstance();
    }
}
