/*
 * Registers results-processing services in Autofac and builds two named IResultsProcessor chains
 * of workflow steps linked by name. Each step's constructor parameter of type IWorkflowStep<T> is
 * filled by resolving the step named WorkflowNaming.StepName(workflow, index + 1). Each chain ends
 * in a NoopWorkflowStep registered one index past its last real step. The legacy processor starts
 * at step 0 of the legacy envelope chain. The Harmony processor starts at step 0 of the Harmony
 * envelope chain, and those steps also receive the head of a separate ResultsProcessingContext
 * chain: serialize, send to core, then noop. Next steps are resolved by name when a processor is
 * resolved, so the order of the registration calls does not matter.
 */
using Autofac;
using System;
using System.Collections.Generic;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Policies;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Registration;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Registration
{
    /// <summary>
    /// Registers results processing services and the workflow selector.
    /// </summary>
    public class ResultsProcessingModule : Module
    {
        /// <summary>
        /// Resolving IResultsProcessor by one of these names yields a processor whose chain is
        /// already fully built.
        /// </summary>
        public const string LegacyWorkflowName = "LegacyWorkflow";
        public const string HarmonyWorkflowName = "HarmonyWorkflow";
        /// <summary>
        /// These are prefixes for step names. Keep them distinct so the named steps of different
        /// chains cannot overlap.
        /// </summary>
        private const string LegacyEnvelopeWorkflowName = "ReceiveTest.Legacy";
        private const string HarmonyEnvelopeWorkflowName = "ReceiveTest.Harmony";
        private const string HarmonyResultsWorkflowName = "ReceiveTest.Harmony.Results";
        /// <summary>
        /// List order is execution order: step i receives step i+1. The four types here get indices
        /// 0–3, and the noop sits at 4.
        /// </summary>
        private static readonly List<Type> LegacyWorkflowStepsTypeList =
        [
            typeof(WfTestResultsProcessChildTestResults),
            typeof(WfTestResultsExtractAndApplyTraceId),
            typeof(WfTestResultsDispatchToCore),
            typeof(WfDispatchTestMonitorStats),
        ];

        /// <summary>
        /// Three envelope steps at indices 0–2, with the terminator at 3. Each of these steps can
        /// also take the head of the Harmony results chain.
        /// </summary>
        private static readonly List<Type> HarmonyEnvelopeWorkflowStepsTypeList =
        [
            typeof(WfTestResultsProcessChildTestResults),
            typeof(WfTestResultsExtractAndApplyTraceId),
            typeof(WfTestResultsDispatchToHarmonyWorkflow),
        ];

        /// <summary>
        /// Registers routing policy and processor instances.
        /// </summary>
        /// <param name="builder">The Autofac container builder.</param>
        protected override void Load(ContainerBuilder builder)
        {
            // Policies and the parser are shared for the container's whole life, unlike the
            // scope-bound workflow steps.
            builder.RegisterType<WfTestResultsProcessChildTestResultsPolicy>()
                .As<IWfTestResultsProcessChildTestResultsPolicy>()
                .SingleInstance();

            builder.RegisterType<ResultsProcessingRoutingPolicy>()
                .As<IResultsProcessingRoutingPolicy>()
                .SingleInstance();

            builder.RegisterType<TestResultsCoreUploadPolicy>()
                .As<ITestResultsCoreUploadPolicy>()
                .SingleInstance();

            // Every consumer gets its own uploader instance.
            builder.RegisterType<TestResultsCoreUploader>()
                .As<ITestResultsCoreUploader>()
                .InstancePerDependency();

            builder.RegisterType<CoreUploadResponseParser>()
                .As<ICoreUploadResponseParser>()
                .SingleInstance();

            builder.RegisterModule<ResultsMapperModule>();

            builder.RegisterType<ResultsProcessingRouteSelector>()
                .As<IResultsProcessingRouteSelector>()
                .InstancePerDependency();

            builder.RegisterType<ResultsProcessorFactory>()
                .As<IResultsProcessorFactory>()
                .InstancePerDependency();

            // The legacy chain takes only the generic wiring. Harmony needs a second chain per
            // step, so it has its own routine.
            RegisterWorkflow(builder, LegacyEnvelopeWorkflowName, LegacyWorkflowStepsTypeList, LegacyWorkflowName);
            RegisterHarmonyWorkflow(builder);
        }

        /// <summary>
        /// Registers the steps and processor for an envelope workflow.
        /// </summary>
        /// <param name="builder">The Autofac container builder.</param>
        /// <param name="workflowName">The workflow name used in step names.</param>
        /// <param name="workflowStepsTypeList">The ordered workflow step types.</param>
        /// <param name="processorName">The processor registration name.</param>
        private static void RegisterWorkflow(
            ContainerBuilder builder,
            string workflowName,
            List<Type> workflowStepsTypeList,
            string processorName)
        {
            // The last step is left out of the loop because its successor is the noop, not another
            // list entry. An empty list makes this -1, and indexing with it below throws.
            int lastStepIndex = workflowStepsTypeList.Count - 1;
            for (int stepIndex = 0; stepIndex < lastStepIndex; stepIndex++)
            {
                Type workflowStepType = workflowStepsTypeList[stepIndex];
                string stepName = WorkflowNaming.StepName(workflowName, stepIndex);
                string nextStepName = WorkflowNaming.StepName(workflowName, stepIndex + 1);

                // The predicate matches any constructor parameter of type
                // IWorkflowStep<ITestEnvelope>. The next step is resolved at that moment in the
                // same lifetime scope, so within one scope each step instance is shared along the
                // chain.
                builder.RegisterType(workflowStepType)
                    .Named<IWorkflowStep<ITestEnvelope>>(stepName)
                    .WithParameter((parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ITestEnvelope>),
                        (_, context) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>(nextStepName))
                    .InstancePerLifetimeScope();
            }

            // The index equals Count, one past lastStepIndex, so the last step's next-step name
            // resolves here.
            string noopStepName = WorkflowNaming.StepName(workflowName, workflowStepsTypeList.Count);
            builder.RegisterType<NoopWorkflowStep<ITestEnvelope>>()
                .Named<IWorkflowStep<ITestEnvelope>>(noopStepName)
                .InstancePerLifetimeScope();

            builder.RegisterType(workflowStepsTypeList[lastStepIndex])
                .Named<IWorkflowStep<ITestEnvelope>>(WorkflowNaming.StepName(workflowName, lastStepIndex))
                .WithParameter((parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ITestEnvelope>),
                    (_, context) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>(noopStepName))
                .InstancePerLifetimeScope();

            // The processor receives only step 0; every later step is reached through each step's
            // injected successor.
            builder.RegisterType<ResultsProcessor>()
                .Named<IResultsProcessor>(processorName)
                .WithParameter((parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ITestEnvelope>),
                    (_, context) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>(WorkflowNaming.StepName(workflowName, 0)))
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Registers the Harmony workflow envelope and results workflows.
        /// </summary>
        /// <param name="builder">The Autofac container builder.</param>
        private static void RegisterHarmonyWorkflow(ContainerBuilder builder)
        {
            // The terminator index 2 must equal the number of results steps registered below.
            // Adding a results step means moving it.
            RegisterWorkflowTerminator<ResultsProcessingContext>(builder, HarmonyResultsWorkflowName, 2);
            RegisterHarmonyResultsWorkflowSteps(builder);

            int lastEnvelopeStepIndex = HarmonyEnvelopeWorkflowStepsTypeList.Count - 1;
            // Index lastEnvelopeStepIndex + 1 (3 for the current list) is where the final envelope
            // step looks for its successor.
            RegisterWorkflowTerminator<ITestEnvelope>(builder, HarmonyEnvelopeWorkflowName, lastEnvelopeStepIndex + 1);

            // Unlike RegisterWorkflow, the loop includes the last index, because nextStepIndex
            // then names the terminator registered above.
            for (int stepIndex = 0; stepIndex <= lastEnvelopeStepIndex; stepIndex++)
            {
                RegisterHarmonyWorkflowStep(
                    builder,
                    HarmonyEnvelopeWorkflowStepsTypeList[stepIndex],
                    stepIndex,
                    stepIndex + 1);
            }

            builder.RegisterType<ResultsProcessor>()
                .Named<IResultsProcessor>(HarmonyWorkflowName)
                .WithParameter((parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ITestEnvelope>),
                    (_, context) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>(WorkflowNaming.StepName(HarmonyEnvelopeWorkflowName, 0)))
                .InstancePerLifetimeScope();
        }

        private static void RegisterHarmonyWorkflowStep(
            ContainerBuilder builder,
            Type stepType,
            int stepIndex,
            int nextStepIndex)
        {
            // Two suppliers are attached, matched by parameter type: the next envelope step, and
            // step 0 of the results chain. A step type with only one of these constructor
            // parameters just receives the one it declares.
            builder.RegisterType(stepType)
                .Named<IWorkflowStep<ITestEnvelope>>(WorkflowNaming.StepName(HarmonyEnvelopeWorkflowName, stepIndex))
                .WithParameter((parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ITestEnvelope>),
                    (_, context) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>(
                        WorkflowNaming.StepName(HarmonyEnvelopeWorkflowName, nextStepIndex)))
                .WithParameter((parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ResultsProcessingContext>),
                    (_, context) => context.ResolveNamed<IWorkflowStep<ResultsProcessingContext>>(
                        WorkflowNaming.StepName(HarmonyResultsWorkflowName, 0)))
                .InstancePerLifetimeScope();
        }

        private static void RegisterHarmonyResultsWorkflowSteps(ContainerBuilder builder)
        {
            // Results chain step 0 hands on to step 1, which is the send-to-core step.
            builder.RegisterType<WfTestResultsSerializeResultsModel>()
                .Named<IWorkflowStep<ResultsProcessingContext>>(WorkflowNaming.StepName(HarmonyResultsWorkflowName, 0))
                .WithParameter((parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ResultsProcessingContext>),
                    (_, context) => context.ResolveNamed<IWorkflowStep<ResultsProcessingContext>>(
                        WorkflowNaming.StepName(HarmonyResultsWorkflowName, 1)))
                .InstancePerLifetimeScope();

            // Step 1's successor, step 2, is the terminator registered first in
            // RegisterHarmonyWorkflow.
            builder.RegisterType<WfTestResultsSendToCore>()
                .Named<IWorkflowStep<ResultsProcessingContext>>(WorkflowNaming.StepName(HarmonyResultsWorkflowName, 1))
                .WithParameter((parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ResultsProcessingContext>),
                    (_, context) => context.ResolveNamed<IWorkflowStep<ResultsProcessingContext>>(
                        WorkflowNaming.StepName(HarmonyResultsWorkflowName, 2)))
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Registers the no-op end of a chain for any context type. Both callers pass an explicit
        /// index, so the default of 0 is unused.
        /// </summary>
        private static void RegisterWorkflowTerminator<TWorkflowContext>(
            ContainerBuilder builder,
            string workflowName,
            int stepIndex = 0)
        {
            builder.RegisterType<NoopWorkflowStep<TWorkflowContext>>()
                .Named<IWorkflowStep<TWorkflowContext>>(WorkflowNaming.StepName(workflowName, stepIndex))
                .InstancePerLifetimeScope();
        }
    }
}
