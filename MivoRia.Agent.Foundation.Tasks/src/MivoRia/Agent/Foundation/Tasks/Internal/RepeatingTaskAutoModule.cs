/*
 * Tells the Autofac container to supply RepeatingTask wherever IRepeatingTask is requested.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Tasks.Interfaces;

namespace MivoRia.Agent.Foundation.Tasks.Internal;

internal class RepeatingTaskAutoModule: AutoRegisterModule
{
    /// <summary>
    /// InstancePerDependency makes every resolve build a separate RepeatingTask instead of sharing
    /// one.
    /// </summary>
    protected override void Load(ContainerBuilder builder) => builder.RegisterType<RepeatingTask>().As<IRepeatingTask>().InstancePerDependency();
}
