/*
 * Holds one heartbeat setting on top of the shared Policy base: a truncation interval in seconds
 * that starts at 5. The system policy and policy dictionary go straight to the base constructor.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Foundation.Policy;


    internal class HeartbeatTestPolicy
        : Policy, IHeartbeatTestPolicy
    {
        #region [ Interfaces ]

        /// <summary>
        /// Auto-property initializers run before the base constructor, so the default of 5 is in
        /// place before any base code can reassign it.
        /// </summary>
        public int TestRuntimeTruncateIntervalInSeconds { get; protected set; } =
            Default.TestRuntimeTruncateIntervalInSeconds;

        #endregion [ Interfaces ]

        #region [ Init ]

        public HeartbeatTestPolicy(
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
            public static readonly int TestRuntimeTruncateIntervalInSeconds = 5;
        }

        #endregion [ Defaults ]
    }
}
