#region Using Directives

using System;

using Autofac;

using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Models;
using MivoRia.Agent.Services.Messages.Models.CommEng;
using MivoRia.Agent.Services.Messages.Models.Control;

#endregion

namespace MivoRia.Agent.Services.Messages.Registration
{
  /// <summary>
  /// A load module for Autofac installation that registers the set of message classes
  /// that are utilized within the CommEng microservice.
  /// </summary>
  public class CommEngMessagesModule : Module
  {
    /// <summary>
    /// This is the fixed receiver address injected into the CommEng inbound messages that take a
    /// MicroserviceAddress.
    /// </summary>
    private static readonly MicroserviceAddress OwnerReceiver = new ( "CommEng" );

    protected override void Load( ContainerBuilder builder )
    {
      // The message types are registered before the factory, but Autofac resolves lazily, so this
      // order does not matter for resolving.
      RegisterInboundMessageTypes( builder );

      RegisterOutboundMessageTypes( builder );

      builder.RegisterType<CommEngMessagesFactory>()
        .AsImplementedInterfaces()
        .InstancePerLifetimeScope();
    }

    private static void RegisterInboundMessageTypes( ContainerBuilder builder )
    {
      // The TypedParameter supplies the receiver argument by type. Any other constructor arguments
      // must still come from the container or from the caller.
      builder.RegisterType<AcknowledgeTestRunMessage>()
        .WithParameter( new TypedParameter( typeof( MicroserviceAddress ), OwnerReceiver ) )
        .As<IAcknowledgeTestRunMessage>()
        .AsSelf();

      builder.RegisterType<RequestContentMessage>()
        .WithParameter( new TypedParameter( typeof( MicroserviceAddress ), OwnerReceiver ) )
        .As<IRequestContentMessage>()
        .AsSelf();

      // No receiver parameter is given here. If the constructor needs a MicroserviceAddress, it
      // must be resolvable from the container or passed in at resolve time.
      builder.RegisterType<ReportTestResultsMessage>()
        .As<IReportTestResultsMessage>()
        .AsSelf();

      // (OwnerReceiver).GetType() here is the runtime type of the static field, which is
      // MicroserviceAddress. It matches by type the same way typeof does elsewhere.
      builder.RegisterType<SubscribeToTestsMessage>()
        .WithParameter( new TypedParameter( ( OwnerReceiver ).GetType(), OwnerReceiver ) )
        .As<ISubscribeToTestsMessage>()
        .AsSelf();

      builder.RegisterType<TestMonitorStatsMessage>()
        .WithParameter( new TypedParameter( ( OwnerReceiver ).GetType(), OwnerReceiver ) )
        .As<ITestMonitorStatsMessage>()
        .AsSelf();

    }
    
    /// <summary>
    /// The outbound types get no receiver parameter.
    /// </summary>
    private static void RegisterOutboundMessageTypes( ContainerBuilder builder )
    {
      builder.RegisterType<AcknowledgeTestRunResponseMessage>()
        .As<IAcknowledgeTestRunResponseMessage>()
        .AsSelf();

      builder.RegisterType<ContentAvailableMessage>()
        .As<IContentAvailableMessage>()
        .AsSelf();

      builder.RegisterType<TestsAvailableMessage>()
        .As<ITestsAvailableMessage>()
        .AsSelf();

    }
  }

  /// <summary>
  /// Expose the control messages supported by this library.
  /// </summary>
  public class ControlMessagesModule : Module
  {
    /// <summary>
    /// Establish the default to be the -<see cref="MicroserviceAddress.Self"/>- singleton
    /// which will be "initialized" already when this message is collected in order to 
    /// support local messaging within a single-process executable.
    /// </summary>
    public ControlMessagesModule()
    {
      // The parameterless constructor targets MicroserviceAddress.Self, the address used for local
      // messaging within a single process.
      _owningMicroservice = MicroserviceAddress.Self;
    }

    /// <summary>
    /// Overload provided as a convenience for -<see cref="MicroserviceAddress"/>- lookup
    /// so that just a name can be provided to establish the -<see cref="RequestMessage.Receiver"/>-
    /// value for what will be a directory-driven message transmission.
    /// </summary>
    /// <param name="owningMicroserviceName"></param>
    public ControlMessagesModule( string owningMicroserviceName ) 
      : this( new MicroserviceAddress( owningMicroserviceName ) )
    {
    }

    /// <summary>
    /// The application's command-and-control mechanism is built on a facility to transmit 
    /// messages to third-party extensions embedded into the runtime assembly.  This class hierarchy
    /// underlies the behaviors of the -<see cref="ControlMessagesFactory"/>- class to emit server
    /// originated control messages that will be consumed and acted upon by lower-level processes.
    /// </summary>
    /// <param name="owningMicroservice"></param>
    public ControlMessagesModule( MicroserviceAddress owningMicroservice )
    {
      // The address is stored per module instance, so each registered module can bind its control
      // messages to a different owner.
      _owningMicroservice = owningMicroservice;
    }

    private MicroserviceAddress _owningMicroservice;

    private static readonly Type MicroserviceAddressType = typeof( MicroserviceAddress );

    /// <summary>
    /// Each control message is created fresh per resolve, but all of them carry the one address
    /// stored in the module.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
      builder.RegisterType<StopMessage>()
        .WithParameter( new TypedParameter( MicroserviceAddressType, _owningMicroservice  ) )
        .As<IStopMessage>()
        .AsSelf()
        .InstancePerDependency();

      builder.RegisterType<ResetMessage>()
        .WithParameter( new TypedParameter( MicroserviceAddressType, _owningMicroservice  ) )
        .As<IResetMessage>()
        .AsSelf()
        .InstancePerDependency();
    
      builder.RegisterType<UpdatePoliciesMessage>()
        .WithParameter( new TypedParameter( MicroserviceAddressType, _owningMicroservice  ) )
        .As<IUpdatePoliciesMessage>()
        .AsSelf()
        .InstancePerDependency();
    
      builder.RegisterType<ControlMessagesFactory>()
        .AsImplementedInterfaces()
        .InstancePerLifetimeScope();
    }
  }
}
