/*
 * Wires the results-processing services into Autofac, chiefly a chain of workflow steps for
 * received test envelopes. Each type in WorkflowStepsTypeList is registered under a name built
 * from WorkflowName and its position. Its IWorkflowStep<ITestEnvelope> constructor argument is
 * resolved as the step at the next position, and the chain ends at a no-op step. A
 * ResultsProcessor named LegacyWorkflowName receives step 0, so resolving it builds the whole
 * chain; tracking, policies and the factory are registered alongside, one instance per lifetime
 * scope.
 */
using System;
using System.Collections.Generic;
using Autofac;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Policies;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.Policies;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Registration;


namespace MivoRia.Agent.Services.ResultProcessing.Library.Registration
{
    public class ResultsProcessingModule : Autofac.Module
    {
        public const string LegacyWorkflowName = "LegacyWorkflow";
        public const string HarmonyWorkflowName = "HarmonyWorkflow";

        /// <summary>
        /// Order here is execution order: entry i is handed entry i+1 as its next step, so
        /// reordering or inserting a type changes the pipeline. The list must not be empty, because
        /// the last-index lookup below would then throw ArgumentOutOfRangeException.
        /// </summary>
        private static readonly List<Type> WorkflowStepsTypeList =
        [
            typeof(WfTestResultsProcessChildTestResults),
            typeof(WfTestResultsExtractAndApplyTraceId),
            typeof(WfTestResultsDispatchToCore),
            typeof(WfDispatchTestMonitorStats)
        ];

        private const string WorkflowName = "ReceiveTest";

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TestEnvelopeDataShelf>().As<ITestEnvelopeDataShelf>().InstancePerLifetimeScope();
            builder.RegisterType<TestEnvelopeTracker>().As<ITestEnvelopeTracker>().InstancePerLifetimeScope();
            builder.RegisterType<TestEnvelopeTrackerPolicy>().As<ITestEnvelopeTrackerPolicy>().InstancePerLifetimeScope();

            builder.RegisterType<WfTestResultsProcessChildTestResultsPolicy>()
                .As<IWfTestResultsProcessChildTestResultsPolicy>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ResultsProcessorFactory>().As<IResultsProcessorFactory>().InstancePerLifetimeScope();

            RegisterLegacyWorkflow(builder);
            RegisterHarmonyWorkflow(builder);
        }

        private static void RegisterLegacyWorkflow(ContainerBuilder builder)
        {
            // With the four types above this is 3, so the loop wires steps 0 to 2 and the last
            // step is registered separately to point at the no-op.
            var lastWorkflowIndex = WorkflowStepsTypeList.Count - 1;

            for (var i = 0; i < lastWorkflowIndex; i++)
            {
                var workflowType = WorkflowStepsTypeList[i];
                var workflowStepName = WorkflowNaming.StepName(WorkflowName, i);
                var nextStepName = WorkflowNaming.StepName(WorkflowName, i + 1);
                // The next step is resolved by name only when this step is constructed, so
                // registering a step before its successor works; any constructor parameter of type
                // IWorkflowStep<ITestEnvelope> receives it.
                builder.RegisterType(workflowType)
                    .Named<IWorkflowStep<ITestEnvelope>>(workflowStepName)
                    .WithParameter((parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ITestEnvelope>),
                        (_, context) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>(nextStepName))
                    .InstancePerLifetimeScope();
            }

            // The no-op takes the index just past the last real step, 4 here, so the final step
            // has a successor to call.
            var noopStepName = WorkflowNaming.StepName(WorkflowName, WorkflowStepsTypeList.Count);

            builder.RegisterType<NoopWorkflowStep<ITestEnvelope>>()
                .Named<IWorkflowStep<ITestEnvelope>>(noopStepName)
                .InstancePerLifetimeScope();

            builder.RegisterType(WorkflowStepsTypeList[lastWorkflowIndex])
                .Named<IWorkflowStep<ITestEnvelope>>(WorkflowNaming.StepName(WorkflowName, lastWorkflowIndex))
                .WithParameter((parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ITestEnvelope>),
                    (_, context) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>(noopStepName))
                .InstancePerLifetimeScope();


            // Resolving the processor by LegacyWorkflowName resolves step 0, which in turn pulls
            // in every later step within the same lifetime scope.
            builder.RegisterType<ResultsProcessor>()
                .Named<IResultsProcessor>(LegacyWorkflowName)
                .WithParameter((parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ITestEnvelope>),
                    (_, context) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>(WorkflowNaming.StepName(WorkflowName, 0)))
                .InstancePerLifetimeScope();
        }

        private static void RegisterHarmonyWorkflow(ContainerBuilder builder)
        {
            builder.Register<ResultsProcessor>(_ => throw new NotImplementedException("Harmony workflow is not yet implemented"))
                .Named<IResultsProcessor>(HarmonyWorkflowName)
                .InstancePerLifetimeScope();
        }
    }
}
