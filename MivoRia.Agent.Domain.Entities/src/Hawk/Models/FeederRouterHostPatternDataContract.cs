/*
 * Holds one host pattern string and a flag for case-insensitive matching. A read-only and a
 * mutable interface share the same two properties.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederRouterHostPatternDataContract : IFeederRouterHostPatternDataContract, IFeederRouterHostPatternDataContractMutable
    {
        public bool IsCaseInsensitive { get; set; }

        bool IFeederRouterHostPatternDataContract.IsCaseInsensitive => IsCaseInsensitive;

        bool IFeederRouterHostPatternDataContractMutable.IsCaseInsensitive { get => IsCaseInsensitive; set => IsCaseInsensitive = value; }

        /// <summary>
        /// Has no initializer, so it is null until assigned.
        /// </summary>
        public string Pattern { get; set; }

        string IFeederRouterHostPatternDataContract.Pattern => Pattern;

        string IFeederRouterHostPatternDataContractMutable.Pattern { get => Pattern; set => Pattern = value; }
    }
}
