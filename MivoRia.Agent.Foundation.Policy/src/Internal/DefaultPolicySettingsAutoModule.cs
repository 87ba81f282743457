/*
 * Registers the system policy and the policy dictionary with Autofac, each as one shared instance
 * under both its first and its second interface, so resolving either interface of a pair yields
 * the same object.
 */
using Autofac;
using System.Collections.Generic;
using MivoRia.Agent.Foundation.Container;

namespace MivoRia.Agent.Foundation.Policy.Internal {
  internal class DefaultPolicySettingsAutoModule : AutoRegisterModule {
    private IDictionary<string, string> _ConfigurationSettings { get; set; }

    public DefaultPolicySettingsAutoModule(IDictionary<string, string> configurationSettings = null) {
      this._ConfigurationSettings = configurationSettings;
    }

    protected override void Load(Autofac.ContainerBuilder builder) {
      builder.RegisterType<SystemPolicy>().As<ISystemPolicy>().As<Interfaces.ISystemPolicy2>().SingleInstance();
      builder.RegisterType<PolicyDictionary>().As<IPolicyDictionary>().As<Interfaces.IPolicyDictionary2>().SingleInstance();
    }
  }
}
