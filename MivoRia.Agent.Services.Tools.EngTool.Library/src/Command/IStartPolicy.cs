/*
 * Gets and sets the .NET command name; StartPolicy defaults it to "dotnet".
 */
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    interface IStartPolicy
    {
        string DotNetCommandName { get; set; }
    }
}
