/*
 * Autofac module that registers the JSON config file policy source as IPolicySource, one instance
 * per lifetime scope, and passes the supplied settings dictionary to it as a constructor argument.
 */
using System;
using System.Collections.Generic;
using Autofac;
using MivoRia.Agent.Foundation.Policy.Internal.PolicySources.Default;

namespace MivoRia.Agent.Foundation.Policy {
  public class PolicySettingsModule : Module {
    private IDictionary<string, string> _ConfigurationSettings { get; }


    public PolicySettingsModule(IDictionary<string, string> configurationSettings) {
      // A null dictionary is rejected when the module is constructed rather than when the source
      // is resolved.
      this._ConfigurationSettings = configurationSettings ?? throw new ArgumentNullException(nameof(configurationSettings));
    }

    protected override void Load(ContainerBuilder builder) {
      // TypedParameter matches by the declared type, so the dictionary binds only to a constructor
      // parameter of exactly IReadOnlyDictionary<string, string>.
      TypedParameter configSettingsParam = new TypedParameter(typeof(IReadOnlyDictionary<string, string>), this._ConfigurationSettings);
      builder.RegisterType<JsonConfigFilePolicySource>().WithParameter(configSettingsParam)
        .As<Interfaces.IPolicySource>().InstancePerLifetimeScope();
    }
  }
}
