using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// TCP/UDP port test: no settings beyond those of IBaseTest (the port comes from the test URL).
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface IPortTest : IBaseTest
{
}

/// <summary>
/// Writable mirror of IPortTest.
/// </summary>
public interface IPortTestMutable : IBaseTestMutable
{
}
