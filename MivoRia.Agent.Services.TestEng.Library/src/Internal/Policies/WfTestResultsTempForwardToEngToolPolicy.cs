/*
 * Holds the destination address, "EngTool" by default, for the temporary forwarding of test
 * results to EngTool.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Foundation.Policy;


    internal class WfTestResultsTempForwardToEngToolPolicy
        : Policy, IWfTestResultsTempForwardToEngToolPolicy
    {
        #region [ Interfaces ]

        /// <summary>
        /// Get-only, so only the initializer or this class's constructor can set it; the empty
        /// constructor leaves it at "EngTool".
        /// </summary>
        public string DestinationAddress { get; } = Default.DestinationAddress;

        #endregion [ Interfaces ]

        #region [ Init ]

        public WfTestResultsTempForwardToEngToolPolicy(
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
            public const string DestinationAddress = "EngTool";
        }

        #endregion [ Defaults ]
    }
}
