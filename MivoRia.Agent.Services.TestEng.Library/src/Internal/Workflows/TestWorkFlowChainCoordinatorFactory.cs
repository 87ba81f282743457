/*
 * Builds each chain coordinator by resolving it from the Autofac lifetime scope, so every call
 * gets an instance whose constructor receives the caller's arguments.
 */
using Autofac;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

internal class TestWorkFlowChainCoordinatorFactory : ITestWorkFlowChainCoordinatorFactory
{
  public TestWorkFlowChainCoordinatorFactory(ILifetimeScope scope) { Scope = scope; }

  protected ILifetimeScope Scope { get; }

  /// <summary>
  /// Each TypedParameter is matched to a constructor parameter by its type, so the single string
  /// and the single bool are bound to whichever parameters have those types.
  /// </summary>
  ITestWorkFlowChainCoordinator3 ITestWorkFlowChainCoordinatorFactory.Create(BusinessObjects.ICapacityManager capacityManager, string workflowName, bool useCapacityManagement)
  {
    // using runtime parameters because the concrete instance needs to be created on the fly.
    return Scope.Resolve<ITestWorkFlowChainCoordinator3>(
      new TypedParameter(typeof(Internal.BusinessObjects.ICapacityManager), capacityManager),
      new TypedParameter(typeof(string), workflowName),
      new TypedParameter(typeof(bool), useCapacityManagement));
  }
}
