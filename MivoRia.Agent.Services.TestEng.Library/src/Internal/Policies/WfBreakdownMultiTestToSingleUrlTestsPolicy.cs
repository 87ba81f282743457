/*
 * Holds one switch for the workflow that breaks a multi test into single-URL tests: whether direct
 * child test execution is allowed, which starts false.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Foundation.Policy;


    internal class WfBreakdownMultiTestToSingleUrlTestsPolicy
        : Policy, IWfBreakdownMultiTestToSingleUrlTestsPolicy
    {
        #region [ Interfaces ]

        /// <summary>
        /// Stays false unless something assigns true through the protected setter, so direct child
        /// execution is off by default.
        /// </summary>
        public bool InternalAllowDirectChildTestExecution { get; protected set; } =
            Default.InternalAllowDirectChildTestExecution;

        #endregion [ Interfaces ]

        #region [ Init ]

        public WfBreakdownMultiTestToSingleUrlTestsPolicy(
            ISystemPolicy systemPolicy,
            IPolicyDictionary policyDictionary)
            : base(systemPolicy,
                policyDictionary)
        {
        }

        #endregion [ Init ]

        #region [ Defaults ]

        private static class Default
        {
            public const bool InternalAllowDirectChildTestExecution = false;
        }

        #endregion [ Defaults ]
    }
}
