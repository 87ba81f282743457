using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// WebSocket test: the settings of IWebTest, nothing of its own.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface IWebSocketTest : IWebTest
{
}

/// <summary>
/// Writable mirror of IWebSocketTest.
/// </summary>
public interface IWebSocketTestMutable : IWebTestMutable
{
}
