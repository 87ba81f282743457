using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// BGP peer/route test: no settings beyond those of IBaseTest.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface IBgpTest : IBaseTest
{
}

/// <summary>
/// Writable mirror of IBgpTest.
/// </summary>
public interface IBgpTestMutable : IBaseTestMutable
{
}
