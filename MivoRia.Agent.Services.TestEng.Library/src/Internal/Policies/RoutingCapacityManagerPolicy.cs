/*
 * Carries the execution mode for the routing capacity manager, which starts at the Default member
 * of CapacityManagerExecutionMode.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Foundation.Policy;


    internal class RoutingCapacityManagerPolicy
        : Policy, IRoutingCapacityManagerPolicy
    {
        #region [ Interfaces ]

        /// <summary>
        /// Uses private set rather than the protected set found in most policies here, so only code
        /// in this class can assign it and a derived class cannot.
        /// </summary>
        public CapacityManagerExecutionMode ExecutionCapacityManagerMode { get; private set; } =
            Default.ExecutionCapacityManagerMode;

        #endregion [ Interfaces ]

        #region [ Init ]

        public RoutingCapacityManagerPolicy(
            ISystemPolicy systemPolicy,
            IPolicyDictionary policyDictionary)
            : base(
                systemPolicy,
                policyDictionary)
        {
        }

        #endregion [ Init ]

        #region [ Defaults ]

        private static class Default
        {
            /// <summary>
            /// Declared static readonly rather than const, so the value is read when Default is
            /// initialized instead of being copied into each use.
            /// </summary>
            public static readonly CapacityManagerExecutionMode ExecutionCapacityManagerMode =
                CapacityManagerExecutionMode.Default;
        }

        #endregion [ Defaults ]
    }
}
