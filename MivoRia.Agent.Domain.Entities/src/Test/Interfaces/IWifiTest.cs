using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// Wi-Fi network test: no settings beyond those of IBaseTest.
/// </summary>
[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface IWifiTest : IBaseTest
{
}

/// <summary>
/// Writable mirror of IWifiTest.
/// </summary>
public interface IWifiTestMutable : IBaseTestMutable
{
}
