/*
 * An Autofac module that registers the steps of one named workflow. The constructor rejects
 * unknown workflow names and step type names with ArgumentException. Load then registers each step
 * as a named IWorkflowElement together with the number of steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using MivoRia.Agent.Services.Messages.Registration;
using MivoRia.Agent.Services.TestEng.Library.Internal.Utility;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

/// <summary>
/// Binds workflows and steps using dependency injection
/// </summary>
internal class WorkflowRegistrationModule : Module
{
  private string _WorkflowName { get; set; }
  private IList<Type> _WorkflowStepsTypeList { get; set; } = [];

  public WorkflowRegistrationModule(string workflowName, IList<string> workflowStepsTypeList)
  {
    if (!Constants.WorkflowNames.Contains(workflowName))
    {
      throw new ArgumentException(workflowName);
    }

    _WorkflowName = workflowName;

    foreach (var workflowStepType in workflowStepsTypeList)
    {
      // Type.GetType returns null when the name cannot be resolved, which happens for example when
      // the name is not assembly-qualified and the type lies outside the searched assemblies.
      var workflowType = Type.GetType(workflowStepType);
      if (workflowType == null)
      {
        throw new ArgumentException($"Invalid type name: {workflowStepType}");
      }
      _WorkflowStepsTypeList.Add(workflowType);
    }
  }


  protected override void Load(ContainerBuilder builder)
  {
    // Registers each workflow step under its indexed step name, last step first
    for (var index = _WorkflowStepsTypeList.Count - 1; index >= 0; index--)
    {
      // The names are built from the index, so the order of registration does not change the
      // mapping; with three types, index 0 is the first listed type.
      var typeName = _WorkflowStepsTypeList[index];

      builder
          .RegisterType(typeName)
          .Named<IWorkflowElement>(WorkflowNaming.StepName(_WorkflowName, index))
          .InstancePerDependency();
    }

    // Registers the number of steps of the workflow
    builder
        .RegisterInstance(Tuple.Create(_WorkflowStepsTypeList.Count))
        .Named<Tuple<int>>(WorkflowNaming.StepCount(_WorkflowName));
  }
}
