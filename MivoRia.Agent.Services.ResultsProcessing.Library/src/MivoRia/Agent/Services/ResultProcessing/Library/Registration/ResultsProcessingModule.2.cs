/*
 * Autofac module that registers the envelope tracking services, the child-results policy, the
 * processor factory and two named results processors. The legacy processor is wired to a chain of
 * workflow steps. Each step type in the list is registered under a name built from "ReceiveTest"
 * and its index. Its IWorkflowStep<ITestEnvelope> constructor parameter resolves to the step with
 * the next index. The last step receives a no-op step registered one index past the list, which
 * ends the chain.
 */
using Autofac;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Policies;
using System.Collections.Generic;
using MivoRia.Agent.Services.Messages.Registration;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Policies;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;

namespace MivoRia.Agent.Services.ResultProcessing.Library.Registration
{
    public class ResultsProcessingModule : Module
    {

        /// <summary>
        /// A type's position in this list becomes its step index. Reordering the list therefore
        /// changes which step each one receives as its successor.
        /// </summary>
        private static readonly List<Type> WorkflowStepsTypeList = new()
        {
            typeof(WfTestResultsProcessChildTestResults),
            typeof(WfTestResultsExtractAndApplyTraceId),
            typeof(WfTestResultsDispatchToCore),
            typeof(WfDispatchTestMonitorStats)
        };

        /// <summary>
        /// Processors are registered under these names, so callers resolving a processor by name
        /// must use these exact values.
        /// </summary>
        public const string LegacyWorkflowName = "LegacyWorkflow";
        public const string HarmonyWorkflowName = "HarmonyWorkflow";
        private const string WorkflowName = "ReceiveTest";

        /// <summary>
        /// The shelf, tracker and tracker policy are registered per lifetime scope, so every
        /// component in one scope shares the same instance.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<TestEnvelopeDataShelf>()
                .As<ITestEnvelopeDataShelf>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<TestEnvelopeTracker>()
                .As<ITestEnvelopeTracker>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<TestEnvelopeTrackerPolicy>()
                .As<ITestEnvelopeTrackerPolicy>()
                .InstancePerLifetimeScope();

            builder.RegisterType<WfTestResultsProcessChildTestResultsPolicy>()
                .As<IWfTestResultsProcessChildTestResultsPolicy>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ResultsProcessorFactory>()
                .As<IResultsProcessorFactory>()
                .InstancePerLifetimeScope();

            RegisterLegacyWorkflow(builder);
            RegisterHarmonyWorkflow(builder);
        }

        private static void RegisterLegacyWorkflow(ContainerBuilder builder)
        {
            // The loop stops one short of the end because the last step's successor is the no-op
            // step, not a list entry. With four types, indices 0, 1 and 2 are registered here,
            // each pointing at i + 1.
            for (var i = 0; i < WorkflowStepsTypeList.Count - 1; i++)
            {
                var currentStepType = WorkflowStepsTypeList[i];
                var currentStepName = WorkflowNaming.StepName(WorkflowName, i);
                var nextStepName = WorkflowNaming.StepName(WorkflowName, i + 1);
                
                builder
                    .RegisterType(currentStepType)
                    .Named<IWorkflowStep<ITestEnvelope>>(currentStepName)
                    .WithParameter(
                        (parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ITestEnvelope>),
                        (_, context) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>(nextStepName))
                    .InstancePerLifetimeScope();
            }

            // The index equals Count (4 for four types), one past the last real step, so its name
            // cannot collide with one.
            var noopStepName = WorkflowNaming.StepName(WorkflowName, WorkflowStepsTypeList.Count);
            builder
                .RegisterType<NoopWorkflowStep<ITestEnvelope>>()
                .Named<IWorkflowStep<ITestEnvelope>>(noopStepName)
                .InstancePerLifetimeScope();

            var lastStepType = WorkflowStepsTypeList[WorkflowStepsTypeList.Count - 1];
            // IndexOf returns the first position of the type. For the four distinct types in the
            // list this gives 3, the same as Count - 1.
            var lastStepName = WorkflowNaming.StepName(WorkflowName, WorkflowStepsTypeList.IndexOf(lastStepType));
            builder
                .RegisterType(lastStepType)
                .Named<IWorkflowStep<ITestEnvelope>>(lastStepName)
                .WithParameter(
                    (parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ITestEnvelope>),
                    (_, context) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>(noopStepName))
                .InstancePerLifetimeScope();

            // The processor receives step 0, the head of the chain. Resolving it builds the whole
            // chain through the nested parameter lookups.
            builder
                .RegisterType<ResultsProcessor>()
                .Named<IResultsProcessor>(LegacyWorkflowName)
                .WithParameter(
                    (parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ITestEnvelope>),
                    (_, context) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>(WorkflowNaming.StepName(WorkflowName, 0)))
                .InstancePerLifetimeScope();
        }

        private static void RegisterHarmonyWorkflow(ContainerBuilder builder)
        {
            // The delegate throws NotImplementedException only when this name is resolved, so
            // building the container still succeeds.
            builder
                .Register<ResultsProcessor>(_ => throw new NotImplementedException("Harmony workflow is not yet implemented"))
                .Named<IResultsProcessor>(HarmonyWorkflowName)
                .InstancePerLifetimeScope();
        }
    }
}
