/*
 * Holds one pattern string and a case-insensitivity flag. Each is kept in one auto-property and
 * exposed through a read-only and a mutable interface.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    using Interfaces;

    /// <inheritdoc cref="IFeederRouterHostPatternDataContract" />
    /// <inheritdoc cref="IFeederRouterHostPatternDataContractMutable" />
    /// <seealso cref="IFeederRouterHostPatternDataContract" />
    /// <seealso cref="IFeederRouterHostPatternDataContractMutable" />
    internal class FeederRouterHostPatternDataContract : IFeederRouterHostPatternDataContract, IFeederRouterHostPatternDataContractMutable
    {
        #region Implementation of IFeederRouterHostPatternDataContract

        /// <inheritdoc />
        bool IFeederRouterHostPatternDataContract.IsCaseInsensitive => this.IsCaseInsensitive;

        /// <inheritdoc />
        bool IFeederRouterHostPatternDataContractMutable.IsCaseInsensitive
        {
            get => this.IsCaseInsensitive;
            // Setting through the mutable interface writes the same backing property the read-only
            // view reads, so the change is visible immediately.
            set => this.IsCaseInsensitive = value;
        }

        /// <inheritdoc />
        string IFeederRouterHostPatternDataContract.Pattern => this.Pattern;

        /// <inheritdoc />
        string IFeederRouterHostPatternDataContractMutable.Pattern
        {
            get => this.Pattern;
            set => this.Pattern = value;
        }

    #endregion Implementation of IFeederRouterHostPatternDataContract

        #region Implementation of IFeederRouterHostPatternDataContract for auto-gen

        /// <summary>
        /// Defaults to false, so a new instance is treated as case-sensitive until the flag is set.
        /// </summary>
        public bool IsCaseInsensitive { get; set; }

        /// <summary>
        /// Kept as plain text. No parsing or validation happens on assignment, and null is allowed.
        /// </summary>
        public string Pattern { get; set; }

        #endregion Implementation of IFeederRouterHostPatternDataContract for auto-gen
        #region Implementation of IFeederRouterHostPatternDataContractMutable for auto-gen
        #endregion Implementation of IFeederRouterHostPatternDataContractMutable for auto-gen
    }
}
