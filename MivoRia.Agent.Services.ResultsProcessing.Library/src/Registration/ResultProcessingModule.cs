/*
 * Autofac module that wires up results processing. It registers envelope tracking, policies, the
 * route selector and the processor factory. It then builds the legacy workflow as a chain of named
 * steps: each step's IWorkflowStep<ITestEnvelope> constructor parameter is filled with the next
 * named step, and the chain ends in a no-op step. A ResultsProcessor registered under
 * LegacyWorkflowName receives the chain's first step.
 */
using Autofac;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Policies;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Registration;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.Policies;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Registration
{
  public class ResultProcessingModule : Module
  {
    /// <summary>
    /// Keys under which IResultsProcessor implementations are registered for named resolution.
    /// </summary>
    public const string LegacyWorkflowName = "LegacyWorkflow";
    public const string HarmonyWorkflowName = "HarmonyWorkflow";
    
    /// <summary>
    /// Prefix that WorkflowNaming combines with a step index to form each step's registration name.
    /// </summary>
    private const string WorkflowName = "ReceiveTest";

    /// <summary>
    /// List order is chain order: index 0 is the entry step the processor receives, and each later
    /// type runs after the one before it.
    /// </summary>
    private static readonly List<Type> LegacyWorkflowStepsTypeList = new()
    {
      typeof( WfTestResultsProcessChildTestResults ),
      typeof( WfTestResultsExtractAndApplyTraceId ),
      typeof( WfTestResultsDispatchToCore ),
      typeof( WfDispatchTestMonitorStats )
    };

    protected override void Load( ContainerBuilder builder )
    {
      // The shelf and policies are shared container-wide, while one tracker is shared by
      // everything resolved within the same lifetime scope.
      builder.RegisterType<TestEnvelopeDataShelf>().As<ITestEnvelopeDataShelf>().SingleInstance();
      builder.RegisterType<TestEnvelopeTracker>().As<ITestEnvelopeTracker>().InstancePerLifetimeScope();
      builder.RegisterType<TestEnvelopeTrackerPolicy>().As<ITestEnvelopeTrackerPolicy>().SingleInstance();

      builder.RegisterType<WfTestResultsProcessChildTestResultsPolicy>().As<IWfTestResultsProcessChildTestResultsPolicy>().SingleInstance();
      
      // A new selector is created on every resolve.
      builder.RegisterType<ResultsProcessingRouteSelector>().As<IResultsProcessingRouteSelector>().InstancePerDependency();
      builder.RegisterType<ResultsProcessorFactory>().As<IResultsProcessorFactory>().InstancePerLifetimeScope();
      
      RegisterWorkflow( builder, LegacyWorkflowStepsTypeList );
      RegisterHarmonyWorkflow( builder );

      return;
    }

    private static void RegisterWorkflow( ContainerBuilder builder, List<Type> workflowStepsTypeList )
    {
      // The list must be non-empty, since the last element is indexed directly below. With four
      // types this is 3, so the loop links steps 0→1, 1→2 and 2→3, and step 3 is handled after the
      // loop.
      var workflowTypesCount = workflowStepsTypeList.Count - 1; // This is a trick to avoid a special liason in the loop
      for ( var stepIndex = 0 ; stepIndex < workflowTypesCount ; ++stepIndex )
      {
        var type = workflowStepsTypeList[stepIndex];
        var stepName = WorkflowNaming.StepName( WorkflowName, stepIndex );
        var nextStepName = WorkflowNaming.StepName( WorkflowName, stepIndex + 1 );

        // The next step is resolved by name at construction time, so resolving step 0 builds the
        // whole chain within the current scope.
        builder.RegisterType( type )
               .Named<IWorkflowStep<ITestEnvelope>>( stepName )
               .WithParameter( ( parameterInfo, _ ) => parameterInfo.ParameterType == typeof( IWorkflowStep<ITestEnvelope> ),
                               ( _, context ) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>( nextStepName ) )
               .InstancePerLifetimeScope();
      }

      // The no-op step is named one past the last real step (index 4 for four types), so the chain
      // ends without a null next step.
      var noopStepName = WorkflowNaming.StepName( WorkflowName, workflowStepsTypeList.Count );
      builder.RegisterType<NoopWorkflowStep<ITestEnvelope>>()
             .Named<IWorkflowStep<ITestEnvelope>>( noopStepName )
             .InstancePerLifetimeScope();

      // The final step's successor is the no-op step rather than another index-named step.
      builder.RegisterType( workflowStepsTypeList[workflowTypesCount] )
             .Named<IWorkflowStep<ITestEnvelope>>( WorkflowNaming.StepName( WorkflowName, workflowTypesCount ) )
             .WithParameter( ( parameterInfo, _ ) => parameterInfo.ParameterType == typeof( IWorkflowStep<ITestEnvelope> ),
                             ( _, context ) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>( noopStepName ) ).InstancePerLifetimeScope();
      
      // The processor is bound to step 0, which is the head of the chain.
      builder
        .RegisterType<ResultsProcessor>()
        .Named<IResultsProcessor>( LegacyWorkflowName )
        .WithParameter( ( parameterInfo, _ ) => parameterInfo.ParameterType == typeof( IWorkflowStep<ITestEnvelope> ),
                        ( _, context ) => context.ResolveNamed<IWorkflowStep<ITestEnvelope>>( WorkflowNaming.StepName( WorkflowName, 0 ) ) )
        .InstancePerLifetimeScope();
    }

    private static void RegisterHarmonyWorkflow( ContainerBuilder builder )
    {
      builder.Register<ResultsProcessor>( _ => throw new NotImplementedException( "Harmony workflow is not yet implemented" ) )
             .Named<IResultsProcessor>( HarmonyWorkflowName )
             .InstancePerLifetimeScope();
    }
  }
}
