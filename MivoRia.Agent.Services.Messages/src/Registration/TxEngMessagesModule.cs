#region Using Directives

using Autofac;
using System;
using System.Collections.Generic;

using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.Messages.Models;
using MivoRia.Agent.Services.Messages.Models.TxEng;

#endregion

namespace MivoRia.Agent.Services.Messages.Registration
{
  /// <summary>
  /// A load module for Autofac installation that registers the set of message classes
  /// that are utilized within the TxEng microservice.
  /// </summary>
  public class TxEngMessagesModule : Module
  {
    /// <summary>
    /// This is one address for every TxEng message that is given the receiver parameter.
    /// </summary>
    private static readonly MicroserviceAddress OwnerReceiver = new ( "TxEng" );
    
    /// <summary>
    /// A single TypedParameter instance is reused across all registrations.
    /// </summary>
    private static readonly TypedParameter     OwnerReceiverParameter = new 
    (
      typeof( MicroserviceAddress ), OwnerReceiver
    );
    
    /// <summary>
    /// These are the types of inbound messages the microservice will process.
    /// </summary>
    private static readonly Type[] InboundMessageTypes = new Type[]
    {
      typeof( TransactionExecuteScriptMessage )
    };
    
    /// <summary>
    /// These are the types of message that the microservice will emit.
    /// </summary>
    private static readonly Type[] OutboundMessageTypes = new Type[]
    {
      typeof (TransactionResultAvailableMessage)
    };
    
    /// <summary>
    /// Types to be both emitted and received by the process.
    /// </summary>
    private static readonly Type[] SharedMessageTypes = new Type[]
    {
      typeof( TxiExecuteTxScriptMessage ),
      typeof( TxiExecuteWebDriverCommandMessage ),
      typeof( TxiScriptCompleteMessage ),
      typeof( TxiWebDriverCommandResponseMessage ),
      typeof( TxiStopTestExecutionMessage )
    };

    protected override void Load( ContainerBuilder builder )
    {
      RegisterInboundMessages( builder, InboundMessageTypes );

      // Shared types go through the inbound path, so they also receive the TxEng receiver
      // parameter.
      RegisterInboundMessages( builder, SharedMessageTypes );

      RegisterOutboundMessages( builder, OutboundMessageTypes );

      RegisterMessageEntities(builder);

      builder.RegisterType<TxEngMessagesFactory>()
        .AsImplementedInterfaces()
        .InstancePerLifetimeScope();
    }

    private void RegisterInboundMessages
    ( 
      ContainerBuilder builder, 
      IEnumerable<Type> messageTypes
    )
    {
      foreach (var messageType_ in messageTypes)
      {
        // AsImplementedInterfaces exposes every interface. If two types share an interface, the
        // one registered last is the default when that interface is resolved.
        builder.RegisterType( messageType_ )
          .WithParameter( OwnerReceiverParameter )
          .AsImplementedInterfaces()
          .AsSelf();
      }
    }
    
    // This is not injected, otherwise.
    private void RegisterMessageEntities(ContainerBuilder builder)
    {
      builder.RegisterType<TestEnvelope>()
        .As<ITestEnvelope>()
        .AsSelf();
      
      builder.RegisterType<TxEnvelope>()
        .As<ITxEnvelope>()
        .AsSelf();
    }

    private void RegisterOutboundMessages
    ( 
      ContainerBuilder builder, 
      IEnumerable<Type> messageTypes
    )
    {
      foreach (var messageType_ in messageTypes)
      {
        builder.RegisterType( messageType_ )
          .AsImplementedInterfaces()
          .AsSelf();
      }
    }
  }
}
