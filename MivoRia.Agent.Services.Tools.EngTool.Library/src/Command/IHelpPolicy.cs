/*
 * Read-only view of the three format strings that HelpPolicy supplies.
 */
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    interface IHelpPolicy
    {
        string ServiceDllName { get; }
        string ServiceLibraryDllName { get; }
        string DefaultClassNameFormat { get; }
    }
}
