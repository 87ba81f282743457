/*
 * Base for commands: Name is the runtime class name in lowercase, so Send reports "send".
 */
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    abstract class BaseCommand : ICommand
    {
        public string Name => GetType().Name.ToLowerInvariant();
        protected BaseCommand()
        {
        }

        public abstract void Execute();
    }
}
