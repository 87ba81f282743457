/*
 * Autofac module that registers the child-results policy as one shared instance, the processor
 * factory per lifetime scope and two named results processors. RegisterWorkflow turns an ordered
 * list of step types into a chain. Each step is registered under a name built from "ReceiveTest"
 * and its index, and its IWorkflowStep<ITestEnvelope> parameter resolves to the next index. The
 * last step points at a no-op step registered at index Count. The legacy processor starts at index
 * 0, and the Harmony name throws when resolved.
 */
using Autofac;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Registration;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Policies;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Registration;

public class ResultsProcessingModule : Module
{
    /// <summary>
    /// List order is chain order: each type's position becomes its step index.
    /// </summary>
    private static readonly List<Type> LegacyWorkflowStepsTypeList =
    [
        typeof(WfTestResultsProcessChildTestResults),
        typeof(WfTestResultsExtractAndApplyTraceId),
        typeof(WfTestResultsDispatchToCore),
        typeof(WfDispatchTestMonitorStats)
    ];

    public const string LegacyWorkflowName = "LegacyWorkflow";
    public const string HarmonyWorkflowName = "HarmonyWorkflow";
    private const string WorkflowName = "ReceiveTest";

    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<WfTestResultsProcessChildTestResultsPolicy>()
            .As<IWfTestResultsProcessChildTestResultsPolicy>()
            .SingleInstance();

        builder.RegisterType<ResultsProcessorFactory>()
            .As<IResultsProcessorFactory>()
            .InstancePerLifetimeScope();

        RegisterWorkflow(builder, LegacyWorkflowStepsTypeList);
        RegisterHarmonyWorkflow(builder);
    }

    /// <summary>
    /// Step names depend only on WorkflowName and the index, not on the list passed in. The list
    /// must hold at least one type, because [^1] below throws on an empty list.
    /// </summary>
    private static void RegisterWorkflow(ContainerBuilder builder, List<Type> workflowStepsTypeList)
    {
        for (var i = 0; i < workflowStepsTypeList.Count - 1; i++)
        {
            var currentStepType = workflowStepsTypeList[i];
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

        // Count is one past the last real index (4 for four types), so the no-op name cannot
        // collide with a step.
        var noopStepName = WorkflowNaming.StepName(WorkflowName, workflowStepsTypeList.Count);
        builder
            .RegisterType<NoopWorkflowStep<ITestEnvelope>>()
            .Named<IWorkflowStep<ITestEnvelope>>(noopStepName)
            .InstancePerLifetimeScope();

        // [^1] is the last type. It is registered at index Count - 1 (3 for four types) and
        // chained to the no-op step instead of a list entry.
        builder
            .RegisterType(workflowStepsTypeList[^1])
            .Named<IWorkflowStep<ITestEnvelope>>(WorkflowNaming.StepName(WorkflowName, workflowStepsTypeList.Count - 1))
            .WithParameter(
                (parameterInfo, _) => parameterInfo.ParameterType == typeof(IWorkflowStep<ITestEnvelope>),
                (_, context) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>(noopStepName))
            .InstancePerLifetimeScope();

        // The processor is always named LegacyWorkflowName. It receives step 0, and resolving it
        // pulls in the whole chain.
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
        // The exception is raised only when this name is resolved, not when the container is
        // built.
        builder
            .Register<ResultsProcessor>(_ => throw new NotImplementedException("Harmony workflow is not yet implemented"))
            .Named<IResultsProcessor>(HarmonyWorkflowName)
            .InstancePerLifetimeScope();
    }
}
