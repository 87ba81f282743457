/*
 * Contract every command meets: a name to select it by, and a parameterless Execute.
 */
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    public interface ICommand
    {
        string Name { get; }
        void Execute();
    }
}
