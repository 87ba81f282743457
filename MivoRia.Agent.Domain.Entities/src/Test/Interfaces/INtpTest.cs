using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// Time server (NTP client) test: no settings beyond those of IBaseTest.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface INtpTest : IBaseTest
{
}

/// <summary>
/// Writable mirror of INtpTest.
/// </summary>
public interface INtpTestMutable : IBaseTestMutable
{
}
