/*
 * Holds the text encoding name, "utf-8" by default, for data sent by the single-URL test
 * credential workflow.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Foundation.Policy;


    internal class WfTestCredentialLibraryForSingleUrlTestPolicy
        : Policy, IWfTestCredentialLibraryForSingleUrlTestPolicy
    {
        #region [ Interfaces ]

        /// <summary>
        /// A get-only auto-property can be set only by its initializer or this class's constructor,
        /// and the constructor shown sets nothing, so it keeps the default.
        /// </summary>
        public string SendDataEncoding { get; } = Default.SendDataEncoding;

        #endregion [ Interfaces ]

        #region [ Init ]

        public WfTestCredentialLibraryForSingleUrlTestPolicy(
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
            public const string SendDataEncoding = "utf-8";
        }

        #endregion [ Defaults ]
    }
}
