/*
 * Holds two expiry settings as Seconds: an instant test expiration of five minutes and a debug
 * aging value that starts at the lowest Seconds value rather than at zero.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Agent.Foundation.Policy;


    internal class TestExpiryCalculatorPolicy
        : Policy, ITestExpiryCalculatorPolicy
    {
        #region [ Interfaces ]

        public Seconds InstantTestExpiration { get; protected set; } = Default.InstantTestExpiration;

        public Seconds DebugForcedTestAging { get; protected set; } = Default.DebugForcedTestAging;

        #endregion [ Interfaces ]

        #region [ Init ]

        public TestExpiryCalculatorPolicy(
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
            /// 5 × 60 = 300 seconds.
            /// </summary>
            public static readonly Seconds InstantTestExpiration = new Seconds(
                5L * 60);

            /// <summary>
            /// Starts at Seconds.MinValue rather than zero, so code that reads it must not treat
            /// the default as an ordinary duration.
            /// </summary>
            public static readonly Seconds DebugForcedTestAging = Seconds.MinValue;
        }

        #endregion [ Defaults ]
    }
}
