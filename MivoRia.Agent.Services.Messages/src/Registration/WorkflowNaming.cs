/*
 * Builds the names that workflow steps and their step count are registered and resolved under by
 * name.
 */
#region Using Directives


#endregion

namespace MivoRia.Agent.Services.Messages.Registration
{
  public static class WorkflowNaming
  {
    public static string StepName( string workflowName, int stepIdx )
    {
      return $"{workflowName}-step-{stepIdx}";
    }

    public static string StepCount( string workflowName )
    {
      // For workflow "Run" this gives "RunStepsCount", with no separator, while its step names are
      // "Run-step-0" and so on.
      return $"{workflowName}" + "StepsCount";
    }
  }
}
