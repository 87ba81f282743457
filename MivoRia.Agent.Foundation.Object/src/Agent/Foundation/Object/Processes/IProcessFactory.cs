namespace MivoRia.Agent.Foundation.Object.Processes;

/// <summary>
/// Creates a new, not yet started process.
/// </summary>
public interface IProcessFactory
{
    IProcess Create();
}
