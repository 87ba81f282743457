/*
 * Registers this assembly's test-result, logging and network-outage services with an Autofac
 * container builder, entity types first and then the outage components.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal class LegacyCodeAutoModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder) 
        { 
            RegisterEntities(builder);
            RegisterNetworkOutageComponents(builder);
        }

        private void RegisterEntities(ContainerBuilder builder)
        {
            builder.RegisterType<TestResultProcessor>().As<ITestResultProcessor>()
                .InstancePerLifetimeScope();   //registered to one test, one owner, and different owner have different TestResultProcessor.
            // One AgentLogAdapter instance serves every ILogger resolution in the container.
            builder.RegisterType<AgentLogAdapter>().As<MivoRia.Common.Interfaces.Core.ILogger>().SingleInstance();
        }

        private void RegisterNetworkOutageComponents(ContainerBuilder builder)
        {
            builder.RegisterType<GlobalObjectFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();

            builder.RegisterType<NetworkOutageDetectorFilter>()
                    .As<ITestResultsFilter>()
                    .InstancePerLifetimeScope();

            // A single registration exposes both interfaces, so within one lifetime scope both
            // resolve to the same NetworkOutageNotifier.
            builder.RegisterType<NetworkOutageNotifier>()
                    .As<INotifyNetworkOutage2>()
                    .As<INotifyNetworkOutage>()
                    .InstancePerLifetimeScope();

            // Autofac applies decorators in registration order, so a resolved ITestResultsFilter
            // is NetworkOutageNotificationDecorator wrapping
            // NetworkOutageDetectionEnabledDecorator wrapping NetworkOutageDetectorFilter;
            // swapping these two lines swaps the nesting.
            builder.RegisterDecorator<NetworkOutageDetectionEnabledDecorator, ITestResultsFilter>();
            builder.RegisterDecorator<NetworkOutageNotificationDecorator, ITestResultsFilter>();
        }
    }
}
