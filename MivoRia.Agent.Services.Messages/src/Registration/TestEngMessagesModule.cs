/*
 * Registers with Autofac the TestEng message types, the test envelope and a message factory. The
 * messages and the envelope can be resolved by interface or by concrete type. The factory is
 * exposed under all its implemented interfaces and shared within each lifetime scope.
 */
#region Using Directives

using Autofac;

using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
using MivoRia.Agent.Services.Messages.Models;
using MivoRia.Agent.Services.Messages.Models.TestEng;

#endregion

namespace MivoRia.Agent.Services.Messages.Registration
{
  /// <summary>
  /// A load module for Autofac installation that registers the set of message classes
  /// that are utilized within the TestEng microservice.
  /// </summary>
  public class TestEngMessagesModule : Module
  {
    /// <summary>
    /// Passed as the MicroserviceAddress constructor argument to both message types, so each
    /// resolved message is addressed to TestEng.
    /// </summary>
    private static readonly MicroserviceAddress OwnerReceiver = new ("TestEng");

    protected override void Load( ContainerBuilder builder )
    {
      builder.RegisterType<ExecuteTestMessage>()
        .WithParameter( new TypedParameter( typeof( MicroserviceAddress ), OwnerReceiver ) )
        .As<IExecuteTestMessage>()
        .AsSelf()
        .InstancePerDependency();

      builder.RegisterType<TestResultAvailableMessage>()
        .WithParameter( new TypedParameter( typeof( MicroserviceAddress ), OwnerReceiver ) )
        .As<ITestResultAvailableMessage>()
        .AsSelf()
        .InstancePerDependency();

      builder.RegisterType<TestEnvelope>()
        .As<ITestEnvelope>()
        .AsSelf();

      builder.RegisterType<TestEngMessagesFactory>()
        .AsImplementedInterfaces()
        .InstancePerLifetimeScope();
    }
  }
}
