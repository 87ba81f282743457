#region Using Directives

using Autofac;

using MivoRia.Agent.Business.GlobalPolicies;
using MivoRia.Agent.Foundation.Container;


#endregion

namespace MivoRia.Agent.Services.Messages.Registration
{
  /// <summary>
  /// This Autofac <see cref="AutoRegisterModule"/> derivative will register types
  /// In this assembly that carry an <see cref="AutofacAssemblyAutoRegistrationAttribute"/>
  /// or <see cref="AutofacTypeAutoRegistrationAttribute"/>
  /// </summary>
  internal class AssemblyAutoModule : AutoRegisterModule
  {
    /// <summary>
    /// Both registrations are shared within each lifetime scope, so every consumer in one scope
    /// sees the same directory and factory.
    /// </summary>
    protected override void Load( ContainerBuilder builder )
    {
      builder.RegisterType<MicroserviceDirectory>()
         .As<IMicroserviceDirectory>()
         .InstancePerLifetimeScope();
    
      builder.RegisterType<Serializers.ObjectFactory>()
        .As<Serializers.IObjectFactory>()
        .InstancePerLifetimeScope();
    }
  }
}
