#region Using Directives

using System;

using Autofac;

using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

#endregion

namespace MivoRia.Agent.Services.Messages.Registration
{
  /// <summary>
  /// Provides helper methods for common operations associated with this extension.
  /// </summary>
  public static class TestEngContainerExtensions
  {
    /// <summary>
    /// Provides convenient access to the step count registered with the DI container.
    /// </summary>
    /// <param name="scope"></param>
    /// <param name="workflowName"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public static int ResolveStepCount( this ILifetimeScope scope, string workflowName )
    {
      // A null workflowName is not checked here. It reaches the name builder, which produces the
      // name "StepsCount".
      if ( scope == null )

        throw new ArgumentNullException( nameof( scope ) );

      var stepCountName  = WorkflowNaming.StepCount( workflowName );

      // The step count is registered as a named Tuple<int>. Resolving it throws if no count is
      // registered under that name.
      var stepCount = scope.ResolveNamed<Tuple<int>>( stepCountName );

      return stepCount.Item1;
    }

    /// <summary>
    /// Returns the most advanced step of the workflow based on having the raw workflow
    /// name on hand, using the Autofac lifetime scope.
    /// </summary>
    /// <param name="scope"></param>
    /// <param name="workflowName"></param>
    /// <returns></returns>
    public static IWorkflowStep<ITestEnvelope> ResolveWorkflow(
      this ILifetimeScope scope, 
      string workflowName
    )
    {
      // Ready the state for workflow assembly.
      var maximumStepIndex  = scope.ResolveStepCount( workflowName ) - 1;

      // Step N is built first with a null successor. Each earlier step then receives the step
      // built just before it.
      IWorkflowElement previousStep = default;

      // Run from step N down to 0, where N is the -MaximumStepIndex-.
      for ( int asmble_ = maximumStepIndex; asmble_ >= 0; asmble_-- )
      {
        // With a count of 3, the steps are resolved in the order 2, 1, 0. Step 0 is returned.
        var stepName = WorkflowNaming.StepName( workflowName, asmble_ );

        // The successor is matched by the type IWorkflowStep<ITestEnvelope>. Each step's
        // constructor parameter must use exactly that type.
        previousStep = scope.ResolveNamed<IWorkflowElement>
        (
          stepName, new TypedParameter( typeof( IWorkflowStep<ITestEnvelope> ), previousStep )
        );
      }

      // Provide the most advanced step back to the caller.
      return ( IWorkflowStep<ITestEnvelope> ) previousStep;
    }
  }
}
