/*
 * Derives from AutoRegisterModule, runs its base registrations, then registers
 * LifetimeScopeManager as one container-wide instance exposed as ILifetimeScopeManager and as
 * itself.
 */
using Autofac;

namespace MivoRia.Agent.Foundation.Container
{
    internal class AutoRegisterLifetimeScopeComponentsModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder
                .RegisterType<LifetimeScopeManager>()
                .As<ILifetimeScopeManager>()
                .AsSelf()
                .SingleInstance();
        }
    }
}
