/*
 * Reports whether a given context string is valid.
 */
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    interface ICommandContextDiscoverer
    {
        bool ValidateContext(string context);
    }
}
