/*
 * Autofac module that registers the locator script message models under both their interfaces and
 * their concrete types, plus the factory. Each constructor sets an owning microservice address,
 * given by name or by address, or defaulting to Self.
 */
using Autofac;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Registration;

public class DeployEngMessagesModule : Module
{
    private static readonly Type MicroserviceAddressType = typeof(MicroserviceAddress);
    private MicroserviceAddress _owningMicroservice;

    public DeployEngMessagesModule()
    {
        _owningMicroservice = MicroserviceAddress.Self;
    }

    public DeployEngMessagesModule(string owningMicroserviceName) : this(new MicroserviceAddress(owningMicroserviceName))
    {
    }

    public DeployEngMessagesModule(MicroserviceAddress owningMicroservice)
    {
        _owningMicroservice = owningMicroservice;
    }

    /// <summary>
    /// The locator script messages that DeployEng and CommEng exchange, and their factory.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
        // No lifetime is given, so Autofac's default applies and each resolution yields a fresh
        // message instance.
        builder.RegisterType<SubscribeToLocatorScriptsMessage>().As<ISubscribeToLocatorScriptsMessage>().AsSelf();
        builder.RegisterType<LocatorScriptAvailableMessage>().As<ILocatorScriptAvailableMessage>().AsSelf();
        // The factory is exposed under every interface it implements and is shared within a
        // lifetime scope.
        builder.RegisterType<DeployEngMessagesFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
    }
}
