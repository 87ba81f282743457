/*
 * Finds a command by name among the ICommand instances the container supplies, keyed by each
 * command's Name.
 */
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Services.Tools.EngTool.Library.Interfaces;
using MivoRia.Agent.Services.Tools.EngTool.Library.Command;

namespace MivoRia.Agent.Services.Tools.EngTool.Library
{
    internal class CommandFactory : ICommandFactory
    {
        private IReadOnlyDictionary<string, ICommand> DictCommands { get; }
        public CommandFactory(IEnumerable<ICommand> commands)
        {
            // ToDictionary throws if two commands share a Name, and later lookups compare names
            // case-sensitively.
            DictCommands = commands.ToDictionary(c => c.Name);
        }

        public ICommand CreateCommand(string commandName)
        {
            // An unknown name gives null rather than an exception, and EngToolModel reports that
            // name as invalid.
            return DictCommands.GetValueOrDefault(commandName, null);
        }
    }
}
