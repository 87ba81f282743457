/*
 * Holds a location's queued and running test entries, exposing them through a read-only and a
 * mutable interface that share one set of properties.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models;

internal class WebPageTestQueueOld : Hawk.Interfaces.IWebPageTestQueueOld, Hawk.Interfaces.IWebPageTestQueueOldMutable
{
    /// <summary>
    /// The property stores the dictionary reference it is given, so whoever assigned it and every
    /// view of this object share one instance.
    /// </summary>
    public IDictionary<string, Hawk.Interfaces.IWebPageTestRunData>? RunningTests { get; set; }
    public int SyntheticLocationId { get; set; }
    public IList<Hawk.Interfaces.IWebPageTestRunData>? TestData { get; set; }
    public byte Version { get; set; }

    /// <summary>
    /// The cast succeeds only when the stored object also implements IReadOnlyDictionary, as
    /// Dictionary does. Otherwise reading through this view throws InvalidCastException, and a null
    /// value passes through as null.
    /// </summary>
    IReadOnlyDictionary<string, Hawk.Interfaces.IWebPageTestRunData>? Interfaces.IWebPageTestQueueOld.RunningTests => (IReadOnlyDictionary<string, Hawk.Interfaces.IWebPageTestRunData>?)RunningTests;
    IDictionary<string, Hawk.Interfaces.IWebPageTestRunData>? Interfaces.IWebPageTestQueueOldMutable.RunningTests
    {
        get => RunningTests;
        set => RunningTests = value;
    }

    int Interfaces.IWebPageTestQueueOld.SyntheticLocationId => SyntheticLocationId;
    int Interfaces.IWebPageTestQueueOldMutable.SyntheticLocationId
    {
        get => SyntheticLocationId;
        set => SyntheticLocationId = value;
    }

    /// <summary>
    /// The same cast rule holds here: List and arrays implement IReadOnlyList, while other IList
    /// types may throw on read.
    /// </summary>
    IReadOnlyList<Hawk.Interfaces.IWebPageTestRunData>? Interfaces.IWebPageTestQueueOld.TestData => (IReadOnlyList<Hawk.Interfaces.IWebPageTestRunData>?)TestData;
    IList<Hawk.Interfaces.IWebPageTestRunData>? Interfaces.IWebPageTestQueueOldMutable.TestData
    {
        get => TestData;
        set => TestData = value;
    }

    byte Interfaces.IWebPageTestQueueOld.Version => Version;
    byte Interfaces.IWebPageTestQueueOldMutable.Version
    {
        get => Version;
        set => Version = value;
    }
}
