/*
 * Registers the mutex factory as a singleton, and registers the mutex wrapper and the repeating
 * task so each resolve gets a fresh instance.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Tasks.Interfaces;
using Hawk.Synthetic.Agent.Foundation.Tasks.Internal;
using Hawk.Synthetic.Agent.Foundation.Tasks.Interfaces;

namespace MivoRia.Agent.Foundation.Tasks.Internal
{
    internal class FoundationTasksAutoModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ObjectFactory>().As<IMutexFactory>().SingleInstance();
            // ExternallyOwned keeps the container from disposing wrappers, so whoever receives one
            // must dispose it.
            builder.RegisterType<MutexWrapper>().As<IMutex>().ExternallyOwned().InstancePerDependency();
            builder.RegisterType<RepeatingTask>().As<IRepeatingTask>().InstancePerDependency();
        }
    }
}
