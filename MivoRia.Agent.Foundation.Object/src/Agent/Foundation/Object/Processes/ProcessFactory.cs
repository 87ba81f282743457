namespace MivoRia.Agent.Foundation.Object.Processes;

/// <summary>
/// Gives a new FxProcess on every call.
/// </summary>
public class ProcessFactory : IProcessFactory
{
    public IProcess Create() => new FxProcess();
}
