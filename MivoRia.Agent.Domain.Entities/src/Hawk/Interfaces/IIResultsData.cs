namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    /// <summary>
    /// Monitor-specific data of a result envelope (IResults.ResultsData). Carries no fields of its
    /// own; the core server's map for it is read but not kept.
    /// </summary>
    public interface IIResultsData
    {
    }

    /// <summary>
    /// Settable form of IIResultsData.
    /// </summary>
    public interface IIResultsDataMutable : IIResultsData
    {
    }
}
