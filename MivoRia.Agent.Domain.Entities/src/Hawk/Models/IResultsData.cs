namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    using Interfaces;

    /// <inheritdoc cref="IIResultsData" />
    internal class IResultsData : IIResultsData, IIResultsDataMutable
    {
    }
}
