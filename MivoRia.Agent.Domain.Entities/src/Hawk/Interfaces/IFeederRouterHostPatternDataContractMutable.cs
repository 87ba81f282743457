/*
 * Settable twin of the router host pattern and its case-insensitivity flag.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederRouterHostPatternDataContractMutable
    {
        bool IsCaseInsensitive { get; set; }
        string Pattern { get; set; }
    }
}
