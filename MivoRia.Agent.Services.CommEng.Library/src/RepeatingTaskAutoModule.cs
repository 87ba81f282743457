/*
 * Registers RepeatingTask with Autofac as IRepeatingTask, passing LongRunning as its creation
 * options.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.CommEng.Library
{
    internal class RepeatingTaskAutoModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Each resolve gets a new instance, because one instance holds the state of only one
            // loop.
            builder
                .RegisterType<RepeatingTask>()
                .As<IRepeatingTask>()
                .WithParameter(new TypedParameter(typeof(TaskCreationOptions), TaskCreationOptions.LongRunning))
                .InstancePerDependency();
        }
    }
}
