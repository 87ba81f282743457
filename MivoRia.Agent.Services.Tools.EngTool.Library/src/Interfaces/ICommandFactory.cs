/*
 * Creates the ICommand that matches a given command name.
 */
using MivoRia.Agent.Services.Tools.EngTool.Library.Command;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Interfaces
{
    interface ICommandFactory
    {
        ICommand CreateCommand(string commandName);
    }
}
