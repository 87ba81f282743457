using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    /// <summary>
    /// Exposes policy settings for the TestCredentialLibraryForSingleUrlTestFactory
    /// </summary>
    internal interface IWfTestCredentialLibraryForSingleUrlTestPolicy
    {
        /// <summary>
        /// Text encoding used for data sent by the credential library step.
        /// </summary>
        string SendDataEncoding { get; }
    }
}
