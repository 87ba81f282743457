/*
 * Sets how many test-results workflows there are, 10 by default.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Foundation.Policy;


    internal class TestResultsWorkflowPolicy
        : Policy, ITestResultsWorkflowPolicy
    {
        #region [ Interfaces ]

        /// <summary>
        /// As a byte it can only range from 0 to 255, and private set keeps derived classes from
        /// changing it.
        /// </summary>
        public byte WorkflowsCount { get; private set; } = Default.WorkflowsCount;

        #endregion [ Interfaces ]

        #region [ Init ]

        public TestResultsWorkflowPolicy(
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
            public const byte WorkflowsCount = 10;
        }

        #endregion [ Defaults ]
    }
}
