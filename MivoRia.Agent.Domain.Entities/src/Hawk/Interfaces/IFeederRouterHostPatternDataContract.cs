/*
 * Exposes a get-only pattern string with a flag for case-insensitive matching.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederRouterHostPatternDataContract
    {
        bool IsCaseInsensitive { get; }
        string Pattern { get; }
    }
}
