/*
 * Registers with Autofac every concrete type in the assembly of ICommand that can be assigned to
 * ICommand, so that CommandFactory receives them all as one collection of commands.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.Tools.EngTool.Library.Command;

namespace MivoRia.Agent.Services.Tools.EngTool.Library
{
    internal class CommandAutoModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Interfaces count as abstract in reflection, so ICommand itself is skipped by the
            // check below.
            var types = typeof(ICommand).Assembly.GetTypes();
            foreach (var item in types)
            {
                //register all implementation of ICommand 
                if (typeof(ICommand).IsAssignableFrom(item) && !item.IsAbstract)
                {
                    // Each type is exposed only as ICommand, so it is reached through the command
                    // collection, and every such type adds one instance to it.
                    builder.RegisterType(item).As<ICommand>();
                }
            }
        }
    }
}
