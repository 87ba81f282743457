/*
 * A host pattern string with a case-insensitivity switch, in get-only and settable forms; the
 * contract does not fix the pattern syntax.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederRouterHostPatternDataContract
    {
        bool IsCaseInsensitive { get; }
        string Pattern { get; }
    }

    public interface IFeederRouterHostPatternDataContractMutable
    {
        bool IsCaseInsensitive { get; set; }
        string Pattern { get; set; }
    }
}
