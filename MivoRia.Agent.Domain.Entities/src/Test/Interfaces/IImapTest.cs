using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// Mail retrieval test: authentication schemes plus the shared file transfer flags for its options.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface IImapTest : IBaseTest, IAuthenticationMethodTypeIdFeature, IFtpTestBitFlagsFeature
{
}

/// <summary>
/// Writable mirror of IImapTest.
/// </summary>
public interface IImapTestMutable : IBaseTestMutable, IAuthenticationMethodTypeIdFeatureMutable, IFtpTestBitFlagsFeatureMutable
{
}
