/*
 * Binds positional command-line value 0 to CommandName.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Policies
{
    public interface ICommandPolicy
    {
        [CommandLineValue(0)]
        string CommandName { get; }
    }
}
