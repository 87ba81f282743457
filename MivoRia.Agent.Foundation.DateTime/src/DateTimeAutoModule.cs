/*
 * Registers the system time provider as the container's ITimeProvider.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.DateTime.Interfaces;

namespace MivoRia.Agent.Foundation.DateTime;

internal class DateTimeAutoModule : AutoRegisterModule
{
    protected override void Load(ContainerBuilder builder)
    {
        // SingleInstance makes every resolve share one provider object.
        builder.RegisterType<Internal.SystemTimeProvider>()
            .As<ITimeProvider>().SingleInstance();
    }
}
