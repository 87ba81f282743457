/*
 * Holds the settings of the test workflow chain coordinator: a timeout in milliseconds for
 * blocking-collection operations, and an overcommit switch that starts false.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Foundation.Policy;


    internal class TestWorkFlowChainCoordinatorPolicy
        : MivoRia.Agent.Foundation.Policy.Policy, ITestWorkFlowChainCoordinatorPolicy
    {
        #region [ Interfaces ]

        /// <summary>
        /// A plain int whose unit, milliseconds, is shown only by the MSec suffix; the default is
        /// 100 ms per operation.
        /// </summary>
        public int BlockingCollectionOperationTimeoutMSec { get; protected set; } =
            Default.BlockingCollectionOperationTimeoutMSec;

        /// <summary>
        /// Overcommit stays off unless something assigns true through the protected setter.
        /// </summary>
        public bool OvercommitEnabled { get; protected set; } = Default.OvercommitEnabled;

        #endregion [ Interfaces ]

        #region [ Init ]

        public TestWorkFlowChainCoordinatorPolicy(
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
            public const int BlockingCollectionOperationTimeoutMSec = 100;

            public const bool OvercommitEnabled = false;
        }

        #endregion [ Defaults ]
    }
}
