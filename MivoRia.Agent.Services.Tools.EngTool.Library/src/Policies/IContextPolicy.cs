/*
 * Binds positional command-line value 0 to ContextName, which Send and Stop use as the target
 * service address.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Policies
{
    public interface IContextPolicy
    {
        [CommandLineValue(0)]
        string ContextName { get; }
    }
}
