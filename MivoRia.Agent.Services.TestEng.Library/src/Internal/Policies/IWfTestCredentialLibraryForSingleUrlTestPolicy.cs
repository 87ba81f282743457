/*
 * One string setting, SendDataEncoding, for the credential library step of single-URL tests.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies {

    internal interface IWfTestCredentialLibraryForSingleUrlTestPolicy {

        string SendDataEncoding { get; }
    }
}
