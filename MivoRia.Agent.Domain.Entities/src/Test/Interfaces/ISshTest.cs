using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// Remote shell test; its only own setting is the shared file transfer flags.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface ISshTest : IBaseTest, IFtpTestBitFlagsFeature
{
}

/// <summary>
/// Writable mirror of ISshTest.
/// </summary>
public interface ISshTestMutable : IBaseTestMutable, IFtpTestBitFlagsFeatureMutable
{
}
