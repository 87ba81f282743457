/*
 * Exposes one on/off switch for resource balancing, which starts false. Unlike most policies here,
 * its constructor also forwards an optional section name override to the base.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Foundation.Policy;


    internal class ResourceBalancerPolicy
        : Policy, IResourceBalancerPolicy
    {
        #region [ Interfaces ]

        public bool Enabled { get; protected set; } = Default.Enabled;

        #endregion [ Interfaces ]

        #region [ Init ]

        /// <summary>
        /// Callers may omit sectionNameOverride, and null is then passed to the base unchanged.
        /// </summary>
        public ResourceBalancerPolicy(
            ISystemPolicy systemPolicy,
            IPolicyDictionary policyDictionary,
            string sectionNameOverride = null)
            : base(
                systemPolicy,
                policyDictionary,
                sectionNameOverride)
        {
        }

        #endregion [ Init ]

        #region [ Defaults ]

        private static class Default
        {
            public const bool Enabled = false;
        }

        #endregion [ Defaults ]
    }
}
